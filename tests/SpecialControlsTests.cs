/*
 * Checks that VCA configuration tags and other device payload helpers decode hand-built bytes and
 * write them back unchanged. EditorArea and EditorConfiguration build a two-area polygon
 * sensitivity mask configuration. Four tests then reparse its buffer: directly, through a profile
 * cache, or after wrapping it in containers. Other tests feed literal payloads to fire masks,
 * sensitive areas, tamper detection, encoder modes, recording profiles, audio coder lists, relay
 * actions and gateway entries, then compare the decoded fields. Two nested subclasses reach
 * protected members so that a reference image answer and gateway values can be fed in without a
 * device.
 */
using System.Linq;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.Tags;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;

namespace ConfigManager.Tests
{
    public class SpecialControlsTests
    {
        /// <summary>A polygon area as the polygon editor encodes it: header bytes, then big-endian vertices padded to maxNodes.</summary>
        private static byte[] EditorArea(int maxNodes, bool rect, params ushort[] xy)
        {
            // Two header bytes, then four bytes per vertex slot (x and y, two bytes each); with
            // maxNodes 8 that is 34 bytes, and unused slots stay zero.
            var arr = new byte[2 + maxNodes * 4];
            // The first header byte carries the vertex count minus three: six values (a triangle)
            // write 0, eight values (a quadrangle) write 1; NumberOfVertices reads 3 and 4 back.
            BitTools.SetBits(arr, 0, 0, 6, (byte)(xy.Length / 2 - 3));
            // The top bit of the second header byte marks a rectangle; the first test reads it
            // back with & 0x80.
            if (rect)
                BitTools.SetBit(arr, 1, 7, true);
            // Each coordinate takes two bytes, high byte first, at offset 2 + 2i, so x and y
            // alternate; e.g. 300 = 0x012C is stored as 0x01, 0x2C.
            for (int i = 0; i < xy.Length; i++)
            {
                arr[2 + i * 2] = (byte)(xy[i] >> 8);
                arr[3 + i * 2] = (byte)xy[i];
            }
            return arr;
        }

        private static VcaConfiguration EditorConfiguration()
        {
            var config = new VcaConfiguration(331522u);
            // Two image areas of at most eight nodes each, matching the maxNodes passed to
            // EditorArea and the limits tag below.
            var mask = new VcaSensitivityMaskPolygonBased(2, 8);
            mask.SetPolygon(0, EditorArea(8, false, 10, 20, 300, 20, 150, 400));
            mask.SetPolygon(1, EditorArea(8, true, 0, 0, 640, 0, 640, 480, 0, 480));
            // Three tags are added; the mask's tag id is 68 (0x44), which the tests read it back
            // by.
            config.AddTag(new VcaConfigLimits { MaximumNodes = 8, RectangleMode = true });
            config.AddTag(new VcaFrameResolution { Width = 640, Height = 480 });
            config.AddTag(mask);
            return config;
        }

        [Fact]
        public void PolygonMaskConfigurationReadsBackFromItsBuffer()
        {
            // Building from Buffer reparses the serialized bytes, so every assert below checks the
            // encoding, not the objects built above.
            var parsed = new VcaConfiguration(EditorConfiguration().Buffer);

            Assert.Equal(331522u, parsed.Id);
            var mask = parsed.GetTag(68) as VcaSensitivityMaskPolygonBased;
            Assert.NotNull(mask);
            Assert.Equal(2, mask.NumberOfImageAreas);
            Assert.Equal(3u, mask.NumberOfVertices(0));
            Assert.Equal(4u, mask.NumberOfVertices(1));
            // Vertex 2 of area 0 is the third x, y pair given to EditorArea: (150, 400).
            Assert.Equal(150u, mask.VertexX(0, 2));
            Assert.Equal(400u, mask.VertexY(0, 2));
            Assert.Equal(640u, mask.VertexX(1, 2));
            Assert.Equal(480u, mask.VertexY(1, 3));
            // GetImageAreaPos(1) is the offset of area 1's header in the payload; + 1 is the
            // header byte that holds the rectangle bit.
            Assert.True((mask.Payload[mask.GetImageAreaPos(1) + 1] & 0x80) != 0);
            var limits = (VcaConfigLimits)parsed.GetTag((uint)VcaConfigTag.TagEnum.Limits);
            Assert.Equal(8, limits.MaximumNodes);
            Assert.True(limits.RectangleMode);
            Assert.Equal(480, ((VcaFrameResolution)parsed.GetTag((uint)VcaConfigTag.TagEnum.FrameResolution)).Height);
        }

        [Fact]
        public void DeviceProfileCacheSplitsTheBufferIntoTheSameTags()
        {
            var config = EditorConfiguration();
            var profile = new VCAConfigProfile();

            // Load splits the buffer into its tags, keyed by tag id.
            profile.Load(config.Buffer);

            Assert.Equal(new uint[] { 0x22, 0x23, 0x44 }, profile.VcaTags.Keys.ToArray());
            // The cached payload of the mask tag must match the configuration's byte for byte.
            Assert.Equal(config.GetTag(0x44).Payload, profile.VcaTags[0x44]);
        }

        [Fact]
        public void JoinedViprocAndOperatorBlocksSplitAgain()
        {
            var viproc = new VcaConfiguration(0x00050F02u);
            viproc.AddTag(new VcaTrackingSettings { TrackingMode = 6 });
            var op = new VcaConfiguration(0x00050F02u);
            op.AddTag(new VcaConfigTag(0x0200, new byte[] { 1, 2, 3 }));
            var joined = new VcaConfiguration(viproc.Id);
            // The joined configuration carries the viproc block first, then the operator block,
            // both with the same id.
            joined.AddContainer(viproc);
            joined.AddContainer(op);

            var parsed = new VcaConfiguration(joined.Buffer);

            Assert.True(parsed.HasContainer());
            Assert.Equal(viproc.Buffer, parsed.GetViproc().Buffer);
            Assert.Equal(op.Buffer, parsed.GetOperator().Buffer);
            // The tag is looked up by configuration id, which finds it in the viproc block.
            var tracking = (VcaTrackingSettings)parsed.GetTag((uint)VcaConfigTag.TagEnum.TrackingSettings, parsed.Id);
            Assert.Equal(6, tracking.TrackingMode);
            tracking.TrackingMode = (byte)VcaTrackingSettings.TrackingModeTypes.Tracking2D;
            // Writing the changed tag back goes into the viproc block (TrackingMode reads 1 for
            // Tracking2D), and the operator block's bytes stay as they were.
            parsed.InsertTag(tracking, parsed.Id);
            Assert.Equal(1, ((VcaTrackingSettings)parsed.GetViproc().GetTag((uint)VcaConfigTag.TagEnum.TrackingSettings)).TrackingMode);
            Assert.Equal(op.Buffer, parsed.GetOperator().Buffer);

            // Without containers, GetViproc returns the configuration itself and GetOperator
            // returns null.
            var plain = new VcaConfiguration(viproc.Buffer);
            Assert.False(plain.HasContainer());
            Assert.Same(plain, plain.GetViproc());
            Assert.Null(plain.GetOperator());
        }

        [Fact]
        public void BuiltContainerKeepsTheViprocBlockAndOneDetectorBlock()
        {
            var plain = EditorConfiguration().Buffer;
            var config = new VcaConfiguration(plain);

            // Called twice; the viproc block still equals the plain buffer afterwards, so the
            // second call does not wrap it again.
            config.BuildContainer();
            config.BuildContainer();
            config.SetAlarmMask(new byte[] { 0x82, 0, 0xFF, 0xFF });
            config.AddContainer(new VcaConfiguration(new byte[] { 2, 0, 0, 1, 0, 0, 0, 0 }));
            // The detector block, added as a container, is found again by DetectorParamsId after
            // the reparse.
            var detector = new VcaConfiguration(VcaConfiguration.DetectorParamsId);
            detector.AddTag(new VcaConfigTag(0x0300, new byte[] { 9 }));
            config.AddContainer(detector);

            var parsed = new VcaConfiguration(config.Buffer);
            Assert.Equal(plain, parsed.GetViproc().Buffer);
            Assert.Equal(new byte[] { 0x82, 0, 0xFF, 0xFF }, parsed.GetAlarmMask().Mask);
            Assert.Equal(detector.Buffer, parsed.GetContainer(VcaConfiguration.DetectorParamsId).Buffer);
            Assert.Null(parsed.GetOperator());
            // The mask tag is still reachable through the containers.
            Assert.NotNull(parsed.GetTag(68));
        }

        [Fact]
        public void FireMaskAreasAreFoundPastVerificationTimeEntries()
        {
            // Two areas as the fire mask editor writes them: a smoke verification triangle with one
            // verification time entry, then a quadrangle without entries.
            byte[] payload =
            {
                2,
                0, (3 << 4) | 1, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, (1 << 4) | 1, 30,
                1, 1 << 4, 0, 7, 0, 8, 0, 9, 0, 10, 0, 11, 0, 12, 0, 13, 0, 14
            };
            // An empty compatibility-layer configuration that the fire tags are inserted into.
            var config = new VcaConfiguration((uint)VcaConfigTag.TargetEnum.CompatibilityLayer, new byte[0]);
            config.InsertTag(new VcaFireDetectionMask(payload));
            // The flame tag starts from three zero bytes; it is then read back, changed and
            // inserted again so that its setters reach the buffer.
            config.InsertTag(new VcaConfigFlameDetection(new VcaConfigTag((uint)VcaConfigTag.TagEnum.ImgFireFlameDetection, new byte[3])));
            var flame = (VcaConfigFireDetection)config.GetTag((uint)VcaConfigTag.TagEnum.ImgFireFlameDetection);
            flame.DetectionEnabled = true;
            flame.VerificationTime = 12;
            config.InsertTag(flame);

            // The reparse gets the target separately and only the bytes of Buffer after its first
            // four.
            var parsed = new VcaConfiguration((uint)VcaConfigTag.TargetEnum.CompatibilityLayer, config.Buffer.Skip(4).ToArray());

            var mask = (VcaFireDetectionMask)parsed.GetTag((uint)VcaConfigTag.TagEnum.ImgFireDetectionMask);
            Assert.Equal(2u, mask.NumberOfAreas);
            // Area 0 starts right after the leading area count byte.
            Assert.Equal(1, mask.GetImageAreaPos(0));
            // Area 0 spans 16 bytes: 2 header bytes, 3 vertices of 4 bytes, and one 2-byte
            // verification time entry, so area 1 starts at 1 + 16 = 17.
            Assert.Equal(17, mask.GetImageAreaPos(1));
            // Area 1's first header byte is 1, the vertex count minus three, so it has 4 vertices.
            Assert.Equal(4, mask.Payload[mask.GetImageAreaPos(1)] + 3);
            var parsedFlame = (VcaConfigFlameDetection)parsed.GetTag((uint)VcaConfigTag.TagEnum.ImgFireFlameDetection);
            Assert.True(parsedFlame.DetectionEnabled);
            Assert.Equal(12, parsedFlame.VerificationTime);
            // With the fire mask and the flame detection present, the configuration counts as
            // fire, not motion.
            Assert.True(parsed.IsFire());
            Assert.False(parsed.IsMotion());
        }

        [Fact]
        public void SensitiveAreasAreReadFromMaskAndTamperPayloads()
        {
            // The sensitive area payload of the mask page: polygon flag, count, one triangle.
            byte[] area = { 128, 1, 0, 0, 0, 5, 0, 6, 0, 7, 0, 8, 0, 9, 0, 10 };
            // A device item: tag 0x4D with its size, as the tagged config carries it.
            byte[] item = new byte[] { 0, 0x4D, 0, (byte)area.Length }.Concat(area).ToArray();

            // The tag is parsed from the raw item: a two-byte tag id, a two-byte size, then the
            // area bytes.
            var sensitive = new VcaSensitiveArea(new VcaConfigTag(item, 0u));
            // The area's first byte 128 has its top bit set, which selects the polygon mask. Its
            // vertices are (5, 6), (7, 8) and (9, 10).
            Assert.True(sensitive.UsePolygon);
            Assert.Equal(3u, sensitive.SensitivityPolygonMask.NumberOfVertices(0));
            Assert.Equal(10u, sensitive.SensitivityPolygonMask.VertexY(0, 2));

            // Tamper detection 4: five values (12 enable flags, so two flag bytes), then the area.
            byte[] tamper = new byte[] { 12, 0, 0, 0, 0, 0xFF, 0x0F }.Concat(area).ToArray();
            // The first byte, 12, is the number of enable flags; the flag bytes 0xFF, 0x0F follow
            // the values, and the area starts after them.
            var tamper4 = new VcaConfigTamperDetection4(new VcaConfigTag((uint)VcaConfigTag.TagEnum.TamperDetection4, tamper));
            // Twelve flags need two bytes: 12 / 8 rounded up.
            Assert.Equal(2, tamper4.BytesForEnableFlags);
            // Vertex 1 of the embedded area is (7, 8).
            Assert.Equal(7u, tamper4.SensitiveArea.SensitivityPolygonMask.VertexX(0, 1));
        }

        private class AnsweredReferenceImageMask : ReferenceImageMask
        {
            /// <summary>The answer to Load's one tagged config read.</summary>
            public void Answer(byte[] taggedConfig)
            {
                // One outstanding read is set before Resp handles the answer.
                m_toDo = 1;
                Resp("rcpp:0A420C30", taggedConfig, new Britetec.VidosLite.ConfigManager.Utility.ValueOptions());
            }
        }

        [Fact]
        public void AReferenceImageAnswerWithoutTheMaskTagGivesTheImageFile()
        {
            var answer = new ViprocTaggedConfig(0u);
            // Item 2054 carries the image file name. With no mask tag in the answer, ImageQuery
            // becomes that name under /ext/vol_2/.
            answer.AddItem(2054, System.Text.Encoding.ASCII.GetBytes("ref.jpg"));
            var mask = new AnsweredReferenceImageMask();

            mask.Answer(answer.GetByteArray());

            Assert.Equal("/ext/vol_2/ref.jpg", mask.GetProperty("ImageQuery"));
        }

        [Fact]
        public void EncoderModeWithCropIsDescribedAsCropped()
        {
            // An encoder mode record as the device lists them (0C7C: a u32 count, then 36-byte records): mode 2,
            // 1080 high, 1920 wide, cropped, no frame skipping, no ROI, not balanced.
            byte[] response = new byte[4 + 36];
            // The big-endian u32 record count is 1; the record itself starts at offset 4.
            response[3] = 1;
            response[7] = 2;
            // Height 0x0438 = 1080, and width 0x0780 = 1920 on the next line.
            response[10] = 0x04; response[11] = 0x38;
            response[14] = 0x07; response[15] = 0x80;
            // Record byte 15 is the crop flag.
            response[4 + 15] = 1;

            // The segment skips the count, so EncModeDesc sees only the 36-byte record.
            var desc = new Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.EncModeDesc(new System.ArraySegment<byte>(response, 4, 36));

            // 1920 × 1080 is described as "2MP", with the crop flag adding "cropped".
            Assert.Equal("2MP cropped", desc.ToString(null, false));
        }

        [Fact]
        public void RecordingProfileKeepsFlagsStreamsAndTimesInItsSlot()
        {
            var profile = new HDRecordProfile
            {
                ContinuousPreAlarmFlag = true,
                MetaRecordingDisableFlag = true,
                AlarmRecordingPreAlarmBufferFlag = true,
                PreAlarmStream = 2,
                PostAlarmStream = 1,
                ProfileName = "Night",
                PreAlarmTime = 10,
                PostAlarmTime = 300,
                AlarmInput = 0x05
            };
            byte[] profiles = new byte[2 * HDRecordProfile.ProfileSize];
            // The profile is written into slot 1 of a two-slot buffer; the constructor's index 1
            // reads that slot back.
            System.Array.Copy(profile.Get(), 0, profiles, HDRecordProfile.ProfileSize, HDRecordProfile.ProfileSize);

            var read = new HDRecordProfile(profiles, 1);

            // The slot's first byte, 0x15 = binary 10101, holds one bit for each of the three
            // flags set true.
            Assert.Equal(0x15, profiles[HDRecordProfile.ProfileSize]);
            Assert.True(read.ContinuousPreAlarmFlag);
            Assert.False(read.AudioRecordingDisableFlag);
            Assert.True(read.MetaRecordingDisableFlag);
            Assert.False(read.AlarmFileBackupFlag);
            Assert.True(read.AlarmRecordingPreAlarmBufferFlag);
            Assert.Equal(2, read.PreAlarmStream);
            Assert.Equal(1, read.PostAlarmStream);
            Assert.Equal("Night", read.ProfileName);
            Assert.Equal(300, read.PostAlarmTime);
            Assert.Equal(5u, read.AlarmInput);
        }

        [Fact]
        public void RecordingProfileKeepsANameOfTwentyNineBytes()
        {
            // The name is 29 characters long.
            var profile = new HDRecordProfile { ProfileName = "Weekend night recording front" };

            var read = new HDRecordProfile(profile.Get(), 0);

            Assert.Equal("Weekend night recording front", read.ProfileName);
        }

        [Fact]
        public void MulticastAudioCodersOfTheSameCodecDoNotStopTheLoad()
        {
            // Coder 3 is G.711 u-law, coder 4 G.711 A-law (both filed as G711), coder 5 L16.
            byte[] audio = { 0, 3, 0, 0, 0, 0x01, 0, 4, 0, 0, 0, 0x02, 0, 5, 0, 0, 0, 0x04 };
            // Coder entries are six bytes each, starting with a two-byte coder id: 3, 4 and 5.
            var values = new CmMulticast.ValueCollection(null);
            values.AddCoderList(1, ConfRcpCoderList.MediaTypeEn.AudioEncoder, audio);

            var ids = values.GetMulticastCoderIDs(1, 0, false);

            // Coders 3 and 4 share the G711 key, so the load keeps two keys (G711 and L16) instead
            // of failing on the second G711 coder.
            Assert.Equal(2, ids.AudioCoderIDs.Count);
            Assert.Equal(5, ids.AudioCoderIDs[CmMulticast.MulticastCoderIDs.AudioCoderEn.L16]);
        }

        [Fact]
        public void AVrmRelayActionIsWrittenBackAsItWasRead()
        {
            // A relay action as the device sends it (D06D): id, type 3, the name "\u0100 1" in big-endian UTF-16 with its
            // terminator, the size of the relay data, then the relay data.
            byte[] read = new byte[] { 0x00, 0x07, 0x00, 0x03, 0x01, 0x00, 0x00, 0x20, 0x00, 0x31, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04, 0x00, 0x02, 0x01, 0x05 };

            // Parsing and then CreatePayload must give back the bytes read, terminator and relay
            // data included.
            var action = Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.VrmAlarmAction.ActionInfo.Parse(read);

            Assert.Equal("\u0100 1", action.Name);
            Assert.Equal(read, action.CreatePayload());
        }

        /// <summary>
        /// Reaches the protected value collection and InitGUI so that gateway values can be loaded
        /// without a device.
        /// </summary>
        private class GatewayAssignment : CmVSGDeviceAssignment
        {
            public int Fill(byte[] value, params IDevice[] cameras)
            {
                foreach (IDevice camera in cameras)
                    m_deviceValueCollection.CreateAddValueCollection(camera).StreamingGatewayDevices = new ConfStreamingGatewayDevices(value);
                InitGUI();
                // The number of loaded gateway devices after InitGUI; the test expects 1 for two
                // cameras sharing one entry.
                return m_vaDevices.Count;
            }
        }

        [Fact]
        public void TwoCamerasWithTheSameGatewayEntryLoadIt()
        {
            // The mode record, then entry 1: its ID and its protocol (ONVIF).
            byte[] value = { 0x00, 0x05, 0x10, 0x00, 0x01, 0x00, 0x0F, 0x20, 0x00, 0x00, 0x06, 0x20, 0x01, 0x00, 0x01, 0x00, 0x05, 0x20, 0x04, 0x01 };
            // Device types are loaded only when no earlier test in the process has loaded them.
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
                DeviceTypes.Init();
            // Two devices of the same type at different addresses, both given the same gateway
            // entry below.
            var first = new RcppDevice(DeviceTypes.GetDeviceType(0xF0009100, 0, 0, null), "", new Url("127.0.0.1:1"));
            var second = new RcppDevice(DeviceTypes.GetDeviceType(0xF0009100, 0, 0, null), "", new Url("127.0.0.2:1"));

            Assert.Equal(1, new GatewayAssignment().Fill(value, first, second));
            first.Dispose();
            second.Dispose();
        }
    }
}
