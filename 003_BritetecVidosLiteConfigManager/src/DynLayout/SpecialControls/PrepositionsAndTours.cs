/*
 * Reads and writes per-device scene lists used as tours, and publishes pre-position titles as a
 * selectable list. PrepositionsAndTours wraps the PrepositionsAndToursControl view.
 * PrepositionsAndToursCM wraps the PrepositionsAndToursValues data object and turns its load, save
 * and tour-download events into value-received notifications or a read/write error.
 * TourSceneCollection starts one TourSceneProxy per device and reduces their done events to one
 * result. Each proxy works one entry at a time: a download reads entries by index until a zero
 * scene or a limit, and an upload first reads one value, then writes index/scene pairs, advancing
 * on each confirmed write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PrepositionsAndTours : DynControl<PrepositionsAndToursControl>
    {
        #region class info / creation
        /// <summary>
        /// Builds a new ClassInfo on every access, pairing the registered name with the factory
        /// method.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return new ClassInfo("prepositionsandtours", new ClassInfo.CreateControlDelegate(CreateDynControl)); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new PrepositionsAndTours();
        }
        #endregion

        #region constructior

        public PrepositionsAndTours()
        {
            // The view receives this instance, so view and logic are linked from construction;
            // autosave is turned off for this control.
            this.m_control = new PrepositionsAndToursControl(this);
            this.SupportAutoSave = false;
        }
        #endregion

        #region public methodes

        /// <summary>
        /// Clears state from any earlier load before the view loads again.
        /// </summary>
        public override void LoadValues()
        {
            this.Reset();
            this.DControl.LoadValues();
        }

        public override void Reset()
        {
            // Resets the shared base state first, then the view.
            base.Reset();
            this.DControl.Reset();
        }
        #endregion
    }

    public class PrepositionsAndToursCM : DynControlManager<PrepositionsAndToursValues>
    {
        #region consts
        /// <summary>
        /// Key answered by Get with the title list.
        /// </summary>
        private const string sceneList = "Scenes";
        private const string polygonScene = "PolygonScene";
        /// <summary>
        /// Attribute key whose integer value selects the preset to show.
        /// </summary>
        private const string currentScene = "currentScene";
        #endregion

        #region public methodes

        /// <summary>
        /// Overwritten through the out parameter of DControl.LoadValues on each load.
        /// </summary>
        private bool m_saveDeleteVisible = true;
        #endregion

        /// <summary>
        /// Created lazily by GetClassInfo and shared by all instances; the same factory method
        /// serves both desktop and web creation.
        /// </summary>
        private static ClassInfo m_classInfo;
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        #region creation

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new PrepositionsAndToursCM();
        }

        private string tr(string text)
        {
            return Translator.Translate("PrepositionsAndTours", text);
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("prepositionsandtourscm");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Subscribes to the data object's events once, here, so every later load, save and tour
        /// download reports back to this manager.
        /// </summary>
        public PrepositionsAndToursCM()
        {
            this.m_control = new PrepositionsAndToursValues(this);
            this.DControl.m_tourSceneCollection.downloadDone += this.m_tourSceneCollection_downloadDone;
            this.DControl.saveDone += this.SaveDone;
            this.DControl.saveFailed += this.SaveFailed;
            this.DControl.loadDone += this.LoadDone;
            this.DControl.loadFailed += this.LoadFailed;
        }
        #endregion

        #region public methodes

        public override void LoadValues()
        {
            // A frozen control does not reload and keeps its current values.
            if (this.State == ControlState.Freeze) return;

            this.Reset();

            // A false result sends the value-received notification at once; a true result leaves
            // it to LoadDone or the tour download handler.
            if (!this.DControl.LoadValues(this.Info.IDynParentControl.IResourceView.Targets.Devices, out this.m_saveDeleteVisible))
            {
                this.SendEventValueReceived();
            }
        }

        /// <summary>
        /// Only step 1 is handled. In ScenesAndCustomTour mode nothing is sent here;
        /// m_tourSceneCollection_downloadDone sends the notification when the tour download
        /// succeeds.
        /// </summary>
        private void LoadDone(int step, int progress, int max)
        {
            if (step == 1)
                if (this.DControl.Mode != PrepositionsAndToursValues.ModeEn.ScenesAndCustomTour)
                {
                    this.SendEventValueReceived();
                    this.SetValuesForRegistredControls();
                }
        }

        /// <summary>
        /// A failing step only flags a read/write error.
        /// </summary>
        private void LoadFailed(int step, int progress, int max)
        {
            this.ReadWriteError = true;
        }

        

        /// <summary>
        /// A save that asks for reload runs the full LoadValues, Reset included, so values are
        /// fetched again.
        /// </summary>
        private void SaveDone(bool reload)
        {
            if (reload)
            {
                this.LoadValues();
            }
        }

        private void SaveFailed(bool reload)
        {
            this.ReadWriteError = true;
        }


        /// <summary>
        /// Success publishes values and pushes them to registered controls; failure only sets
        /// ReadWriteError.
        /// </summary>
        private void m_tourSceneCollection_downloadDone(bool successful)
        {
            if (successful)
            {
                this.SendEventValueReceived();
                this.SetValuesForRegistredControls();
            }
            else
            {
                this.ReadWriteError = true;
            }
        }

        /// <summary>
        /// Resets only the data object; unlike PrepositionsAndTours.Reset, base.Reset is not
        /// called.
        /// </summary>
        public override void Reset()
        {
            this.DControl.Reset();
        }

        #endregion

        #region attributes

        public override void SetAttribute(string key, string val)
        {
            int inVal = 0;
            // Only a currentScene value that parses as an integer shows a preset, for example "3"
            // calls ShowPreset(3). Every pair, handled or not, still goes to base.SetAttribute.
            if ((key == currentScene) && Int32.TryParse(val, out inVal))
            {
                this.DControl.ShowPreset(inVal);
            }
            base.SetAttribute(key, val);
        }

        #endregion

        #region get

        public override object Get(string key)
        {
            // Builds a key-to-title map sorted by pre-position number, so titles at 5 and 2 are
            // listed 2 first. A title flagged as MultipleValue shows the translated Multiple text.
            // With no titles, one entry "0" says none are configured, so the list is never empty.
            // Every other key yields null.
            if (key == sceneList)
            {
                ValueMapBuilder vmb = new ValueMapBuilder();

                int i = 0;
                foreach (KeyValuePair<int, StringValueContainer> kvp in this.DControl.m_svcPrepositionTitle.OrderBy(kvp => kvp.Key))
                {
                    vmb.AddItem(kvp.Key.ToString(), kvp.Value.MultipleValue ? Translations.Multiple : kvp.Value.Value);
                    i++;
                }
                if (i == 0)
                    vmb.AddItem("0", tr("No pre-positions configured"));

                return vmb.Value;
            }
            return null;
        }
        #endregion

        #region privates

        /// <summary>
        /// Skipped while frozen. Each registered control whose key yields a non-null value receives
        /// it as a string, and then registered attributes are refreshed from the same Get.
        /// </summary>
        private void SetValuesForRegistredControls()
        {
            if (this.State == ControlState.Freeze) return;

            foreach (KeyValuePair<string, IDynControl> kvp in this.m_registeredControlsByKey)
            {
                object val = this.Get(kvp.Key);
                if ((val != null) && (kvp.Value != null))
                {
                    kvp.Value.ValueString = val.ToString();
                }
            }
            this.SetRegistredAttributes();
        }

        /// <summary>
        /// For each key with registered attributes, sets each attribute on its target control to
        /// the string form of Get(key); entries without a target control are skipped.
        /// </summary>
        protected void SetRegistredAttributes()
        {
            foreach (KeyValuePair<string, List<AttributeInfo>> kvp in m_registredAttibutesByKey)
            {
                foreach (AttributeInfo ai in kvp.Value)
                {
                    IDynControl dyncontrol = ai.TargetIDynControl;
                    if (dyncontrol != null)
                    {
                        string val = this.Get(kvp.Key).ToString();
                        dyncontrol.SetAttribute(ai.AttributeName, val);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Starts one proxy per device for a download or upload and turns their individual results into
    /// one event.
    /// </summary>
    public class TourSceneCollection
    {
        #region types

        public delegate void DownloadDoneEvent(bool successful);
        public delegate void UploadDoneEvent(bool successful);
        public delegate void UploadProgressEvent(Int32 percent);

        public enum OperationEn
        {
            Download,
            Upload
        }
        #endregion

        #region events

        public event DownloadDoneEvent downloadDone;
        public event UploadDoneEvent uploadDone;
        public event UploadProgressEvent uploadProgress;
        #endregion

        #region public methodes

        /// <summary>
        /// m_operation is the running operation; m_lastOperation tells Clear which handlers the
        /// existing proxies carry.
        /// </summary>
        private OperationEn m_operation = OperationEn.Download;
        private OperationEn m_lastOperation = OperationEn.Download;
        
        /// <summary>
        /// m_transmitted and m_error count proxies that finished with and without success; the item
        /// counters drive the upload percentage.
        /// </summary>
        private int m_transmitted = 0;
        private int m_error = 0;
        private int m_itemsToTransmit = 0;
        private int m_itemsTransmited = 0;

        /// <summary>
        /// Clear runs before m_lastOperation is updated, so it detaches the previous operation's
        /// handlers. All proxies are created and subscribed before any starts, so the proxy count
        /// compared in the done handler is final. A device listed twice makes Dictionary.Add throw.
        /// With no devices, no done event is raised.
        /// </summary>
        public void LoadCustomTours(IEnumerable<IDevice> devices, int maxScenes, IDynControl parent)
        {
            this.m_operation = OperationEn.Download;
            this.m_transmitted = 0;
            this.m_error = 0;
            this.Clear();
            this.m_lastOperation = this.m_operation;

            foreach (IDevice d in devices)
            {
                TourSceneProxy tourSceneProxy = new TourSceneProxy(d, maxScenes, parent);
                tourSceneProxy.downloadDone += this.tourSceneProxy_downloadDone;
                this.m_tourSceneProxy.Add(d, tourSceneProxy);
            }

            foreach (KeyValuePair<IDevice, TourSceneProxy> kvp in this.m_tourSceneProxy)
            {
                kvp.Value.StartDownload();
            }
        }

        public void SaveCustomTours(IEnumerable<IDevice> devices, List<int> tours, IDynControl parent)
        {
            this.m_operation = OperationEn.Upload;
            this.m_transmitted = 0;
            this.m_error = 0;

            // Expected number of written items; for example, 2 devices with 3 tours gives 6.
            this.m_itemsToTransmit = devices.Count() * tours.Count;
            this.m_itemsTransmited = 0;

            this.Clear();
            this.m_lastOperation = this.m_operation;

            foreach (IDevice d in devices)
            {
                TourSceneProxy tourSceneProxy = new TourSceneProxy(d, tours, parent);
                tourSceneProxy.uploaddDone += this.tourSceneProxy_uploaddDone;
                tourSceneProxy.uploadProgress += this.tourSceneProxy_uploadProgress;
                this.m_tourSceneProxy.Add(d, tourSceneProxy);
            }

            foreach (KeyValuePair<IDevice, TourSceneProxy> kvp in this.m_tourSceneProxy)
            {
                kvp.Value.StartUpload();
            }
        }

        /// <summary>
        /// Unsubscribes from each old proxy according to the operation it was set up for, then
        /// drops them all, so results from an earlier run cannot reach the counters.
        /// </summary>
        private void Clear()
        {
            foreach (KeyValuePair<IDevice, TourSceneProxy> kvp in m_tourSceneProxy)
            {
                switch (this.m_lastOperation)
                {
                    case OperationEn.Download:
                        kvp.Value.downloadDone -= this.tourSceneProxy_downloadDone;
                        break;
                    case OperationEn.Upload:
                        kvp.Value.uploaddDone -= this.tourSceneProxy_uploaddDone;
                        kvp.Value.uploadProgress -= this.tourSceneProxy_uploadProgress;
                        break;
                    default:
                        break;
                }
            }
            this.m_tourSceneProxy.Clear();
        }

        /// <summary>
        /// Merges the scene lists by position: entry i of every device goes into the container at
        /// key i, which is created the first time i is seen. A device with 3 scenes and one with 5
        /// give keys 0 to 4.
        /// </summary>
        public Dictionary<Int32, Int32ValueContainer> Get()
        {
            Dictionary<Int32, Int32ValueContainer> iBriteTec = new Dictionary<Int32, Int32ValueContainer>();
            
            foreach (KeyValuePair<IDevice, TourSceneProxy> kvp in this.m_tourSceneProxy){
                for (int i = 0; i < kvp.Value.Scene.Count; i++)
                {
                    Int32ValueContainer iVC = null;
                    if (!iBriteTec.TryGetValue(i, out iVC))
                    {
                        iVC = new Int32ValueContainer();
                        iBriteTec.Add(i, iVC);
                    }
                    iVC.Value = kvp.Value.Scene[i];
                    
                }
            }
            return iBriteTec;
        }
        #endregion

        #region event helpers

        private void SendDownloadDoneEvent(bool successful)
        {
            if (this.downloadDone != null)
            {
                this.downloadDone(successful);
            }
        }



        private void SendUploadDoneEvent(bool successful)
        {
            if (this.uploadDone != null)
            {
                this.uploadDone(successful);
            }
        }

        private void SendUploadProgressEvent(Int32 percent)
        {
            if (this.uploadProgress != null)
            {
                this.uploadProgress(percent);
            }
        }



        #endregion

        Dictionary<IDevice, TourSceneProxy> m_tourSceneProxy = new Dictionary<IDevice,TourSceneProxy>();
        /// <summary>
        /// Each proxy reports once. True is raised when all succeed; once every proxy has answered
        /// and at least one failed, false is raised. With 3 proxies reporting success, failure,
        /// success, the third result gives 2 + 1 = 3 and raises false.
        /// </summary>
        private void tourSceneProxy_downloadDone(TourSceneProxy sender, bool successful)
        {
            if (successful)
            {
                this.m_transmitted++;
            }
            else
            {
                this.m_error++;
            }
            if (this.m_tourSceneProxy.Count == this.m_transmitted)
            {
                this.SendDownloadDoneEvent(true);
                return;
            }

            if (this.m_tourSceneProxy.Count == this.m_transmitted + this.m_error)
            {
                this.SendDownloadDoneEvent(false);
                return;
            }
        }

        /// <summary>
        /// Counts one written item per call across all proxies and reports the overall percentage,
        /// truncated: with 6 items the first write reports 16 and the sixth 100. With no tours no
        /// write is confirmed, so this never runs.
        /// </summary>
        private void tourSceneProxy_uploadProgress(TourSceneProxy sender, int count)
        {
            this.m_itemsTransmited++;
            this.SendUploadProgressEvent((int)(((float)this.m_itemsTransmited / (float)this.m_itemsToTransmit) * (float)(100)));
        }

        /// <summary>
        /// Same counting as the download handler, applied to upload results.
        /// </summary>
        private void tourSceneProxy_uploaddDone(TourSceneProxy sender, bool successful)
        {
            if (successful)
            {
                this.m_transmitted++;
            }
            else
            {
                this.m_error++;
            }
            if (this.m_tourSceneProxy.Count == this.m_transmitted)
            {
                this.SendUploadDoneEvent(true);
                return;
            }

            if (this.m_tourSceneProxy.Count == this.m_transmitted + this.m_error)
            {
                this.SendUploadDoneEvent(false);
                return;
            }
        }
    }

    /// <summary>
    /// Transfers one device's scene list one entry at a time, issuing the next request only from
    /// the previous response.
    /// </summary>
    public class TourSceneProxy
    {
        public delegate void DownloadDoneEvent(TourSceneProxy sender, bool successful);
        public delegate void UploadDoneEvent(TourSceneProxy sender, bool successful);
        public delegate void UploadProgressEvent(TourSceneProxy sender, Int32 count);

        public enum OperationEn
        {
            Download,
            Upload
        }

        

        public event DownloadDoneEvent downloadDone;
        public event UploadDoneEvent uploaddDone;
        public event UploadProgressEvent uploadProgress;

        List<int> m_scene = new List<int>();
        public List<int> Scene
        {
            get { return this.m_scene; }
        }

        IDevice m_device;
        Int32 m_index;
        /// <summary>
        /// Download limit from the first constructor; the upload constructor leaves the default 64,
        /// which uploads do not read.
        /// </summary>
        int m_maxScenes = 64;
        IDynControl m_parent;

        public TourSceneProxy(IDevice device, Int32 maxScenes, IDynControl parent)
        {
            this.m_device = device;
            this.m_maxScenes = maxScenes;
            this.m_parent = parent;
        }

        /// <summary>
        /// Copies the given scenes, so later changes to the caller's list do not alter the upload.
        /// </summary>
        public TourSceneProxy(IDevice device, List<int> scenes, IDynControl parent)
        {
            this.m_device = device;
            foreach (int i in scenes)
            {
                this.m_scene.Add(i);
            }
            this.m_parent = parent;
        }

        /// <summary>
        /// Single callback for every request: errors go to RWError, write confirmations to
        /// ValueWritten, and read results to SetValue.
        /// </summary>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                this.RWError(id, vo);
                return;
            }
            if (!vo.IsReadOperation)
            {
                this.ValueWritten(id, vo);
                return;
            }
            this.SetValue(id, val, vo);
        }


        

        

        /// <summary>
        /// Restarts at index 0. m_scene is appended to and never cleared, so each download needs a
        /// fresh proxy, as TourSceneCollection creates.
        /// </summary>
        public void StartDownload()
        {
            this.m_index = 0;
            this.DownloadNext();
        }

        /// <summary>
        /// Starts with a read; its response in SetValue triggers the first write.
        /// </summary>
        public void StartUpload()
        {
            this.m_index = 0;
            this.m_device.ReadBiComValue("bicom:0006018080us", this.m_parent.GetValueOptions(OnValueResponse, null));
        }

        /// <summary>
        /// Requests the entry at m_index, placed in the second byte of a four-byte buffer.
        /// </summary>
        private void DownloadNext()
        {
            byte[] data = new byte[4];
            data[1] = (byte)this.m_index;
            this.m_device.ReadBiComValue("bicom:0006018601a",
                data,
                Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte.ByteOrder.Msb2Lsb,
                this.m_parent.GetValueOptions(OnValueResponse, null));
        }

        /// <summary>
        /// Ends with success once the index reaches the list end, so an empty list reports done at
        /// once. Otherwise writes four bytes: the index as UInt16, then the scene plus 1 as UInt16.
        /// Scenes [0, 4] are written as (0, 1) and (1, 5).
        /// </summary>
        private void UploadNext()
        {
            if (this.m_index >= this.m_scene.Count)
            {
                this.SendUploadDoneEvent(true);
                return;
            }
            byte[] cmd1Data = new byte[2];
            ConvertArray.FromUInt16(ref cmd1Data, 0, (UInt16)this.m_index);
            byte[] cmd2Data = new byte[2];
            ConvertArray.FromUInt16(ref cmd2Data, 0, (UInt16)(this.m_scene[this.m_index]+1));
            this.m_device.WriteBiComValue("bicom:0006018603a", ConvertArray.Concat(new[]{cmd1Data, cmd2Data}),
                this.m_parent.GetValueOptions(OnValueResponse, null));
        }

        public void SetValue(String id, object val, ValueOptions vo)
        {
            // Responses for other devices are ignored.
            if (vo.Device != this.m_device)
            {
                return;
            }
            switch (id)
            {
                case "bicom:0006018601a":
                    {
                        byte[] data = (byte[])val;
                        if ((data == null) || (data.Length < 4))
                        {
                            return;
                        }

                        // A response for a different index is dropped, keeping the reads in step
                        // with m_index.
                        Int32 index = ConvertArray.ToInt16(data, 0);
                        if (index != this.m_index)
                        {
                            return;
                        }
                        Int32 scene = ConvertArray.ToInt16(data, 2);
                        // Scene 0 ends the list and is not stored; reads of 3, 5, 0 leave Scene as
                        // [3, 5].
                        if (scene == 0)
                        {
                            this.SendDownloadDoneEvent(true);
                            return;
                        }


                        this.m_scene.Add(scene);
                        this.m_index++;
                        // Stops at m_maxScenes even when no zero entry has been seen.
                        if (this.m_index >= this.m_maxScenes)
                        {
                            this.SendDownloadDoneEvent(true);
                            return;
                        }
                        this.DownloadNext();
                        break;
                    }
                // The upload's initial read only triggers the first write; its value is not used.
                case "bicom:0006018080us":
                    {
                        this.UploadNext();
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Each confirmed write advances the index and reports the count written so far, then
        /// writes the next entry or reports done.
        /// </summary>
        public void ValueWritten(String id, ValueOptions vo)
        {
            if (vo.Device != this.m_device)
            {
                return;
            }
            switch (id)
            {
                case "bicom:0006018603a":
                case "bicom:0006018601a":
                    {
                        this.m_index++;
                        this.SendUploadProgressEvent(this.m_index);

                        if (this.m_index < this.m_scene.Count)
                        {
                            this.UploadNext();
                        }
                        else
                        {
                            this.SendUploadDoneEvent(true);
                        }
                        break;
                    }

            }
        }

        /// <summary>
        /// A failed entry read ends a download with false; a failure of the upload read or write
        /// ends an upload with false. No further request is sent.
        /// </summary>
        public void RWError(string id, ValueOptions vo)
        {
            if (vo.Device != this.m_device)
            {
                return;
            }
            switch (id)
            {
                case "bicom:0006018601a":
                    {
                        this.SendDownloadDoneEvent(false);
                        return;
                    }
                case "bicom:0006018080us":
                case "bicom:0006018603a":
                    {
                        this.SendUploadDoneEvent(false);
                        return;
                    }
                default:
                    return;
            }
        }

        

        private void SendDownloadDoneEvent(bool successful)
        {
            if (this.downloadDone != null)
            {
                this.downloadDone(this, successful);
            }
        }

        private void SendUploadDoneEvent(bool successful)
        {
            if (this.uploaddDone != null)
            {
                this.uploaddDone(this, successful);
            }
        }

        private void SendUploadProgressEvent(Int32 count)
        {
            if (this.uploadProgress != null)
            {
                this.uploadProgress(this, count);
            }
        }
    }
}
