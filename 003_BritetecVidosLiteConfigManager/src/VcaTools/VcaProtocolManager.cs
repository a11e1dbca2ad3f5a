/*
 * Reads and writes VCA configuration values addressed by "vca:" IDs, and caches each camera's
 * parameter block per profile in camera.Vca. A read of an unloaded profile queues its ValueOptions
 * on the camera's VcaLoadQueue and sends one RCP read; onRcpValue stores and decodes the reply and
 * answers every waiter of that profile. Writes wait out a 100 ms debounce and are patched into the
 * cached tag bytes. They are grouped per camera and profile in saveQueue, then SaveInternal sends
 * the whole tag set back, locking the target profile around the write when needed.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.VcaTools
{
    /// <summary>
    /// IDs are parsed by position: index 4 picks the handler, indices 5 to 8 hold a hex tag, index
    /// 9 a type letter, indices 10 and 11 a hex byte offset, and index 13 onward bit digits. A 'p'
    /// at index 14 followed by a decimal number selects an explicit profile. Example:
    /// "vca:C0008s05" is tag 0x0008, type 's', offset 5.
    /// </summary>
    public class VcaProtocolManager : ProtocolManager
    {
        private delegate void OnRcpWCallback(CameraProfile cp, RcpHeader hdr, byte[] data);
        private delegate void OnRcpCallback(Camera camera, uint profile, RcpHeader hdr, byte[] data);

        /// <summary>
        /// Key for saveQueue and SaveInternal's targets. Two keys are equal when the cameras
        /// compare equal with == and the profiles match, so all edits of one camera profile
        /// collapse into one write.
        /// </summary>
        private class CameraProfile : IEquatable<CameraProfile>
        {
            public Camera camera { get; set; }
            public uint profile { get; set; }

            public CameraProfile(Camera camera, uint profile)
            {
                this.camera = camera;
                this.profile = profile;
            }

            public override int GetHashCode()
            {
                // Equal keys give equal hashes. Different keys may share a hash, which only costs
                // lookup time because Equals decides.
                return (camera.GetHashCode() << 4) | (int)(profile);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as CameraProfile);
            }

            public bool Equals(CameraProfile obj)
            {
                return obj != null && obj.camera == camera && obj.profile == profile;
            }
        }

        /// <summary>
        /// Holds, per camera profile, the ValueOptions whose changes are already applied to the
        /// cached tags and now wait for the batched device write. It is filled and drained only
        /// under lock(saveQueue).
        /// </summary>
        private Dictionary<CameraProfile, ConcurrentQueue<ValueOptions>> saveQueue = new();
        /// <summary>
        /// Guards m_pendingSaves and m_saveTimer between SaveValue callers and the timer callback.
        /// </summary>
        private readonly object m_saveLock = new object();
        private System.Threading.Timer? m_saveTimer = null;
        /// <summary>
        /// SaveValue calls of the current debounce window, in arrival order; ProcessPendingSaves
        /// replays them in that order.
        /// </summary>
        private List<(object val, string id, ValueOptions vo, IIoTarget? ioTarget, IDynControl? dynControl)> m_pendingSaves = new();

        /// <summary>
        /// The prefix is four characters, so index 4 of every ID is the first character after it,
        /// the letter respond and SaveValueInternal switch on.
        /// </summary>
        public override string Protocol => "vca:";
        static Dictionary<char, uint> opcodes = new Dictionary<char, uint>()
        {
            {'C', 0x08020c30},
            {'R', 0x0A420c30}
        };

        public VcaProtocolManager(IResourceView rv) : base(rv)
        {
        }

        /// <summary>
        /// Takes the ID and value options from the control and passes the control on.
        /// </summary>
        public override void LoadValue(IDynControl dynControl, IIoTarget? ioTarget)
        {
            LoadValue(dynControl.Info.ID, dynControl.GetValueOptions(null), ioTarget, dynControl);
        }

        /// <summary>
        /// Answers from the cache when the profile's tags are decoded, otherwise joins or starts a
        /// device read. With no ioTarget the default Targets are used, and each camera is handled
        /// separately.
        /// </summary>
        public override void LoadValue(string id, ValueOptions vo, IIoTarget? ioTarget, IDynControl? dynControl = null)
        {
            if (ioTarget == null)
                ioTarget = Targets;

            vo.CommandID = id;

            foreach (Camera camera in ioTarget.Cameras)
            {
                // Profile choice: digits after a 'p' at index 14; otherwise the camera's currently
                // locked profile; with none locked (-1), profile 0. An ID with 'p' at index 14 and
                // "3" after it reads profile 3 whatever is locked.
                uint profile = 0;
                if (id.Length > 15 && id[14] == 'p')
                    profile = Convert.ToUInt32(id.Substring(15));
                else if (camera.Lock.CurrentProfile != -1)
                    profile = (uint)camera.Lock.CurrentProfile;

                // Only decoded VcaTags count as loaded; an empty entry left by a pending read does
                // not, so such a call joins the queue instead.
                if (camera.Vca.TryGetValue(profile, out VCAConfigProfile existingProfile) && existingProfile.VcaTags != null)
                {
                    respond(camera, profile, vo);
                }
                else
                {
                    // Each waiter is its own copy carrying the ID, device and profile (boxed in
                    // ProtocolManagerTag), which onRcpValue compares to pick the waiters a reply
                    // belongs to.
                    ValueOptions vo2 = new ValueOptions(vo);
                    vo2.CommandID = id;
                    vo2.Device = camera.Device;
                    vo2.ProtocolManagerTag = profile;

                    // Only the first caller of a profile sends a read request. Later callers of it
                    // just enqueue while one of its waiters is queued, so one reply answers them all.
                    if (camera.VcaLoadQueue == null || !camera.VcaLoadQueue.Any(w => Equals(w.ProtocolManagerTag, profile)))
                    {
                        // Created and filled before sending, so an early reply finds this waiter.
                        camera.VcaLoadQueue ??= new ConcurrentQueue<ValueOptions>();
                        camera.VcaLoadQueue.Enqueue(vo2);

                        // The empty entry lets onRcpValue store the raw block under this profile
                        // when the reply arrives.
                        if (!camera.Vca.ContainsKey(profile))
                            camera.Vca.Add(profile, new VCAConfigProfile());

                        // Profiles above 0 are read through a tagged-config request for that
                        // profile holding one item 2050 with a 4-byte zero payload; profile 0 uses
                        // the plain custom-parameter read. Both replies come back to onRcpValue
                        // with the camera as state.
                        if (profile > 0)
                        {
                            // Read config via VIPROC
                            ViprocTaggedConfig config_w = new ViprocTaggedConfig(profile);
                            config_w.AddItem(2050, new byte[4]);
                            RcpOutputStream payload = new RcpOutputStream();
                            payload.write(config_w.GetByteArray(), 0, (int)config_w.Length());
                            camera.Device.RcppDeviceClass.Client.sendRequest(0, RcppOpCodes.CONF_VIPROC_TAGGED_CONFIG_r, 0, (ushort)camera.ID, payload, onRcpValue, camera);
                        }
                        else
                            camera.Device.RcppDeviceClass.Client.sendRequest(0, RcppOpCodes.CONF_VIPROC_CUSTOM_PARAMETERS_r, 0, (ushort)camera.ID, onRcpValue, camera);
                    }
                    else
                        camera.VcaLoadQueue.Enqueue(vo2);
                }
            }
        }

        /// <summary>
        /// Handles replies to both read kinds. A tagged-config reply is unwrapped into the
        /// custom-parameter form, then the raw block is stored and decoded and the waiters of that
        /// profile are answered. An empty payload, or a tagged reply without item 0x802, fails
        /// every waiter in the camera's queue, whatever its profile.
        /// </summary>
        private void onRcpValue(object obj, RcpHeader hdr, RcpInputStream payload)
        {
            if (payload.available() > 0)
            {
                uint configId = 0;
                // Read received value
                byte[] buffer = new byte[payload.available()];
                // The whole payload is taken at once; the tagged parser and VCAConfigProfile.Load
                // both work on this buffer.
                payload.read(buffer, 0, payload.available());

                if (hdr.opCode == RcppOpCodes.CONF_VIPROC_TAGGED_CONFIG_r)
                {
                    ViprocTaggedConfig config_r = new ViprocTaggedConfig(buffer);

                    if (config_r != null)
                    {
                        // 0x802 is the same item number (2050) the request asked for. Its payload
                        // is the parameter block, and the config's ConfigID becomes the profile
                        // used to match waiters.
                        ViprocTaggedConfigItem config_i = config_r.GetItem(0x802); // VCA
                        if (config_i != null)
                        {
                            buffer = config_i.Payload;
                            // Rewriting opCode sends the unwrapped payload down the same path as a
                            // profile 0 reply; for a direct custom-parameter reply configId stays
                            // 0.
                            hdr.opCode = RcppOpCodes.CONF_VIPROC_CUSTOM_PARAMETERS_r; // treat it as VCA_READ
                            configId = config_r.ConfigID; // set read profile in VcaConfigProfile; assuming that profile was just set before
                        }
                    }
                }

                Camera camera = obj as Camera;

                if (hdr.opCode == RcppOpCodes.CONF_VIPROC_CUSTOM_PARAMETERS_r)
                {
                    // VcaConfig keeps the raw bytes as received. respondByteArray returns them
                    // whole, and SaveInternal reuses their first 4 bytes as the write prefix.
                    if (camera.Vca.ContainsKey(configId))
                        camera.Vca[configId].VcaConfig = buffer;

                    ConcurrentQueue<ValueOptions>? queue = camera.VcaLoadQueue;
                    if (queue != null)
                    {
                        // Waiters of another profile stay queued for the reply of their own read.
                        for (int n = queue.Count; n > 0 && queue.TryDequeue(out ValueOptions? vo); n--)
                        {
                            if (!Equals(vo.ProtocolManagerTag, configId))
                                queue.Enqueue(vo);
                            // With an error status every waiter of the profile gets the error and
                            // the tags stay unloaded, so the next LoadValue reads again.
                            else if (hdr.status != 0)
                                vo.SendError(hdr.status, "");
                            else
                            {
                                if (!camera.Vca.ContainsKey(configId))
                                    camera.Vca.Add(configId, new VCAConfigProfile());

                                // Decoding into VcaTags is what makes later LoadValue calls for
                                // this profile answer straight from the cache.
                                camera.Vca[configId].Load(buffer);
                                respond(camera, configId, vo);
                            }
                        }
                    }
                }
                else
                    failLoadQueue(camera, hdr);
            }
            else
                failLoadQueue(obj as Camera, hdr);
        }

        /// <summary>
        /// Empties the whole queue, all profiles, sending the device status when it is nonzero and
        /// -1 otherwise. A null camera or queue returns without action.
        /// </summary>
        private void failLoadQueue(Camera camera, RcpHeader hdr)
        {
            ConcurrentQueue<ValueOptions>? queue = camera?.VcaLoadQueue;
            if (queue == null)
                return;
            while (queue.TryDequeue(out ValueOptions? vo))
            {
                if (hdr.status != 0)
                    vo.SendError(hdr.status, "");
                else
                    vo.SendError(-1, "");
            }
        }

        /// <summary>
        /// Dispatches on the letter after "vca:": 'C' formats one tag field, 'S' a derived value,
        /// 'B' the raw block. Any other letter sends nothing from here.
        /// </summary>
        private void respond(Camera camera, uint profile, ValueOptions vo)
        {
            string id = vo.CommandID;
            switch (id[4])
            {
                case 'C':
                    respondTagInfo(camera, profile, vo);
                    break;

                case 'S':
                    respondSpecial(camera, profile, vo);
                    break;

                case 'B':
                    respondByteArray(camera, profile, vo);
                    break;
            }
        }

        /// <summary>
        /// Returns the profile's raw block as received from the device, not re-encoded from the
        /// tags, or error -1 when no block is stored.
        /// </summary>
        private void respondByteArray(Camera camera, uint profile, ValueOptions vo)
        {
            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaConfig == null)
            {
                vo.SendError(-1, "");
                return;
            }
            vo.Tag = camera;
            vo.Device = camera.Device;
            vo.SendResponse(camera.Vca[profile].VcaConfig, null);
        }

        /// <summary>
        /// Wraps a whole tag's bytes in a VcaConfigTag for range lookups. It returns null when the
        /// tags are not decoded or the tag is absent. Tag 0x60 is the one the trigger range
        /// specials ask for and they fall back to defaults, so its absence is not logged.
        /// </summary>
        private VcaConfigTag getTag(Camera camera, uint profile, string id, ValueOptions vo)
        {
            ushort tag = Convert.ToUInt16(id.Substring(5, 4), 16);

            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaTags == null)
                return null;
            if (!camera.Vca[profile].VcaTags.ContainsKey(tag))
            {
                if (tag != 0x60)
                    CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Warning " + id + " not found");
                return null;
            }

            byte[] val = camera.Vca[profile].VcaTags[tag];

            VcaConfigTag val_tag = new VcaConfigTag(tag, val);

            return val_tag;
        }

        /// <summary>
        /// Decodes one field. It returns null when the tags are not decoded and boxed false for a
        /// missing tag. IDs under 10 characters get the raw byte[], and type 'e' gets true, meaning
        /// only that the tag exists. Otherwise the value is read at the hex offset, big-endian for
        /// multi-byte types. The result stays null when the offset lies past the tag's end or the
        /// type letter is unknown.
        /// </summary>
        private object? getTagInfo(Camera camera, uint profile, string id, ValueOptions vo)
        {
            object? val = null;
            ushort tag = Convert.ToUInt16(id.Substring(5, 4), 16);

            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaTags == null)
                return val;
            if (!camera.Vca[profile].VcaTags.ContainsKey(tag))
            {
                val = false;
                CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Warning " + id + " not found");
                return val;
            }

            if (id.Length < 10)
                return camera.Vca[profile].VcaTags[tag];

            if (id[9] == 'e')
            {
                val = true;
                return val;
            }

            int offset = Convert.ToInt32(id.Substring(10, 2), 16);
            byte[] val_tag = camera.Vca[profile].VcaTags[tag];

            if (val_tag != null && offset < val_tag.Length)
            {
                // A digit at index 13 shifts the mask right. Digit 2 gives 0x3F, keeping the low
                // six bits; only the first byte of a multi-byte field is masked.
                int bitofs = 0;
                byte mask = 0xff;
                if (id.Length > 12) // + sub offset
                {
                    bitofs = id[13] - '0';
                    mask >>= bitofs;
                }
                
                switch (id[9])
                {
                    case 'c':
                        val = val_tag[offset] & mask;
                        break;
                    case 'C': // 100% minus
                        // Byte scaled to percent: 255 gives 100.0, 128 about 50.2.
                        val = ((val_tag[offset] & mask)) / 2.55;
                        break;
                    case 's':
                    {
                        val = ((val_tag[offset] & mask) << 8) + val_tag[offset + 1];
                        break;
                    }
                    case '%':
                    {
                        // Big-endian 16-bit value divided by 327.68: 0x4000 (16384) gives 50.0.
                        val = (((val_tag[offset] & mask) << 8) + val_tag[offset + 1]) / 327.68; // 100.00
                        break;
                    }
                    case 'S':
                    {
                        // Big-endian 16-bit value in hundredths: 0x01F4 (500) gives 5.0.
                        val = (((val_tag[offset] & mask) << 8) + val_tag[offset + 1]) / 100.0;
                        break;
                    }
                    case 'u':
                    {
                        // Four bytes big-endian with no mask applied.
                        val = ((uint)val_tag[offset] << 24) | ((uint)val_tag[offset + 1] << 16) | ((uint)val_tag[offset + 2] << 8) | val_tag[offset + 3];
                        break;
                    }
                    case 'B':
                    case 'b':
                    case 'n':
                        // Each digit from index 13 on sets one mask bit, e.g. digits "35" give
                        // 0x28. The result is true when any of those bits is set; 'n' is inverted
                        // later in respondTagInfo.
                        mask = 0;
                        for (int i = 13; i < id.Length; i++)
                        {
                            bitofs = id[i] - '0';
                            mask |= (byte)(1 << bitofs);
                        }
                        val = (val_tag[offset] & mask) != 0;
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Each byte of the DeviceCapabilities tag holds a capability number in its upper seven
        /// bits and a support flag in bit 0; 0x0B, for example, is capability 5, supported. The
        /// method returns "1" when any byte matches with the flag set and "0" otherwise. It returns
        /// "" when the tags are not decoded or the tag is missing.
        /// </summary>
        private string getDeviceCapabilities(Camera camera, uint profile, byte capability, ValueOptions vo)
        {
            string val = "0"; // default (unsupported)
            ushort tag = (ushort)VcaConfigTag.Index.DeviceCapabilities;

            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaTags == null)
                return "";
            if (!camera.Vca[profile].VcaTags.ContainsKey(tag))
            {
                CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Warning DeviceCapability not found");
                return "";
            }

            byte[] capabilities = camera.Vca[profile].VcaTags[tag];

            if (capabilities != null)
            {
                for (int i = 0; i < capabilities.Length; i++)
                {
                    if ((capabilities[i] >> 1) == capability && (capabilities[i] & 1) != 0)
                        val = "1"; // = "true"
                }
            }

            return val;
        }

        /// <summary>
        /// Turns getTagInfo's value into the text sent to the control. Numbers use the invariant
        /// culture, so the decimal mark is '.'. Bit types become "True"/"False", with 'n' inverted.
        /// IDs under 10 characters get the raw object unformatted, and unknown type letters send an
        /// empty string.
        /// </summary>
        private void respondTagInfo(Camera camera, uint profile, ValueOptions vo)
        {
            string val = "";

            object? val_info = getTagInfo(camera, profile, vo.CommandID, vo);

            if (vo.CommandID.Length < 10) // return whole tag
            {
                vo.SendResponse(val_info, null);
                return;
            }

            switch (vo.CommandID[9])
            {
                case '%': case 'C': case 'S': case 'c': case 's': case 'u':
                    val = val_info != null ? Convert.ToString(val_info, CultureInfo.InvariantCulture) : "";
                    break;
                case 'B': case 'b': case 'e':
                    val = val_info != null && Convert.ToBoolean(val_info) ? "True" : "False";
                    break;
                case 'n':
                    val = val_info != null && Convert.ToBoolean(val_info) ? "False" : "True";
                    break;
            }
            vo.SendResponse(val, null);
        }

        /// <summary>
        /// Finds one tag in a full parameter block laid out the way SaveInternal writes it: a
        /// 4-byte prefix, then entries of a 4-byte header followed by size payload bytes. The scan
        /// stops at a zero size or at an entry that would run past the buffer, and returns a copy
        /// of the first matching payload or null.
        /// </summary>
        private byte[]? CopyTag(byte[]? value, ushort tag)
        {
            byte[] val_tag = null;
            TagHeader tag_header = new TagHeader();

            for (int ofs = 4; (tag_header.set(value, ofs).size != 0); ofs += tag_header.size + 4)
            {
                if (ofs + 4 + tag_header.size > value.Length)
                    break;

                if (tag_header.tag == tag)
                {
                    val_tag = new byte[tag_header.size];
                    Array.Copy(value, ofs + 4, val_tag, 0, tag_header.size);
                    break;
                }
            }

            return val_tag;
        }

        /// <summary>
        /// Merges a sensitivity array from an uploaded full block into the cached tag: the bytes
        /// before the start offset stay as cached, and the tail comes from the upload. On success
        /// vo waits in saveQueue for the batched write; on any mismatch it gets error -1 at once.
        /// </summary>
        private void saveSensitivityArray(byte[] val, Camera camera, uint profile, ValueOptions vo, ushort tag)
        {
            string? s = null;

            if (camera.Vca[profile].VcaTags == null || !camera.Vca[profile].VcaTags.ContainsKey(tag))
                s = "Tag " + tag.ToString("x") + "not found";
            else
            {
                byte[]? val_tag = CopyTag(val, tag);
                if (val_tag != null)
                {
                    int start1 = 0, start2 = 0;
                    switch (tag) // trigger lines use array index 0 to..999 with sensitivity values, stored at indices > 0
                    {
                        case (ushort)VcaConfigTag.Index.AlarmSensitivity:
                        case (ushort)VcaConfigTag.Index.FenceAlarmSensitivity:
                        case (ushort)VcaConfigTag.Index.AlarmSensitivityMask:
                            // Each side uses its own first byte, so the two starts can differ. A
                            // first byte of 3 gives start 8.
                            start1 = val_tag[0] + 5; start2 = camera.Vca[profile].VcaTags[tag][0] + 5; // 0 based arrays + count
                            break;
                        default:
                            // Other tags keep start 0, so with equal lengths their whole payload
                            // is copied.
                            if (tag == (ushort)VcaConfigTag.Index.MaskSensitivity) // 0 based array
                            {
                                start1 = 9;
                                start2 = 9;
                            }
                            break;
                    }
                    // Equal tail lengths are copied in place, so the cached array object stays the
                    // same.
                    if (val_tag.Length - start1 == camera.Vca[profile].VcaTags[tag].Length - start2)
                        Array.Copy(val_tag, start1, camera.Vca[profile].VcaTags[tag], start2, val_tag.Length - start1);
                    else if (tag == (ushort)VcaConfigTag.Index.AlarmSensitivity || tag == (ushort)VcaConfigTag.Index.FenceAlarmSensitivity)
                    {
                        // sensitivity array length can differ per camera type
                        byte[] tagvals = camera.Vca[profile].VcaTags[tag];
                        // An alarm or fence array of another length replaces the cached array with
                        // one of the upload's length, built from the cached head up to start2 and
                        // the upload tail from start1.
                        camera.Vca[profile].VcaTags[tag] = new byte[val_tag.Length];
                        Array.Copy(tagvals, 0, camera.Vca[profile].VcaTags[tag], 0, start2);
                        Array.Copy(val_tag, start1, camera.Vca[profile].VcaTags[tag], start2, val_tag.Length - start1);
                    }
                    else
                        s = "Sensitivity mask mismatch";
                }
                else
                    s = "Invalid tag " + tag.ToString("x");
            }

            if (s != null)
            {
                vo.SendError(-1, "");
                return;
            }

            // A failed merge returns above, so only valid edits reach the batch.
            CameraProfile cp = new CameraProfile(camera, profile);
            if (!saveQueue.ContainsKey(cp))
                saveQueue[cp] = new ConcurrentQueue<ValueOptions>();
            saveQueue[cp].Enqueue(vo);
        }

        /// <summary>
        /// Writes one field into the cached tag bytes in place; it is the inverse of getTagInfo and
        /// does not touch the device. Within the first byte only the bits inside the mask change. A
        /// missing profile or tag is logged and answered with error -1, and success queues vo in
        /// saveQueue.
        /// </summary>
        private void saveTagInfo(object value, Camera camera, uint profile, string id, ValueOptions vo)
        {
            string? s = null;
            ushort tag = Convert.ToUInt16(id.Substring(5, 4), 16);

            byte[]? val_tag = null;
            try
            {
                val_tag = camera.Vca[profile].VcaTags[tag];
            }
            catch (Exception)
            {
                CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Error " + id + " cannot be written.");
            }
            int offset = 0;
            // The offset is parsed only for IDs longer than 11 characters; shorter ones write at
            // offset 0.
            if (id.Length > 11) // offset
                offset = Convert.ToInt32(id.Substring(10, 2), 16);

            if (val_tag == null || offset >= val_tag.Length)
                s = "Tag mismatch";
            else if (id.Length < 10) // no type
                camera.Vca[profile].VcaTags[tag] = (byte[])value;
            else
            {
                // Type 'e' returns before queuing, so this path gives vo neither a response nor an
                // error.
                if (id[9] == 'e') // triggerlines/polygons unsupported
                    return;

                string inp = value.ToString();
                int bitofs = 0;
                byte mask = 0xff;
                if (id.Length > 12) // + sub offset
                {
                    bitofs = id[13] - ('0');
                    mask >>= bitofs; 
                }

                switch (id[9])
                {
                    // Percent back to a byte: 50 gives 127 (127.5 truncated). The parse allows no
                    // sign, so unparseable or negative text writes 0.
                    case 'C': // 100% minus now
                    {
                        float val;
                        float.TryParse(inp, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out val);
                        ushort sval = (ushort)(val * 2.55); // 255.0 / 100;
                        val_tag[offset] &= (byte)~mask;
                        val_tag[offset] |= (byte)(sval & mask);
                        break;
                    }
                    case 'c':
                        // Parsed as Int16, then only the bits inside the mask are kept in the
                        // first byte.
                        val_tag[offset] &= (byte)~mask;
                        val_tag[offset] |= (byte)(Convert.ToInt16(inp) & mask);
                        break;
                    case 's':
                    {
                        // Big-endian: the high byte goes through the mask, the low byte is stored
                        // whole.
                        ushort val = Convert.ToUInt16(inp);
                        val_tag[offset] &= (byte)~mask;
                        val_tag[offset] |= (byte)((val >> 8) & mask);
                        val_tag[offset + 1] = (byte)(val & 0xff);
                        break;
                    }
                    case '%':
                    {
                        float val;
                        float.TryParse(inp, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out val);
                        // Inverse of the '%' read: 50 gives 16384 (0x4000).
                        ushort sval = (ushort)(val * 327.68); // 0xffff / 100
                        val_tag[offset] &= (byte)~mask;
                        val_tag[offset] |= (byte)((sval >> 8) & mask);
                        val_tag[offset + 1] = (byte)(sval & 0xff);
                        break;
                    }
                    case 'S':
                    {
                        float val;
                        float.TryParse(inp, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out val);
                        // Inverse of the 'S' read: 5.0 gives 500 (0x01F4).
                        ushort sval = (ushort)(val * 100.0f);
                        val_tag[offset] &= (byte)~mask;
                        val_tag[offset] |= (byte)((sval >> 8) & mask);
                        val_tag[offset + 1] = (byte)(sval & 0xff);
                        break;
                    }
                    case 'u':
                    {
                        // All four bytes pass through the mask, so a sub offset here clips every
                        // byte, not just the first.
                        uint val = Convert.ToUInt32(inp);
                        val_tag[offset] = (byte)((val >> 24) & mask);
                        val_tag[offset + 1] = (byte)((val >> 16) & mask);
                        val_tag[offset + 2] = (byte)((val >> 8) & mask);
                        val_tag[offset + 3] = (byte)((val) & mask);
                        break;
                    }
                    case 'n':
                        // Inverted flag: text starting with 'T', as a bool's "True" does, clears
                        // bit bitofs, and anything else sets it; bitofs comes from index 13, or is
                        // 0.
                        if (inp[0] == 'T') // true
                            val_tag[offset] &= (byte)~(1 << bitofs);
                        else
                            val_tag[offset] |= (byte)(1 << bitofs);
                        break;
                    case 'b':
                        // All bits named by the digits are set or cleared together.
                        mask = 0;
                        for (int i = 13; i < id.Length; i++)
                        {
                            bitofs = id[i] - '0';
                            mask |= (byte)(1 << bitofs);
                        }
                        if (inp[0] == 'T')
                            val_tag[offset] |= mask;
                        else
                            val_tag[offset] &= (byte)~mask;
                        break;
                    case 'B':
                        // Sets or clears bits bitofs and bitofs+1 as a pair; + binds tighter than
                        // <<, so 1 << bitofs + 1 is the next bit up.
                        if (inp[0] == 'T')
                        {
                            val_tag[offset] |= (byte)(1 << bitofs);
                            val_tag[offset] |= (byte)(1 << bitofs + 1); 
                        }
                        else
                        {
                            val_tag[offset] &= (byte)~(1 << bitofs);
                            val_tag[offset] &= (byte)~(1 << bitofs + 1);
                        }
                        break;
                    default:
                        s = "Unknown operation";
                        break;
                }
            }

            if (s != null)
            {
                vo.SendError(-1, "");
                return;
            }

            CameraProfile cp = new CameraProfile(camera, profile);
            if (!saveQueue.ContainsKey(cp))
                saveQueue[cp] = new ConcurrentQueue<ValueOptions>();
            saveQueue[cp].Enqueue(vo);
        }

        /// <summary>
        /// Answers 'S' IDs with values derived from one or more tags and sends exactly one response
        /// per call. That response is "" for unknown IDs and, for most cases, when a lookup throws.
        /// </summary>
        private void respondSpecial(Camera camera, uint profile, ValueOptions vo)
        {
            string val = "";

            // The characters after "vca:SCap" are a hex capability number; "vca:SCap0A" asks for
            // capability 10.
            if (vo.CommandID.StartsWith("vca:SCap")) // device capabilities
            {
                string capability = vo.CommandID.Substring(8);
                byte c = Convert.ToByte(capability, 16);
                val = getDeviceCapabilities(camera, profile, c, vo);
            }
            else
            {
                switch (vo.CommandID)
                {
                    // Byte 0 of tag 0x47: with bit 0x80 clear the answer is "0", and with 0x80 and
                    // 0x40 set it is "2". With 0x80 alone it is "1" when tag 0x46's byte is 2, 3
                    // or 5 or the software version number is at least 2368, otherwise "2".
                    // Convert.ToByte turns a null lookup into 0, so undecoded tags give "0".
                    case "vca:SNoise":
                    {
                        object? val_noise = getTagInfo(camera, profile, "vca:C0047c00", vo);

                        byte noise = Convert.ToByte(val_noise);

                        if ((noise & 0x80) != 0) // noise filter enabled
                        {
                            if ((noise & 0x40) != 0) // set to very low
                                val = "2";
                            else // set to low
                            {
                                object? val_algoMode = getTagInfo(camera, profile, "vca:C0046c00", vo);
                                byte algoMode = Convert.ToByte(val_algoMode);
                                if (algoMode == 2 || algoMode == 3 || algoMode == 5 || camera.Device.SWVersionInt >= 2368)
                                    val = "1";
                                else
                                    val = "2";
                            }
                        }
                        else
                            val = "0"; // unsupported
                        break;
                    }
                    // Product of the bytes at offsets 9 and 10 of tag 0x0008; a throwing lookup
                    // leaves "".
                    case "vca:SCells":
                    {
                        try
                        {
                            uint width = Convert.ToUInt32(getTagInfo(camera, profile, "vca:C0008c09", vo)); // alarmCellsWidth
                            uint height = Convert.ToUInt32(getTagInfo(camera, profile, "vca:C0008c0a", vo)); // alarmCellsHeight
                            val = (width * height).ToString();
                        }
                        catch (Exception) { };
                        break;
                    }
                    // Raw 16-bit value at offset 5 of tag 0x0008 turned into percent; raw 1316
                    // gives 50.
                    case "vca:SMotionSens":
                    {
                        object? val_sens = getTagInfo(camera, profile, "vca:C0008s05", vo); // motionDetectionSensitivity
                        if (val_sens != null)
                        {
                            try
                            {
                                int sens = GetAlarmSensitivityPercent(Convert.ToUInt16(val_sens));
                                val = sens.ToString();
                            }
                            catch (Exception) { };
                        }
                        break;
                    }
                    case "vca:STrackingMode":
                    {
                        // A null lookup makes val null, and null is what gets sent.
                        object? val_mode = getTagInfo(camera, profile, "vca:C0046c00", vo); // algoMode
                        val = val_mode?.ToString();
                        break;
                    }
                    // The defaults 5 here and 9999 below stand when tag 0x60 is absent or range
                    // parsing throws.
                    case "vca:STriggerMin":
                    {
                        val = "5";
                        try
                        {
                            VcaConfigTag tag = getTag(camera, profile, "vca:C0060", vo); // triggerLines[5] TRG
                            if (tag != null)
                            {
                                VcaParameterRange param = new VcaParameterRange(tag);
                                uint min = param.Min(VcaParameterRange.Type.TRIGGER_LENGTH);
                                val = min.ToString();
                            }
                        }
                        catch (Exception) { }
                        break;
                    }
                    case "vca:STriggerMax":
                    {
                        val = "9999";
                        try
                        {
                            VcaConfigTag tag = getTag(camera, profile, "vca:C0060", vo); // triggerLines[5] TRG
                            if (tag != null)
                            {
                                VcaParameterRange param = new VcaParameterRange(tag);
                                uint max = param.Max(VcaParameterRange.Type.TRIGGER_LENGTH);
                                val = max.ToString();
                            }
                        }
                        catch (Exception) { }
                        break;
                    }
                    case "vca:SOrient":
                    {
                        // 32-bit value of tag 0x5b turned into degrees; 0x40000000 gives "90".
                        object? val_origin = getTagInfo(camera, profile, "vca:C005bu00", vo); // imageOrigin
                        if (val_origin != null)
                        {
                            try {
                                val = GetOrientationDegree(Convert.ToUInt32(val_origin));
                            } catch (Exception) { };
                        }
                        break;
                    }
                }
            }
            vo.SendResponse(val, null);
        }

        /// <summary>
        /// Inverse of respondSpecial for the writable specials. It converts the control's text and
        /// writes it through saveTagInfo into the same field respondSpecial reads, so the change
        /// joins the same batch. Any other ID is answered with "" at once and nothing is queued.
        /// </summary>
        private void saveSpecial(string val, Camera camera, uint profile, string id, ValueOptions vo)
        {
            string? sval = "";

            switch (id)
            {
                case "vca:SOrient": // imageOrigin deg
                    try
                    {
                        string imgOrigin = GetOrientationRaw(val);
                        saveTagInfo(imgOrigin, camera, profile, "vca:C005bu00", vo);
                    }
                    catch (Exception) {}
                    break;
                case "vca:SMotionSens": // motionDetectionSensitivity
                    try
                    {
                        string motSens = GetAlarmSensitivityRaw(Convert.ToInt32(val)).ToString(); // inverse and log scale
                        saveTagInfo(motSens, camera, profile, "vca:C0008s05", vo);
                    }
                    catch (Exception) {}
                    break;
                case "vca:SNoise": // tmpNoiseSupport, tmpNoiseLevel
                {
                    try
                    {
                        // Mirrors respondSpecial: "1" writes 0x80 (enabled), "2" writes 0xC0
                        // (enabled plus bit 0x40), anything else 0; the full byte is replaced
                        // because no sub offset is given.
                        string noise = "0"; // off
                        if (val == "1") // low
                            noise = "128"; 
                        else if (val == "2") // very low
                            noise = "192"; 

                        saveTagInfo(noise, camera, profile, "vca:C0047c00", vo);
                    }
                    catch (Exception) { }
                    break;
                }
                default:
                    vo.SendResponse(sval, null);
                    break;
            }
        }

        /// <summary>
        /// Sends error -1 with the message to each vo in one target's list.
        /// </summary>
        private void SendError(IEnumerable<ValueOptions> opts, string error)
        {
            foreach (ValueOptions vo in opts)
                vo.SendError(-1, error);
        }

        /// <summary>
        /// Each call adds to the pending list and replaces the one-shot timer, so a burst is
        /// processed 100 ms after its last call. Three calls 40 ms apart are processed together
        /// about 100 ms after the third.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget? ioTarget, IDynControl? dynControl = null)
        {
            // Use debouncing for write operations to prevent flooding
            lock (m_saveLock)
            {
                m_pendingSaves.Add((val, id, vo, ioTarget, dynControl));

                // Reset the timer - this cancels any pending write and starts a new 100ms countdown
                m_saveTimer?.Dispose();
                m_saveTimer = new System.Threading.Timer(async _ =>
                {
                    await ProcessPendingSaves();
                }, null, 100, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs from the timer. It takes the pending list under the lock so that new calls start a
        /// fresh batch, then applies each save to the cached tags. It then drains saveQueue into
        /// one list per camera profile, leaving out each vo whose Error flag is set, and starts
        /// SaveInternal without awaiting it.
        /// </summary>
        private async Task ProcessPendingSaves()
        {
            List<(object val, string id, ValueOptions vo, IIoTarget? ioTarget, IDynControl? dynControl)> saves;

            lock (m_saveLock)
            {
                saves = new List<(object val, string id, ValueOptions vo, IIoTarget? ioTarget, IDynControl? dynControl)>(m_pendingSaves);
                m_pendingSaves.Clear();
                m_saveTimer?.Dispose();
                m_saveTimer = null;
            }

            if (saves.Count > 0)
            {
                // Process all accumulated changes through SaveValueInternal
                foreach (var (val, id, vo, ioTarget, dynControl) in saves)
                {
                    // Awaited one at a time, so a later save to the same field overwrites an
                    // earlier one in the cache before anything is sent.
                    await SaveValueInternal(val, id, vo, ioTarget, dynControl);
                }

                // Now collect all the changes and send them to each device
                Dictionary<CameraProfile, List<ValueOptions>> targets = new();
                lock (saveQueue)
                {
                    foreach (var item in saveQueue)
                    {
                        List<ValueOptions> vos = new();
                        while (item.Value.TryDequeue(out ValueOptions? vo))
                        {
                            if (!vo.Error)
                                vos.Add(vo);
                        }
                        // A key whose entries were all dropped still gets an empty list, so its
                        // block is still written.
                        targets.Add(item.Key, vos);
                    }
                    saveQueue.Clear();
                }

                // Send all changes to the device(s)
                if (targets.Count > 0)
                    SaveInternal(targets);
            }
        }

        /// <summary>
        /// Loads missing profile data for every camera first, outside the lock because await cannot
        /// appear inside a lock block. It then applies the change for each camera under
        /// lock(saveQueue). The same vo is queued once per camera, so with several cameras it is
        /// answered once per camera written.
        /// </summary>
        private async Task SaveValueInternal(object val, string id, ValueOptions vo, IIoTarget? ioTarget, IDynControl? dynControl = null)
        {
            if (ioTarget == null)
                ioTarget = Targets;

            vo.CommandID = id;

            foreach (Camera camera in ioTarget.Cameras)
            {
                uint profile = 0;
                if (id.Length > 15 && id[14] == 'p')
                    profile = Convert.ToUInt32(id.Substring(15));
                else if (camera.Lock.CurrentProfile != -1)
                    profile = (uint)camera.Lock.CurrentProfile;

                // Loaded here means both decoded tags and the raw block, which SaveInternal also
                // requires.
                if (!camera.Vca.TryGetValue(profile, out VCAConfigProfile existingProfile) || existingProfile.VcaTags == null || existingProfile.VcaConfig == null)
                    await camera.GetProfileConfig(profile);
            }

            lock (saveQueue)
            {
                foreach (Camera camera in ioTarget.Cameras)
                {
                    // Recomputed with the same rule as the loading loop so each edit lands in the
                    // profile that was loaded.
                    uint profile = 0;
                    if (id.Length > 15 && id[14] == 'p')
                        profile = Convert.ToUInt32(id.Substring(15));
                    else if (camera.Lock.CurrentProfile != -1)
                        profile = (uint)camera.Lock.CurrentProfile;

                    switch (id[4])
                    {
                        case 'C':
                            saveTagInfo(val, camera, profile, id, vo);
                            break;
                        case 'B':
                            ushort tag = Convert.ToUInt16(id.Substring(5, 4), 16);
                            saveSensitivityArray((byte[])val, camera, profile, vo, tag);
                            break;
                        case 'S':
                            saveSpecial(val.ToString(), camera, profile, id, vo);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Makes profile the one being edited. Profile 0 and the already-current profile succeed
        /// without a request. Otherwise a start-editing write carries the profile number, and the
        /// result is true unless the reply status is 3.
        /// </summary>
        private Task<bool> LockProfile(Camera camera, uint profile)
        {
            if (profile == 0)
                return Task.FromResult(true);

            TaskCompletionSource<bool> tcs = new();
            if (camera.Lock.CurrentProfile == profile)
                return Task.FromResult(true);
            
            RcpOutputStream param = new RcpOutputStream();
            param.writeULong(profile);
            camera.Device.RcppDeviceClass?.Client?.sendRequest(0, RcppOpCodes.CONF_START_VIPROC_CONFIG_EDITING_w, param, (o, h, p) => { tcs.SetResult(h.status != 3); }, null);
            return tcs.Task.ContinueWith(t => t.Result);
        }

        /// <summary>
        /// Ends editing of profile with a stop-editing write; profile 0 sends nothing, and unlike
        /// LockProfile there is no current-profile shortcut.
        /// </summary>
        private Task<bool> UnlockProfile(Camera camera, uint profile)
        {
            if (profile == 0)
                return Task.FromResult(true);

            TaskCompletionSource<bool> tcs = new();
            RcpOutputStream param = new RcpOutputStream();
            param.writeULong(profile);
            camera.Device.RcppDeviceClass?.Client?.sendRequest(0, RcppOpCodes.CONF_STOP_VIPROC_CONFIG_EDITING_w, param, (o, h, p) => { tcs.SetResult(h.status != 3); }, null);
            return tcs.Task.ContinueWith(t => t.Result);
        }

        /// <summary>
        /// For each camera profile, sends the whole cached tag set in one write and answers that
        /// profile's vo list with the reply bytes. Targets are handled one after another, each
        /// awaiting its device replies before the next starts.
        /// </summary>
        private async void SaveInternal(Dictionary<CameraProfile, List<ValueOptions>> targets)
        {
            foreach (var target in targets)
            {
                TaskCompletionSource<(bool, byte[])> tcs = new();
                Camera camera = target.Key.camera;
                uint profile = target.Key.profile;

                // A profile whose tags or raw block are missing cannot be serialized, so all of
                // its vo get an error and the next target follows.
                if (!camera.Vca.TryGetValue(profile, out VCAConfigProfile cp) || cp.VcaTags == null || cp.VcaConfig == null)
                {
                    SendError(target.Value, "Invalid operation error - values not yet loaded");
                    continue;
                }

                // When another profile is current, the target is locked for the write and the
                // previous one is locked again afterwards; with CurrentProfile -1 nothing is
                // restored. Saving profile 0 while 3 is current sends only the write, because both
                // lock calls return without a request.
                int oldProfile = -1;
                if (camera.Lock.CurrentProfile != profile)
                {
                    oldProfile = camera.Lock.CurrentProfile;
                    bool locked = await LockProfile(camera, profile);

                    if (!locked)
                    {
                        SendError(target.Value, "Camera profile not locked");
                        continue;
                    }
                }

                // Payload: the first 4 bytes of the stored raw block, then for each tag a ushort
                // tag, a ushort length and the bytes, ended by a zero int, which is the layout
                // CopyTag walks.
                RcpOutputStream api_param = new RcpOutputStream();
                api_param.write(cp.VcaConfig, 0, 4);

                foreach (ushort tag in cp.VcaTags.Keys)
                {
                    byte[] val_tag = cp.VcaTags[tag];
                    api_param.writeUShort(tag);
                    api_param.writeUShort((ushort)val_tag.Length);
                    api_param.write(val_tag, 0, val_tag.Length);
                }
                api_param.writeInt(0); // end

                camera.Device.RcppDeviceClass?.Client?.sendRequest(0, RcppOpCodes.CONF_VIPROC_CUSTOM_PARAMETERS_w, 0, (ushort)camera.ID, api_param,
                    (o, h, p) => {
                        // Only status 3 counts as failure; the reply bytes are passed to every vo
                        // of this target.
                        bool rc = h.status != 3;
                        byte[] buffer = new byte[p.available()];
                        p.read(buffer, 0, buffer.Length);
                        tcs.SetResult((rc, buffer));
                    }, null);

                (bool, byte[]) writeResult = await tcs.Task;
                if (!writeResult.Item1)
                {
                    SendError(target.Value, "Configuration can not be written");
                    continue;
                }

                if (oldProfile != -1)
                {
                    // Restores the previous profile by ending edit of the target and locking the
                    // old one again; either step failing errors all vo of this target.
                    bool unlocked = await UnlockProfile(camera, profile);
                    if (!unlocked)
                    {
                        SendError(target.Value, "Camera profile unlock failed");
                        continue;
                    }

                    bool relocked = await LockProfile(camera, (uint)oldProfile);
                    if (!relocked)
                    {
                        SendError(target.Value, "Camera profile lock failed");
                        continue;
                    }
                }
                foreach (ValueOptions vo in target.Value)
                {
                    vo.IsReadOperation = false;
                    vo.SendResponse(writeResult.Item2, null);
                }
                
                // Reached only after a successful write and restore; targets that end early skip
                // this reset and keep their edited cache.
                camera.VcaConfigReset(); // might or might not have changed, be sure to not use cached values
            }
        }

        /// <summary>
        /// Percent from 1 to 100 to raw value: inverted, then put through the quadratic. 50 gives
        /// 51 and then 1316, 100 gives 5, and 1 gives 4999.
        /// </summary>
        public int GetAlarmSensitivityRaw(int val)
        {
            int res = val;
            res = 101 - res; // Invert
            int log = lin2log(res); // Logarithmic scale
            return log;
        }

        /// <summary>
        /// Inverse of GetAlarmSensitivityRaw: 1316 gives 51 through log2lin, then 50 after
        /// inversion.
        /// </summary>
        public int GetAlarmSensitivityPercent(int logvalue)
        {
            int res = log2lin(logvalue); // Logarithmic scale
            res = 101 - res; // Invert
            return res;
        }

        /// <summary>
        /// Degrees are wrapped into [0, 360), rounded to tenths and scaled so that 45.0° (450
        /// tenths) is 2^29 and a full turn is 2^32. 90 gives 900, then 1073741824. A value rounding
        /// to 3600 wraps to 0 in the uint cast, and unparseable text gives "0".
        /// </summary>
        public string GetOrientationRaw(string sval) // map deg 0-360(.0) to 0x0 - 0xfffffff
        {
            float val;
            if (float.TryParse(sval, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                while (val < 0.0f)
                    val += 360.0f;
                while (val >= 360.0f)
                    val -= 360.0f;
                ulong deg_fx = (uint)((val * 10.0) + 0.5f); // fixed point 0 - 3600
                uint raw = (uint)((deg_fx << 29) / 450);
                return raw.ToString();
            }
            return "0";
        }

        /// <summary>
        /// Inverse of GetOrientationRaw: multiplies by 450, adds 2^28 to round to the nearest
        /// tenth, and shifts right by 29. 1073741824 gives 900, shown as "90".
        /// </summary>
        public string GetOrientationDegree(uint val) // map back 0x0 - 0xfffffff to 0-360(.0)
        {
            ulong val_fx = val;
            val_fx = (val_fx * 450 + 0x10000000) >> 29;

            float deg = (float)val_fx / 10.0f;
            return deg.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Quadratic 4 + 0.5x + 0.4945x², rounded to the nearest integer; 51 gives 1316.
        /// </summary>
        public int lin2log(int val)
        {
            double result = 4.0 + 0.5 * (double)val + 0.4945 * (double)val * (double)val;
            return (int)Math.Round(result);
        }

        /// <summary>
        /// Closed-form positive root of lin2log's quadratic, where 0.5055611729 is 0.5 / (2 ×
        /// 0.4945). For any value lin2log produced, this returns the original input after rounding;
        /// 1316 gives 51.
        /// </summary>
        public int log2lin(int val)
        {
            double result = -0.5055611729019212 + Math.Sqrt((((double)val - 4.0) / 0.4945 + (Math.Pow(0.5055611729019212, 2.0))));
            return (int)Math.Round(result);
        }
    }
}
