/*
 * Reads and assembles device identity, then drives the staged loading of a device's initial values
 * over RCP+ and BiCom. The getters look up cached RCP+ and BiCom values and derive keys, video
 * coder and line numbers, snapshot URLs and product and variant IDs from them, falling back to the
 * XML device details when a value is missing. The load levels issue read requests according to
 * device type, software version and load mode. Each read they count gets its options from
 * GetValueOption, which registers ProcessReceivedInitialValues as the callback and raises
 * m_initialValuesRequested. m_waitForAllInitialValuesSend is set before each batch of reads and
 * cleared after it. SetRcppValue and SetRcppValueToNull write incoming reply payloads into the
 * cached values.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using Britetec.RcpPlus;
    using Britetec.VidosLite.ConfigManager.BiComTools;
    using Britetec.VidosLite.ConfigManager.DBControls;
    using Britetec.VidosLite.ConfigManager.Net;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Utility;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class RcppDevice : Device
    {
        public override RcpPlusValue GetDeviceValue(Britetec.RcpPlus.OpCode opCode)
        {
            // The cache key is the converted op code. When the table has no entry, a new
            // RcpPlusValue is created and stored under its own TagCode, so later calls for the
            // same op code return the same object.
            var rcppValue = (RcpPlusValue)m_rcpPlusValues[OpCodeConvert(opCode)];
            if (rcppValue is null)
            {
                rcppValue = new RcpPlusValue(opCode, this);
                m_rcpPlusValues[rcppValue.TagCode] = rcppValue;
            }
            return rcppValue;
        }

        public override BiComValue GetBiComValue(string opCode)
        {
            // The key is normalised with BiComValue.GetOpCodeString. On a miss, a fresh BiComValue
            // is returned without being added to m_biComValues, so each miss builds a new object.
            BiComValue biComValue = (BiComValue)m_biComValues[BiComValue.GetOpCodeString(opCode)];
            if (biComValue is null)
            {
                biComValue = new BiComValue(opCode, this);
            }
            return biComValue;
        }

        public override string GetHwSwKey()
        {
            // The checks run in a fixed order and the first match wins. A firmware GUI on a
            // recording manager gets a constant key before the hardware version is looked at, and
            // any other device without an 8-character HWVersion gets an empty key.
            DeviceType type = this.Type;
            if (type == DeviceType.FirmwareLocalGUIonVRM)
            {
                return "BarcoRCPAgent";
            }

            if (this.HWVersion.Length != 8)
            {
                return string.Empty;
            }
            if (this.TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson) /*new rcpp scheme from CPP7.3.1 / CPP4.9.1*/
            {
                // Example: PlatformVersion 7, a DeviceClass whose value is 0x43 (written as the
                // character 'C'), ProductID 5 and SWVersion "abc" give "p7Ci5-swabc".
                return string.Format("p{0}{1}i{2}-sw{3}", this.TypeInfo.PlatformVersion,  (char)this.TypeInfo.DeviceClass, this.TypeInfo.ProductID, this.SWVersion);
            }

            if (this.TypeInfo.Protocol.HasFlag(DTProtocol.BiCom) && this.m_biComDeviceProperties != null)
            {
                // The BiCom form adds the type string to the plain "hw…-sw…" key, so a BiCom
                // device without stored BiCom properties falls through to the plain form.
                return "hw" + this.HWVersion + "-sw" + this.SWVersion + "-type" + this.m_biComDeviceProperties.TypeStringAsciiHex;
            }

            return "hw" + this.HWVersion + "-sw" + this.SWVersion;
        }

        public override ushort GetVideoCoderId(ushort line, int streamID)
        {
            // Returns 0 when there is no capability data, when streamID is 0, or when the line has
            // fewer video sections than streamID. A negative streamID never counts down to zero,
            // so it also yields 0.
            if (this.m_deviceCapability == null)
            {
                return 0;
            }

            if (streamID == 0)
            {
                return 0;
            }

            int remainingStreams = streamID;
            foreach (SectionVideo sectionVideo in this.m_deviceCapability.sectionVideo)
            {
                if (sectionVideo.InputNo == line)
                {
                    remainingStreams--;
                    if (remainingStreams == 0)
                    {
                        return sectionVideo.Identifier;
                    }
                }
            }

            return 0;
        }

        public ushort GetVideoLineOfCoder(ushort coderId)
        {
            // Reverse of GetVideoCoderId. Returns the input number of the first section whose
            // Identifier matches, and 0 for no capability data, a zero coder id or no match.
            if (this.m_deviceCapability == null)
            {
                return 0;
            }

            if (coderId == 0)
            {
                return 0;
            }

            foreach (SectionVideo sectionVideo in this.m_deviceCapability.sectionVideo)
            {
                if (sectionVideo.Identifier == coderId)
                {
                    return sectionVideo.InputNo;
                }
            }

            return 0;
        }

        public override System.Threading.Tasks.Task<System.IDisposable> Stream(int line, System.Action<byte[]> receiveFrame, CancellationToken cancellationToken)
        {
            ISubDevice subDevice;
            // A missing line throws at once from this method, rather than returning a faulted
            // task. Otherwise the streamer is wrapped in an already-completed task, and the caller
            // owns the returned IDisposable.
            if (this.m_cameras.TryGetValue(line, out subDevice))
            {
                return Task.FromResult<IDisposable>(new RtpStreamer(subDevice, true, receiveFrame, cancellationToken));
            }
            else
            {
                throw new Exception($"No camera found for line {line}");
            }
        }

        public override Task<Image> GetDeviceImage(CancellationToken cancellationToken)
        {
            // The image is delivered through a TaskCompletionSource that is completed from HTTP
            // callbacks. The returned task finishes only when a response reports an error or
            // completion, or when no photo name is available.
            TaskCompletionSource<Image> tcs = new TaskCompletionSource<Image>();

            Action<string> loadPicture = (photoPath) =>
            {
                if (string.IsNullOrEmpty(photoPath))
                {
                    tcs.SetException(new Exception("No photo available"));
                    return;
                }

                // Photo names are turned into absolute request paths, so "photo.jpg" becomes
                // "/photo.jpg".
                if (!photoPath.StartsWith("/"))
                {
                    photoPath = "/" + photoPath;
                }

                this.HttpClient.SendAsync(photoPath, null, (response) =>
                {
                    if (response.Error)
                    {
                        tcs.SetException(new Exception(response.ErrorMessage));
                        return;
                    }

                    // Callbacks that are neither an error nor completed are ignored. Only a
                    // completed response is decoded, and a decoding exception faults the task
                    // instead of escaping into the HTTP callback.
                    if (response.Completed)
                    {
                        try
                        {
                            var image = WebImageLoader.GetFromHttpReponse(response);
                            tcs.SetResult(image);
                        }
                        catch (Exception ex)
                        {
                            tcs.SetException(ex);
                        }
                    }

                }, null);
            };

            // From software version 1904 the photo name comes from the device's photos.json. A
            // null value falls back to the default name. Older versions use the default name
            // directly.
            if (this.SWVersionInt >= 1904) //M3
            {
                //Media Browser?
                var photoRequest = new DeviceValueRequest("/js/photos.json", new ValueOptions(
                    (id, val, vo) =>
                    {
                        string pictureName = val != null ? PhotosMap.GetPhotoName(val.ToString(), this) : PhotosMap.GetDefaultName(this);
                        loadPicture(pictureName);
                    }, null));

                this.HttpDownloadStringAsync(photoRequest);
            }
            else
            {
                loadPicture(PhotosMap.GetDefaultName(this));
            }

            return tcs.Task;
        }

        public override string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true)
        {
            // A trailing slash is added once, so the base URL works whether or not HttpUrl already
            // ends with one.
            string url = this.HttpUrl;
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            if (this.Type == DeviceType.LocalGui)
            {
                // Local GUI devices always get the "snap_any" endpoint at size M, and quality and
                // the overlay flag are ignored.
                return url + "snap_any.jpg?JpegCam=" + videoInput.ToString() + "&JpegSize=M";
            }
            else
            {
                // Example: videoInput 2, quality "M", vcd true and RenderVCD on give
                // "…/snap.jpg?JpegCam=2&JpegSize=M&VCAOverlay=1". An empty quality leaves out the
                // JpegSize parameter.
                string snapUrl = url + "snap.jpg?JpegCam=" + videoInput.ToString();
                if (!string.IsNullOrEmpty(quality))
                {
                    snapUrl = snapUrl + "&JpegSize=" + quality;
                }
                if (vcd && Settings.Settings.RenderVCD)
                {
                    if (snapUrl.Contains(".jpg?"))
                    {
                        snapUrl = snapUrl + "&VCAOverlay=1";
                    }
                    else
                    {
                        snapUrl = snapUrl + "?VCAOverlay=1";
                    }
                }

                return snapUrl;
            }
        }

        public override uint GetVariantIdOrSubmodelType()
        {
            uint variantID = 0;

            // The hardware version is parsed as ASCII hex to choose the family. Storage-manager
            // devices keep the variant as a 32-bit value under eProductIDs, while other devices
            // keep it in a 12-byte array.
            uint hw = Ut.ParseAsciiHex(this.HWVersion, 0, 0);
            if (IsStorageManagerFamilyT(hw))
            {
                RcpPlusValue value = this.GetDeviceValue(Britetec.RcpPlus.OpCode.eProductIDs);
                variantID = value.GetUInt32(0);
                if (variantID == 0 && this.XmlDeviceDetails != null)
                {
                    variantID = this.XmlDeviceDetails.VariantID;
                }
            }
            else
            {
                RcpPlusValue value = this.GetDeviceValue(Britetec.RcpPlus.OpCode.eProductAndVariantID);
                byte[] data = value.GetByteArray(0);
                if ((data != null) && (data.Length == 12))
                {
                    // Only an array of exactly 12 bytes is used, and the variant is the 32-bit
                    // value at offset 4. Any other length leaves 0, which then falls back to the
                    // XML details when they exist.
                    variantID = ConvertArray.ToUInt32(data, 4);
                }

                if (variantID == 0 && this.XmlDeviceDetails != null)
                {
                    variantID = this.XmlDeviceDetails.VariantID;
                }
            }
            return variantID;
        }

        public void GetDeviceTypeIDs(out UInt32 productID, out UInt32 variantID)
        {
            // Both outputs start at 0, and 0 stays in place when neither the device value nor the
            // XML details provide an ID. On the storage-manager path productID is never set from
            // the device, so it stays 0 there.
            productID = 0;
            variantID = 0;

            uint hw = Ut.ParseAsciiHex(this.HWVersion, 0, 0);
            if (IsStorageManagerFamilyT(hw))
            {
                RcpPlusValue value = this.GetDeviceValue(Britetec.RcpPlus.OpCode.eProductIDs);
                variantID = value.GetUInt32(0);
                if (variantID == 0 && this.XmlDeviceDetails != null)
                {
                    variantID = this.XmlDeviceDetails.VariantID;
                }
            }
            else
            {
                RcpPlusValue value = this.GetDeviceValue(Britetec.RcpPlus.OpCode.eProductAndVariantID);
                byte[] data = value.GetByteArray(0);
                if ((data != null) && (data.Length == 12))
                {
                    // Same 12-byte layout as GetVariantIdOrSubmodelType: product ID at offset 0,
                    // variant ID at offset 4. Each ID that is still 0 is filled from the XML
                    // details on its own.
                    productID = ConvertArray.ToUInt32(data, 0);
                    variantID = ConvertArray.ToUInt32(data, 4);
                }

                if (this.XmlDeviceDetails != null)
                {
                    if (productID == 0)
                    {
                        productID = this.XmlDeviceDetails.ProductID;
                    }

                    if (variantID == 0)
                    {
                        variantID = this.XmlDeviceDetails.VariantID;
                    }
                }
            }
        }


        public bool TryGetDeviceTypeIDs(out UInt32 productID, out UInt32 variantID, out uint frontendFamilyID)
        {
            productID = 0;
            variantID = 0;
            frontendFamilyID = 0;

            // Unlike GetDeviceTypeIDs, this method reads the product and variant array for every
            // device family and accepts arrays of 12 bytes or more. It returns true even when the
            // IDs read are zero.
            RcpPlusValue value = this.GetDeviceValue(Britetec.RcpPlus.OpCode.eProductAndVariantID);
            byte[] data = value.GetByteArray(0);
            if ((data == null) || data.Length < 12)
            {
                return this.TryGetDeviceTypeIDsFromXmlDeviceDetails(out productID, out variantID, out frontendFamilyID);
            }

            // Offsets 0, 4 and 8 hold product, variant and frontend family ID. Any bytes after the
            // twelfth are ignored.
            productID = ConvertArray.ToUInt32(data, 0);
            variantID = ConvertArray.ToUInt32(data, 4);
            frontendFamilyID = ConvertArray.ToUInt32(data, 8);
            return true;

        }

        /// <summary>
        /// This method is a backup in case that the information from the RCP+ is failed or the device is offline.
        /// </summary>
        /// <param name="productID">Product ID. VNSM_REC_PRODUCT_AND_VARIANT_ID[0]</param>
        /// <param name="variantID">Variant ID. VNSM_REC_PRODUCT_AND_VARIANT_ID[1]</param>
        /// <param name="frontendFamilyID">Frontend Family ID. VNSM_REC_PRODUCT_AND_VARIANT_ID[2]</param>
        /// <returns></returns>
        private bool TryGetDeviceTypeIDsFromXmlDeviceDetails(out UInt32 productID, out UInt32 variantID, out uint frontendFamilyID)
        {
            // Returns false with all three outputs at 0 only when there are no XML details.
            // Otherwise it returns true, even if the stored IDs are zero.
            productID = 0;
            variantID = 0;
            frontendFamilyID = 0;

            if (this.XmlDeviceDetails is null)
            {
                return false;
            }

            productID = this.XmlDeviceDetails.ProductID;
            variantID = this.XmlDeviceDetails.VariantID;
            frontendFamilyID = this.XmlDeviceDetails.BicomID;

            return true;
        }

        private bool SetRcppValue(RcpPlusValue rcppValue, RcpHeader hdr, IRTRcpInputStream ris, ValueOptions vo)
        {
            try
            {
                // The reader call is chosen by the value's declared data type, and the result is
                // stored under the parameter number from the reply header. An unlisted type
                // returns false without raising an event or logging.
                switch (rcppValue.DataType)
                {
                    case RcppDataType.Flag:
                        rcppValue.SetValue(hdr.num, ris.readFlag());
                        break;

                    case RcppDataType.TOctet:
                        rcppValue.SetValue(hdr.num, ris.readOctet());
                        break;

                    case RcppDataType.TWord:
                        rcppValue.SetValue(hdr.num, ris.readUShort());
                        break;

                    case RcppDataType.TInt:
                        rcppValue.SetValue(hdr.num, ris.readInt());
                        break;

                    case RcppDataType.TDWord:
                        rcppValue.SetValue(hdr.num, ris.readULong());
                        break;

                    case RcppDataType.POctet:
                        // Variable-length octet payloads take every byte still available in the
                        // stream, so this read must be the last one on that stream.
                        int len = ris.available();
                        byte[] b = new byte[len];
                        ris.read(b, 0, len);
                        rcppValue.SetValue(hdr.num, b);
                        break;

                    case RcppDataType.PString:
                        rcppValue.SetValue(hdr.num, ris.readString());
                        break;

                    case RcppDataType.PUnicode:
                        rcppValue.SetValue(hdr.num, ris.readWString());
                        break;

                    default:
                        return false;
                }
            }
            catch
            {
                // Any read failure is reported in three ways: an error message on the options, an
                // RCP+ event for the header, and an error log entry. The method then returns
                // false.
                vo.ErrorMessage = "Error reading response payload";
                SendRcpPlusEvent(hdr, vo);
                LogNet(LoggingType.Error, hdr, null, vo);
                return false;
            }

            return true;
        }

        private bool SetRcppValueToNull(RcpPlusValue rcppValue, RcpHeader hdr, ValueOptions vo)
        {
            // A null reply removes the entry for that parameter number instead of storing a null,
            // and the method always reports success.
            rcppValue.Remove(hdr.num);

            return true;
        }

        public void SetBicomFrontendID(ushort cameraFrontendID)
        {
            // Does nothing after shutdown, so the stored value, the device type and the warning
            // message stay unchanged.
            if (this.m_shutdown)
            {
                return;
            }

            // IDs from 37 to 63 are treated as no frontend and are stored and reported as 0.
            if (cameraFrontendID >= 37 && cameraFrontendID <= 63)
            {
                // VIP X1
                cameraFrontendID = 0;
            }

            BiComDeviceProperties bcp = null;
            // When the capabilities hold no BiCom properties, new ones are created and stored in
            // m_biComDeviceProperties. Properties found in the capabilities are used but not
            // copied into that field.
            if (this.Capabilities.TryGetBiCom(out bcp) == false)
            {
                bcp = new BiComDeviceProperties(this.Type);
                this.m_biComDeviceProperties = bcp;
            }

            BiComValue value = GetBiComValue("bicom:0002010001us");
            // The value is written, the type set and a Type change raised only when the stored
            // value is missing or differs. Repeating the same ID causes no change event.
            if (value == null || value.GetUInt16() != cameraFrontendID)
            {
                // The ID is stored big-endian, so 300 is written as 0x01, 0x2C.
                byte[] buffer = new byte[2];
                buffer[0] = (byte)((cameraFrontendID >> 8) & 0xFF);
                buffer[1] = (byte)(cameraFrontendID & 0xFF);

                this.AddBiComValueSilent("bicom:0002010001us", buffer);

                bcp.SetType(cameraFrontendID);
                this.SendPropertyChangedEvent(DBProperty.Type);
            }

            // ID 0 sets the missing-frontend warning. A nonzero ID clears the message only when
            // the previous call stored 0, so other warnings are not cleared by every call.
            if (cameraFrontendID == 0)
            {
                this.SetMessage(MessageType.Warning, this.MSG_CameraFrontendNotAvailable);
            }
            else if (this.m_cameraFrontendIDOld == 0)
            {
                this.SetMessage(MessageType.Warning, null);
            }

            this.m_cameraFrontendIDOld = cameraFrontendID;
        }

        private void LoadInitialValuesL1()
        {
            // The wait flag and the Loading state are set before any read is issued, and the level
            // number is recorded so that level 1 can be told apart from later levels.
            this.m_waitForAllInitialValuesSend = true;
            this.m_initialValuesState = InitialValuesState.Loading;
            this.m_loadInitialValuesLevel = 1;
            // This local count only decides whether level 2 starts at once. The shared counter is
            // raised separately inside GetValueOption.
            int initialValuesRequested = 0;

            // The interface identifier is read for firmware above version 1376, and for
            // storage-manager devices from version 1024.
            if ((this.SWVersionInt > 1376 && this.TypeInfo.IsFirmware) || (this.IsStorageManagerFamily && this.SWVersionInt >= 1024))
            {
                this.ReadDeviceValue(OpCode.ECP_interfaceIdentifier, 0, this.GetValueOption());
                initialValuesRequested++;
            }

            // is LocalGui
            if (this.TypeInfo.IsFirmware || this.Type == DeviceType.LocalGuiPC && this.SWVersionInt >= 1024 ||
                this.Type == DeviceType.LocalGuiMP52 && this.SWVersionInt >= 1024 || this.Type == DeviceType.LocalGuiMP50Pro && this.SWVersionInt>= 1024)
            {
                // The enclosing condition binds as firmware of any version, or each listed local
                // GUI type with version 1024 or later. The identification pack is then read only
                // in All mode or while no capability data exists.
                if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || this.m_deviceCapability == null)
                {
                    this.ReadDeviceValue(OpCode.ECP_DeviceIdentificationPack, 0, this.GetValueOption());
                    initialValuesRequested++;
                }
            }

            this.m_waitForAllInitialValuesSend = false;

            // With no reads issued there is no reply to advance loading, so level 2 starts
            // directly. Otherwise ProcessReceivedInitialValues runs once now that the wait flag is
            // cleared.
            if (initialValuesRequested == 0)
            {
                this.LoadInitialValuesL2();
            }
            else
            {
                this.ProcessReceivedInitialValues();
            }
        }

        private void LoadInitialValuesL11()
        {
            // Level 11 issues a single read of the secondary input lines and clears the wait flag,
            // leaving further progress to the reply callback.
            this.m_waitForAllInitialValuesSend = true;
            this.m_initialValuesState = InitialValuesState.Loading;
            this.m_loadInitialValuesLevel = 11;

            this.ReadDeviceValue(OpCode.ECP_Rcp_SecSysInputLines, 0, this.GetValueOption());

            this.m_waitForAllInitialValuesSend = false;
        }

        private void LoadInitialValuesL2()
        {
            this.m_waitForAllInitialValuesSend = true;
            this.m_initialValuesState = InitialValuesState.Loading;
            this.m_loadInitialValuesLevel = 2;

            // Before version 1024, encoders, DVRs and camera stacks get a fresh recording settings
            // dump. From 1024 the recording manager is subscribed to the recording messages
            // instead.
            if (this.SWVersionInt < 1024)
            {
                if (this.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder) || this.Type == DeviceType.DVR || this.Type == DeviceType.CameraStack)
                {
                    this.m_recordingSettingsDump = new RecordingSettingsDump();
                }
            }

            if (this.SWVersionInt >= 1024)
            {
                SubscribeMessage(m_recordingManager, new OpCode[] {
                    OpCode.ECP_Rcp_RecordProfileAboutAll, 
                    OpCode.ECP_Rcp_RecordProfileAboutAll2, 
                    OpCode.ECP_Rcp_RecRep_RecordingControlSingle, 
                    OpCode.ECP_Rcp_RecRep_AboutRecordingStart},
                    DeviceManager.SynchronizingObject);
            }

            if (this.SWVersionInt >= 1792)
            {
                if (this.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
                {
                    ReadDeviceValue(OpCode.ECP_Rcp_PTZ_AboutStandardPeripheral, 0, GetValueOption());
                }
            }

            if (this.TypeInfo.IsFirmware) // whether FW (not FAS, etc.) or VRM (not CPP4 camera) or LocalGui (not CPP4 LocalGui)
            {
                // In MissingValuesOnly mode, MAC and device text are read only when still empty.
                // All mode always reads them again.
                if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || this.MacAddress.Length == 0)
                {
                    ReadDeviceValue(OpCode.ECP_Ethernet_MAC, 0, GetValueOption());
                }

                if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || this.Name.Length == 0)
                {
                    ReadDeviceValue(OpCode.ECP_Rcp_DeviceText, 0, GetValueOption());
                }

                // The video cameras value is read with parameter number 2, unlike the other reads
                // here, which use 0.
                this.ReadDeviceValue(OpCode.ECP_Rcp_VideoCameras, 2, this.GetValueOption());

                if (this.SWVersionInt >= 1104)
                {
                    this.ReadDeviceValue(OpCode.ECP_NumberCameras, 0, this.GetValueOption());
                }

                // The device GUID is read only when the XML details lack one and the version is at
                // least 1360.
                if (XmlDeviceDetails == null || (XmlDeviceDetails != null && string.IsNullOrEmpty(XmlDeviceDetails.DeviceGUID)))
                {
                    // DeviceGUID
                    if (this.SWVersionInt >= 1360)
                    {
                        ReadDeviceValue(OpCode.ECP_UAGUUID, 0, GetValueOption());
                    }
                }

                // Input names are requested per input, numbered 1 to VideoInputCount, and only for
                // devices with more than one input. A single-input device keeps its name unread
                // here.
                if (this.Capabilities?.VideoInputCount > 1)
                {
                    for (ushort i = 1; i <= this.Capabilities?.VideoInputCount; i++)
                    {
                        this.ReadDeviceValue(OpCode.ECP_Rcp_VideoInputName, i, this.GetValueOption());
                    }
                }

                if (this.SWVersionInt >= 1552)
                {
                    ReadDeviceValue(OpCode.ECP_LocalOutputPreferences, 0, GetValueOption());
                    ReadDeviceValue(OpCode.ECP_LocalOutputPreferences_2, 0, GetValueOption());
                }

                ReadSealStatus();

                DeviceType firmwareType = this.Type;
            // Some firmware types read the video status. Older Autodome and Dinion firmware, at
            // version 1024 or lower, loads the config script instead. HD v2 types read four
            // I-frame refresh monitoring entries, numbered 1 to 4.
            switch (firmwareType)
                {
                    case DeviceType.FirmwareVIP:
                    case DeviceType.FirmwareVIPX:
                        this.ReadDeviceValue(OpCode.ECP_VideoStatus, 0, this.GetValueOption());
                        break;

                    case DeviceType.FirmwareAutodome:
                    case DeviceType.FirmwareDinion:
                    case DeviceType.FirmwareDinionIP:
                        if (this.SWVersionInt > 1024)
                        {
                            this.ReadDeviceValue(OpCode.ECP_VideoStatus, 0, this.GetValueOption());
                        }
                        else
                        {
                            this.LoadConfigJS();
                        }
                        break;

                    case DeviceType.FirmwareDinionHDv2:
                    case DeviceType.FirmwareDinionIPhdv2:
                        for (ushort i = 1; i <= 4; i++)
                        {
                            this.ReadDeviceValue(OpCode.ECP_Rcp_IFrm_RefreshMonitoring, i, this.GetValueOption());
                        }
                        break;
                }

              if (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder) && this.SWVersionInt < 1040)
                {
                    // Encoders below version 1040 switch to the older initial-value handling and
                    // read the current stream profile.
                    this.m_loadInitialValuesOld = true;
                    this.ReadDeviceValue(OpCode.eCurrentStreamProfile, 0, this.GetValueOption());
                }

                if (SWVersionInt > 1104 && m_loadLocalHttpPort == true)
                {
                    // Local network and web access settings are read only above version 1104 and
                    // only when m_loadLocalHttpPort is set.
                    ReadDeviceValue(OpCode.ECP_Rcp_NetServSettings, 0, GetValueOption());
                    //Rcp_WebAccessService
                    ReadDeviceValue(OpCode.ECP_Rcp_WebAccessSettings, 0, GetValueOption());
                }

                // The IDs come from values already cached. The external product identifier is read
                // only when the product ID equals 111.
                GetDeviceTypeIDs(out UInt32 productID, out UInt32 variantID);
                if (productID == 111)
                {
                    ReadDeviceValue(OpCode.ECP_ExternalProductIdentifier, 0, GetValueOption());
                }
            }
            else // is NOT firmware
            {
                // For non-firmware storage-manager devices, the device text and host name are read
                // together when in All mode or when the name is empty.
                if (this.IsStorageManagerFamily)
                {
                    if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || this.Name.Length == 0)
                    {
                        this.ReadDeviceValue(OpCode.ECP_Rcp_DeviceText, 0, this.GetValueOption());
                        this.ReadDeviceValue(OpCode.ECP_Ethernet_HostName, 0, this.GetValueOption());
                    }

                    if (this.SWVersionInt >= 544)
                    {
                        this.ReadDeviceValue(OpCode.ECP_Rcp_NetServSettings, 0, this.GetValueOption());
                    }

                    if (this.SWVersionInt >= 768)
                    {
                        // Product IDs count as needed when the XML details are missing or have an
                        // empty GUI device type. Unit settings are read only when there are no XML
                        // details at all.
                        bool needsProductIDs = XmlDeviceDetails == null || XmlDeviceDetails.DeviceTypeGUI == null || XmlDeviceDetails.DeviceTypeGUI.Length == 0;
                        if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || needsProductIDs)
                        {
                            this.ReadDeviceValue(OpCode.ECP_StorageManagerDeviceTypeGUID, 0, this.GetValueOption());
                            this.ReadDeviceValue(OpCode.eProductIDs, 0, this.GetValueOption());
                        }

                        if (XmlDeviceDetails == null)
                        {
                            this.ReadDeviceValue(OpCode.ECP_Rcp_LCM_UnitSettings, 0, this.GetValueOption());
                        }
                    }
                }

                switch (this.Type)
                {
                    case DeviceType.SafireG2Recorder:
                    case DeviceType.CPP7ageneration:
                        if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || this.Name.Length == 0)
                        {
                            this.ReadDeviceValue(OpCode.ECP_Rcp_DeviceText, 0, this.GetValueOption());
                        }
                        break;
                }
            }

            switch (Type)
            {
                case DeviceType.VirtualSwitchingGroup:
                    // The virtual switching group reads available cameras and the second device
                    // ID, then builds its camera list at once from whatever values are cached at
                    // this moment.
                    this.ReadDeviceValue(OpCode.eAvailableCameras, 0, this.GetValueOption());
                    //Fillup device IDs for VSG... ("1.0.0.0", "1.0.0.2", "1.0.0.3", "1.0.0.4")
                    this.ReadDeviceValue(OpCode.eSecondDeviceID, 0, this.GetValueOption());
                    LoadVSGConfig();
                    break;

                case DeviceType.Elite24Recorder:
                case DeviceType.Elite16Recorder:
                case DeviceType.SafireRecorder:
                case DeviceType.SafireHybridRecorder:
                    this.ReadDeviceValue(OpCode.eAvailableCameras, 0, this.GetValueOption());
                    // Cluster group settings are read again in All mode, or when none are held
                    // yet.
                    if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All || m_clusterGroupSettings == null)
                    {
                        this.ReadDeviceValue(OpCode.eClusterGroupSettings, 0, this.GetValueOption());
                    }
                    break;

                case DeviceType.ExtremeRecorder:
                case DeviceType.ExtremeIPSRecorder:
                case DeviceType.ExtremeHybridRecorder:
                case DeviceType.ExtremeIPSHybridRecorder:
                    //This information is copied here because the priority of the XML.
                    if (this.SWVersionInt >= 2384)
                    {
                        // The disc array layout is read from version 2384. The device parameters
                        // and paths are read from 256, except on the ExtremeHybridRecorder type.
                        this.ReadDeviceValue(OpCode.eNVR_DiscArrayDataLayout, 0, this.GetValueOption());
                    }

                    if (this.SWVersionInt >= 256 && this.Type != DeviceType.ExtremeHybridRecorder)
                    {
                        //Without it the UI not open in a hybrid recorder.
                        this.ReadDeviceValue(OpCode.eNVR_DiscArrayDevPar, 0, this.GetValueOption());
                        this.ReadDeviceValue(OpCode.eNVR_DiscArrayPaths, 0, this.GetValueOption());
                    }
                    break;
            }
            if (this.SWVersionInt >= 1424)
            {
                // This read uses ValueOptions.ReadValueOptions instead of GetValueOption, so it is
                // not counted in m_initialValuesRequested.
                ReadDeviceValue(OpCode.eSalvoCfgSoss, 0, ValueOptions.ReadValueOptions());
            }
            // The BiCom reads are issued while the wait flag is still set, so their counted
            // requests belong to the same level-2 batch.
            LoadInitialValuesBiCom();

            if (this.m_loadInitialValuesMode == LoadInitialValuesMode.All && TypeInfo.IsCPPxCamera)
            {
                this.ReadDeviceValue(OpCode.eDevBasicImgSettings, 0, this.GetValueOption());
                this.ReadDeviceValue(OpCode.eDevPixelImgSettings, 0, this.GetValueOption());
            }

            // The flag is cleared after the two image-setting reads, and
            // ProcessReceivedInitialValues is then called by hand so that a level whose replies
            // have all come in already still moves on.
            this.m_waitForAllInitialValuesSend = false;
            this.ProcessReceivedInitialValues();
        }

        private void LoadVSGConfig()
        {
            UInt32 availableCameras = 0;
            // The available-camera bitmask is taken from the cached value without waiting for any
            // pending read. A value that is not cached yet gives an empty camera list.
            var rcppValue = GetDeviceValue((ushort)0xD105);
            if (rcppValue != null)
            {
                availableCameras = rcppValue.GetUInt32(0);
            }

            var cameras = new SortedList<int, ISubDevice>();
            for (ushort i = 0; i < 32; i++)
            {
                // Bit i stands for camera i + 1. For example, a mask of 5 (bits 0 and 2) creates
                // cameras 1 and 3.
                if ((availableCameras & (1 << i)) == 0)
                {
                    continue;
                }

                int cameraNumber = i + 1;
                cameras.Add(cameraNumber, new Camera(cameraNumber, this));

                // The request payload holds the camera number big-endian in the first two bytes,
                // followed by two zero bytes. Camera 3 becomes 00 03 00 00.
                byte[] data = { (byte)((cameraNumber >> 8) & 0xFF), (byte)(cameraNumber & 0xFF), 0, 0 };
                // POctet
                ReadDeviceValue(OpCode.eVirtDevInputSwConfig, (ushort)cameraNumber, data, RcppDataType.POctet, GetValueOption()); //VNSM_REC_VIRT_INPUT_SW_CONFIG
                // camera name
                ReadDeviceValue(OpCode.ECP_Rcp_VideoInputName, (ushort)cameraNumber, GetValueOption());
            }

            // The list is passed on even when it is empty, so a mask with no bits set replaces the
            // cameras with none.
            UpdateCameras(cameras);
        }

        #region BiCom

        private void LoadInitialValuesBiCom()
        {

            // Only devices that speak BiCom and have an address other than DefaultIP get BiCom
            // reads.
            if (!TypeInfo.Protocol.HasFlag(DTProtocol.BiCom))
            {
                return;
            }

            if (URL.IpAddress == DefaultIP)
            {
                return;
            }

            LoadInitialValuesMode loadInitialValuesMode = LoadInitialValuesMode.All;
            bool doBiComFrontendReading = true;
            // All mode is chosen only when BiCom properties exist and IntType is 0xFF. In the
            // MissingValuesOnly mode, the frontend read is skipped when the XML details already
            // hold a positive frontend ID.
            if (this.m_biComDeviceProperties is null || m_biComDeviceProperties.IntType != 0xFF)
            {
                loadInitialValuesMode = LoadInitialValuesMode.MissingValuesOnly;
            }

            if (loadInitialValuesMode == LoadInitialValuesMode.MissingValuesOnly)
            {
                if(XmlDeviceDetails != null && XmlDeviceDetails.CameraFrontendID > 0)
                {
                    doBiComFrontendReading = false;
                }
            }

            // Camera name
            if (SWVersionInt >= 1632)//HNVR_VERSION_WEB_C
            {
                // The BiCom camera name is read from version 1632.
                this.ReadBiComValue("bicom:0002037001a", this.GetValueOption());
            }

            if (this.LoadBicomCameraFeatures)
            {
                // Features are read once per input, each numbered from 1 through
                // ConfBicomCommandNumDescr. A count of 1 or less, 0 included, still issues one
                // read for input 1.
                int cameraCount = DeviceTools.RealVideoInputCount(this);
                
                if(cameraCount > 1) { 
                    for (ushort i = 1; i <= cameraCount; i++)
                    {
                        ValueOptions options = GetValueOption();
                        options.ConfBicomCommandNumDescr = i;
                        // Camera Features
                        this.ReadBiComValue("bicom:0004052001a", options);
                    }
                }
                else
                {
                    ValueOptions options = GetValueOption();
                    options.ConfBicomCommandNumDescr = 1;
                    // Camera Features
                    this.ReadBiComValue("bicom:0004052001a", options);
                }
            }

            // BiCom Frontend
            if (SWVersionInt < 1280 && doBiComFrontendReading)
            {
                // The frontend ID read is limited to versions below 1280.
                this.ReadBiComValue("bicom:0002010001us", this.GetValueOption());
            }
        }

        #endregion

        private ValueOptions GetValueOption()
        {
            // Every call adds one to the shared outstanding-request count and routes the reply to
            // ProcessReceivedInitialValues. Each call should therefore be paired with exactly one
            // read that is actually sent.
            ValueOptions vo = new ValueOptions(this.ProcessReceivedInitialValues, this.m_sid);
            this.m_initialValuesRequested++;
            return vo;
        }
    }
}
