/*
 * Shows and changes the application variant of the selected devices as the dynamic layout control
 * registered as "softvariantcontrol". LoadValues reads two values from every device, the list of
 * available variants and the current variant id, and AddValue collects each reply. Once loading
 * finishes, InitGUI offers only the variants reported by every device, as an "id=name" value map
 * on the "Variant" slave. Choosing a different variant shows a warning picked from the first
 * device's type and fire detection capability. Confirming writes the variant to every device and
 * then resets their hardware; declining restores the previous selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
// SOFTVARIANT CONTROL Tag="softvariantcontrol"
    // class: SoftVariantControl
    public class SoftVariantControl : DynControlManager<object>
    {
        // MEMBERS
        private ArrayList                                   m_devices               = new ArrayList();
        /// <summary>
        /// Receives each device's current variant id; a reply that can't be converted to UInt32
        /// marks it as multiple.
        /// </summary>
        private UInt32ValueContainer                        m_uivcSoftVariantId     = new UInt32ValueContainer();
        /// <summary>
        /// Every variant list received, from all devices together; one device may send more than
        /// one.
        /// </summary>
        private List<ConfSoftVariant>                       m_confSoftVariant       = new List<ConfSoftVariant>();

        /// <summary>
        /// Warning texts are translated once, when the control is constructed, through tr.
        /// </summary>
        private readonly string                             MsgWarning1             = tr("Changing the application variant requires a restart of the device to take effect." +
                                                                                         "\nDo you want to restart the device now?");

        private readonly string                             MsgWarning2             = tr("All configuration will be set to factory defaults except for the following settings:" +
                                                                                         "\n - passwords\n - IP address\n - subnet mask\n - automatic IP assignment\n" +
                                                                                         "The device restarts automatically.");

        private readonly string                             MsgWarningFireAviotec   = tr("Configuration changes that you make in Expert Mode differ from the parameters that have been tested " +
                                                                                         "and secured by Northwind Detection Ltd, and are not covered by VdS certification.\nThis means " +
                                                                                         "it is your responsibility to ensure the reliability of the fire detection and, if necessary, fire tests. " +
                                                                                         "Northwind Detection Ltd assumes no liability for the reliability of fire detection in case of " +
                                                                                         "configuration changes in Expert Mode.\n\nFor further information, " +
                                                                                         "see chapter " + '\u0022' + "Expert Mode" + '\u0022' + " in the operation manual.");

        private readonly string                             MsgWarningFireDEF       = tr("Configuration changes that you make in Expert Mode differ from the parameters that have been " +
                                                                                         "tested and secured by Contoso Fire Ltd, and are not covered by VdS certification.\nThis means " +
                                                                                         "it is your responsibility to ensure the reliability of the fire detection and, if necessary, fire tests. " +
                                                                                         "Contoso Fire Ltd assumes no liability for the reliability of fire detection in case of " +
                                                                                         "configuration changes in Expert Mode.\n\nFor further information, " +
                                                                                         "see chapter " + '\u0022' + "Expert Mode" + '\u0022' + " in the operation manual.");

        /// <summary>
        /// Shared by all instances and created on first use by GetClassInfo.
        /// </summary>
        static private ClassInfo                            m_classInfo             = null;
        /// <summary>
        /// Set just before saving a confirmed change so the value changes that follow do not reopen
        /// the dialog; only Reset clears it.
        /// </summary>
        private bool                                        m_lockOnValueChanged    = false;
        // SOFT VARIANT CONTROL
        // CONSTRUCTOR
        public SoftVariantControl()
        {
            m_control = new object();
        }
        // Event: ValueChanged
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (m_lockOnValueChanged)
                return;

            base.OnValueChanged(iDynControl);

            String strKey = GetKey(iDynControl);
            // Only changes to the "Variant" slave are checked: choosing the id the devices already
            // share just rebuilds the view without a prompt, and any other choice goes to the
            // confirmation dialog.
            if (strKey == "Variant")
            {
                String value = "";

                if (GetControlChangedValueByKey("Variant",ref value))
                {
                    if (!m_uivcSoftVariantId.MultipleValue)
                    {
                        if (m_uivcSoftVariantId.Value.ToString() == value)
                        {
                            ResetAndReload();
                            return;
                        }
                    }
                }

                CheckSave();
            }
        }

        public override ClassInfo ClassInfo
        {
            get { return SoftVariantControl.GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new SoftVariantControl();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new SoftVariantControl();
        }

        /// <summary>
        /// Creates the class info once; both the desktop and web factories point at
        /// CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("softvariantcontrol");
                m_classInfo.createControl = m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        // LOAD VALUES
        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return; // nessun device

            Reset();
            m_devices.Clear();

            // Used only to tell whether the selected devices differ in type, read through its
            // multiple-value flag.
            UInt32ValueContainer uinttype = new UInt32ValueContainer();
            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                m_devices.Add(device);
                uinttype.Value = (UInt32)device.Type;
            }

            // Two replies are expected per device, matching the two reads made for each device below.
            BeginLoad(2 * m_devices.Count);

            // Mixed device types lock the selector; no reads are sent, the value-received event is
            // raised directly, and EndLoad is not reached on this path.
            if (uinttype.MultipleValue)
            {
                GetSlave("Variant").LockControl(tr("Not all of the selected devices have equal type."));

                SendEventValueReceived(); // trick der SendEventValueReceived
                return;
            }else
                foreach (IDevice device in m_devices)
                {
                    // Lesen Methoden ohne WARN-Dialog!!!
                    device.ReadDeviceValue((OpCode)0x0BB60C30u, (ushort)0, GetValueOptions()); // ID1:  0BB60C30h
                    device.ReadDeviceValue((OpCode)0x0BB20830u, (ushort)0, GetValueOptions());   // ID2:  0BB20830h
                }

            EndLoad();
        }
        // SAVE VALUES
        public override void SaveValues()
        {
            // For each device, a pending change of "Variant" raises the request count and writes
            // the chosen id as a string; with no pending change nothing is written.
            BeginSave();

            string value = "";
            foreach (IDevice device in m_devices)
            {
                if (GetControlChangedValueByKey("Variant", ref value))
                {
                    m_requestCount++;

                    device.WriteDeviceValue((OpCode)0x0BB20831u, (ushort)0, value, GetValueOptions());	// ID: 0BB20831h
                }
            }

            EndSave();
        }
        // OnValuesSaved
        protected override void OnValuesSaved()
        {
            // After saving, every device is reset so the new variant takes effect, and the system
            // devices page, when that view exists, is asked to show its reset message.
            base.OnValuesSaved();

            foreach (IDevice device in m_devices)
            {
                device.ResetHardware();
            }
            IResourceView iResourceView = GlobalState.Instance.MainViewResource?.GetIResourceView(CM_Resource.SystemDevices);
            if (iResourceView != null)
            {
                iResourceView.SelectedPage?.ShowResetDevicesMessage(null);
            }
        }
        // RESET    
        public override void Reset()
        {
            // Clears the lock and the collected replies before the base reset, so the next load
            // starts empty.
            m_lockOnValueChanged = false;
            m_uivcSoftVariantId.Reset();
            m_confSoftVariant.Clear();
            base.Reset();
        }
        // ADD CONF VALUE
        public override void AddValue(string id, object val, ValueOptions vo)  // Wird von VSM Device aufgerufen fuer jeden einzelnen OpCode der oben bei LoadValues gelesen wird!
        {
                // Each recognised read reply counts once toward the expected total; ids not listed
                // here are neither stored nor counted.
                switch(id)
                {
                    case "rcpp:0BB60C30n0":
                        // id1-Struct can have multiple instances on one device!
                        {
                        m_confSoftVariant.Add(new ConfSoftVariant((byte[])val));
                        ReceivedCount++;
                        break;
                        }
                    case "rcpp:0BB20830n0":
                        // id2-Struct are two instances max on one device, normally one is writeable and one is read only 
                        {
                            try
                            {
                                m_uivcSoftVariantId.Value = Convert.ToUInt32(val);
                            }
                            catch
                            {
                                // A value that can't be converted marks the current id as
                                // multiple, so InitGUI sets the selector to multiple instead of a
                                // value.
                                m_uivcSoftVariantId.MultipleValue = true; 
                            }
                            ReceivedCount++;
                            break;
                        }
                    default:
                        {
                        break;
                        }
                }

            CheckReceiveStatus();

            // After a save, once every request has been saved without a read or write error, the
            // parent control shows the device reset message.
            if (RequestCount > 0 && m_savedCount == RequestCount && !ReadWriteError)
            {
                Info.IDynParentControl.ShowResetDevicesMessage();
            }
        }
        // VALUES LOADED
        protected override void OnValuesLoaded()
        {
            InitGUI();
        }
        // INIT 
        private void InitGUI()
        {
            // A frozen control keeps its current display.
            if (State == ControlState.Freeze)
                return;

            // Counts how often each variant id appears across all received lists.
            Dictionary<Int32, Int32> dict = new Dictionary<int, int>();

            foreach (ConfSoftVariant confStruc2 in m_confSoftVariant)
            {
                foreach (StringWithTag swt in confStruc2.IdAndName)
                {
                    int nrOfOccurrences = 0;
                    if (dict.TryGetValue(swt.ID, out nrOfOccurrences))
                    {
                        dict[swt.ID] = ++nrOfOccurrences;
                    }
                    else
                    {
                        nrOfOccurrences = 1;
                        dict.Add(swt.ID, nrOfOccurrences);
                    }
                }
            }

            // create mapping between the ids (which are the returned integer values)
            // and their name, e.g.: "1048578=AVF007HDAavassadadasd"
            string mapping = "";
            int nrValues = 0;
            // Keeps the ids whose count equals the device count; e.g. with two devices listing
            // {1,2,3} and {1,2} the counts are 1:2, 2:2, 3:1, giving "1=name1|2=name2"; an id
            // listed twice by one device also counts twice.
            foreach (KeyValuePair<Int32, Int32> kvp in dict)
            {
                // do not list values which had less ids available
                if (kvp.Value == m_devices.Count)
                {
                    if(mapping.Length > 0)
                    {
                        mapping += "|";
                    }
                    mapping += String.Format("{0}={1}", kvp.Key, GetVariantName(kvp.Key));
                    nrValues++;
                }
            }

            // The selector is shown only when at least two shared variants exist; with one or none
            // it is hidden.
            if(nrValues > 1)
            {
                // set the mapping to the slave
                GetSlave("Variant").SetAttribute("valuemap", mapping);

                if (!m_uivcSoftVariantId.MultipleValue)
                    AddControlValueByKey("Variant", m_uivcSoftVariantId.Value.ToString());
                else
                    GetSlave("Variant").MultipleValue = true;
            }
            else
            {
                GetSlave("Variant").Visible = false;
            }
        }
        // GET APP NAME
        private string GetVariantName(int id)
        {
            // Returns the name from the first list that contains the id, or an empty string when
            // none does.
            foreach (ConfSoftVariant confStruc2 in m_confSoftVariant)
            {
                foreach (StringWithTag swt in confStruc2.IdAndName)
                {
                    if (swt.ID == id)
                    {
                        return swt.Text;
                    }
                }
            }
            return "";
        }
        // CHECK SAVE
        private void CheckSave()
        {
            // Only the first target device is consulted to choose the warning text.
            if(Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                return;
            }

            IDevice dev = Info.IDynParentControl.IResourceView.Targets.Devices.First();
            string message;
            switch(dev.Type)
            {
                case DeviceType.BASICuO32:
                case DeviceType.BASICuO64:
                case DeviceType.DIBOS_Rail:
                    message = MsgWarning1;
                    break;
                default:
                    message = MsgWarning2;
                    break;
            }


            ConfDeviceCapabilities caps;
            if (dev.Capabilities.TryGetRcpp(out caps) && caps.FireDetection == ConfDeviceCapabilities.FireDetectionEn.StandardMode)
            {
                int variant = (int)dev.GetVariantIdOrSubmodelType();
                // The top byte of the variant id selects the fire detection warning: e.g.
                // 0x01000005 >> 24 gives 1 and adds the second text, 0 and 2 add the first, and
                // any other value keeps the base message.
                int variantVdsCertType = (variant >> 24) & 0xFF;
                switch (variantVdsCertType)
                {
                    case 0x0:
                    case 0x2:
                        message = MsgWarningFireAviotec + "\n\n" + MsgWarning2;
                        break;
                    case 0x1:
                        message = MsgWarningFireDEF + "\n\n" + MsgWarning2;
                        break;
                }
            }

            DialogResult result = TopMostMessageBox.Show(message,
                            tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            // Yes locks value-change handling and saves; any other answer restores the selector
            // through ResetAndReload.
            if (result == DialogResult.Yes)
            {
                m_lockOnValueChanged = true;
                SaveValues();
                return;
            }
            ResetAndReload();
        }
        /// <summary>
        /// Resets the slave and rebuilds the value map and current value from the data already
        /// loaded, without new reads.
        /// </summary>
        private void ResetAndReload()
        {
            GetSlave("Variant").Reset();
            InitGUI();
        }

        // TRANSLATE
        private static string tr(string text)
        {
            // Looks the text up under the "SoftVariantControl" translation context.
            return Translator.Translate("SoftVariantControl", text );
        }

        /// <summary>
        /// Parses one variant list: the count comes from byte 0 alone, entries start at offset 4,
        /// and each is a 4-byte id followed by a 60-byte name; e.g. a count of 2 needs 4 + 2 × 64 =
        /// 132 bytes, and a shorter array keeps only the entries that fit.
        /// </summary>
        public class ConfSoftVariant
        {
            public Int32 NumberOfIDs;
            public List<StringWithTag> IdAndName = new List<StringWithTag>();
            public ConfSoftVariant(Byte[] arr)
            {
                if (arr == null) return;
                if (arr.Length < 1) return;

                // Keeps the declared count even when fewer entries fit in the array.
                NumberOfIDs = arr[0];

                int offset = 4;
                for (int i = 0; i < NumberOfIDs; i++)
                {
                    if (arr.Length < offset + 4) return;
                    int iID = ConvertArray.ToInt32(arr, offset);
                    offset += 4;

                    if (arr.Length < offset + 60) return;
                    string sName = ConvertArray.ToString(arr, offset, 60);
                    offset += 60;

                    IdAndName.Add(new StringWithTag(sName, iID));
                }
            }
        }
    }
}
