/*
 * Checks the configuration value models against hand-built device payloads. Field and Service
 * assemble length-and-tag records, the models parse them into items, and some tests compare the
 * bytes a model writes back with a freshly built payload. Other tests read bit fields and
 * big-endian numbers out of raw byte arrays and check the type queries of BiComDeviceProperties.
 * They also check the marks that status payloads use for unknown values, and how ValueOptions
 * routes answers and errors to its callback.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Xunit;

namespace ConfigManager.Tests
{
    public class ValueModelTests
    {
        /// <summary>
        /// Builds one record: a two-byte big-endian length that counts the four header bytes too, a
        /// two-byte big-endian tag, then the data, so Field(3, 1) gives { 0, 5, 0, 3, 1 }.
        /// </summary>
        private static byte[] Field(ushort tag, params byte[] data)
        {
            int length = data.Length + 4;
            return new byte[] { (byte)(length >> 8), (byte)length, (byte)(tag >> 8), (byte)tag }.Concat(data).ToArray();
        }

        /// <summary>
        /// Builds a network service entry: fields 1 (four-byte big-endian id), 2 (ASCII label
        /// ending in NUL), 3 (one enable byte) and 4 (two-byte big-endian port), in that order, as
        /// the data of one record with tag 0x8000.
        /// </summary>
        private static byte[] Service(uint id, string label, byte enable, ushort port)
        {
            byte[] fields = Field(1, (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id)
                .Concat(Field(2, System.Text.Encoding.ASCII.GetBytes(label + "\0")))
                .Concat(Field(3, enable))
                .Concat(Field(4, (byte)(port >> 8), (byte)port)).ToArray();
            return Field(0x8000, fields);
        }

        [Fact]
        public void NetworkServicesAreFoundByLabelAndWrittenBackWithTheChangedEnable()
        {
            // The six-byte tag 5 record between the two entries is not listed as a service, so the
            // reader has to step over it by its length and still find the RCP entry after it.
            byte[] payload = Service(1, "HTTP", 1, 80).Concat(Field(0x0005, 9, 9)).Concat(Service(7, "RCP", 0, 1756)).ToArray();
            ConfNetworkServices services = new ConfNetworkServices(payload);

            Assert.Equal(new[] { "HTTP", "RCP" }, services.Items.Select(i => i.Label));
            ConfNetworkServicesItem rcp = services.Get("RCP");
            Assert.Same(rcp, services.Get(7u));
            Assert.Equal(1756u, rcp.UdpTcpPort);
            Assert.Equal(0u, rcp.Enable);

            // The page switches the service on and sends the whole entry back in the form it came.
            rcp.Enable = 1;
            // Only the enable byte differs from the entry as read, so an exact byte match shows
            // that the id, label, port and outer 0x8000 record are written back unchanged.
            Assert.Equal(Service(7, "RCP", 1, 1756), rcp.GetByteArrayForWrite());
            Assert.Null(services.Get("FTP"));
        }

        [Fact]
        public void NetworkServicesStopAtARecordThatRunsPastTheEnd()
        {
            // The trailing record claims 0x40 = 64 bytes with tag 0x8000, but only five bytes
            // remain, so parsing ends there and keeps just the HTTP entry.
            byte[] payload = Service(1, "HTTP", 1, 80).Concat(new byte[] { 0x00, 0x40, 0x80, 0x00, 0x00 }).ToArray();
            Assert.Single(new ConfNetworkServices(payload).Items);
            Assert.Empty(new ConfNetworkServices(null).Items);
        }

        [Fact]
        public void AStorageAccountValueThatCannotBeWrittenKeepsTheOldTag()
        {
            byte[] payload = { 0, 13, 0, 4, 0, 0, 0x03, 0xE8, 0, 2, 0, 4, (byte)'F', (byte)'T', (byte)'P', 0 };
            ConfAccountSettings2 account = new ConfAccountSettings2(payload);
            // An empty string cannot be taken as a MaxBitrate value, so the indexer setter throws
            // InvalidDataException.
            Assert.Throws<System.IO.InvalidDataException>(() => account[Britetec.VidosLite.ConfigManager.DynLayout.StorageAccounts.TagID.MaxBitrate] = "");
            // After that rejected write, ConfigData is still byte for byte the payload it was
            // built from.
            Assert.Equal(payload, account.ConfigData);
        }

        [Fact]
        public void CameraLocationItemsReadWhatTheyWrite()
        {
            ConfCameraPositionItem position = new ConfCameraPositionItem { Tag = ConfCameraPositionTagEn.Wgs1984String, LatitudeString = "48.1", LongitudeString = "11.5", HeightString = "520" };
            ConfCameraOrientationItem orientation = new ConfCameraOrientationItem { Tag = OrientationCalibrationTagEn.PanOnlyString, PanString = "90" };
            ConfCameraSurroundingItem none = new ConfCameraSurroundingItem { Tag = ConfCameraSurroundingTagEn.No, ElevationString = "3" };

            // A No item is placed before the WGS item, so GetItem has to find the second record by
            // its tag, and both records are kept.
            ConfCameraPosition readPosition = new ConfCameraPosition(new ConfCameraPositionItem { Tag = ConfCameraPositionTagEn.No }.GetByteArray().Concat(position.GetByteArray()).ToArray());
            ConfCameraPositionItem wgs = readPosition.GetItem(ConfCameraPositionTagEn.Wgs1984String);
            Assert.Equal(2, readPosition.Items.Count);
            Assert.Equal(new[] { "48.1", "11.5", "520" }, new[] { wgs.LatitudeString, wgs.LongitudeString, wgs.HeightString });
            // A coordinate never set on the item reads back as an empty string, not null.
            Assert.Equal("", wgs.XString);

            ConfCameraOrientationItem pan = new ConfCameraOrientation(orientation.GetByteArray()).GetItem(OrientationCalibrationTagEn.PanOnlyString);
            Assert.Equal("90", pan.PanString);
            Assert.Equal("", pan.TiltString);

            // Only a *String tag carries values.
            Assert.Equal("", new ConfCameraSurrounding(none.GetByteArray()).GetItem(ConfCameraSurroundingTagEn.No).ElevationString);
        }

        [Fact]
        public void KeyboardCameraTableKeepsTheCamerasAndTheirUrlOptions()
        {
            ConfKbdConfigCameraStr camera = new ConfKbdConfigCameraStr(2, 1, 0, "rcpp://192.0.2.10", 12);
            Dictionary<string, string> options = camera.GetUrlOptions();
            options["protocol"] = "tcp";
            options["multicast"] = "true";
            camera.SetUrlOptions(options);
            camera.IsONVIF = true;

            ConfKbdConfig config = new ConfKbdConfig(null);
            config.Cameras.Add(camera);
            config.Salvos.Add(new ConfKbdConfigSalvo2(5, 1, 1, 3) { CameraTableKeys = new List<ushort> { 12, 14 } });

            // Cameras and salvos are serialized as separate tables chosen by TypeEn, and one parse
            // of both tables concatenated has to fill both lists.
            ConfKbdConfig read = new ConfKbdConfig(config.GetByteArray(ConfKbdConfig.TypeEn.Camera).Concat(config.GetByteArray(ConfKbdConfig.TypeEn.Salvo)).ToArray());
            ConfKbdConfigCameraStr readCamera = read.GetCameraByKey(12);
            Assert.Equal(new object[] { (byte)2, (byte)1, "rcpp://192.0.2.10", true }, new object[] { readCamera.Line, readCamera.Coder, readCamera.URL, readCamera.IsONVIF });
            Assert.Equal("tcp", readCamera.GetUrlOptions()["protocol"]);
            Assert.Equal(new ushort[] { 12, 14 }, read.GetSalvoByKey(3).CameraTableKeys);
            Assert.Equal((ushort)5, read.GetSalvoByIndex(0).Duration);
            // Only one camera was added, so index 1 is past the end and gives null rather than an
            // exception.
            Assert.Null(read.GetCameraByIndex(1));
        }

        [Fact]
        public void KeyboardCameraMappingDropsTheKeysThatLeftTheTable()
        {
            // Two four-byte entries, each led by a big-endian key (12, then 14) and followed by
            // two more bytes.
            ConfKbdConfigCameraMapping mapping = new ConfKbdConfigCameraMapping(new byte[] { 0, 12, 0, 1, 0, 14, 0, 2 });
            mapping.Remap(new List<ushort> { 14 });
            // Remap keeps only the entries whose key is in the list, so the entry for 12 is
            // dropped and the entry for 14 stays with its bytes unchanged.
            Assert.Equal(new byte[] { 0, 14, 0, 2 }, mapping.GetByteArray());
        }

        [Fact]
        public void ImagePipeFeaturesAreBitsOfTheBigEndianFieldFromTheFrontend()
        {
            ImagePipeFeatures features = new ImagePipeFeatures();
            // The frontend sends the field most significant byte first: bits 0 (day/night), 2
            // (WDR) and 11 (customized exposure).
            features.Set(new byte[] { 0x00, 0x00, 0x08, 0x05 });
            Assert.True(features.DayNightSwitch);
            Assert.False(features.IRIlluminatorPresent);
            Assert.True(features.WDR);
            Assert.True(features.CustomizedExposureControl);
            Assert.False(features.MotorizedBackFocus);

            BiComDeviceCapabilities capabilities = new BiComDeviceCapabilities();
            // The last byte 0x21 sets bits 0 and 5, and from it Defog reads 1, DefogIntensities 2
            // and Wiper 0.
            capabilities.Set(new byte[] { 0x00, 0x00, 0x00, 0x21 });
            Assert.Equal(1, capabilities.Defog);
            Assert.Equal(2, capabilities.DefogIntensities);
            Assert.Equal(0, capabilities.Wiper);
        }

        [Fact]
        public void ACapabilityListBuiltFromCountsReportsEachAudioOutputOnce()
        {
            var list = new ConfCapabilityList(new Dictionary<int, string> { { 1, "Camera 1" } }, 0, 1, 2, 0, 0);
            Assert.Equal(2, list.AudioOutputCount);
        }

        [Fact]
        public void BiComFrontendTypeTellsSeriesLensAndVideoStandard()
        {
            BiComDeviceProperties dome = new BiComDeviceProperties(DeviceType.AutoDomeDevice);
            dome.SetType((ushort)BiComDeviceType.VG4AutoDome_500_s_36x_dn_hr);
            // TypeStringAsciiHex spells the type code as four hex digits.
            Assert.Equal("0356", dome.TypeStringAsciiHex);
            Assert.True(dome.IsUnity() && dome.Is36XHead() && dome.IsDayNight() && dome.IsPTZAvailable() && dome.IsVCAAvailable());
            Assert.False(dome.IsBasic() || dome.Is18xColor());
            Assert.Equal(99, dome.GetG4ADMaxScenes());

            BiComDeviceProperties fixedDome = new BiComDeviceProperties(DeviceType.AutoDomeDevice);
            fixedDome.SetType((ushort)BiComDeviceType.VG4AutoDome_200_s_f_c);
            Assert.False(fixedDome.IsPTZAvailable());
            Assert.Equal(0, fixedDome.GetG4ADMaxScenes());

            BiComDeviceProperties camera = new BiComDeviceProperties(DeviceType.Unknown);
            camera.SetType((ushort)BiComDeviceType.FlexiDome_DN_IP_PAL);
            Assert.True(camera.IsPAL());
            Assert.False(camera.IsNTSC());
            camera.SetType((ushort)BiComDeviceType.DinionIP_NWC_0455_20P);
            Assert.True(camera.IsPAL());
            camera.SetType(0x7777);
            Assert.Equal("0x7777", camera.GetDeviceTypeString());
            Assert.False(camera.IsPAL());

            Assert.Equal("05.60.00.1A", BiComDeviceProperties.GetVersionString(0x0560001A, 16));
            Assert.Equal("05.96.00.26", BiComDeviceProperties.GetVersionString(0x0560001A, 10));
        }

        [Fact]
        public void StatusPayloadsMarkWhatTheDeviceDoesNotTell()
        {
            // The layout is a first byte, a four-byte big-endian size, a 16-byte manufacturer name
            // padded with NULs, then a 16-byte product string padded with spaces.
            byte[] card = new byte[] { 0xFF, 0x00, 0x00, 0x3B, 0x9A }.Concat(System.Text.Encoding.ASCII.GetBytes("SanDisk".PadRight(16, '\0') + "Industrial".PadRight(16, ' '))).ToArray();
            ConfSDCardLifeSpanStatus status = new ConfSDCardLifeSpanStatus(card);
            // The first byte 0xFF reads as -1, the same value a null payload gives.
            Assert.Equal(-1, status.EstimatedLiveSpanPercentDone);
            // 0x00003B9A is 15258, and the names come back without their padding.
            Assert.Equal(15258u, status.Size);
            Assert.Equal("SanDisk", status.ManfName);
            Assert.Equal("Industrial", status.ProdString);
            Assert.Equal(-1, new ConfSDCardLifeSpanStatus(null).EstimatedLiveSpanPercentDone);

            // The first byte 2 reads as Connected, and the next four bytes are the big-endian
            // Reason, 4.
            Assert.Equal(ConfSocketKnockerStatus.SKSStateEn.Connected, new ConfSocketKnockerStatus(new byte[] { 2, 0, 0, 0, 4 }).State);
            Assert.Equal(4u, new ConfSocketKnockerStatus(new byte[] { 2, 0, 0, 0, 4 }).Reason);

            // In the Field layout, tag 4 carries the NUL-terminated address and tag 6 carries the
            // port 0x01BB = 443.
            ConfLinkedDeviceDiscover linked = new ConfLinkedDeviceDiscover(Field(4, System.Text.Encoding.UTF8.GetBytes("192.0.2.7\0")).Concat(Field(6, 0x01, 0xBB)).ToArray());
            Assert.True(linked.IsValid);
            Assert.Equal((ushort)443, linked.HttpsPort);
            Assert.False(new ConfLinkedDeviceDiscover(null).IsValid);
        }

        [Fact]
        public void AnInt32ContainerResetForNewValuesListsOnlyThose()
        {
            Int32ValueContainer values = new Int32ValueContainer();
            values.Value = 1;
            // Reset drops the 1 stored before it, so ValuesList holds only the value set
            // afterwards.
            values.Reset();
            values.Value = 2;
            Assert.Equal(new[] { 2 }, values.ValuesList);
        }

        [Fact]
        public void ValueOptionsAnswerTheCallbackUnderTheCommandAndCarryTheError()
        {
            List<string> answers = new List<string>();
            // The callback writes each answer as command id, "=", the value, and " error " plus
            // Status when the options carry an error.
            ValueOptions vo = new ValueOptions((id, val, options) => answers.Add(id + "=" + val + (options.Error ? " error " + options.Status : "")), "tag")
            {
                CommandID = "rcpp:00190430n1"
            };

            Assert.True(vo.IsReadOperation);
            Assert.True(vo.SendResponse("Entrance"));
            // The copy answers through the same callback, and the command id passed to
            // SendResponse is used for that answer instead of the copied CommandID.
            Assert.True(new ValueOptions(vo) { Tag = 3 }.SendResponse("Yard", "rcpp:00190430n2"));
            // SendError answers under vo's CommandID with an empty value and Status 0x240 = 576;
            // the message text does not appear in the answer string.
            Assert.True(vo.SendError(0x240, "no such camera"));
            Assert.Equal(new[] { "rcpp:00190430n1=Entrance", "rcpp:00190430n2=Yard", "rcpp:00190430n1= error 576" }, answers);
            Assert.Equal("tag", vo.sTag);
            Assert.Equal(5, vo.IntTag(5).iTag);

            // An error message alone marks a failure too; without a callback nothing is answered.
            Assert.True(new ValueOptions { ErrorMessage = "Device disposed" }.Error);
            Assert.False(new ValueOptions().SendResponse(null));
        }
    }
}
