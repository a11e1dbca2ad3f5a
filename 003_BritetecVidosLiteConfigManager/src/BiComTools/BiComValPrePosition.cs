/*
 * Holds a bitmask of set prepositions as 32-bit words sized from a bit count. The words are filled
 * from a byte array of four-byte groups. PrePositionSetList returns the zero-based indexes of the
 * set bits, reading bit i-1 from word (i-1)/32. It decodes only 128- and 256-bit masks.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComValPrePosition
    {
        private uint[] m_prePosition;
        private int m_bitsCount;

        public List<int> PrePositionSetList
        {
            get
            {
                List<int> list = new List<int>();
                // A bit count larger than the words can hold gives an empty list. Counts other
                // than 128 or 256 also give an empty list, because val stays zero.
                if (m_bitsCount > (m_prePosition.Length * 4) * 8)
                {
                    return list;
                }
                for (int i = 1; i <= m_bitsCount; i++)
                {
                    long val = 0;
                    int pos = 0;
                    switch (m_bitsCount)
                    {
                        case 128:
                            pos = (i - 1) / 32;
                            if (pos < m_prePosition.Length)
                            {
                                // For example i = 33 tests word 1, bit 0, and adds index 32 if
                                // that bit is set.
                                val = m_prePosition[pos] & (1 << ((i - 1) & 31));
                            }
                            break;
                        case 256:
                            pos = (i - 1) / 32;
                            if (pos < m_prePosition.Length)
                            {
                                val = m_prePosition[pos] & (1 << (i - 1));
                            }
                            break;
                    }
                    if (val != 0)
                    {
                        list.Add(i - 1);
                    }
                }
                return list;
            }
        }

        public BiComValPrePosition(int bitsCount)
        {
            // Words needed are bitsCount / 32, so 128 bits give 4 words; integer division drops a
            // remainder, so 100 bits give 3 words.
            int len = (bitsCount / 8) / 4;
            m_bitsCount = bitsCount;
            m_prePosition = new uint[len];
            for (int i = 0; i < m_prePosition.Length; i++)
            {
                m_prePosition[i] = 0;
            }
        }

        public void SetPrePosition(byte[] arr)
        {
            if (arr == null)
            {
                return;
            }
            // An array of the wrong length is ignored and the previous mask stays; a 128-bit mask
            // expects exactly 16 bytes.
            if ((m_prePosition.Length * 4) != arr.Length)
            {
                return;
            }
            Int32 pos = 0;
            for (int i = 0; i < m_prePosition.Length; i++)
            {
                m_prePosition[i] = ConvertArray.ToUInt32(arr, pos);
                pos += 4;
            }
        }
    }
}
