/*
 * Defines a pending read or write request, and a basic collection that tracks such requests by
 * their ValueOptions until a reply arrives. ProcessValue removes the request a reply answers and
 * records any error message for it.
 */
using System.Collections.Generic;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ValueCollectionBase : IValueCollection
    {
        public System.Collections.Generic.Dictionary<ValueOptions, RWValueItem> RWValueItems
        {
            get
            {
                return m_rwValueItems;
            }
        }
        public System.Collections.Generic.HashSet<string> RWValueItemsErrorMessages
        {
            get
            {
                return m_rwValueItemsErrorMessages;
            }
        }
        protected Dictionary<ValueOptions, RWValueItem> m_rwValueItems = new Dictionary<ValueOptions, RWValueItem>();
        protected HashSet<string> m_rwValueItemsErrorMessages = new HashSet<string>();
        private static string tr(string text)
        {
            return Translator.Translate("ValueCollectionBase", text);
        }
        /// <summary>
        /// Returns false when the options match no pending item, changing nothing. Otherwise it
        /// removes the item and returns true, whether or not the reply failed.
        /// </summary>
        public virtual bool ProcessValue(string id, object val, ValueOptions vo = null, bool error = false)
        {
            RWValueItem rWValueItem = null;
            if (vo == null || !RWValueItems.TryGetValue(vo, out rWValueItem))
            {
                return false;
            }
            RWValueItems.Remove(vo);
            if (error)
            {
                // Prefers the reply's own error message and falls back to a translated "Error:
                // {id}" text; the HashSet keeps one copy of a repeated message.
                if (vo != null && !string.IsNullOrEmpty(vo.ErrorMessage))
                {
                    RWValueItemsErrorMessages.Add(vo.ErrorMessage);
                }
                else
                {
                    RWValueItemsErrorMessages.Add(string.Format(tr("Error: {0}"), id));
                }
                return true;
            }
            return true;
        }
    }
    public class RWValueItem
    {
        /// <summary>
        /// The lowest bit of this value decides whether SendDeviceValues reads or writes the item.
        /// </summary>
        public OpCode OpCode;
        public ushort NumDescr;
        public byte[] Payload;
        public ValueOptions ValueOptions;
        /// <summary>
        /// Lower values are sent first, and items sharing a value are sent together.
        /// </summary>
        public int Priority;
        /// <summary>
        /// Passed only with reads; writes are sent without it.
        /// </summary>
        public RcppDataType RcppDataType = RcppDataType.POctet;

        public RWValueItem()
        {
        }

        public RWValueItem(OpCode opCode, ushort numDescr, byte[] payload, RcppDataType rcppDataType, ValueOptions valueOptions, int priority = 0)
        {
            OpCode = opCode;
            NumDescr = numDescr;
            Payload = payload;
            ValueOptions = valueOptions;
            RcppDataType = rcppDataType;
            Priority = priority;
        }
    }
}
