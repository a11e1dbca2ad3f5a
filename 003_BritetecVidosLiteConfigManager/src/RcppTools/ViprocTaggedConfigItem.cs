/*
 * Holds one tag and its optional payload; a null payload is written as a zero-length entry.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ViprocTaggedConfigItem
    {
        public UInt16 Tag;
        public byte[] Payload;

        public ViprocTaggedConfigItem(UInt16 tag, byte[] payload = null)
        {
            Tag = tag;
            
            Payload = payload;
        }
    }
}
