/*
 * Names each control on a privacy-mask page so that IPrivacyMasksPage methods can address the
 * control by value.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public enum PageElements
    {
        AMCheckBox,
        IVABehindMasksLabel,
        IVABehindMasksCheckBox,
        ZoomThresholdCheckBox,
        PrivacyMaskCheckBox,
        HideMasksCheckBox,
        LiveVideoButton,
        ClearAllButton,
        PrivacyMaskComboBox,
        PatternItemsComboBox,
        PrivacyMaskPanel,
        ActiveMasksPanel,
        ActiveMasksLabel,
        ZoomThresholdLabel,
        HideMasksLabel,
        PrivacyMaskLabel,
        /// <summary>
        /// AMCheckBox0 to AMCheckBox7 are consecutive, so AMCheckBox0 + n, with n from 0 to 7,
        /// gives the nth box; AMCheckBox is a separate member.
        /// </summary>
        AMCheckBox0,
        AMCheckBox1,
        AMCheckBox2,
        AMCheckBox3,
        AMCheckBox4,
        AMCheckBox5,
        AMCheckBox6,
        AMCheckBox7,
        GridEditor,
        SnapShotView
    }
}
