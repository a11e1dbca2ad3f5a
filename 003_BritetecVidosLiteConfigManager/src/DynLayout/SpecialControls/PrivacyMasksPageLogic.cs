/*
 * Builds and runs the privacy-mask settings page: it fills the page's dropdowns and check boxes
 * for the connected camera, loads the current values into them, tracks which settings the user
 * touched, and writes those settings back. InitGUI sets per-device limits such as ZoneCount and
 * the grid's coordinate range, starts one read per mask, and then calls GetValues; SetValue
 * applies single values as they arrive later. While code fills the controls itself, m_init is
 * true, so each GUI handler returns early and ignores the change events this causes. User edits
 * set flags in m_changed that the BiCom save reads to choose which commands to send, while RCPP
 * firmware gets one packed 36-byte block.
 */
using DevComponents.DotNetBar.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Converters;
using Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PrivacyMasksPageLogic
    {

        #region Static Strings

        /// <summary>
        /// Looks up the text in Translator under the "PrivacyMasks" section; mask names and every
        /// pattern label on the page go through it.
        /// </summary>
        public static string tr(string text) { return Translator.Translate("PrivacyMasks", text); }

        #endregion


        #region Variables and Properties 

        /// <summary>
        /// The page whose controls this class reads and sets; m_logic supplies the device,
        /// SharedValues and the send and value-changed calls.
        /// </summary>
        private IPrivacyMasksPage m_view;
        private IPrivacyMaskDynControl m_logic; 

        private int m_id;
        /// <summary>
        /// True while this class sets controls itself (constructor, InitGUI, Reset, SetValue);
        /// every On... handler that checks it returns at once, so those changes are not counted as
        /// user edits.
        /// </summary>
        private bool m_init;
        private bool m_active;
        /// <summary>
        /// Zero-based index of the mask chosen in the privacy mask dropdown, whose item ids start
        /// at 1, so choosing id 3 stores 2; SetValue also uses it to label area 0.
        /// </summary>
        private int m_lastSelectedPrivacyMask;
        /// <summary>
        /// Set in InitGUI for a fixed list of device types; SaveValuesBiCom then sends the pattern
        /// even when the user did not change it.
        /// </summary>
        private bool m_fixedPattern;

        /// <summary>
        /// Set by the zoom threshold handler and read by SaveValuesBiCom; only Reset clears it.
        /// </summary>
        private bool m_checkBoxZoomThresholdChanged;
        private bool m_checkBoxIVABehindMasks;
        /// <summary>
        /// Set by OnClearAll; SaveValuesRcpp then sends an all-zero block and clears it again.
        /// </summary>
        private bool m_clearAll;

        public bool Active { get { return m_active; } }
        public bool Init { get { return m_init; } }
        public int ID { get { return m_id; } }

        /// <summary>
        /// Dirty flags read by SaveValuesBiCom: slot 0 is the pattern, 1 to 4 the enables of areas
        /// 0 to 3 (slot 1 also stands for the dome mask enable) and 5 the area geometry. Reset
        /// clears every slot.
        /// </summary>
        private bool[] m_changed = new bool[10];

        /// <summary>
        /// One area per possible zone, up to the largest ZoneCount of 8; loops only touch the first
        /// ZoneCount entries. For BiCom domes only entry 0 is used, holding the mask currently
        /// selected.
        /// </summary>
        private Controls.Area[] m_privacyZonePos = new Controls.Area[8];

        #endregion

        /// <summary>
        /// Creates all eight areas, labelled "Mask 1" to "Mask 8" with IDs "Area0" to "Area7", and
        /// has the view place one check box per area at y offsets 0, 40, 80 and so on up to 280.
        /// </summary>
        public PrivacyMasksPageLogic(IPrivacyMasksPage view, IPrivacyMaskDynControl logic, int id)
        {
            m_view = view;
            m_init = true;
            m_logic = logic;
            m_id = id;

            int yPos = 0;
            for (int i = 0; i < 8; i++)
            {
                m_privacyZonePos[i] = new Controls.Area();
                m_privacyZonePos[i].Text = string.Format(PrivacyMasksPageLogic.tr("Mask {0}"), i + 1);
                m_privacyZonePos[i].ID = "Area" + i.ToString();
                m_view.InitCheckBox(i, yPos);
                yPos += 40;
            }
            m_init = false;
        }

        /// <summary>
        /// Must run before the user edits or anything is saved, because it sets ZoneCount, which
        /// Reset, SetValue's helpers and both save paths loop over. m_init stays true for the whole
        /// setup.
        /// </summary>
        public void InitGUI()
        {
            m_init = true;

            // Show/hide controls!
            ShowHideControls();

            // The mask dropdown is filled only while it is empty. Otherwise its current item count
            // is reused as the number of masks to read below.
            int _privMaskCount = m_view.GetItemCountForComboBox(PageElements.PrivacyMaskComboBox);

            if(_privMaskCount == 0)
            {
                // Default of 15 masks; the listed types get 24 and two types depend on a firmware
                // flag.
                _privMaskCount = 15;
                switch(this.m_logic.SharedValues.Device.Type)
                {
                    case DeviceType.Cpp_EBC35: // 33554473
                    case DeviceType.Cpp_MIC700: // 33554501
                    case DeviceType.Cpp_MIC700IP: // 33554506
                    case DeviceType.Cpp_DINION: // 33554509
                    case DeviceType.Cpp_EBC20: // 33554514
                    case DeviceType.Cpp_AUTODOME: // 33554560
                    case DeviceType.Cpp_AUTODOME_MOTIONSCOPE: // 33554568
                    case DeviceType.Cpp_DINION_MOTIONSCOPE: // 33554569
                    case DeviceType.Cpp_DINION_AUTOTRACK: // 33554588
                    case DeviceType.Cpp_MIC700_AUTOTRACK: // 33554589
                    case DeviceType.Cpp_ANALOG_PTZ_SAMSUNG_VIDEO_CONTROL: // 33554595
                    case DeviceType.Cpp_AUTODOME_AT_II: // 33554765
                    case DeviceType.Cpp_DINION_II_760_BL_FREICONT: // 33554802
                    case DeviceType.Cpp_DINION_II_XT: // 33554803
                    case DeviceType.Cpp_AUTODOME_IP_SMART_II: // 33555021
                    case DeviceType.Cpp_DINION_IP_THERMAL_8000: // 33555059
                    case DeviceType.Cpp_DINION_II_760_INT_FREICONT: // 33555314
                    case DeviceType.Cpp_DINION_IP_THERMAL_900M: // 301989965
                        _privMaskCount = 24;
                        break;

                    case DeviceType.Cpp_DINION_2X_1004X: // 33554497
                        // With the flag this type gets 24, otherwise it keeps the default of 15;
                        // the next type falls back to 8 instead.
                        if (this.m_logic.SharedValues.IsFwVersionBE552) _privMaskCount = 24;
                        break;
                    case DeviceType.Cpp_DINION_2X: // 33554498
                        if (this.m_logic.SharedValues.IsFwVersionBE552) _privMaskCount = 24;
                        else _privMaskCount = 8;
                        break;
                }

                // Each item's text and id are both the mask number 1..N, which is why
                // GetPrivacyMaskID subtracts 1 to get a zero-based index.
                for (int i = 1; i <= _privMaskCount; i++)
                {
                    this.m_view.AddItemToComboBox(PageElements.PrivacyMaskComboBox, i.ToString(), i);
                }
            }

            // Each reply adds one to loaded, and error replies count as well. The mask index
            // carried in iTag goes into valid only when the read succeeded and the value is above
            // zero. When loaded reaches _privMaskCount the list goes to SetDefinedMasks, so with
            // 24 masks it is sent once, after the 24th reply.
            Device.ValueResponseEvent valResponse = null; 

            int loaded = 0;
            List<int> valid = new List<int>();

            valResponse = new Device.ValueResponseEvent((id, val, vo) =>
            {

                loaded++;

                if ( (vo.Error == false)  && (Convert.ToInt32(val) > 0))
                {
                    valid.Add(vo.iTag);
                }

                if (loaded == _privMaskCount)
                {
                    this.m_view.SetDefinedMasks(valid);
                }
            }
            );

            for (int i = 0; i < _privMaskCount; i++)
            {
                // ConvertCommand fills the template with the zero-based mask index; IntTag(i)
                // attaches the same index so the shared callback can tell which mask answered.
                var id = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000638.101us", i);
                this.m_logic.SharedValues.Device.ReadBiComValue(id, m_logic.GetValueOptions(valResponse).IntTag(i));
            }


            // With RCPP capabilities the live video button follows the PtzCamera flag; without
            // them only the listed types hide it, and all other types leave it as it was.
            if(this.m_logic.SharedValues.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities cap))
            {
                this.m_view.SetControlVisible(PageElements.LiveVideoButton, cap.PtzCamera);
            }
            else
            {
                switch (this.m_logic.SharedValues.Device.Type)
                {
                    case DeviceType.Cpp_AUTODOME_2x: // 33554485
                    case DeviceType.Cpp_AUTODOME_3x_4k: // 33554486
                    case DeviceType.Cpp_DINION_2X: // 33554498
                    case DeviceType.Cpp_AUTODOME_PRO: // 33554503
                    case DeviceType.Cpp_DOME_PRO: // 33554504
                    case DeviceType.Cpp_CPROOFDOME: // 33554507
                    case DeviceType.Cpp_AUTODOME_PRO_HYBRID: // 33554518
                    case DeviceType.Cpp_AUTODOME_PRO_HYBRID_II: // 33554519
                    case DeviceType.Cpp_DINION_PTZ_MID: // 33607738
                        this.m_view.SetControlVisible(PageElements.LiveVideoButton, false);
                        break;
                }
            }

            // Clear all is offered only for these three types; what it does takes effect in
            // SaveValuesRcpp.
            if ((this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_AUTODOME_IP) ||
                (this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_AUTODOME_AT_TripleMotor_FixLens) ||
                (this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_DINION_IP_INTELLIGENT)
                )
            {
                this.m_view.SetControlVisible(PageElements.ClearAllButton, true);
            }
            else
            {
                this.m_view.SetControlVisible(PageElements.ClearAllButton, false);
            }


            // A fixed pattern limits the pattern dropdown on domes and forces the pattern to be
            // sent on every BiCom save.
            switch (this.m_logic.SharedValues.Device.Type)
            {
                case DeviceType.Cpp_EBC35:                                // 33554473
                case DeviceType.Cpp_DINION_2X_1004X:                        // 33554497
                case DeviceType.Cpp_DINION_2X:                            // 33554498
                case DeviceType.Cpp_MIC700:                               // 33554501
                case DeviceType.Cpp_MIC700IP:                             // 33554506
                case DeviceType.Cpp_DINION:                               // 33554509
                case DeviceType.Cpp_EBC20:                                // 33554514
                case DeviceType.Cpp_DINION_AUTOTRACK:                     // 33554588
                case DeviceType.Cpp_MIC700_AUTOTRACK:                     // 33554589
                case DeviceType.Cpp_ANALOG_PTZ_SAMSUNG_VIDEO_CONTROL:     // 33554595
                case DeviceType.Cpp_AUTODOME_AT_II:                       // 33554765
                case DeviceType.Cpp_DINION_II_760_BL_FREICONT:            // 33554802
                case DeviceType.Cpp_DINION_II_XT:                         // 33554803
                case DeviceType.Cpp_AUTODOME_IP_SMART_II:                 // 33555021
                case DeviceType.Cpp_DINION_IP_THERMAL_8000:               // 33555059
                case DeviceType.Cpp_DINION_II_760_INT_FREICONT:           // 33555314
                case DeviceType.Cpp_DINION_IP_THERMAL_900M:               // 301989965
                    m_fixedPattern = true;
                        break;
                default:
                    m_fixedPattern = false;
                    break;
            }
                    
            switch (m_logic.SharedValues.FwType)
            {
                // Traditional BiCom Firmware 
                case DeviceFirmwareType.BiCom:
                    // BiCom always gets four zones, which matches the four enable flags and
                    // SaveMask(0, 3) in SaveValuesBiCom.
                    m_logic.SharedValues.ZoneCount = 4;

                    // Setup pattern dropdown box according to device model
                    if (this.m_view.GetItemCountForComboBox(PageElements.PatternItemsComboBox) == 0)
                    {
                        // The pattern dropdown is filled only while it is empty, so calling
                        // InitGUI again keeps the existing items. Each item id is the value later
                        // sent to the device, so one label can carry different ids: Gray is 2 on
                        // domes, 1 on other BiCom cameras and 3 on RCPP.
                        if ((this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_UFL_PRESTIGE)
                         || (this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_UFL_PRESTIGE_OEM))
                        {
                            // Must be set to black (Others resulting in older versions (<=1.5) - in strange live stream
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Black"), 0);
                        }
                        else if (m_logic.SharedValues.IsDome)
                        {
                            // Check if the pattern style is fixed
                            if (m_fixedPattern)
                            {
                                // A fixed-pattern dome offers Gray, plus Mosaic for three types
                                // from SWVersionInt 1586 on. The dropdown is enabled only when
                                // Mosaic was added, so otherwise Gray stays fixed.
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Gray"), 2);

                                bool attachIsMosaicToCombo = false;

                                // ensure the mosaic pattern will be added only if it is supported by FW
                                switch (this.m_logic.SharedValues.Device.Type)
                                {
                                    case DeviceType.Cpp_DINION: // 33554509
                                    case DeviceType.Cpp_AUTODOME_AT_II: // 33554765
                                    case DeviceType.Cpp_AUTODOME_IP_SMART_II: // 33555021
                                        if (this.m_logic.SharedValues.Device.SWVersionInt >= 1586)
                                        {
                                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Mosaic"), 3);
                                            attachIsMosaicToCombo = true;
                                        }
                                        break;

                                    default:
                                        break;

                                }                             


                                // Index 0 is Gray, the first item added.
                                m_view.SetSelectedIndexForComboBox(PageElements.PatternItemsComboBox, 0);
                                m_view.SetControlEnabled(PageElements.PatternItemsComboBox, attachIsMosaicToCombo);
                            }
                            else
                            {
                                // adding more option as per FW version req
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Black"),   0);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("White"),   1);
                                m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Gray"),    2);
                            }
                        }
                        else
                        {
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Black"), 0);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Gray"), 1);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("White"), 2);
                            // Noise is added when the BE450 flag is false, or when the BE550 flag
                            // is true, unless the type is listed below. So BE450 set with BE550
                            // clear gives no Noise.
                            if ((!m_logic.SharedValues.IsFwVersionBE450) || (m_logic.SharedValues.IsFwVersionBE550))
                            {
                                switch(this.m_logic.SharedValues.Device.Type)
                                {
                                    case DeviceType.Cpp_AUTODOME_2x: // 33554485
                                    case DeviceType.Cpp_AUTODOME_3x_4k: // 33554486
                                    case DeviceType.Cpp_AUTODOME_PRO: // 33554503
                                    case DeviceType.Cpp_DOME_PRO: // 33554504
                                    case DeviceType.Cpp_DINION_HDR: // 33554511
                                    case DeviceType.Cpp_DINION_IP_LE: // 33554512
                                    case DeviceType.Cpp_AUTODOME_PRO_HYBRID: // 33554518
                                    case DeviceType.Cpp_AUTODOME_PRO_HYBRID_II: // 33554519
                                    case DeviceType.Cpp_DINION_IP_HDR: // 33554520
                                    case DeviceType.Cpp_DINION_IP_LE_H560: // 33554521
                                    case DeviceType.Cpp_DINION_IP_LE_H580: // 33554522
                                    case DeviceType.Cpp_CPROOFDOME_II: // 33554527
                                    case DeviceType.Cpp_MIC550: // 33554528
                                    case DeviceType.Cpp_MIC550BW: // 33554529
                                    case DeviceType.Cpp_DINION_PTZ_MID: // 33607738
                                        // nothing to do
                                        break;
                                    
                                    default:
                                        m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Noise"), 3);
                                        break;
                                }
                            }
                        }
                    }

                    break;

                // RCPP Firmware
                case DeviceFirmwareType.Rcpp:
                    
                    // Some models with different zone count
                    if (this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_DINION_IP_INTELLIGENT)
                    {
                        if (m_logic.SharedValues.IsFwVersionBE590)
                            m_logic.SharedValues.ZoneCount = 8;
                        else
                            m_logic.SharedValues.ZoneCount = 4;
                    }
                    else
                    {
                        m_logic.SharedValues.ZoneCount = 8;
                    }

                    // Setup pattern dropdown box according to fw type
                    if (this.m_view.GetItemCountForComboBox(PageElements.PatternItemsComboBox) == 0)
                    {
                        if ((this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_DINION_AUTODOME_2x)
                         || (this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_AUTODOME_IP)
                         || (this.m_logic.SharedValues.Device.Type == DeviceType.Cpp_AUTODOME_AT_TripleMotor_FixLens))                        
                        {
                            // These types offer only Off and Gray, but they keep the ids 0 and 3
                            // from the full list, so a saved pattern byte means the same thing on
                            // every RCPP device.
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Off"), 0);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Gray"), 3);

                        }
                        else
                        {
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Off"), 0);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Black"), 1);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("White"), 2);
                            m_view.AddItemToComboBox(PageElements.PatternItemsComboBox, PrivacyMasksPageLogic.tr("Gray"), 3);

                        }
                    }                  
                    break;
            }


            // Set check box visible as per count per device
            for (int j = 0; j < m_logic.SharedValues.ZoneCount; j++)
            {
                // Shows the check boxes for the first ZoneCount zones only; boxes beyond that are
                // left as they were.
                m_view.SetCheckBoxAMVisible(j, true);
            }
            
            // Runs after ZoneCount is set, because SetActiveMasks and SetPrivacyZones loop over
            // it.
            GetValues();

            int maxWidth = 0;
            int maxHeight = 0;

            // The grid is 297 high for HD cameras and 432 otherwise; this must happen before
            // SetSettings reads the grid's Width and Height.
            if (IsHD())
            {
                if (m_view.GridBox != null)
                    m_view.GridBox.Height = 297;
            }
            else
            {                
                if (m_view.GridBox != null)
                    m_view.GridBox.Height = 432;
            }

            // maxWidth and maxHeight give the device's coordinate range for the grid. A positive
            // PrivacyZoneMax overrides every default; otherwise RCPP uses 255, BiCom PRO domes
            // 8200, other domes 10000, and other cameras small PAL/NTSC values. If TryGetBiCom
            // fails, both stay 0.
            if (m_logic.SharedValues.PrivacyZoneMax > 0)
            {
                maxWidth = m_logic.SharedValues.PrivacyZoneMax;
                maxHeight = m_logic.SharedValues.PrivacyZoneMax;
            }
            else
            {
                switch (m_logic.SharedValues.FwType)
                {
                    case DeviceFirmwareType.Rcpp:
                        maxWidth = 255;
                        maxHeight = 255;
                        break;
                    case DeviceFirmwareType.BiCom:

                        if ((m_logic.SharedValues.Device.Type == DeviceType.Cpp_AUTODOME_PRO)
                        || (m_logic.SharedValues.Device.Type == DeviceType.Cpp_DOME_PRO))
                        {
                            maxWidth = 8200;
                            maxHeight = 8200;
                        }
                        else
                        {
                            if (m_logic.SharedValues.IsDome)
                            {
                                maxWidth = 10000;
                                maxHeight = 10000;
                            }
                            else
                            {
                                if (m_logic.SharedValues.IsFwVersionBE450)
                                {
                                    if (m_logic.SharedValues.Device.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                                    {
                                        if (props.IsPAL() == true)
                                        {
                                            maxWidth = 83;
                                            maxHeight = 57;
                                        }
                                        else
                                        {
                                            maxWidth = 83;
                                            maxHeight = 53;
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_logic.SharedValues.Device.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                                    {
                                        if (props.IsPAL() == true)
                                        {
                                            maxWidth = 83;
                                            maxHeight = 58;
                                        }
                                        else
                                        {
                                            maxWidth = 84;
                                            maxHeight = 49;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // Passes the grid's own size together with the device coordinate range.
            if(m_view.GridBox != null)
                m_view.GridBox.Logic.SetSettings(0, 0, m_view.GridBox.Width, m_view.GridBox.Height, maxWidth, maxHeight);

            // Fix colors in case amend mask check boxes are changed!
            SetPrivacyZoneColors();

            // If X1 is greater than X2, swap it!
            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                // Puts the smaller value first in each pair, so X1=120, X2=40 becomes X1=40,
                // X2=120; the same applies to Y.
                if (m_privacyZonePos[i].X1 > m_privacyZonePos[i].X2)
                {
                    int t = m_privacyZonePos[i].X2;
                    m_privacyZonePos[i].X2 = m_privacyZonePos[i].X1;
                    m_privacyZonePos[i].X1 = t;
                }
                // If Y1 is greater than Y2, swap it!
                if (m_privacyZonePos[i].Y1 > m_privacyZonePos[i].Y2)
                {
                    int t = m_privacyZonePos[i].Y2;
                    m_privacyZonePos[i].Y2 = m_privacyZonePos[i].Y1;
                    m_privacyZonePos[i].Y1 = t;
                }
            }
            
            // Save settings to logic!
            if (m_view.GridBox != null)
                m_view.GridBox.Logic.Area = m_privacyZonePos;

            // Refresh grid box!
            if (m_view.GridBox != null)
                m_view.GridBox.Refresh();

            // Domes reselect the last mask and ask m_logic to load its settings;
            // m_lastSelectedPrivacyMask starts at 0, so the first call selects the item "1".
            if (m_logic.SharedValues.IsDome)
            {
                m_view.SetSelectedIndexForComboBox(PageElements.PrivacyMaskComboBox, m_lastSelectedPrivacyMask);
                m_logic.LoadSelectedSettings(m_lastSelectedPrivacyMask);
            }

            // Activate view!
            m_view.Enabled = true;
            m_init = false;
        }

        /// <summary>
        /// Stores the flag and passes it to the view's ControlTimer.
        /// </summary>
        public void Activate(bool active)
        {
            m_active = active;
            m_view.ControlTimer(active);
        }

        /// <summary>
        /// Clears the check boxes, all dirty flags and the coordinates of the first ZoneCount
        /// zones; m_init stays true during this, so the cleared boxes do not mark anything changed.
        /// </summary>
        public void Reset()
        {
            m_init = true;
            m_view.SetCheckBoxChecked(PageElements.HideMasksCheckBox, false, 0);
            m_view.SetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, false, 0);
            m_view.SetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, false, 0);
            m_checkBoxZoomThresholdChanged = false;

            for (int i = 0; i < m_changed.Length; i++)
            {
                m_changed[i] = false;
            }

            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_privacyZonePos[i].X1 = 0;
                m_privacyZonePos[i].X2 = 0;
                m_privacyZonePos[i].Y1 = 0;
                m_privacyZonePos[i].Y2 = 0;
                m_view.SetCheckBoxChecked(PageElements.AMCheckBox, false, i);
            }

            m_clearAll = false;
            m_init = false;
        }

        /// <summary>
        /// Applies one value, named by id, from the device to the page. It returns true only for
        /// the three listed ids and the privacy zone ids; the pattern, enable, threshold and 8-byte
        /// mask ids update the view but return false. A null value returns false before m_init is
        /// touched.
        /// </summary>
        public bool SetValue(string id, object val, Utility.ValueOptions vo)
        {
            if (val == null)
                return false;

            m_init = true;

            bool retVal = false;

            // Check for BiCom identifier and use regular expression to find ID!
            switch (id)
            {
                // Accepted without any effect here; GetValues reads the pattern for this id
                // instead.
                case "bicom:000402F001us":

                    retVal = true;
                    break;

                case "bicom:0006400001us":

                    try
                    {
                        // A device value of 1 leaves Hide masks unchecked, the reverse of
                        // OnCheckBoxHideMasksCheckedChanged, which writes 0 when the box is
                        // checked. A value that fails to convert leaves the box unchanged.
                        if (Convert.ToInt32(val) == 1)
                        {
                            m_view.SetCheckBoxChecked(PageElements.HideMasksCheckBox, false, 0);
                        }
                        else
                        {
                            m_view.SetCheckBoxChecked(PageElements.HideMasksCheckBox, true, 0);

                        }
                    }
                    catch { }

                    retVal = true;
                    break;

                case "bicom:00060A4001us":

                    try
                    {
                        // Here 0 means checked, which matches OnCheckBoxIVABehindMasksChanged
                        // writing 0 when the box is checked.
                        if (Convert.ToInt32(val) == 0)
                        {
                            m_view.SetCheckBoxChecked(PageElements.IVABehindMasksCheckBox, true, 0);
                        }
                        else
                        {
                            m_view.SetCheckBoxChecked(PageElements.IVABehindMasksCheckBox, false, 0);

                        }
                    }
                    catch { }

                    retVal = true;
                    break;

                default:

                    // The other ids are tested against the regular expressions in order, and only
                    // the first one that matches is applied.
                    if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPMStyle.Match(id).Success)
                    {
                        try
                        {
                            int idTmp = Convert.ToInt32(val);

                            m_view.SelectComboBoxItemById(PageElements.PatternItemsComboBox, idTmp);
                        }
                        catch { }
                    }
                    else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPMEnable.Match(id).Success)
                    {
                        try
                        {
                            if (Convert.ToInt32(val) > 0)
                            {
                                m_view.SetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, true, 0);
                            }
                            else
                            {
                                m_view.SetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, false, 0);
                            }
                        }
                        catch { }
                    }
                    else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPMThreshold.Match(id).Success)
                    {
                        try
                        {
                            if (Convert.ToInt32(val) > 0)
                            {
                                m_view.SetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, true, 0);
                            }
                            else
                            {
                                m_view.SetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, false, 0);
                            }
                        }
                        catch { }
                    }
                    else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPM.Match(id).Success)
                    {
                        // Expects 8 bytes holding four 16-bit values at offsets 0, 2, 4 and 6 in
                        // the order X1, X2, Y1, Y2, the same layout SavePrMask writes. They go
                        // into area 0, labelled with the selected mask number, so index 2 shows
                        // "3".
                        byte[] arr = (byte[])val;
                        if ((arr != null) && (arr.Length == 8))
                        {
                            m_privacyZonePos[0].X1 = ConvertArray.ToInt16(arr, 0);
                            m_privacyZonePos[0].X2 = ConvertArray.ToInt16(arr, 2);
                            m_privacyZonePos[0].Y1 = ConvertArray.ToInt16(arr, 4);
                            m_privacyZonePos[0].Y2 = ConvertArray.ToInt16(arr, 6);
                            m_privacyZonePos[0].Text = (m_lastSelectedPrivacyMask + 1).ToString();
                        }
                    }
                    else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.PrivacyMask.RegExPrivacyZone.Match(id).Success)
                    {
                        // The characters at zero-based positions 12 and 13 give the zone index and
                        // the field. Field 0 sets that zone's check box, and fields 1 to 4 set X1,
                        // Y1, X2 and Y2, only for zones 0 to 3. So '2' followed by '3' writes X2
                        // of zone 2. A digit that fails to parse stays -1.
                        int amIndex = -1;
                        int valueIndex = -1;

                        try
                        {
                            amIndex = Convert.ToInt32(id.Substring(12, 1));
                        }
                        catch { }

                        try
                        {
                            valueIndex = Convert.ToInt32(id.Substring(13, 1));
                        }
                        catch { }

                        if (valueIndex == 0)
                        {
                            m_view.SetCheckBoxChecked(PageElements.AMCheckBox, Convert.ToInt32(val) != 0, amIndex);
                        }
                        else if ((amIndex >= 0) && (amIndex < 4))
                        {
                            if ((valueIndex > 0) && (valueIndex <= 4))
                            {
                                try
                                {
                                    switch (valueIndex)
                                    {
                                        case 1: m_privacyZonePos[amIndex].X1 = Convert.ToInt32(val); break;
                                        case 2: m_privacyZonePos[amIndex].Y1 = Convert.ToInt32(val); break;
                                        case 3: m_privacyZonePos[amIndex].X2 = Convert.ToInt32(val); break;
                                        case 4: m_privacyZonePos[amIndex].Y2 = Convert.ToInt32(val); break;
                                    }
                                }
                                catch { }
                            }
                        }

                        retVal = true;
                    }

                    break;
            }

            m_init = false;
            return retVal;
        }
        #region Private

        /// <summary>
        /// BiCom reads the pattern id from a single value. RCPP reads value 0x0AB7 for this page's
        /// m_id and needs exactly 36 bytes: byte 0 is the pattern, byte 1 the active-mask bits, and
        /// bytes 4 to 35 hold four bytes per zone. Any other length loads nothing.
        /// </summary>
        private void GetValues()
        {
            switch (m_logic.SharedValues.FwType)
            {
                case DeviceFirmwareType.BiCom:

                    BiComValue value1 = m_logic.SharedValues.Device.GetBiComValue("bicom:000402F001us");

                    if (value1 == null)
                        break;

                    int id = value1.GetInt16();

                    SetComboBoxPattern(id);
                    break;

                case DeviceFirmwareType.Rcpp:

                    RcpPlusValue value2 = m_logic.SharedValues.Device.GetDeviceValue(0x0AB7);

                    if (value2 == null)
                        break;

                    byte[] arr = value2.GetByteArray((ushort)m_id);

                    if ((arr == null) || (arr.Length != 36))
                        break;

                    SetComboBoxPattern(arr[0]);
                    SetActiveMasks(arr[1]);
                    SetPrivacyZones(arr);

                    break;
            }
        }

        private bool IsHD()
        {
            return (m_logic.SharedValues.Device.Capabilities.IsHD);
        }

        /// <summary>
        /// The dropdown ids start at 1, so the result is the zero-based mask index that the save
        /// commands put into their templates.
        /// </summary>
        private int GetPrivacyMaskID()
        {
            return (m_view.GetIdOfSelectesComboBoxItem(PageElements.PrivacyMaskComboBox) - 1);
        }

        private void SetComboBoxPattern(int patternId)
        {
            // Negative ids leave the current selection unchanged.
            if (patternId < 0)
                return;
            m_view.SelectComboBoxItemById(PageElements.PatternItemsComboBox, patternId);
        }

        /// <summary>
        /// Bit i sets check box i, so mask 0x05 with ZoneCount 4 checks boxes 0 and 2 and clears
        /// boxes 1 and 3.
        /// </summary>
        private void SetActiveMasks(int mask)
        {
            int bitMask = 1;

            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_view.SetCheckBoxChecked(PageElements.AMCheckBox, ((mask & bitMask) == bitMask), i);
                bitMask <<= 1;
            }
        }

        /// <summary>
        /// Each stored byte is raised by 1 to give an area coordinate, and SaveValuesRcpp subtracts
        /// the 1 again. A zone whose four bytes are all zero (all coordinates 1) counts as unset
        /// and gets a 25 by 20 placeholder at X = 8 + 30 * i, Y = 10, so zone 2 becomes
        /// (68,10)-(93,30).
        /// </summary>
        private void SetPrivacyZones(byte[] arr)
        {
            int pos = 4;
            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_privacyZonePos[i].X1 = arr[pos] + 1;
                m_privacyZonePos[i].Y1 = arr[pos + 1] + 1;
                m_privacyZonePos[i].X2 = arr[pos + 2] + 1;
                m_privacyZonePos[i].Y2 = arr[pos + 3] + 1;

                if ((m_privacyZonePos[i].X1 == 1) &&
                  (m_privacyZonePos[i].Y1 == 1) &&
                  (m_privacyZonePos[i].X2 == 1) &&
                  (m_privacyZonePos[i].Y2 == 1))
                {
                    m_privacyZonePos[i].X1 = 8 + 30 * i;
                    m_privacyZonePos[i].Y1 = 10;
                    m_privacyZonePos[i].X2 = m_privacyZonePos[i].X1 + 25;
                    m_privacyZonePos[i].Y2 = m_privacyZonePos[i].Y1 + 20;
                }

                pos += 4;
            }
        }

        /// <summary>
        /// Areas whose active-mask box is checked are drawn red, and all others black; it runs in
        /// InitGUI and after every active-mask change.
        /// </summary>
        public void SetPrivacyZoneColors()
        {
            for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
            {
                m_privacyZonePos[i].Color = (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, i)) ? Color.Red : Color.Black;
            }
        }

        /// <summary>
        /// Domes hide the active-mask row and, with the BE560 flag, show the zoom threshold except
        /// on DINION_2X. Non-domes hide the hide-masks and per-mask enable rows. The IVA rows
        /// follow BiComCmd_MaskedVideo, and ResizePanels runs last so the layout reflects these
        /// visibility changes.
        /// </summary>
        private void ShowHideControls()
        {
            if (m_logic.SharedValues.IsDome)
            {
                // Hide active masks, because there is no such item for Dome!
                m_view.SetControlVisible(PageElements.ActiveMasksLabel, false);
                m_view.SetControlVisible(PageElements.ActiveMasksPanel, false);              

                if (this.m_logic.SharedValues.IsFwVersionBE560)
                {
                    switch (this.m_logic.SharedValues.Device.Type)
                    {
                        case DeviceType.Cpp_DINION_2X: // 33554498

                            break;

                        default:

                            //Enable zoom threshold control only for FW >= 5.60
                            m_view.SetControlVisible(PageElements.ZoomThresholdLabel, true);
                            m_view.SetControlVisible(PageElements.ZoomThresholdCheckBox, true);
                            break;
                    }
                }
            }
            else
            {
                m_view.SetControlVisible(PageElements.HideMasksLabel, false);
                m_view.SetControlVisible(PageElements.HideMasksCheckBox, false);
                m_view.SetControlVisible(PageElements.PrivacyMaskLabel, false);
                m_view.SetControlVisible(PageElements.PrivacyMaskPanel, false);
            }

            // Hide IVA behind masks, if not supported by BiCom command!
            m_view.SetControlVisible(PageElements.IVABehindMasksLabel, m_logic.SharedValues.BiComCmd_MaskedVideo);
            m_view.SetControlVisible(PageElements.IVABehindMasksCheckBox, m_logic.SharedValues.BiComCmd_MaskedVideo);

            m_view.ResizePanels();
        }

        #endregion

        #region Save Values

        /// <summary>
        /// BiCom domes with the BE570 flag write every dome setting regardless of dirty flags,
        /// other BiCom cameras write only flagged settings, and RCPP writes the whole block.
        /// </summary>
        public void SaveValues()
        {
            switch (m_logic.SharedValues.FwType)
            {
                case DeviceFirmwareType.BiCom:

                    if (m_logic.SharedValues.IsFwVersionBE570)
                    {
                        if (m_logic.SharedValues.IsDome)
                        {
                            SaveValuesBiComDomeV570();
                        }
                        else
                        {
                            SaveValuesBiCom();
                        }
                    }
                    else
                    {
                        SaveValuesBiCom();
                    }

                    break;

                case DeviceFirmwareType.Rcpp:

                    SaveValuesRcpp();
                    break;
            }
        }

        /// <summary>
        /// Sends area, style, enable, position and threshold for the selected mask, in that order.
        /// Coordinates come from m_privacyZonePos[0] as they stand, without first reading
        /// Logic.Area from the grid.
        /// </summary>
        private void SaveValuesBiComDomeV570()
        {
            SavePrMask();
            SavePrMaskStyle();
            SavePrMaskEnable();
            SaveMaskPos();
            SavePrMaskThreshold(m_view.GetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, 0) ? 1 : 0);
        }

        /// <summary>
        /// For each zone from from to to, sends four values. The ".." in the template becomes the
        /// zone digit followed by the field digit, so zone 2 field 3 gives "bicom:0004032302us"
        /// carrying X2. The fields 1 to 4 (X1, Y1, X2, Y2) match the order SetValue parses.
        /// </summary>
        private void SaveMask(int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    string id = "bicom:000403..02us";
                    id = id.Replace("..", i.ToString() + j.ToString());

                    switch (j)
                    {
                        case 1:
                            m_logic.SendValue(id, m_privacyZonePos[i].X1);
                            break;
                        case 2:
                            m_logic.SendValue(id, m_privacyZonePos[i].Y1);
                            break;
                        case 3:
                            m_logic.SendValue(id, m_privacyZonePos[i].X2);
                            break;
                        case 4:
                            m_logic.SendValue(id, m_privacyZonePos[i].Y2);
                            break;
                    }
                }
            }
        }

        /*
         * Traditional BiCom Save values function
         * 
         */
        private void SaveValuesBiCom()
        {
            // Geometry changes first refresh the array from the grid. Domes then save only the
            // selected mask plus the position command, while other cameras save zones 0 to 3.
            if (m_changed[5])
            {
                if (m_view.GridBox != null)
                    m_privacyZonePos = m_view.GridBox.Logic.Area;

                if (m_logic.SharedValues.IsDome)
                {
                    SavePrMask();
                    SaveMaskPos();
                }
                else
                {
                    SaveMask(0, 3);
                }
            }

            // save "Pattern in PrMask", if enabled or if command is attachted (fixed pattern style)
            if (m_changed[0] || m_fixedPattern)
            {
                // An id of -1 means nothing is selected, and then no pattern is sent. Domes send
                // the per-mask style; other cameras send a single pattern id.
                if (m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox) != -1)
                {
                    if (m_logic.SharedValues.IsDome)
                        SavePrMaskStyle();
                    else
                        m_logic.SendValue("bicom:000402F002us", m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox));
                }
            }

            // save "Enable first PrMask in Step"
            if (m_changed[1])
            {
                // On domes slot 1 is the per-mask enable; otherwise it is zone 0's enable, sent
                // together with zone 0's coordinates.
                if (m_logic.SharedValues.IsDome)
                    SavePrMaskEnable();
                else
                {
                    m_logic.SendValue("bicom:0004030002us",
                        (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 0) ? 1 : 0));

                    SaveMask(0, 0);
                }
            }

            // save "Enable second PrMask in Step"
            if (m_changed[2])
            {
                // The enable ids follow the SaveMask pattern with the field digit 0, one per zone
                // 1 to 3, and each is followed by that zone's coordinates.
                m_logic.SendValue("bicom:0004031002us",
                    (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 1) ? 1 : 0));
                SaveMask(1, 1);
            }

            // save "Enable third PrMask in Step"
            if (m_changed[3])
            {
                m_logic.SendValue("bicom:0004032002us",
                    (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 2) ? 1 : 0));
                SaveMask(2, 2);
            }

            // save "Enable fourth PrMask in Step"
            if (m_changed[4])
            {
                m_logic.SendValue("bicom:0004033002us",
                    (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, 3) ? 1 : 0));

                SaveMask(3, 3);
            }

            // The threshold is sent only when its box was toggled since the last Reset.
            if (m_checkBoxZoomThresholdChanged)
                SavePrMaskThreshold(m_view.GetCheckBoxChecked(PageElements.ZoomThresholdCheckBox, 0) ? 1 : 0);
        }

        /// <summary>
        /// Packs area 0 into 8 bytes as 16-bit X1, X2, Y1, Y2, the layout SetValue reads back. The
        /// target id comes from the template with the selected mask index, with "1us" swapped for
        /// "2us".
        /// </summary>
        public void SavePrMask()
        {
            byte[] arr = new byte[8];
            ConvertArray.FromUInt16(ref arr, 0, (UInt16)m_privacyZonePos[0].X1);
            ConvertArray.FromUInt16(ref arr, 2, (UInt16)m_privacyZonePos[0].X2);
            ConvertArray.FromUInt16(ref arr, 4, (UInt16)m_privacyZonePos[0].Y1);
            ConvertArray.FromUInt16(ref arr, 6, (UInt16)m_privacyZonePos[0].Y2);

            string id = BiComConverter.ConvertCommand("bicom:000638.B01a", GetPrivacyMaskID());
            id = id.Replace("1us", "2us");

            m_logic.SendValue(id, arr);
        }

        /// <summary>
        /// Sends only on domes and only when a pattern is selected, using the same id
        /// transformation as SavePrMask.
        /// </summary>
        public void SavePrMaskStyle()
        {
            if (m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox) != -1)
            {
                if (m_logic.SharedValues.IsDome)
                {
                    string pmStyleId = BiComConverter.ConvertCommand("bicom:000638.A01us", GetPrivacyMaskID());
                    pmStyleId = pmStyleId.Replace("1us", "2us");
                    m_logic.SendValue(pmStyleId, m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox));
                }
            }
        }

        public void SavePrMaskEnable()
        {
            // This is the same template InitGUI reads for its defined-mask list, with the suffix
            // swapped; the value is 1 when the enable box is checked and 0 otherwise.
            string pmEnableId = BiComConverter.ConvertCommand("bicom:000638.101us", GetPrivacyMaskID());
            pmEnableId = pmEnableId.Replace("1us", "2us");
            m_logic.SendValue(pmEnableId, m_view.GetCheckBoxChecked(PageElements.PrivacyMaskCheckBox, 0) ? 1 : 0);
        }

        public void SaveMaskPos()
        {
            string id = BiComConverter.ConvertCommand("bicom:000638.080us", GetPrivacyMaskID());
            // Sends the position command for the selected mask with no value.
            m_logic.SendValue(id);
        }
        
        /// <summary>
        /// When val is 1, the writes are chained. After the threshold write answers,
        /// "bicom:0006012001a" is sent with a callback. The object returned in that reply is then
        /// written to thresholdVal. The last acknowledgement is marshalled through
        /// DeviceManager.SynchronizingObject.BeginInvoke. When val is 0, only the threshold write
        /// is sent, with no callback. Each step reports through ValueWritten.
        /// </summary>
        public void SavePrMaskThreshold(int val)
        {
            string threshold = BiComConverter.ConvertCommand("bicom:000638.C01us", GetPrivacyMaskID());
            string thresholdVal = BiComConverter.ConvertCommand("bicom:0006380D03a", GetPrivacyMaskID());
            Device.ValueResponseEvent valResp = null;

            if (val == 1)
            {
                valResp = new Device.ValueResponseEvent((cmd, obj, vo) =>
                {
                    m_logic.ValueWritten(threshold, vo);

                    m_logic.SendValue("bicom:0006012001a", new Device.ValueResponseEvent((cmd2, zoom, vo2) =>
                    {
                        m_logic.ValueWritten("bicom:0006012001a", vo2);

                        m_logic.SendValue(thresholdVal, zoom, new Device.ValueResponseEvent((cmd3, val3, vo3) =>
                        {
                            DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => { m_logic.ValueWritten(thresholdVal, vo3); }), null);
                        }));
                    }));
                });
            }

            m_logic.SendValue(threshold, val, valResp);
        }

        /// <summary>
        /// Returns early while the pattern dropdown is empty. It builds the same 36-byte layout
        /// GetValues reads, and after Clear all it sends all zeros. Bytes 2 and 3 are always zero.
        /// </summary>
        private void SaveValuesRcpp()
        {
            if (m_view.GetItemCountForComboBox(PageElements.PatternItemsComboBox) == 0)
                return;

            byte[] arr = new byte[36];

            if (!m_clearAll)
            {
                if (m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox) != -1)
                {
                    arr[0] = (byte)m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox);
                }
                else
                {
                    // With nothing selected, the id of the first item is used instead.
                    arr[0] = (byte)m_view.GetIdOfSelectesComboBoxItem(PageElements.PatternItemsComboBox, 0);
                }

                int activeMask = 0;
                int bitMask = 1;
                for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
                {
                    if (m_view.GetCheckBoxChecked(PageElements.AMCheckBox, i))
                    {
                        activeMask |= bitMask;
                    }
                    bitMask <<= 1;
                }
                arr[1] = (byte)activeMask;

                // pos is advanced before each use, so zone 0 starts at byte 4 and zone i at 4 + 4
                // * i. Each coordinate is lowered by 1, so X1 = 41 is stored as 40. Zones left at
                // all 1 keep their zero bytes, which GetValues reads back as unset.
                int pos = 0;
                for (int i = 0; i < m_logic.SharedValues.ZoneCount; i++)
                {
                    pos += 4;
                    if ((m_privacyZonePos[i].X1 != 1) ||
                    (m_privacyZonePos[i].Y1 != 1) ||
                    (m_privacyZonePos[i].X2 != 1) ||
                    (m_privacyZonePos[i].Y2 != 1))
                    {

                        arr[pos] = (byte)(m_privacyZonePos[i].X1 - 1);
                        arr[pos + 1] = (byte)(m_privacyZonePos[i].Y1 - 1);
                        arr[pos + 2] = (byte)(m_privacyZonePos[i].X2 - 1);
                        arr[pos + 3] = (byte)(m_privacyZonePos[i].Y2 - 1);
                    }
                }
            }

            m_clearAll = false;
            // The flag is cleared before sending, so only this one save is forced empty; m_id is
            // appended to address this page's block.
            m_logic.SendValue("rcpp:0AB70C31n" + m_id.ToString(), arr);
        }

        #endregion

        #region GUI Input

        public void OnComboBoxPatternSelectedIndexChanged()
        {
            if (m_init == true)
                return;

            // Slot 0 makes SaveValuesBiCom send the pattern.
            m_changed[0] = true;
            m_logic.SetValueChanged();
        }

        public void OnCheckBoxAMCheckedChanged(int index)
        {
            if (m_init == true)
                return;

            // The index is the box's Tag, its area index plus one, so areas 0 to 3 mark flags 1
            // to 4. The BiCom save checks flags 1 to 4 for the area enables.
            m_changed[index] = true;

            SetPrivacyZoneColors();

            if (m_view.GridBox != null)
                m_view.GridBox.Refresh();

            m_logic.SetValueChanged();
        }

        public void OnGridBoxEditorAreaChanged()
        {
            if (m_init == true)
                return;

            // Slot 5 makes SaveValuesBiCom copy the grid's areas and send geometry.
            m_changed[5] = true;
            m_logic.SetValueChanged();
        }

        public void OnCheckBoxHideMasksCheckedChanged(bool isChecked)
        {
            if (m_init == true)
                return;

            // Written to the device at once, not through SaveValues. Byte 1 is 0 when the box is
            // checked and 1 when it is not, matching how SetValue reads this id.
            byte[] arr = new byte[2];

            if (isChecked)
            {
                arr[1] = 0;
            }
            else
            {
                arr[1] = 1;
            }

            m_logic.SharedValues.Device.WriteBiComValue("bicom:0006400001us", arr, 
                new Utility.ValueOptions(m_logic));
        }

        public void OnCheckBoxIVABehindMasksChanged(bool isChecked)
        {
            if (m_init == true)
                return;

            // Also written at once, with the same inverted byte as the hide-masks write.
            byte[] arr = new byte[2];

            if (isChecked)
            {
                arr[1] = 0;
            }
            else
            {
                arr[1] = 1;
            }

            m_logic.SharedValues.Device.WriteBiComValue("bicom:00060A4001us", arr, 
                new Utility.ValueOptions(m_logic));
        }

        public void OnComboBoxPrivacyMaskSelectedIndexChanged(int id)
        {
            if (m_init == true)
                return;

            // Converts the 1-based dropdown id to an index and loads that mask; nothing is marked
            // changed.
            m_lastSelectedPrivacyMask = id - 1;
            m_logic.LoadSelectedSettings(m_lastSelectedPrivacyMask);
        }

        public void OnCheckBoxPrivacyMaskEnabledCheckedChanged()
        {
            if (m_init == true)
                return;

            // Setting slot 5 as well makes the next BiCom save also send the selected mask's area.
            m_changed[1] = true;
            m_changed[5] = true;
            m_logic.SetValueChanged();
        }

        public void OncheckBoxZoomThresholdCheckedChanged()
        {
            if (m_init == true)
                return;

            // Read only by SaveValuesBiCom.
            m_checkBoxZoomThresholdChanged = true;
            m_logic.SetValueChanged();
        }

        public void OncheckBoxIVABehindMasksCheckedChanged()
        {
            if (m_init == true)
                return;

            m_checkBoxIVABehindMasks = true;
            m_logic.SetValueChanged();
        }

        public void OnClearAll()
        {
            // Has no m_init guard. Only SaveValuesRcpp reads and clears this flag, so on BiCom
            // firmware it stays set until Reset.
            m_clearAll = true;
            m_logic.SaveValues(true);
        }
        #endregion
    }
}
