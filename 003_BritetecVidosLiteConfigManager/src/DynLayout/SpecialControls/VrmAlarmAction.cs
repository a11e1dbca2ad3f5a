/*
 * Reads an alarm action record from each device in the parent view's targets and keeps one decoded
 * record per device. It shows the record's fields in controls and attributes registered by key,
 * and on save copies the control values back into every record and writes each one to its device.
 * LoadValues clears the state and sends one read per device. AddValue decodes each reply with
 * ActionInfo.Parse and counts it, and OnValuesLoaded then fills the registered controls through
 * Get. ActionInfo holds the binary layout: ID, type and name, then a size-prefixed block whose
 * content depends on ActionTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using System.Windows.Forms;
using System.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Bound controls are addressed by key strings that must match a KnownKeys name, and values
    /// travel as strings boxed in Object.
    /// </summary>
    public class VrmAlarmAction : DynControlManager<Object>
    {
        /// <summary>
        /// Shared by all instances and built once by GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;
        protected IIoTarget m_target;

        /// <summary>
        /// One decoded record per device. AddValue fills it, Reset empties it, and Get and
        /// SaveValues read it.
        /// </summary>
        protected Dictionary<IDevice, ActionInfo> m_alarms = new Dictionary<IDevice, ActionInfo>();

        /// <summary>
		/// Get this controls ClassInfo. Mandantory if this DynxxControl is derived from DynControlBase to
		/// to support soft-loading of the DynxxControl GetClassInfo is implemented as the static counterpart of the inherited ClassInfo property.
		/// </summary>
		/// <returns>ClassInfo representing this DynLayout class.</returns>
		public override ClassInfo ClassInfo
        {
            get
            {
                return VrmAlarmAction.GetClassInfo();
            }
        }


        /// <summary>
        /// Get this controls ClassInfo. In this implementation it's the static counterpart of the derived ClassInfo property.
        /// </summary>
        /// <returns>ClassInfo representing this DynLayout class.</returns>
        public static ClassInfo GetClassInfo()
        {
            // Built on the first call and returned unchanged on later calls.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("vrmalarmaction");

                // registering factory methods for desktop mode.
                m_classInfo.createControl = delegate (Attributes at) { return new VrmAlarmAction(); };
                // registering factory methods for webapps mode.
                m_classInfo.createWebControl = delegate (Attributes at) { return new VrmAlarmAction(); };
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            // With no device list, nothing is reset or requested, so earlier records and control
            // values stay as they were.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }
            if (State == ControlState.Freeze)
            {
                return;
            }
            // Clearing first drops records of devices that are no longer in the targets before the
            // new replies arrive.
            this.Reset();
            this.BeginLoad(0);
            m_target = new IoTarget(this.Info.IDynParentControl.IResourceView.Targets);
            uint opCode = 0;
            ushort idIndex = 0;
            bool success = RcpPlusValue.ParseControlId("rcpp:D06D0C30n0", ref opCode, ref idIndex);
            // The index from IndexCtrl replaces the one parsed from the ID string, and this
            // happens before the parse result is checked.
            if (this.IndexCtrl != null)
            {
                idIndex = (ushort)this.IndexCtrl.IdIndex;
            }
            if (!success)
            {
                return;
            }

            foreach (IDevice device in this.m_target.Devices)
            {
                // One request is counted for each device read.
                this.m_requestCount++;

                device.ReadDeviceValue((Britetec.RcpPlus.OpCode)opCode, idIndex, GetValueOptions());
            }
            this.EndLoad();
        }


        public override void AddValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo = null)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            // vo is dereferenced without a check, so it must be non-null and carry a Device, even
            // though the parameter defaults to null.
            string deviceId = vo.Device.URL.ID;
            // A value that is not a byte array throws here. A null reply returns without counting
            // it as received.
            byte[] array = (byte[])val;
            if (array == null)
                return;
            // A later reply from the same device replaces its earlier record.
            m_alarms[vo.Device] = ActionInfo.Parse(array);
            ++ReceivedCount;
            CheckReceiveStatus();
        }

        public override void Reset()
        {
            base.Reset();
            m_alarms.Clear();
        }

        protected override void OnValuesLoaded()
        {
            SetValuesForRegistredControls();
        }

        /// <summary>
        /// Keys are matched case-insensitively by Enum.TryParse, which also accepts numbers, so
        /// "subject" and "4" both select Subject.
        /// </summary>
        public enum KnownKeys
        {
            ID,
            Type,
            Name,
            To,
            Subject,
            Body,
            VirtualAlarm,
            Relay
        }
        public override Object Get(string key)
        {
            KnownKeys keyVal;
            // Unknown keys give null, which SetValuesForRegistredControls treats as "leave the
            // control alone".
            if(!Enum.TryParse(key, true, out keyVal))
            {
                return null;
            }

            StringValueContainer str = new StringValueContainer();
            // Each pass overwrites the result, so with several devices the value comes from the
            // last record enumerated. With no records, the container's initial Value is returned.
            foreach (KeyValuePair<IDevice, ActionInfo> kvp in m_alarms)
            {
                
                str.Value = kvp.Value.Get(keyVal);
            }

            return str.Value;
        }

        private void SetValuesForRegistredControls()
        {
            foreach (KeyValuePair<string, IDynControl> keyValue in m_registeredControlsByKey)
            {
                Object val = this.Get(keyValue.Key);
                // Null results, such as mail fields of a non-email record, leave the control's
                // current text unchanged.
                if (val != null && keyValue.Value != null)
                {
                    keyValue.Value.ValueString = val.ToString();
                }
            }
            foreach (KeyValuePair<string, List<AttributeInfo>> keyValue in m_registredAttibutesByKey)
            {
                Object val = this.Get(keyValue.Key);
                if (val != null && keyValue.Value != null)
                {
                    foreach (var att in keyValue.Value)
                    {
                        // Each attribute bound to the key gets the same text, set on its own
                        // target control.
                        att.TargetIDynControl.SetAttribute(att.AttributeName, val.ToString());
                    }
                }
            }
        }

        public override void SaveValues()
        {
            this.BeginSave();


            // The same control values are copied into every device's record, so after saving all
            // devices share the edited fields, while each record keeps its own unbound fields.
            foreach (KeyValuePair<IDevice, ActionInfo> kvp in m_alarms)
            {
                List<string> controlKeysSaved = new List<string>();
                foreach (KeyValuePair<string, IDynControl> keyControl in this.m_registeredControlsByKey)
                {
                    IDynControl iDynamicFunction = keyControl.Value;
                    KnownKeys keyEnum;
                    // Like Get, this TryParse ignores case. Disabled or null controls are left
                    // untouched and keep their changed flag.
                    if (iDynamicFunction != null && !iDynamicFunction.AlwaysDisabled
                        && Enum.TryParse(keyControl.Key, true, out keyEnum)
                        )
                    {
                        var val = kvp.Value.Get(keyEnum);
                        var contrVal = keyControl.Value.ValueString;
                        // String != compares text, so Set runs only when the control text differs
                        // from the record.
                        if (val != contrVal)
                        {
                            kvp.Value.Set(keyEnum, contrVal);
                        }
                        // The changed flag is cleared even when the text already matched.
                        keyControl.Value.IsValueChanged = false;
                        controlKeysSaved.Add(keyControl.Key);
                    }
                }


                uint opCode = 0;
                ushort idIndex = 0;
                bool success = RcpPlusValue.ParseControlId("rcpp:D06D0C31n0", ref opCode, ref idIndex);
                if (this.IndexCtrl != null)
                {
                    idIndex = (ushort)this.IndexCtrl.IdIndex;
                }
                // If the ID string fails to parse, the record has already been updated but nothing
                // is written for that device.
                if (success)
                {
                    this.m_requestCount++;
                    // Each write is counted like a read, and the payload is rebuilt from the
                    // record's current fields.
                    kvp.Key.WriteDeviceValue((Britetec.RcpPlus.OpCode)opCode, idIndex, kvp.Value.CreatePayload(), GetValueOptions());
                }
            }
            this.EndSave();
        }

        #region Subclasses

        public class ActionInfo
        {
            public ushort ID;
            /// <summary>
            /// Records start as email actions until Parse or Set changes the type.
            /// </summary>
            public ActionTypes Type = ActionTypes.Email;
            public string Name = String.Empty;

            /// <summary>
            /// Two zero bytes, appended after each UTF-16 string and after each virtual alarm
            /// number.
            /// </summary>
            private static byte[] Termination = new byte[2];
            /// <summary>
            /// Raw relay bytes kept from Parse so CreatePayload can write them back unchanged.
            /// </summary>
            private byte[] RelayData;

            public class Email
            {
                public string To = String.Empty;
                public string Subject = String.Empty;
                public string Body = String.Empty;
            }
            /// <summary>
            /// Null until an email record is parsed or a mail key is set.
            /// </summary>
            public Email Mail;

            public List<ushort> VirtualAlarms;
            public List<ushort> Relays;

            public string Get(KnownKeys key)
            {
                switch(key)
                {
                    case KnownKeys.ID:
                        return this.ID.ToString();
                    case KnownKeys.Name:
                        return this.Name;
                    case KnownKeys.Type:
                        // Returned as its number, so VirtualAlarm gives "2".
                        return ((UInt32)this.Type).ToString();
                    case KnownKeys.To:
                        return this.Mail?.To;
                    case KnownKeys.Subject:
                        return this.Mail?.Subject;
                    case KnownKeys.Body:
                        return this.Mail?.Body;
                    case KnownKeys.Relay:
                        // Entries are joined with "|", so a list of 3 and 7 gives "3|7". A null
                        // list gives null, not an empty string.
                        return Relays != null ? String.Join("|", Relays) : null;
                    case KnownKeys.VirtualAlarm:
                        return VirtualAlarms != null ? String.Join("|", VirtualAlarms) : null;
                }
                return null;
            }
            public void Set(KnownKeys key, string value)
            {
                switch (key)
                {
                    case KnownKeys.ID:
                        // On unreadable text, TryParse sets ID to 0 rather than keeping the old
                        // value.
                        UInt16.TryParse(value, out ID);
                        break;
                    case KnownKeys.Name:
                        Name = value;
                        break;
                    case KnownKeys.Type:
                        int nr = 0;
                        // Unreadable text keeps the current type, and any integer is accepted,
                        // even one with no named member.
                        if (Int32.TryParse(value, out nr))
                        {
                            Type = (ActionTypes)Enum.ToObject(typeof(ActionTypes), nr);
                        }
                        break;
                    case KnownKeys.To:
                        // The mail part is created on demand, so setting one field of a non-email
                        // record leaves the other two empty.
                        if (Mail == null)
                        {
                            Mail = new ActionInfo.Email();
                        }
                        Mail.To = value;
                        break;
                    case KnownKeys.Subject:
                        if (Mail == null)
                        {
                            Mail = new ActionInfo.Email();
                        }
                        Mail.Subject = value;
                        break;
                    case KnownKeys.Body:
                        if (Mail == null)
                        {
                            Mail = new ActionInfo.Email();
                        }
                        Mail.Body = value;
                        break;
                    case KnownKeys.Relay:
                        break;
                    case KnownKeys.VirtualAlarm:
                        // The list is replaced by the parsed numbers. Non-numeric parts are
                        // ignored, and duplicates are skipped.
                        var splits = value.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        if(VirtualAlarms == null)
                        {
                            VirtualAlarms = new List<ushort>();
                        }
                        VirtualAlarms.Clear();
                        foreach(var split in splits)
                        {
                            ushort val = 0;
                            if(ushort.TryParse(split, out val))
                            {
                                if(!VirtualAlarms.Contains(val))
                                {
                                    VirtualAlarms.Add(val);
                                }
                            }
                        }
                        break;                        
                }
            }

            #region Payload methods
            /// <summary>
            /// Grows the buffer by exactly the shortfall. For example, with 256 bytes, offset 250
            /// and 10 bytes to append, spaceLeft is -4 and the buffer becomes 260. The offset moves
            /// past the appended bytes, which also lets CreatePayload overwrite its size field in
            /// place.
            /// </summary>
            private void BlockCopy(ref byte[] payload, byte[] append, ref int offset)
            {
                var spaceLeft = payload.Length - (offset + append.Length);
                if (spaceLeft < 0)
                {
                    Array.Resize(ref payload, payload.Length + Math.Abs(spaceLeft));
                }
                Buffer.BlockCopy(append, 0, payload, offset, append.Length);
                offset += append.Length;
            }
            /// <summary>
            /// Writes ID, type and terminated name, reserves four bytes for the size, writes the
            /// type-specific data, then fills in the size and trims the buffer to the bytes used.
            /// </summary>
            public byte[] CreatePayload()
            {
                byte[] payload = new byte[0x100];
                var offset = 0;

                // BitConverter uses host byte order, and the reversal gives big-endian on
                // little-endian hosts.
                BlockCopy(ref payload, BitConverter.GetBytes(this.ID).Reverse().ToArray(), ref offset);
                // The 32-bit enum is written as two bytes, matching the two bytes Parse reads.
                BlockCopy(ref payload, BitConverter.GetBytes((UInt16)Type).Reverse().ToArray(), ref offset);
                BlockCopy(ref payload, Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(Name)).Concat(Termination).ToArray(), ref offset);
                // Remembers where the size goes, then skips four bytes for it.
                var sizeOffset = offset;
                offset += 4;

                switch(this.Type)
                {
                    case ActionTypes.Email:
                        // An email record with a null Mail throws here.
                        BlockCopy(ref payload, Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(Mail.To)).Concat(Termination).ToArray(), ref offset);
                        BlockCopy(ref payload, Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(Mail.Subject)).Concat(Termination).ToArray(), ref offset);
                        BlockCopy(ref payload, Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(Mail.Body)).Concat(Termination).ToArray(), ref offset);
                        break;
                    case ActionTypes.VirtualAlarm:
                        // A count, then four bytes per entry: the number and two zero bytes, which
                        // matches the four-byte step in Parse.
                        BlockCopy(ref payload, BitConverter.GetBytes((UInt16)VirtualAlarms.Count).Reverse().ToArray(), ref offset);
                        foreach(var va in VirtualAlarms)
                        {
                            BlockCopy(ref payload, BitConverter.GetBytes(va).Reverse().ToArray(), ref offset);
                            BlockCopy(ref payload, Termination, ref offset);
                        }
                        break;
                    case ActionTypes.Relay:
                        if (RelayData != null)
                        {
                            BlockCopy(ref payload, RelayData, ref offset);
                        }
                        break;
                }
                {
                    // Counts only the bytes after the size field. For example, name "A" ends at 8,
                    // so the size sits at 8 to 11 and the data starts at 12; one virtual alarm
                    // adds 6 bytes to reach 18, and the size is 18 - 12 = 6.
                    var dataSize = (uint)(offset - (sizeOffset + 4));
                    BlockCopy(ref payload, BitConverter.GetBytes(dataSize).Reverse().ToArray(), ref sizeOffset);
                }

                // The buffer starts at 256 bytes, so shorter records are cut to their length.
                // Longer ones were already grown to fit exactly.
                if(offset < payload.Length)
                {
                    Array.Resize(ref payload, offset);
                }

                return payload;
            }
            /// <summary>
            /// This reads a big-endian UTF-16 string ending at the first zero character, two zero
            /// bytes at an even position. offset moves past the terminator, but the returned text
            /// excludes it. For example, 00 41 00 00 gives count 4, then 2 bytes are decoded,
            /// yielding "A". Without a terminator, the rest of the array is taken.
            /// </summary>
            private static string GetUnicode(byte[] array, ref int offset)
            {
                var nullCount = 0;
                // The predicate keeps state in nullCount, so it depends on being enumerated once,
                // in order. i is relative to offset, and the element after the terminator is what
                // stops it.
                var count = array.Skip(offset).TakeWhile((b, i) =>
                {
                    if (nullCount == 2)
                    {
                        return false;
                    }
                    // A zero at an even position starts a terminator, and a zero right after it
                    // completes it. Any other byte resets the count.
                    if (b == 0 && (i % 2 == 0 || nullCount == 1))
                    {
                        nullCount++;
                    }
                    else
                    {
                        nullCount = 0;
                    }
                    return true;
                }).Count();
                var segment = new ArraySegment<byte>(array, offset, count);
                offset += count;
                // Only a complete terminator is removed from the decoded text. Without one, every
                // byte taken is decoded.
                if(nullCount == 2)
                {
                    count -= nullCount;
                }
                return Encoding.BigEndianUnicode.GetString(segment.ToArray(), 0, count);
            }
            /// <summary>
            /// Decodes the layout CreatePayload writes. Any exception stops parsing and returns
            /// whatever was filled by then.
            /// </summary>
            public static ActionInfo Parse(byte[] array)
            {
                ActionInfo info = new ActionInfo();
                int offset = 0;
                try
                {
                    info.ID = array.ToUInt16(offset); offset += 2;
                    info.Type = (ActionTypes)array.ToUInt16(offset); offset += 2;
                    info.Name = GetUnicode(array, ref offset);
                    // The size field is used only to keep relay data; other type-specific data is
                    // parsed by layout rather than by this length.
                    var size = array.ToUInt32(offset); offset += 4;
                    // Types with no case keep no data, and their Mail and lists stay null.
                    switch(info.Type)
                    {
                        case ActionTypes.Email:
                            info.Mail = new ActionInfo.Email();
                            info.Mail.To = GetUnicode(array, ref offset);
                            info.Mail.Subject = GetUnicode(array, ref offset);
                            info.Mail.Body = GetUnicode(array, ref offset);
                            break;
                        case ActionTypes.Relay:
                            // Takes at most size bytes, fewer if the array ends first.
                            info.RelayData = array.Skip(offset).Take((int)size).ToArray();
                            offset += info.RelayData.Length;
                            break;
                        case ActionTypes.VirtualAlarm:
                            var cnt = array.ToUInt16(offset); offset += 2;
                            info.VirtualAlarms = new List<ushort>();
                            for(ushort i = 0; i < cnt; i++)
                            {
                                info.VirtualAlarms.Add(array.ToUInt16(offset));
                                // Only the first two bytes of each four-byte entry are read, and
                                // the two zero bytes that follow are skipped.
                                offset += 4;
                            }
                            break;
                    }
                }
                catch { }
                return info;
            }
            #endregion
        }
        /// <summary>
        /// Values are stored as uint but travel as two bytes on the wire.
        /// </summary>
        public enum ActionTypes: uint
        {
            Email = 0x0001,
            VirtualAlarm = 0x0002,
            Relay = 0x0003
        }
        #endregion

        #region Event Handlers
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Any change in a registered control marks the whole manager as changed.
            this.IsValueChanged = true;
        }
        #endregion
    }
}
