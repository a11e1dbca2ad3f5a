using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The storage accounts page. Its controls are keyed by the tag names of an account in
    /// CONF_ACCOUNT_SETTINGS2 (ConfAccountSettings2) and load and save their values themselves;
    /// the page shows the controls that the chosen account type uses.
    /// </summary>
    public class StorageAccounts : DynControlManager<object>
    {
        private static ClassInfo m_classInfo;

        public StorageAccounts()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static ClassInfo GetClassInfo()
        {
            return m_classInfo ?? (m_classInfo = new ClassInfo("storageaccounts", a => new StorageAccounts()));
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            var page = new StorageAccountsPage(m_registeredControlsByKey);
            ConfAccountSettingsTypeEn type;
            if (iDynControl != page[TagID.Type] || !Enum.TryParse(iDynControl.ValueString, out type))
                return;
            var shown = page.GetControlsByAccount(type).Values;
            foreach (IDynControl control in page.All())
                control.Visible = shown.Contains(control);
        }

        /// <summary>
        /// Tag ids 1 to 15 are the device's account fields; the others name page controls that
        /// hold no device value.
        /// </summary>
        public enum TagID : ushort
        {
            Type = 1,
            AccountName = 2,
            UserName = 3,
            Password = 4,
            Path = 5,
            URL = 6,
            /// <summary>Flags word; bit 24 is the encrypted transfer flag.</summary>
            Encryption = 7,
            AccessKey = 8,
            AccessKeySecret = 9,
            Region = 10,
            StreamName = 11,
            BucketName = 12,
            MaxBitrate = 13,
            CameraID = 14,
            FileDuration = 15,
            Check = 0x100,
            Authentication = 0x101
        }

        /// <summary>The name of an account slot (1 to 4) that has no stored name.</summary>
        public static string GetAccountName(int index)
        {
            return string.Format(tr("Account {0}"), index);
        }

        private static string tr(string text)
        {
            return Translator.Translate("StorageAccounts", text);
        }
    }
}
