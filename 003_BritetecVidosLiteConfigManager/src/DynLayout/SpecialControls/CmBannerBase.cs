/*
 * Reads banner settings from one selected device, lets subclasses save them back, and downloads
 * each banner's image over HTTP. LoadValues sends RCP+ read requests and counts each one in
 * m_requestCount. AddValue turns each reply into entries of m_valueCollection and calls
 * CheckReceiveStatus. A subclass is expected to call DownloadBanners once the banner list is in.
 * The images are then fetched one at a time through a single reused transfer task, and
 * OnBannersDownloaded runs when the queue empties. The virtual hooks (OnValuesReceived,
 * OnBannersDownloaded, InitGUI) are empty here, and subclasses build the GUI through them.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Http.Headers;
    using Britetec;
    using Britetec.RcpPlus;
    using Britetec.VidosLite.ConfigManager;
    using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using Britetec.VidosLite.ConfigManager.Net;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Utility;

    public class CmBannerBase : DynControlManager<object> {

        //------------------------------------------------

        public class CIDs {
            public const string ID = "ID";
            public const string BannerImage = "BannerImage";
            public const string Duration = "Duration";
            public const string Salvos = "Salvos";
            public const string Line = "Line";
            public const string Position = "Position";
            public const string BannerSalvoID = "BannerSalvoID";
            public const string Add = "Add";
            public const string Remove = "Remove";
            public const string Edit = "Edit";
        }
        //------------------------------------------------

        protected const ushort MaxBannerCount = 10;
        protected IDevice m_device;
        /// <summary>
        /// When set, the next OnValuesSaved clears this flag and reloads the resource view once.
        /// </summary>
        protected bool m_reloadResourceView;
        protected bool m_guiInitialized;
        /// <summary>
        /// One task object is reused for every banner in a download run; ClearDownloadTask unhooks
        /// it and sets it to null.
        /// </summary>
        private HttpNetworkDataTransferTask m_downloadTask;

        #region RcppCommands

        /// <summary>
        /// Holds the parsed replies. Banners maps a 16-bit banner ID to its image data, and each
        /// entry starts empty until its download finishes.
        /// </summary>
        public class ValueCollection : ValueCollectionBase {
            public Dictionary<ushort, Banner> Banners {
                get; set;
            } = new Dictionary<ushort, Banner>();
            public ConfBannerSalvos Salvos { get; set; }
            public ConnectBannerSalvo ConnectBannerSalvo { get; set; }

            /// <summary>
            /// Empties the banner map and drops the salvo list; ConnectBannerSalvo is left as it
            /// is.
            /// </summary>
            public void Clear() {
                Banners.Clear();
                Salvos = null;
            }

            /// <summary>
            /// Returns null for an unknown ID instead of throwing.
            /// </summary>
            public Banner GetBanner(ushort id) {
                if(Banners.TryGetValue(id, out var banner)) {
                    return banner;
                }
                return null;
            }
        }
        protected ValueCollection m_valueCollection = new ValueCollection();


        protected ChangedControlsCollection m_changedControls = new ChangedControlsCollection();

        /// <summary>
        /// FIFO queue of banner IDs still to download; index 0 is always the one in progress.
        /// </summary>
        private List<ushort> m_downloadBannerIDs = new List<ushort>();

        #endregion

        /// <summary>
        /// Describes one RCP+ read or write: opcode, numeric descriptor, optional payload, and data
        /// type (None unless given).
        /// </summary>
        public class RWValueContainer {
            public OpCode OpCode;
            public ushort NumDesc;
            public object Value;
            public RcppDataType DataType = RcppDataType.None;
            public RWValueContainer(OpCode opCode, ushort numDesc) {
                this.OpCode = opCode;
                this.NumDesc = numDesc;
                
            }
            public RWValueContainer(OpCode opCode, ushort numDesc, object value, RcppDataType dataType = RcppDataType.None) {
                this.OpCode = opCode;
                this.NumDesc = numDesc;
                this.Value = value;
                DataType = dataType;
            }
        }

        /// <summary>
        /// ImageRaw keeps the downloaded bytes, ImageFullSize the decoded bitmap, and Image a copy
        /// resized to 800 by 800.
        /// </summary>
        public class Banner {
            public System.Drawing.Image Image;
            public System.Drawing.Image ImageFullSize;
            public byte[] ImageRaw;
            public string FileName;

            public Banner() {
            }
            public Banner(Image image, Image imageFullSize, string fileName) {
                Image = image;
                ImageFullSize = imageFullSize;
                FileName = fileName;

            }

        }

        public CmBannerBase() {
            m_control = new object();
        }

        /// <summary>
        /// Looks up the translation of text under the "CmBannerBase" context.
        /// </summary>
        protected static string tr(string text) {
            return Translator.Translate("CmBannerBase", text);
        }


        /// <summary>
        /// Loads only when exactly one device is targeted, and returns silently otherwise. Each
        /// command raises m_requestCount so the base class can tell when all replies are in.
        /// </summary>
        protected void LoadValues(List<KeyValuePair<OpCode, ushort>> commands) {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || 
                    Info.IDynParentControl.IResourceView.Targets.Devices.Count() != 1) {
                return;
            }
            // Reset clears the previous banners and salvos, so a reload never merges with stale
            // data.
            Reset();
            BeginLoad(0);
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();
            if (m_device == null) {
                return;
            }
            foreach (var command in commands) {
                m_requestCount++;
                m_device.ReadDeviceValue(command.Key, command.Value, GetValueOptions());
            }
            EndLoad();

        }

        /// <summary>
        /// Depends on m_device having been set by the other LoadValues overload; before that it
        /// does nothing.
        /// </summary>
        protected void LoadValues(List<RWValueContainer> values) {
            if (m_device == null) {
                return;
            }
            BeginLoad(0);
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();
            foreach (var value in values) {
                m_requestCount++;
                m_device.ReadDeviceValue(value.OpCode, value.NumDesc, value.Value, value.DataType, GetValueOptions());
            }
            EndLoad();
        }

        /// <summary>
        /// Writes each value in list order within one BeginSave/EndSave bracket, counting every
        /// write in m_requestCount.
        /// </summary>
        protected void SaveValues(List<RWValueContainer> values) {
            if (m_device == null) {
                return;
            }
            BeginSave();
            foreach (var value in values) {
                m_requestCount++;
                m_device.WriteDeviceValue(value.OpCode, value.NumDesc, value.Value, GetValueOptions());
            }
            EndSave();

        }

        /// <summary>
        /// Also clears m_guiInitialized, so a subclass can rebuild its GUI after the next load.
        /// </summary>
        public override void Reset() {
            base.Reset();
            m_valueCollection.Clear();
            m_guiInitialized = false;
        }


        /// <summary>
        /// Does nothing when no attributes are registered under the "ValmapControls" key.
        /// </summary>
        protected void SetValmapControls(string valueMap) {
            List<AttributeInfo> valueMapControls = null;
            // Every attribute named "valuemap" under the ValmapControls key receives the map.
            if (m_registredAttibutesByKey.TryGetValue("ValmapControls", out valueMapControls)) {
                foreach (var valMapControl in valueMapControls) {
                    if (valMapControl.AttributeName == "valuemap") {
                        valMapControl.TargetIDynControl.SetAttribute(valMapControl.AttributeName, valueMap);
                    }
                }
            }
        }


        protected virtual void OnValuesReceived() {

        }

        protected virtual void OnBannersDownloaded() {
        }

        /// <summary>
        /// Sets the reply counter back to zero so the next load counts from scratch.
        /// </summary>
        protected override void OnValuesLoaded() {
            ReceivedCount = 0;
        }

        protected override void OnValuesSaved() {

            if (m_reloadResourceView) {
                m_reloadResourceView = false;
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
        }


        /// <summary>
        /// Replies without ValueOptions are ignored, including the receive-status check. The opcode
        /// and descriptor are decoded from the value ID.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null) {
            if (vo == null) {
                return;
            }
                var numDesc = RcpPlusValue.GetRcppNumDescr(id);
                switch(RcpPlusValue.GetOpCode(id)) {
                    // The payload is a packed list of 16-bit IDs, two bytes each. For example, 4
                    // bytes yield IDs read at offsets 0 and 2. An odd or single-byte length adds
                    // nothing, and a repeated ID makes Dictionary.Add throw.
                    case OpCode.CONF_BANNER_LIST: {
                        if (val != null) {
                            var imgIDs = (byte[])val;
                            if (imgIDs != null && imgIDs.Length > 1 && imgIDs.Length % 2 == 0) {
                                for (int i = 0; i < imgIDs.Length; i += 2) {
                                    m_valueCollection.Banners.Add(ConvertArray.ToUInt16(imgIDs, i), new Banner());
                                }
                            }
                        }
                        // The counter goes up even for a null or rejected payload, so a bad reply
                        // still counts as received.
                        ReceivedCount++;
                        break;
                    }
                    case OpCode.CONF_BANNER_SALVO_LIST: {
                        if (val != null) {
                            var salvos = (byte[])val;
                            if (salvos != null) {
                                m_valueCollection.Salvos = new ConfBannerSalvos(salvos);
                            }
                        }
                        ReceivedCount++;
                        break;
                    }
                    case OpCode.CONNECT_BANNER_SALVO: {
                        if (val != null) {
                            var cBA = (byte[])val;
                            if (cBA != null) {
                                m_valueCollection.ConnectBannerSalvo = new ConnectBannerSalvo(cBA);
                            }
                        }
                        ReceivedCount++;
                        break;
                    }
                }
            // Runs after every handled reply, and also after opcodes no case matches.
            CheckReceiveStatus();
        }

        /// <summary>
        /// Copies all banner IDs into the queue. With none, InitGUI runs at once; otherwise the GUI
        /// is left to OnBannersDownloaded.
        /// </summary>
        protected void DownloadBanners() {
            m_downloadBannerIDs.Clear();
            foreach(var banner in m_valueCollection.Banners) {
                m_downloadBannerIDs.Add(banner.Key);
            }
            if(m_downloadBannerIDs.Count > 0) {

                var transferOptions = new NetworkDataTransferOptions(NetworkDataTransferOptions.ModeEn.Download);
                // Formats the ID to at least two digits: ID 3 gives "Banner03.jpg" and ID 12 gives
                // "Banner12.jpg".
                transferOptions.UrlPath = String.Format("Banner{0:d2}.jpg", m_downloadBannerIDs[0]);
                var authHeader = AuthHeader.BasicAuthHeader(m_device);
                // Basic-auth credentials go on the device's shared HttpClient before any request
                // starts.
                m_device.HttpClient.Headers.Authorization = new AuthenticationHeaderValue(authHeader.Scheme, SecureStringTools.GetString(authHeader.Content));
                
                m_downloadTask = new HttpNetworkDataTransferTask(transferOptions, m_device, m_downloadBannerIDs[0].ToString(), false);
                m_downloadTask.Tag = m_downloadBannerIDs[0];
                m_downloadTask.operationFinished += DownloadTask_operationFinished;
                DownloadBanner();
            } else {
                InitGUI();
            }
        }

        /// <summary>
        /// Points the shared task at the head of the queue, updating URL, name and tag together so
        /// the tag in the callback matches the file fetched.
        /// </summary>
        private void DownloadBanner() {
            if (m_downloadBannerIDs.Count == 0) {
                return;
            }
            m_downloadTask.TransferOptions.UrlPath = String.Format("Banner{0:d2}.jpg", m_downloadBannerIDs[0]);
            m_downloadTask.Name = m_downloadBannerIDs[0].ToString();
            m_downloadTask.Tag = m_downloadBannerIDs[0];
            m_downloadTask.Start();
        }

        protected virtual void InitGUI() {
        }

        /// <summary>
        /// May be raised off the UI thread. The work is marshalled to
        /// DeviceManager.SynchronizingObject, and the freeze state is checked both before and after
        /// the hop.
        /// </summary>
        private void DownloadTask_operationFinished(string urlID, NetworkDataTransferDialog.StateEn state, object tag, string errorMessage, MemoryStream stream) {
            if(State == ControlState.Freeze) {
                return;
            }
            System.Action downloadTask_operationFinished = () => {
                if (State == ControlState.Freeze) {
                    return;
                }
                switch (state) {
                    case NetworkDataTransferDialog.StateEn.Done: {
                            // The tag carries the banner ID set by DownloadBanner, so the result
                            // is stored on the matching entry.
                            var bannerID = (ushort)tag;
                            if (stream == null || stream.Length == 0 || !m_valueCollection.Banners.TryGetValue(bannerID, out var entry)) {
                                // An empty stream or an ID no longer in the map only adds an
                                // error; the queue still moves on to the next banner.
                                AddErrorMessage(tr("Error download banner"));
                            } else {
                                if (stream != null) {
                                    entry.ImageRaw = stream.ToArray();
                                    // Decode errors are swallowed, so the entry keeps ImageRaw but
                                    // its Image and ImageFullSize stay null.
                                    try {
                                        entry.ImageFullSize = new Bitmap(stream);
                                        entry.Image = CMImageConverter.Resize(entry.ImageFullSize as Bitmap, 800, 800);
                                    } catch {
                                    }
                                }
                            }
                            // Pops the finished ID and starts the next one, or ends the run and
                            // notifies the subclass once the queue is empty.
                            lock (m_downloadBannerIDs) {
                                m_downloadBannerIDs.RemoveAt(0);
                                if (m_downloadBannerIDs.Count > 0) {
                                    DownloadBanner();
                                } else {
                                    ClearDownloadTask();
                                    OnBannersDownloaded();
                                }
                            }


                            break;
                        }
                    case NetworkDataTransferDialog.StateEn.Error:
                    case NetworkDataTransferDialog.StateEn.DeviceNotConnected: {
                            // A failed transfer drops every banner still queued and unhooks the
                            // task, and OnBannersDownloaded is not called.
                            lock (m_downloadBannerIDs) {
                                ClearDownloadTask();
                            }
                            var message = tr("Error download banner");
                            if (!String.IsNullOrEmpty(errorMessage)) {
                                // Any error text from the transfer goes on a new line under the
                                // translated message.
                                message += "\r\n" + errorMessage;
                            }
                            AddErrorMessage(message);
                            break;
                        }

                }
            };

            // Runs the handler directly when already on the synchronizing thread, and otherwise
            // queues it asynchronously.
            if (DeviceManager.SynchronizingObject.InvokeRequired) {
                DeviceManager.SynchronizingObject.BeginInvoke(downloadTask_operationFinished, null);
            } else {
                downloadTask_operationFinished();
            }
        }

        /// <summary>
        /// Leaves m_downloadTask null, so a later DownloadBanners call must build a new task.
        /// </summary>
        private void ClearDownloadTask() {
            lock (m_downloadBannerIDs) {
                m_downloadBannerIDs.Clear();
                if (m_downloadTask != null) {
                    m_downloadTask.operationFinished -= DownloadTask_operationFinished;
                    m_downloadTask = null;
                }
            }
        }
    }
}
