/*
 * Shows SD card slot, insertion and lifespan status across the devices targeted by the parent
 * resource view, and writes the lifespan check setting and its alarm threshold back to them.
 * LoadValues starts a first round of forwarder reads per device, and ValueForwarderDoneRead counts
 * the answers; once all are in, it runs Step1, which parses slot count, storage list and system
 * load into a per-device ValueCollection and counts devices per slot position. If any device has
 * an inserted card, LoadValuesS2 starts a second round whose completion runs Step2 to read card
 * lifespan data. Both paths end in InitGUI, which fills the slave controls and info lines.
 * m_loadValuesStage tells the shared callback which step to run, and clicks on info lines open a
 * per-device overview dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using StorageManagement = Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
    /// <summary>
    /// Dynamic control manager with no visual control of its own; all display goes through slave
    /// controls looked up by the keys in CIDs.
    /// </summary>
    public class CmSDCardStatus : DynControlManager<object>
    {
        /// <summary>
        /// Created once on first request and shared by every instance of this class.
        /// </summary>
        private static ClassInfo m_classInfo;

        private List<IDevice> m_devices;
        /// <summary>
        /// One ValueCollection per device, rebuilt by LoadValues and read by every later step, by
        /// SaveValues and by the dialogs.
        /// </summary>
        private readonly DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// 1 while the first read round is pending, 2 for the second; ValueForwarderDoneRead uses
        /// it to pick Step1 or Step2.
        /// </summary>
        private int m_loadValuesStage;
        /// <summary>
        /// Set by any callback that reports a receive error and cleared only at the start of
        /// LoadValues.
        /// </summary>
        private bool m_receiveError;
        private BoolValueContainer[] m_sd;
        private readonly string sdNotFoundInAllDevices = tr("SD card not found in all devices. Click here for more details.");

        /// <summary>
        /// Index 0 counts devices for slot 1 and index 1 for slot 2; this one counts devices that
        /// report the slot in any state, inserted or not.
        /// </summary>
        private int[] m_storageSlotsCount = new int[2];
        private int[] m_usedStorageSlotsCount = new int[2];
        private int[] m_emptyStorageSlotsCount = new int[2];

        /// <summary>
        /// Overwritten by each device that reports a slot count, so it holds the value of the last
        /// such device; CheckVisibleControls loops over it.
        /// </summary>
        private uint m_maxCards;
        /// <summary>
        /// Slot types of the last device whose storage list was parsed, in the order of its
        /// dictionary values; CheckVisibleControls reads them by card index.
        /// </summary>
        private StorageManagement.StorageList.StorageDescriptor.StorageType[] m_storageType;

        public CmSDCardStatus()
        {
            // Placeholder object, since this manager drives slave controls rather than a control
            // of its own.
            m_control = new Object();
        }

        #region DynControlManager

        /// <summary>
        /// Clicks on info lines only open a dialog and are kept from marking the manager as
        /// changed; any other key, including the lifespan check, counts as an edit.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            var valueChanged = true;

            var key = this.GetKey(iDynControl);

            switch (key)
            {
                case CIDs.LifespanCheck:                    
                    this.CheckVisibleControls();
                    break;
                case CIDs.InfoLine:
                    valueChanged = false;
                    this.ShowInfoDialog(0);
                    break;
                // Matches the keys SetInfoLineContent builds for slot 1 and slot 2 by appending
                // the slot number.
                case CIDs.InfoLine + "1":
                    valueChanged = false;
                    this.ShowInfoDialog(1);
                    break;
                case CIDs.InfoLine + "2":
                    valueChanged = false;
                    this.ShowInfoDialog(2);
                    break;
            }

            if (valueChanged)
            {
                IsValueChanged = true;
            }
        }

        #endregion

        #region ICmSDCardStatus

        public override ClassInfo ClassInfo => GetClassInfo();

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmSDCardStatus();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmSDCardStatus();
        }

        /// <summary>
        /// Lazily builds the class description; both the desktop and the web factory create the
        /// same manager.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmsdcardstatus");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }

            return m_classInfo;
        }

        /// <summary>
        /// With no target devices, it returns before Reset, so earlier values and state are left as
        /// they were.
        /// </summary>
        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            Reset();
            m_deviceValueCollection.Clear();
            m_sd = null;
            m_loadValuesStage = 1;
            m_receiveError = false;

            // Snapshot of the targets; every later step, the save and the dialogs iterate this
            // same list.
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            var forwarderValues = new List<ForwarderValue>();           

            BeginLoad(1);

            forwarderValues.Add(new ForwarderValue((OpCode)164891696u, 0));

            // The two extra values are requested only when the minimal firmware version over all
            // devices is at least 1632; below that only the first value is read.
            if (RcppUtil.GetMinimalFirmwareVersion(m_devices) >= 1632)
            {
                forwarderValues.Add(new ForwarderValue((OpCode)212994096u, 0));
                forwarderValues.Add(new ForwarderValue((OpCode)213191728u, 0));                
            }

            // The device's ValueCollection is created before its task starts so that the callback
            // and Step1 can find it.
            foreach (IDevice i in m_devices)
            {      
                m_deviceValueCollection.CreateAddValueCollection(i);

                new ValueForwarderLoadTask(this, i, forwarderValues, ValueForwarderDoneRead);
            }

            EndLoad();
        }

        /// <summary>
        /// Second read round for devices that have slots, a parsed storage list and at least one
        /// inserted card. The third value is requested starting at the lowest used slot with a
        /// count equal to the number of used slots: used slots [1, 2] give start 1 and count 2, and
        /// [2] gives start 2 and count 1.
        /// </summary>
        public void LoadValuesS2()
        {
            m_loadValuesStage = 2;            

            BeginLoad(1);

            foreach (IDevice i in m_devices)
            {
                var svc = m_deviceValueCollection.GetValueCollection(i);

                if (svc.NbrOfSDCardSlots == 0 || svc.StorageType.Count == 0)
                {
                    continue;
                }

                var usedSlots = svc.UsedStorageSlots;

                if (usedSlots.Count == 0)
                {
                    continue;
                }

                var forwarderValues = new List<ForwarderValue>
                {
                    new ForwarderValue((OpCode)211550256u, 0),
                    new ForwarderValue((OpCode)210174256u, 0),
                    new ForwarderValue((OpCode)207227952u, usedSlots.FirstOrDefault(), (ushort) usedSlots.Count)
                };

                new ValueForwarderLoadTask(this, i, forwarderValues, ValueForwarderDoneRead);
            }

            EndLoad();
        }

        /// <summary>
        /// Writes only to devices with at least one inserted card, and each write raises
        /// m_requestCount by one. The same two values go to every such device.
        /// </summary>
        public override void SaveValues()
        {
            this.BeginSave();

            var checkChanged = GetSlave(CIDs.LifespanCheck).IsValueChanged;
            var checkState = GuardedConvert.ToBoolean(GetSlave(CIDs.LifespanCheck).ValueString);

            // A threshold edit is not written while the lifespan check is switched off.
            var thresholdChanged = GetSlave(CIDs.LifespanAlarm).IsValueChanged && checkState;
             
            var threshold = GuardedConvert.ToByte(GetSlave(CIDs.LifespanAlarm).ValueString);

            foreach (IDevice i in m_devices)
            {
                var svc = m_deviceValueCollection.GetValueCollection(i);

                if (svc.UsedStorageSlots.Count == 0)
                {
                    continue;
                }

                if (checkChanged)
                {
                    m_requestCount++;
                    i.WriteDeviceValue((OpCode)211550257u, 0, checkState, GetValueOptions(null));
                }

                if (thresholdChanged)
                {
                    m_requestCount++;
                    i.WriteDeviceValue((OpCode)210174257u, 0, threshold, GetValueOptions(null));
                }
            }

            EndSave();
        }

        #endregion

        #region Private methods

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("CmSDCardStatus", text);
        }

        /// <summary>
        /// Shared completion callback for both read rounds; answers arriving while the control is
        /// frozen are dropped without being counted.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            AddErrorMessages(args);

            foreach (KeyValuePair<ushort, ForwarderValue> kwp in args.Values)
            {
                if (kwp.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    m_receiveError = true;
                }
            }

            // One count per callback, however many values it carries.
            ReceivedCount++;

            // The results are evaluated only once every forwarder request of the current stage has
            // answered. Earlier callbacks only gather error messages and receive errors.
            if (ReceivedCount == RequestCount)
            {
                var error = m_receiveError;

                foreach (IDevice i in m_devices)
                {
                    if (error == true)
                    {
                        break;
                    }

                    // Errors of earlier callbacks are already in m_receiveError; the values of
                    // the callback that completed the count are checked here. The outer device
                    // loop repeats that same check and can stop at most one pass early.
                    foreach (KeyValuePair<ushort, ForwarderValue> kwp in args.Values)
                    {
                        if (kwp.Value.RcpPlusValueStatus.ReceiveError > 0)
                        {
                            ReadWriteError = true;
                            error          = true;
                        }
                    }
                }

                // On a receive error the group shows an error message and neither Step1 nor Step2
                // runs, so InitGUI is not reached for this load.
                if (error)
                {
                    ReadWriteError = true;
                    SetErrorMessageInGroup(ParentControl);
                    return;
                }

                if (m_loadValuesStage == 1)
                {
                    Step1();
                }
                else if (m_loadValuesStage == 2)
                {
                    Step2();
                }
            }
        }

        /// <summary>
        /// Parses the first round for every device, then counts slot positions across devices and
        /// either finishes the GUI or starts the second round.
        /// </summary>
        private void Step1()
        {            
            foreach (IDevice i in m_devices)
            {
                var dvc = m_deviceValueCollection.GetValueCollection(i);
                RcpPlusValue v    = null;

                v = i.GetDeviceValue(3250);
                
                if (v != null)
                {
                    // Stored per device and also in m_maxCards.
                    var nbrOfSlots = v.GetUInt32(0);

                    dvc.NbrOfSDCardSlots = (int) nbrOfSlots;
                    m_maxCards = nbrOfSlots;
                }

                v = i.GetDeviceValue(2516);

                if (v != null)
                {
                    byte[] stdl = v.GetByteArray(0);

                    if(stdl != null)
                    {
                        // start at index: 3, count: 4, step: 4
                        var slot = 1;
                        // Only SD kinds are kept, and they are numbered from 1 in the order found,
                        // so a non-SD entry between them takes no slot number. Type bytes SD,
                        // another kind and SECOND_SD_NOT_INSERTED at indexes 3, 7 and 11 give {1:
                        // SD, 2: SECOND_SD_NOT_INSERTED}.
                        for (var j = 3; j < stdl.Length; j += 4)
                        {
                            switch ((StorageManagement.StorageList.StorageDescriptor.StorageType)stdl[j])
                            {
                                case StorageManagement.StorageList.StorageDescriptor.StorageType.SD:
                                case StorageManagement.StorageList.StorageDescriptor.StorageType.SD_NOT_INSERTED:
                                case StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD:
                                case StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD_NOT_INSERTED:
                                    // Checking the key first keeps Add from throwing on a slot
                                    // number that is already present.
                                    if (dvc.StorageType.ContainsKey(slot))
                                    {
                                        dvc.StorageType[slot] = (StorageManagement.StorageList.StorageDescriptor.StorageType) stdl[j];
                                    }
                                    else
                                    {
                                        dvc.StorageType.Add(slot, (StorageManagement.StorageList.StorageDescriptor.StorageType)stdl[j]);
                                    }

                                    slot++;
                                    break;                                
                            }
                        }

                        m_storageType = dvc.StorageType.Values.ToArray();
                    }
                }
                
                v = i.GetDeviceValue(3253);

                if (v != null)
                {
                    var ct99 = v.GetByteArray(0);
                    
                    if (ct99 != null)
                    {
                        // Kept for GetLifeSpanValues, which takes each card's recording media
                        // state from its recorders.
                        dvc.ConfSystemLoad = new ConfSystemLoad(ct99);
                    }
                }                
            }

            // Fresh arrays on every Step1, so repeated loads do not add to earlier counts.
            m_storageSlotsCount       = new int[2];
            m_usedStorageSlotsCount   = new int[2];
            m_emptyStorageSlotsCount  = new int[2];

            // Only slot numbers 1 and 2 are counted. For example, with three devices that all have
            // slot 1, two of them with a card inserted, the storage count is 3, the used count 2
            // and the empty count 1 at index 0.
            foreach (IDevice i in m_devices)
            {
                var vc = m_deviceValueCollection.GetValueCollection(i);
                var storageSlots = vc.StorageSlots;

                if (storageSlots.Contains(1))
                {
                    m_storageSlotsCount[0]++;
                }

                if (storageSlots.Contains(2))
                {
                    m_storageSlotsCount[1]++;
                }

                var usedStorageSlots = vc.UsedStorageSlots;
                if (usedStorageSlots.Contains(1))
                {
                    m_usedStorageSlotsCount[0]++;
                }

                if (usedStorageSlots.Contains(2))
                {
                    m_usedStorageSlotsCount[1]++;
                }

                var emptyStorageSlots = vc.EmptyStorageSlots;
                if (emptyStorageSlots.Contains(1))
                {
                    m_emptyStorageSlotsCount[0]++;
                }

                if (emptyStorageSlots.Contains(2))
                {
                    m_emptyStorageSlotsCount[1]++;
                }
            }

            // If no device has a card inserted, the second round is skipped and the GUI is built
            // from the first round alone.
            if (m_deviceValueCollection.UsedStorageSlotsCount == 0)
            {
                InitGUI();
                return;
            }

            LoadValuesS2();
        }

        /// <summary>
        /// Parses the lifespan data of the second round into each device's ValueCollection, then
        /// builds the GUI.
        /// </summary>
        private void Step2()
        {
            foreach (IDevice i in m_devices)
            {
                var svc = m_deviceValueCollection.GetValueCollection(i);

                if (svc.NbrOfSDCardSlots == 0 || svc.StorageType.Count == 0)
                {
                    continue;
                }

                RcpPlusValue v = null;
                v = i.GetDeviceValue(3162);

                // One entry per slot. If the value is missing, the entries stay null and InitGUI
                // and the dialog skip them.
                svc.LifeSpan = new ConfSDCardLifeSpanStatus[svc.NbrOfSDCardSlots];

                if (v != null)
                {
                    for (ushort k = 0; k < svc.LifeSpan.Length; k++)
                    {
                        // Card k is read from element k + 1 of the value.
                        svc.LifeSpan[k] = new ConfSDCardLifeSpanStatus(v.GetByteArray((ushort)(k + 1)));
                    }
                }

                v = i.GetDeviceValue(3228);

                if (v != null)
                {
                    svc.SDCardLifeSpanEnable = v.GetBool(0);
                }

                v = i.GetDeviceValue(3207);

                if (v != null)
                {
                    svc.SDCardLifeSpanAlarmThreshold = v.GetByte(0);
                }
            }

            InitGUI();
        }

        /// <summary>
        /// For each slot position, picks one of four cases from the counts: every device has the
        /// slot and every one is empty; some devices lack the slot while some have it empty; a
        /// single device with a card; or, with every device having the slot, a mix of inserted and
        /// empty cards. If none of these match, for example when every device has a card in that
        /// slot, the card controls stay visible without an info line. Then it fills the lifespan
        /// and per-card slaves.
        /// </summary>
        private void InitGUI()
        {
            SuspendLayout();
            var cardInserted = new bool[2];
            var sd = 1;
            foreach (var nbroSlots in m_storageSlotsCount)
            {                
                // The slot group SD1 or SD2 is shown when at least one device has that slot.
                GetSlave($"SD{sd}").Visible = nbroSlots > 0;

                // With three devices that all report slot 1 as empty, the empty count 3 and the
                // storage count 3 both equal the device count, so this first case is chosen.
                if (m_emptyStorageSlotsCount[sd - 1] == m_deviceValueCollection.Count && m_storageSlotsCount[sd - 1] == m_deviceValueCollection.Count)
                {
                    // all devices contain card slot and all of them have empty card slots
                    HideSDCardGroupControls(sd);
                    SetInfoLineContent(sd, tr("SD Card not found"), "information");
                }
                else if (m_emptyStorageSlotsCount[sd - 1] > 0 && m_storageSlotsCount[sd - 1] != m_deviceValueCollection.Count)
                {
                    // not all devices have card slot - some of the devices have card slot and some of them have not
                    HideSDCardGroupControls(sd);
                    var info = "";

                    if (sd == 1)
                    {
                        info = tr("Not all devices have SD card slot. Click here for more details.");
                    }
                    else
                    {
                        info = tr("Not all devices have second SD card slot. Click here for more details.");
                    }

                    SetInfoLineContent(sd, info, "exclamation", true);
                }
                else if (m_usedStorageSlotsCount[sd - 1] == 1 && m_deviceValueCollection.Count == 1)
                {
                    // single device with card inserted
                    cardInserted[sd - 1] = true;
                }
                else if (m_usedStorageSlotsCount[sd - 1] >= 1 && m_emptyStorageSlotsCount[sd - 1] > 0)
                {                    
                    // sum of 'usedCardSlots' and 'emptyCardSlots' is lower then 'totalCardSlots'
                    // some of the processors do not contain 'usedCardSlots' or 'emptyCardSlots'

                    HideSDCardGroupControls(sd);
                    SetInfoLineContent(sd, sdNotFoundInAllDevices, "exclamation", true);
                }
                            
                sd++;
            }

            // With no card inserted anywhere, the lifespan rows are hidden and loading ends here.
            if (m_deviceValueCollection.UsedStorageSlotsCount == 0)
            {                
                SetControlRowVisible(GetSlave(CIDs.LifespanCheck), false);
                SetControlRowVisible(GetSlave(CIDs.LifespanAlarm), false);

                ResumeLayout();
                SendEventValueReceived();
                return;
            }

            var v = GetSlave(CIDs.LifespanCheck);            
            var sd2 = GetSlave(CIDs.LifespanAlarm);            

            // Counts devices with at least one inserted card. Each of them adds exactly one value
            // to both lifespan slaves below, so RequestCount matches the number of AddValue calls.
            var reqCount = 0;
            foreach (var dvc in m_deviceValueCollection.Values)
            {
                if (dvc.UsedStorageSlots.Count > 0)
                {
                    reqCount++;
                }
            }

            v.Reset();
            v.RequestCount = reqCount;

            sd2.Reset();
            sd2.RequestCount = reqCount;

            // When some devices have no card, the summary info line with id 0 warns and can be
            // clicked to open the summary dialog.
            if (reqCount != m_deviceValueCollection.Values.Count)
            {
                SetInfoLineContent(0, sdNotFoundInAllDevices, "exclamation", true);
            }

            foreach (var dvc in m_deviceValueCollection.Values)
            {
                if (dvc.UsedStorageSlots.Count == 0)
                {
                    continue;
                }

                v.AddValue("", dvc.SDCardLifeSpanEnable.ToString());
                sd2.AddValue("", dvc.SDCardLifeSpanAlarmThreshold.ToString());

                // status card 1-2                
                if (dvc.LifeSpan == null)
                {
                    continue;
                }

                // Card index j is shown in the slaves whose keys end in j + 1.
                for (var j = 0; j < dvc.LifeSpan.Length; j++)
                {
                    if (dvc.LifeSpan[j] == null)
                    {
                        continue;
                    }

                    GetLifeSpanValues(j, dvc.LifeSpan[j], dvc, out var manufacturer, out var product, out var size, out var state, out var lifespan);

                    GetSlave(string.Format("{0}{1}", CIDs.Manufacturer, j + 1)).AddValue("", manufacturer);
                    GetSlave(string.Format("{0}{1}", CIDs.Product, j + 1)).AddValue("", product);
                    GetSlave(string.Format("{0}{1}", CIDs.Size, j + 1)).AddValue("", size);
                    GetSlave(string.Format("{0}{1}", CIDs.State, j + 1)).AddValue("", state);
                    GetSlave(string.Format("{0}{1}", CIDs.Lifespan, j + 1)).AddValue("", lifespan);
                }
            }

            CheckVisibleControls();

            ResumeLayout();
            SendEventValueReceived();
        }

        /// <summary>
        /// The alarm row and the per-card lifespan rows need the check to be on with one common
        /// value across devices. Both lifespan rows are hidden if any device is on the CPP13
        /// platform, or on CPP14, CPP7 or CPP71 with a software version below 2144.
        /// </summary>
        private void CheckVisibleControls()
        {
            var lifespanCheckActivated = true;

            if (GetSlave(CIDs.LifespanCheck).MultipleValue || !GuardedConvert.ToBoolean(GetSlave(CIDs.LifespanCheck).ValueString))
            {
                lifespanCheckActivated = false;
            }

            // lifecheck not supported on devices: Imager CPP-13, Starlight, Flexidome, Dinion (SD cards are not supported on them)
            // minimal SW version on devices: Grandstream with CPP7.0 - CPP7.2 does not support lifespan check
            // both widgets are not visible on devices with different firmware
            var v = true;

            foreach (var dev in m_devices)
            {
                // Once a device hides the widgets, the remaining devices are not checked.
                if (v == false)
                {
                    break;
                }

                switch (dev.TypeInfo.Platform)
                {
                    case DTPlatform.CPP13:
                        v = false;
                        break;
                    // CPP14
                    case DTPlatform.CPP14:
                    // CPP7
                    case DTPlatform.CPP7:
                    case DTPlatform.CPP71:
                        // Starlight (5.05)
                        // Dinion (5.60)
                        // Flexidome (6.30)
                        // Grandstream (3350)
                        if (dev.SWVersionInt < 2144)
                        {
                            v = false;
                        }

                        break;
                }
            }

            SetControlVisibleByKey(new[] { CIDs.LifespanCheck }, v);
            SetControlVisibleByKey(new[] { CIDs.LifespanAlarm }, lifespanCheckActivated && v);

            // these controls are hidden if SD card is not inserted
            for (ushort i = 0; i < m_maxCards; i++)
            {
                // Starts from the platform result; for cards 0 and 1 it instead reflects whether
                // the card in the last parsed storage list is inserted.
                var visible = v;
                
                if (m_storageType != null && m_storageType.Length > i)
                {
                    switch (i)
                    {
                        case 0:
                            visible = m_storageType[i] != StorageManagement.StorageList.StorageDescriptor.StorageType.SD_NOT_INSERTED;
                            break;
                        case 1:
                            visible = m_storageType[i] != StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD_NOT_INSERTED;
                            break;
                    }
                }

                // The state row depends only on the firmware threshold, not on whether a card is
                // inserted.
                SetControlVisibleByKey(new[] {CIDs.State + (i + 1)}, RcppUtil.GetMinimalFirmwareVersion(m_devices) >= 1632);

                SetControlVisibleByKey(new[] { CIDs.Lifespan + (i + 1) }, lifespanCheckActivated && visible);
            }
        }
         
        /// <summary>
        /// Builds a modal overview dialog with one row per device and disposes it after it closes;
        /// values of sdi other than 0, 1 and 2 give only the three base columns.
        /// </summary>
        private void ShowInfoDialog(int sdi)
        {
            // sdi values:
            // 0 - summary dialog            
            // 1 - device / SD card 1 details
            // 2 - device / SD card 2 details
            var dialog = new TreeViewDialog(false)
            {
                Width = 1000,
                Text = tr("Device overview")
            };

            dialog.TreeListView.AddColumnHead("Device name", 30, false, true);
            dialog.TreeListView.AddColumnHead("URL", 20, false, false);
            dialog.TreeListView.AddColumnHead("SD card", 12, false, false);
            
            switch (sdi)
            {
                case 0:
                    CreateSDInfoDialogContent(dialog);
                    break;
                case 1:
                case 2:
                    CreateSDInfoStatusDialogContent(sdi, dialog);
                    break;
            }

            dialog.ShowDialog();
            dialog.Dispose();
        }

        /// <summary>
        /// Devices without an inserted card get only the name, URL and "No" cells. The alarm cell
        /// is left empty when the lifespan check is off on that device.
        /// </summary>
        private void CreateSDInfoDialogContent(TreeViewDialog treeViewDialog)
        {            
            treeViewDialog.TreeListView.AddColumnHead("Lifespan check", 15, false, false);
            treeViewDialog.TreeListView.AddColumnHead("Lifespan alarm", 15, false, false);

            foreach (var dev in m_devices)
            {
                var vc = m_deviceValueCollection.GetValueCollection(dev);
                var node = new DBTreeListViewNode(dev.Name);
                node.AddCell(dev.URL.URL);

                if (vc.UsedStorageSlots.Count == 0)
                {
                    node.AddCell(tr("No"));
                }
                else
                {
                    node.AddCell(tr("Yes"));
                    node.AddCell(vc.SDCardLifeSpanEnable ? tr("Yes") : tr("No"));
                    node.AddCell(vc.SDCardLifeSpanEnable ? vc.SDCardLifeSpanAlarmThreshold + "%" : "");
                }

                treeViewDialog.TreeListView.AddNode(null, node);
            }
        }

        /// <summary>
        /// sdi is the slot number 1 or 2 and selects LifeSpan entry sdi - 1. A device whose card
        /// entry is missing still gets a row ending at the "Yes" cell.
        /// </summary>
        private void CreateSDInfoStatusDialogContent(int sdi, TreeViewDialog treeViewDialog)
        {
            treeViewDialog.Text = treeViewDialog.Text + " - " + string.Format(tr("SD Card {0}"), sdi);
            
            treeViewDialog.TreeListView.AddColumnHead("Manufacturer", 15, false, false);
            treeViewDialog.TreeListView.AddColumnHead("Product", 15, false, false);
            treeViewDialog.TreeListView.AddColumnHead("Size", 10, false, false);
            treeViewDialog.TreeListView.AddColumnHead("State", 10, false, false);
            treeViewDialog.TreeListView.AddColumnHead("Lifespan", 17, false, false);

            foreach (var dev in m_devices)
            {
                var vc = m_deviceValueCollection.GetValueCollection(dev);
                var node = new DBTreeListViewNode(dev.Name);
                node.AddCell(dev.URL.URL);

                if (vc.UsedStorageSlots.Contains(sdi) == false)
                {
                    node.AddCell(tr("No"));
                }
                else
                {
                    node.AddCell(tr("Yes"));

                    var valueStatus = vc.LifeSpan;

                    if (valueStatus != null && valueStatus.Length >= sdi)
                    {
                        if (valueStatus[sdi - 1] != null)
                        {                            
                            GetLifeSpanValues(sdi - 1, valueStatus[sdi - 1], vc, out var manufacturer, out var product, out var size, out var state, out var lifespan);

                            node.AddCell(manufacturer);
                            node.AddCell(product);
                            node.AddCell(size);
                            node.AddCell(state);
                            node.AddCell(lifespan);
                        }
                    }
                }

                treeViewDialog.TreeListView.AddNode(null, node);
            }
        }

        /// <summary>
        /// The slot number is appended to each key, so sdi 2 hides Manufacturer2, Product2, Size2,
        /// State2 and Lifespan2.
        /// </summary>
        private void HideSDCardGroupControls(int sdi)
        {
            // hide labels for recording card
            SetControlVisibleByKey(new[]
            {
                CIDs.Manufacturer + sdi,
                CIDs.Product + sdi,
                CIDs.Size + sdi,
                CIDs.State + sdi,
                CIDs.Lifespan + sdi
            }, false);
        }

        /// <summary>
        /// Id 0 addresses the summary line and ids 1 and 2 the per-slot lines. Clickable lines also
        /// get a different text colour and a hand cursor, set only when the text is not empty.
        /// </summary>
        private void SetInfoLineContent(int id, string text, string icon, bool sendeventonclick = false)
        {
            IDynControl ctrl = null;

            if (id == 0)
            {
                ctrl = GetSlave(CIDs.InfoLine);
            }
            else
            {
                ctrl = GetSlave(CIDs.InfoLine + id);
            }            

            ctrl.SetAttribute("icon", icon);
            ctrl.Visible         = true;
            ctrl.ValueString     = text;
            ctrl.SetAttribute("sendeventonclick", sendeventonclick.ToString());

            if (!string.IsNullOrEmpty(text))
            {
                ctrl.SetAttribute("textforecolor", sendeventonclick ? "FF0000FF" : "FF000000");
                ctrl.SetAttribute("cursor", sendeventonclick ? "hand" : "default");
            }
        }

        /// <summary>
        /// Fills the display strings for one card. Manufacturer, product and state default to
        /// "Unknown", while size is always the card size followed by " MB". The state comes from
        /// the recorder with the same card index, and codes 1 to 10 are mapped to text while other
        /// codes keep "Unknown". The lifespan shows the percentage when it is zero or more, for
        /// example 37 gives "37 %"; a negative value keeps "Not supported by SD Card".
        /// </summary>
        private void GetLifeSpanValues(int cardIndex, ConfSDCardLifeSpanStatus lifeSpanStatus, ValueCollection vc, out string manufacturer, out string product, out string size, out string state, out string lifespan)
        {            
            manufacturer          = product = size = state = tr("Unknown");
            lifespan              = tr("Not supported by SD Card");

            if (!string.IsNullOrEmpty(lifeSpanStatus.ManfName))
            {
                manufacturer = lifeSpanStatus.ManfName;
            }

            if (!string.IsNullOrEmpty(lifeSpanStatus.ProdString))
            { 
                product = lifeSpanStatus.ProdString;
            }

            size = lifeSpanStatus.Size + " MB";

            if (vc.ConfSystemLoad != null && vc.ConfSystemLoad.Recorders != null && vc.ConfSystemLoad.Recorders.TryGetValue(cardIndex, out var recorder))
            {
                switch (recorder.RecordingMediaStatus)
                {
                    case 1: state = tr("No card"); break;
                    case 2: state = tr("Device OK"); break;
                    case 3: state = tr("Hardware initialization failed"); break;
                    case 4: state = tr("Driver I/O error"); break;
                    case 5: state = tr("CRC error"); break;
                    case 6: state = tr("I/O timeout"); break;
                    case 7: state = tr("Slow I/O"); break;
                    case 8: state = tr("Read-only"); break;
                    case 9: state = tr("Medium not suitable"); break;
                    case 10: state = tr("Medium too small"); break;
                }
            }

            lifespan = tr("Not supported by SD Card");
            
            if (lifeSpanStatus.EstimatedLiveSpanPercentDone >= 0)
            {
                lifespan = lifeSpanStatus.EstimatedLiveSpanPercentDone + " %";
            }
        }        
        #endregion

        /// <summary>
        /// Keys of the slave controls; the per-card keys and InfoLine get the slot number 1 or 2
        /// appended.
        /// </summary>
        public class CIDs
        {
            public const string InfoLine       = "InfoLine";
            public const string Manufacturer   = "Manufacturer";
            public const string Product        = "Product";
            public const string Size           = "Size";
            public const string State          = "State";
            public const string LifespanCheck  = "LifespanCheck";
            public const string Lifespan       = "Lifespan";
            public const string LifespanAlarm  = "LifespanAlarm";
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// Sums inserted cards over all devices, so two devices with two cards each give 4;
            /// callers only compare it with zero.
            /// </summary>
            public int UsedStorageSlotsCount
            {
                get
                {
                    var count = 0;

                    foreach (var vc in Values)
                    {
                        count += vc.UsedStorageSlots.Count;
                    }

                    return count;
                }
            }
        }

        public class ValueCollection : ValueCollectionBase
        {
            /// <summary>
            /// Slot count from the first round; zero makes LoadValuesS2 and Step2 skip the device.
            /// </summary>
            public int                             NbrOfSDCardSlots;
            /// <summary>
            /// One entry per slot, built in Step2; entries are null when the device sent no
            /// lifespan value.
            /// </summary>
            public ConfSDCardLifeSpanStatus[]      LifeSpan;
            public bool                            SDCardLifeSpanEnable;
            public int                             SDCardLifeSpanAlarmThreshold;
            public ConfSystemLoad                  ConfSystemLoad;

            // <key, value> -> <slot, storageType>
            public Dictionary<int, StorageManagement.StorageList.StorageDescriptor.StorageType>     StorageType  = new Dictionary<int, StorageManagement.StorageList.StorageDescriptor.StorageType>();            

            /// <summary>
            /// Slots whose card is inserted (SD or SECOND_SD), as a new list sorted ascending on
            /// each call.
            /// </summary>
            public List<int> UsedStorageSlots
            {
                get
                {
                    var usedSlots = new List<int>();

                    foreach (var value in StorageType)
                    {
                        var type = value.Value;

                        if (type == StorageManagement.StorageList.StorageDescriptor.StorageType.SD ||
                            type == StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD)
                        {
                            usedSlots.Add(value.Key);
                        }
                    }

                    usedSlots.Sort();
                    return usedSlots;
                }
            }

            /// <summary>
            /// Slots that exist but hold no card, as a new list sorted ascending on each call.
            /// </summary>
            public List<int> EmptyStorageSlots
            {
                get
                {
                    var emptySlots = new List<int>();

                    foreach (var value in StorageType)
                    {
                        var type = value.Value;

                        if (type == StorageManagement.StorageList.StorageDescriptor.StorageType.SD_NOT_INSERTED ||
                            type == StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD_NOT_INSERTED)
                        {
                            emptySlots.Add(value.Key);
                        }
                    }

                    emptySlots.Sort();
                    return emptySlots;
                }
            }

            /// <summary>
            /// Every slot whatever its insertion state, so it is the union of the used and empty
            /// slots.
            /// </summary>
            public List<int> StorageSlots
            {
                get
                {
                    var slots = new List<int>();
                    
                    foreach (var value in StorageType)
                    {
                        var type = value.Value;

                        switch (type)
                        {
                            case StorageManagement.StorageList.StorageDescriptor.StorageType.SD:
                            case StorageManagement.StorageList.StorageDescriptor.StorageType.SD_NOT_INSERTED:
                            case StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD:
                            case StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD_NOT_INSERTED:
                                slots.Add(value.Key);
                                break;
                        }
                    }

                    slots.Sort();
                    return slots;
                }
            }
        }
    }
}
