/*
 * A contract for one privacy-mask page: it exposes its logic, grid box and mask selector, and lets
 * callers read and set its controls through a PageElements value rather than a direct control
 * reference.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface IPrivacyMasksPage
    {
        bool Enabled { get; set; }
        PrivacyMasksPageLogic Logic { get; }
        IGridBox GridBox { get; }
        ComboBox MaskSelector { get; }
        /// <summary>
        /// The combo box queries and setters take a PageElements member to say which combo box is
        /// meant.
        /// </summary>
        int GetItemCountForComboBox(PageElements element);
        int GetSelectedIndexForComboBox(PageElements element);
        /// <summary>
        /// additionalDesc is an extra int argument that is passed along with the element in both
        /// the get and set check box calls.
        /// </summary>
        bool GetCheckBoxChecked(PageElements element, int additionalDesc);
        int GetIdOfSelectesComboBoxItem(PageElements element);
        int GetIdOfSelectesComboBoxItem(PageElements element, int index);
        void SetControlVisible(PageElements element, bool visible);
        void SetSelectedIndexForComboBox(PageElements element, int selectedIndex);
        void SetControlEnabled(PageElements element, bool enabled);
        void SetCheckBoxAMVisible(int index, bool visible);
        void SetCheckBoxChecked(PageElements element, bool isChecked, int additionalDesc);
        void SelectComboBoxItemById(PageElements element, int id);
        void InitCheckBox(int index, int xpos);
        void AddItemToComboBox(PageElements element, string strVal, int index);
        void SetDefinedMasks(List<int> masks);
        void ControlTimer(bool active);
        void ResizePanels();
        void SavePrMaskThreshold(int val);
    }
}
