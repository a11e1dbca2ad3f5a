/*
 * Holds one 56-byte recording profile record and converts it between raw bytes and typed
 * properties. Set(arr, profileIndex) decodes the record that starts at profileIndex * 56 in a
 * buffer of consecutive profiles. Get() encodes the fields into a new 56-byte array at the same
 * offsets. Several properties are second names for one field, for example PreAlarmStream for
 * VideoPresetNr and AlarmInputAndRemoteAlarm for AlarmInput. AlarmRecordingPreAlarmAutoFlag and
 * BackUpAccount are computed from other fields, so they add nothing to the byte layout.
 */
using System;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class HDRecordProfile : IValueView, IReflectionAware
    {
        /// <summary>
        /// Record length in bytes, summing the layout Get writes: byte 0 flags, bytes 1 to 5 single
        /// values, 6 to 37 name, 38 zero, 39 reserved, then 2 + 2 + 4 + 4 + 4 bytes of times and
        /// alarms ending at 55.
        /// </summary>
        public const int ProfileSize = 56;
        private bool m_alarmRecordingPreAlarmRingFlag;
        private bool m_audioRecordingDisableFlag;
        private bool m_metaRecordingDisableFlag;
        private bool m_alarmFileBackupFlag;
        private bool m_alarmRecordingPreAlarmBufferFlag;
        private byte m_videoPresetNr;
        private byte m_postAlarmVideoPreset;
        private byte m_encoderIndex;
        private byte m_intraOnlyRecording;
        private byte m_intraOnlyRecordingQualityPostAlarm;
        private byte m_reserved;
        /// <summary>
        /// Pre and post alarm times occupy bytes 40 and 42 of the record, two bytes each.
        /// </summary>
        private UInt16 m_preAlarmTime;
        private UInt16 m_postAlarmTime;
        /// <summary>
        /// The three alarm fields are four bytes each, at offsets 44, 48 and 52.
        /// </summary>
        private UInt32 m_motionAlarm;
        private UInt32 m_alarmInput;
        private UInt32 m_videoLossAlarm;

        // Names must be the same as properties
        public string[,] VVItems => new string[,] { { "Alarm recording pre alarm ring flag", "ContinuousPreAlarmFlag" },
                                                    { "Audio recording disable flag", "AudioRecordingDisableFlag" },
                                                    { "Meta recording disable flag", "MetaRecordingDisableFlag" },
                                                    { "Alarm file backup flag", "AlarmFileBackupFlag" },
                                                    { "Alarm recording pre alarm buffer flag", "AlarmRecordingPreAlarmBufferFlag" },
                                                    { "Alarm recording pre alarm auto flag", "AlarmRecordingPreAlarmAutoFlag" },
                                                    { "Stream config nr", "StreamConfigNr" },
                                                    { "Post alarm stream config nr", "PostAlarmStreamConfigNr" },
                                                    { "Encoder index", "EncoderIndex" },
                                                    { "Post alarm profile", "PostAlarmProfile" },
                                                    { "Backup account", "BackUpAccount" },
                                                    { "Profile name", "ProfileName" },
                                                    { "Pre alarm time", "PreAlarmTime" },
                                                    { "Post alarm time", "PostAlarmTime" },
                                                    { "Motion alarm", "MotionAlarm" },
                                                    { "Alarm input and remote alarm", "AlarmInput" },
                                                    { "Video loss alarm", "VideoLossAlarm" }};

        // 1 = true
        public bool ContinuousPreAlarmFlag { get => m_alarmRecordingPreAlarmRingFlag; set => m_alarmRecordingPreAlarmRingFlag = value; }

        // 1 = disable
        public bool AudioRecordingDisableFlag { get => m_audioRecordingDisableFlag; set => m_audioRecordingDisableFlag = value; }

        // 1 = disable
        public bool MetaRecordingDisableFlag { get => m_metaRecordingDisableFlag; set => m_metaRecordingDisableFlag = value; }

        // 1 = activate pushing of failed alarm records
        public bool AlarmFileBackupFlag { get => m_alarmFileBackupFlag; set => m_alarmFileBackupFlag = value; }

        // 1 = pre alarm customer view
        public bool AlarmRecordingPreAlarmBufferFlag { get => m_alarmRecordingPreAlarmBufferFlag; set => m_alarmRecordingPreAlarmBufferFlag = value; }

        // 1 = 1+2
        public bool AlarmRecordingPreAlarmAutoFlag
        {
            // Has no field of its own: it reads true only when both the ring flag and the buffer
            // flag are true.
            get
            {
                return (m_alarmRecordingPreAlarmRingFlag && m_alarmRecordingPreAlarmBufferFlag);
            }
            set
            {
                // The chained assignment writes the same value into both flags, so setting false
                // clears both even if only one was set.
                m_alarmRecordingPreAlarmRingFlag =
                m_alarmRecordingPreAlarmBufferFlag = value;
            }
        }

        public byte VideoPresetNr { get => m_videoPresetNr; set => m_videoPresetNr = value; }

        public byte PostAlarmVideoPreset { get => m_postAlarmVideoPreset; set => m_postAlarmVideoPreset = value; }

        public byte EncoderIndex { get => m_encoderIndex; set => m_encoderIndex = value; }

        public byte IntraOnlyRecording { get => m_intraOnlyRecording; set => m_intraOnlyRecording = value; }

        public byte IntraOnlyRecordingQualityPostAlarm { get => m_intraOnlyRecordingQualityPostAlarm; set => m_intraOnlyRecordingQualityPostAlarm = value; }

        private string m_profileName = "";
        public string ProfileName { get => m_profileName; set => m_profileName = value; }

        public byte Reserved { get => m_reserved; set => m_reserved = value; }

        public ushort PreAlarmTime { get => m_preAlarmTime; set => m_preAlarmTime = value; }

        public ushort PostAlarmTime { get => m_postAlarmTime; set => m_postAlarmTime = value; }

        public uint MotionAlarm { get => m_motionAlarm; set => m_motionAlarm = value; }

        public uint AlarmInput { get => m_alarmInput; set => m_alarmInput = value; }

        public uint VideoLossAlarm { get => m_videoLossAlarm; set => m_videoLossAlarm = value; }

        public const byte Multiple = 255;

        public HDRecordProfile()
        {
        }

        /// <summary>
        /// Decodes the profile at slot profileIndex; if the buffer is too short, every field keeps
        /// its default.
        /// </summary>
        public HDRecordProfile(byte[] arr, int profileIndex)
        {
            Set(arr, profileIndex);
        }

        /// <summary>
        /// Copies every field through the source's properties, giving an independent object; the
        /// shared ProfileName string is immutable.
        /// </summary>
        public HDRecordProfile(HDRecordProfile profile)
        {
            // A null source yields a profile with all defaults rather than an exception.
            if (profile == null)
                return;

            m_alarmRecordingPreAlarmRingFlag = profile.ContinuousPreAlarmFlag;
            m_audioRecordingDisableFlag = profile.AudioRecordingDisableFlag;
            m_metaRecordingDisableFlag = profile.MetaRecordingDisableFlag;
            m_alarmFileBackupFlag = profile.AlarmFileBackupFlag;
            m_alarmRecordingPreAlarmBufferFlag = profile.AlarmRecordingPreAlarmBufferFlag;
            m_videoPresetNr = profile.VideoPresetNr;
            m_postAlarmVideoPreset = profile.PostAlarmVideoPreset;
            m_encoderIndex = profile.EncoderIndex;
            m_intraOnlyRecording = profile.IntraOnlyRecording;
            m_intraOnlyRecordingQualityPostAlarm = profile.IntraOnlyRecordingQualityPostAlarm;
            m_profileName = profile.ProfileName;
            m_reserved = profile.Reserved;
            m_preAlarmTime = profile.PreAlarmTime;
            m_postAlarmTime = profile.PostAlarmTime;
            m_motionAlarm = profile.MotionAlarm;
            m_alarmInput = profile.AlarmInput;
            m_videoLossAlarm = profile.VideoLossAlarm;
        }

        /// <summary>
        /// Decodes one profile out of a buffer that may hold several, each ProfileSize bytes long.
        /// </summary>
        public void Set(byte[] arr, int profileIndex)
        {
            // Example: profileIndex 2 gives pos 112, so the record covers bytes 112 to 167.
            var pos = profileIndex * HDRecordProfile.ProfileSize;

            // On null or too short input the method returns without touching any field, so earlier
            // values survive.
            if (arr == null || arr.Length < pos + HDRecordProfile.ProfileSize)
                return;

            // All five flags are read from the record's first byte, because bytes 1 onward hold
            // other fields; only the fourth argument changes, selecting the flag's position 0 to
            // 4.
            m_alarmRecordingPreAlarmBufferFlag = ConvertArray.ToBool(ConvertArray.GetSub(arr, pos, 1, 4, 1));
            m_alarmFileBackupFlag = ConvertArray.ToBool(ConvertArray.GetSub(arr, pos, 1, 3, 1));
            m_metaRecordingDisableFlag = ConvertArray.ToBool(ConvertArray.GetSub(arr, pos, 1, 2, 1));
            m_audioRecordingDisableFlag = ConvertArray.ToBool(ConvertArray.GetSub(arr, pos, 1, 1, 1));
            m_alarmRecordingPreAlarmRingFlag = ConvertArray.ToBool(ConvertArray.GetSub(arr, pos, 1, 0, 1));
            // Offsets here are relative to pos and must stay in step with the indexes Get writes.
            m_videoPresetNr = arr[pos + 1];
            m_postAlarmVideoPreset = arr[pos + 2];
            m_encoderIndex = arr[pos + 3];
            m_intraOnlyRecording = arr[pos + 4];
            m_intraOnlyRecordingQualityPostAlarm = arr[pos + 5];
            // The name takes 32 bytes from offset 6; byte 38 is not read.
            m_profileName = ConvertArray.ToStringFromUTF8(arr, pos + 6, 32);
            m_reserved = arr[pos + 39];
            m_preAlarmTime = ConvertArray.ToUInt16(arr, pos + 40);
            m_postAlarmTime = ConvertArray.ToUInt16(arr, pos + 42);
            m_motionAlarm = ConvertArray.ToUInt32(arr, pos + 44);
            m_alarmInput = ConvertArray.ToUInt32(arr, pos + 48);
            m_videoLossAlarm = ConvertArray.ToUInt32(arr, pos + 52);
        }

        /// <summary>
        /// Builds a fresh ProfileSize array each call, so callers can keep or change the result
        /// freely.
        /// </summary>
        public byte [] Get()
        {
            byte[] arr = new byte[HDRecordProfile.ProfileSize];

            // One-byte buffer reused for each flag; each flag is turned into 0 or 1 before being
            // placed in byte 0 at the same position Set reads it from.
            byte[] trans = new byte[1];
            trans[0] = Convert.ToByte(m_alarmRecordingPreAlarmBufferFlag);
            ConvertArray.SetSub(ref arr, trans, 0, 1, 4, 1);
            trans[0] = Convert.ToByte(m_alarmFileBackupFlag);
            ConvertArray.SetSub(ref arr, trans, 0, 1, 3, 1);
            trans[0] = Convert.ToByte(m_metaRecordingDisableFlag);
            ConvertArray.SetSub(ref arr, trans, 0, 1, 2, 1);
            trans[0] = Convert.ToByte(m_audioRecordingDisableFlag);
            ConvertArray.SetSub(ref arr, trans, 0, 1, 1, 1);
            trans[0] = Convert.ToByte(m_alarmRecordingPreAlarmRingFlag);
            ConvertArray.SetSub(ref arr, trans, 0, 1, 0, 1);
            arr[1] = m_videoPresetNr;
            arr[2] = m_postAlarmVideoPreset;
            arr[3] = m_encoderIndex;
            arr[4] = m_intraOnlyRecording;
            arr[5] = m_intraOnlyRecordingQualityPostAlarm;
            // Writes the name into the 32 bytes from offset 6, mirroring Set.
            ConvertArray.FromStringUTF8(ref arr, 6, 32, m_profileName);
            // Byte 38 is always sent as zero, whatever the buffer Set read held there.
            arr[38] = 0;
            arr[39] = m_reserved;
            ConvertArray.FromUInt16(ref arr, 40, m_preAlarmTime);
            ConvertArray.FromUInt16(ref arr, 42, m_postAlarmTime);
            ConvertArray.FromUInt32(ref arr, 44, m_motionAlarm);
            ConvertArray.FromUInt32(ref arr, 48, m_alarmInput);
            ConvertArray.FromUInt32(ref arr, 52, m_videoLossAlarm);

            return arr;
        }

        /// <summary>
        /// PreAlarmStream, PostAlarmStream and PostAlarmProfile are second names for VideoPresetNr,
        /// PostAlarmVideoPreset and IntraOnlyRecording, so a write through either name changes the
        /// same byte.
        /// </summary>
        public byte PreAlarmStream { get => m_videoPresetNr; set => m_videoPresetNr = value; }

        public byte PostAlarmStream { get => m_postAlarmVideoPreset; set => m_postAlarmVideoPreset = value; }

        public byte PostAlarmProfile { get => m_intraOnlyRecording; set => m_intraOnlyRecording = value; }

        /// <summary>
        /// Packs a value 0 to 3 into bits 1 and 2 of IntraOnlyRecordingQualityPostAlarm, leaving
        /// that byte's other bits untouched.
        /// </summary>
        public byte BackUpAccount
        {
            get
            {
                // Example: field 0x0B gives 0x0B & 0x06 = 0x02, shifted right once, so
                // BackUpAccount is 1.
                return (byte)((m_intraOnlyRecordingQualityPostAlarm & 0x06) >> 1);
            }
            set
            {
                // 0xF9 clears bits 1 and 2 before the new value is ORed in; without it old and new
                // bits would mix.
                m_intraOnlyRecordingQualityPostAlarm &= 0xF9;

                // Only the low two bits of value are kept: setting 3 ORs in 0x06, while setting 5
                // stores 1.
                m_intraOnlyRecordingQualityPostAlarm |= (byte)((value & 0x03) << 1);
            }
        }

        /// <summary>
        /// Same field as AlarmInput, under the name used for the "Alarm input and remote alarm"
        /// label.
        /// </summary>
        public uint AlarmInputAndRemoteAlarm { get => m_alarmInput; set => m_alarmInput = value; }
    }
}
