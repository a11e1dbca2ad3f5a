/*
 * Holds a raw VCA configuration buffer and the tagged blocks split out of it. Load stores the
 * buffer and walks it as a chain of entries, each a four-byte header read by TagHeader followed by
 * size payload bytes. Every payload is copied into VcaTags, keyed by tag. VcaConfigReset, which
 * the constructor also runs, drops both.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.VcaTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class VCAConfigProfile
    {
        private SortedDictionary<uint, byte[]> m_vcaTags;
        private byte[] m_vcaConfig;

        public SortedDictionary<uint, byte[]> VcaTags
        {
            get
            {
                return m_vcaTags;
            }
            set
            {
                m_vcaTags = value;
            }
        }

        public byte[] VcaConfig
        {
            get
            {
                return m_vcaConfig;
            }
            set
            {
                m_vcaConfig = value;
            }
        }

        public VCAConfigProfile()
        {
            VcaConfigReset();
        }

        public void VcaConfigReset()
        {
            // Clearing before dropping the reference also empties any dictionary a caller obtained
            // earlier through VcaTags.
            if (VcaTags != null)
                VcaTags.Clear();
            VcaTags = null;
            VcaConfig = null;
        }

        /// <summary>
        /// This function is used for the data received from the device
        /// </summary>
        /// <param name="vcaConfig"></param>
        public void Load(byte[] vcaConfig)
        {
            if (vcaConfig != null)
            {
                this.VcaConfig = vcaConfig;
                // Existing tags are kept, so repeated loads merge, with later tags overwriting
                // equal keys.
                if (VcaTags == null)
                    VcaTags = new SortedDictionary<uint, byte[]>();

                // This is just the VCAConfig (without 89abcdef, TagHeader=Length and TagHeaderValue=VCAConfig)

                TagHeader vcaTag = new TagHeader();
                // Parsing starts after the first four bytes and stops at a header with size zero.
                // Example: an entry of size 3 at offset 4 copies bytes 8 to 10 and moves idx to
                // 11.
                for (int idx = 4; vcaTag.set(VcaConfig, idx).size != 0; idx += vcaTag.size + 4)
                {                   
                        // A truncated last entry is dropped, not copied in part.
                        if (idx + 4 + vcaTag.size > VcaConfig.Length) // Array.Copy parameter values would exeed array-lenght
                            break;
                        byte[] config = new byte[vcaTag.size];
                        Array.Copy(VcaConfig, idx + 4, config, 0, (int)vcaTag.size);
                        VcaTags[(uint)vcaTag.tag] = config;
                }
            }
        }
    }

}
