/*
 * Supplies parts for the privacy-mask page: an owner-drawn combo box that marks selectable entries
 * with an arrow icon, and a base factory that describes page elements and creates them on demand.
 * PrivacyMaskComboBox draws every entry's text itself. It adds the icon to drop-down entries
 * listed in ValidIndexes, or to all entries when that list is null. PrivacyMaskControlFactory
 * holds tables keyed by page element or control ID; CreateControl looks up an element's descriptor
 * and routes its value changes to OnControlValueChanged, which subclasses override.
 */
using DevComponents.DotNetBar;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;

using System.Management;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PrivacyMaskComboBox : ComboBox
    {
        /// <summary>
        /// Null means every index counts as valid.
        /// </summary>
        private List<Int32> m_validIndexes = null;
        public List<Int32> ValidIndexes
        {
            // Returns a copy, so callers cannot change the list the drawing code reads.
            get
            {
                if (this.m_validIndexes == null)
                {
                    return null;
                }
                return new List<Int32>(this.m_validIndexes);
            }
            set
            {
                // Locks on the control, the same lock CustomDrawItem holds, so the list is not
                // replaced mid-draw.
                lock (this)
                {
                    this.m_validIndexes = value;
                }
            }
        }

        public PrivacyMaskComboBox()
        {
            // In OwnerDrawFixed mode WinForms leaves item drawing to the DrawItem handler, so
            // CustomDrawItem must draw the text itself.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.DrawItem += new DrawItemEventHandler(this.CustomDrawItem);
        }
        /// <summary>
        /// Loaded once for each combo box instance.
        /// </summary>
        Image icon = IconManager.GetImage("arrow_down_7x7px");

        void CustomDrawItem(object sender, DrawItemEventArgs e)
        {
            lock (this)
            {
                int index = e.Index;
                // The check rejects index == Count. An index past the last item would throw in
                // Items[index].
                if (index == -1 || this.Items.Count <= index) return;

                // Background and focus are drawn first so the text and icon appear on top.
                e.DrawBackground();
                e.DrawFocusRectangle();

                string text = this.Items[index].ToString();
                
                // Draws the item text.
                using (SolidBrush sb = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(text, e.Font, sb, e.Bounds);
                }

                List<Int32> ivi = this.ValidIndexes;
                if ((ivi == null) || (ivi.Contains(index)))
                {
                    // No icon in the edit area of the closed box or for empty text.
                    if (((e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit) && (!string.IsNullOrEmpty(text)))
                    {
                        // Right-aligned with a 5-pixel margin and centred vertically; for a
                        // 20-pixel row and a 7-pixel icon the top is Top + 6, since integer
                        // division drops the half.
                        Rectangle bounds = new Rectangle(
                                e.Bounds.Width - icon.Width - 5,
                                e.Bounds.Top + ((e.Bounds.Height - icon.Height) / 2),
                                icon.Width,
                                icon.Height);

                        e.Graphics.DrawImage(this.icon, bounds);
                    }
                }
            }
        }
    }

    public class PrivacyMaskControlFactory
    {
        /// <summary>
        /// Passed to every control that CreateControl builds.
        /// </summary>
        protected IPrivacyMaskDynControl m_parentLogic = null;



        /// <summary>
        /// Throws for an element without a descriptor. The lambda ignores its argument, despite its
        /// name IDynControl, and passes on the element so one override can tell which control
        /// changed.
        /// </summary>
        protected void CreateControl(PageElements control)
        {
            if (!this.m_controlsNew.ContainsKey(control))
            {
                throw new Exception("Control not supported");
            }
            this.m_controlsNew[control].Create(this.m_parentLogic, (IDynControl) => this.OnControlValueChanged(control));
        }

        /// <summary>
        /// Empty hook; subclasses react here to a value change of a given element.
        /// </summary>
        protected virtual void OnControlValueChanged(PageElements control)
        {
        }

        
        /// <summary>
        /// Descriptor for each creatable element: control type, dynamic control ID, a boolean flag,
        /// label text and button text. As an instance field it is built for each factory, and the
        /// tr calls run at that factory's construction. The eight active-mask check boxes carry the
        /// labels "1" to "8".
        /// </summary>
        protected Dictionary<PageElements, PrivacyMaskPageControl> m_controlsNew = new Dictionary<PageElements, PrivacyMaskPageControl>()
        {
            {
                PageElements.HideMasksCheckBox, 
                new PrivacyMaskPageControl("checkbox", "disableMask", true, PrivacyMasksPageLogic.tr("Hide masks"), null)
            },
            { PageElements.IVABehindMasksLabel, new PrivacyMaskPageControl("label", "labelIVABehindMasks", true, PrivacyMasksPageLogic.tr("IVA behind masks"), null) },
            { PageElements.IVABehindMasksCheckBox, new PrivacyMaskPageControl("checkbox", "IVABehindMasks", false, "", null) },
            { PageElements.PrivacyMaskComboBox, new PrivacyMaskPageControl("combobox", "comboBoxPrivacyMask", true, PrivacyMasksPageLogic.tr("Privacy mask"), null) },
            { PageElements.PrivacyMaskCheckBox, new PrivacyMaskPageControl("checkbox", "privacyMaskEnabled", true, PrivacyMasksPageLogic.tr("Enabled"), null) },
            { PageElements.PatternItemsComboBox, new PrivacyMaskPageControl("combobox", "comboBoxPattern", true, PrivacyMasksPageLogic.tr("Pattern"), null) },
            { PageElements.ZoomThresholdCheckBox, new PrivacyMaskPageControl("checkbox", "zoomThreshold", false, PrivacyMasksPageLogic.tr("Zoom threshold"), null) },
            { PageElements.ActiveMasksLabel, new PrivacyMaskPageControl("label", "labelActiveMasks", true, PrivacyMasksPageLogic.tr("Active masks"), null) },
            { PageElements.AMCheckBox0, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM0", true, PrivacyMasksPageLogic.tr("1"), null) },
            { PageElements.AMCheckBox1, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM1", true, PrivacyMasksPageLogic.tr("2"), null) },
            { PageElements.AMCheckBox2, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM2", true, PrivacyMasksPageLogic.tr("3"), null) },
            { PageElements.AMCheckBox3, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM3", true, PrivacyMasksPageLogic.tr("4"), null) },
            { PageElements.AMCheckBox4, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM4", true, PrivacyMasksPageLogic.tr("5"), null) },
            { PageElements.AMCheckBox5, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM5", true, PrivacyMasksPageLogic.tr("6"), null) },
            { PageElements.AMCheckBox6, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM6", true, PrivacyMasksPageLogic.tr("7"), null) },
            { PageElements.AMCheckBox7, new PrivacyMaskPageControl("checkbox", "m_checkBoxAM7", true, PrivacyMasksPageLogic.tr("8"), null) },
            { PageElements.LiveVideoButton, new PrivacyMaskPageControl("button", "viewControl", true, "", PrivacyMasksPageLogic.tr("View Control...")) },
            { PageElements.ClearAllButton, new PrivacyMaskPageControl("button", "clearAll", true, "", PrivacyMasksPageLogic.tr("Clear All")) },

            { PageElements.SnapShotView, new PrivacyMaskPageControl("snapshotview", "videoBackground", false, "", "") },


        };


        /// <summary>
        /// Reverse lookup from a dynamic control ID to its page element.
        /// </summary>
        protected Dictionary<string, PageElements> m_dynControlIDtoPageElement = new Dictionary<string, PageElements>()
        {
            { "disableMask", PageElements.HideMasksCheckBox },
            { "comboBoxPrivacyMask", PageElements.PrivacyMaskComboBox },
            { "privacyMaskEnabled", PageElements.PrivacyMaskCheckBox },
            { "comboBoxPattern", PageElements.PatternItemsComboBox },
            { "zoomThreshold", PageElements.ZoomThresholdCheckBox },
            { "IVABehindMasks", PageElements.IVABehindMasksCheckBox },
            { "labelIVABehindMasks", PageElements.IVABehindMasksLabel },
            { "labelActiveMasks", PageElements.ActiveMasksLabel },
            { "m_checkBoxAM0", PageElements.AMCheckBox0 },
            { "m_checkBoxAM1", PageElements.AMCheckBox1 },
            { "m_checkBoxAM2", PageElements.AMCheckBox2 },
            { "m_checkBoxAM3", PageElements.AMCheckBox3 },
            { "m_checkBoxAM4", PageElements.AMCheckBox4 },
            { "m_checkBoxAM5", PageElements.AMCheckBox5 },
            { "m_checkBoxAM6", PageElements.AMCheckBox6 },
            { "m_checkBoxAM7", PageElements.AMCheckBox7 },
            { "privacyMaskGrid", PageElements.GridEditor },
            { "viewControl", PageElements.LiveVideoButton },
            { "clearAll", PageElements.ClearAllButton }
        };


        /// <summary>
        /// Maps a label element to the elements it describes; ActiveMasksLabel lists itself.
        /// </summary>
        protected Dictionary<PageElements, List<PageElements>> labelMapper = new Dictionary<PageElements, List<PageElements>>()
        {
            { PageElements.HideMasksLabel, new List<PageElements>() { PageElements.HideMasksCheckBox } },
            {PageElements.ZoomThresholdLabel, new List<PageElements>() { PageElements.ZoomThresholdCheckBox } },
            { PageElements.PrivacyMaskLabel, new List<PageElements>() { PageElements.PrivacyMaskComboBox } },
            { PageElements.ActiveMasksLabel, new List<PageElements>() { PageElements.ActiveMasksLabel } },
        };
    }
}
