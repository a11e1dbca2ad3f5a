/*
 * Parses a byte array into a table of allowed H.264 mode combinations, with one row per
 * combination and one mode ID per stream, and answers queries over that table. The constructor
 * fills the private row list once, and the other methods only read it. GetModes filters rows by
 * the master stream's mode, and GetModeName uses IsS1Copy and a caller's mode descriptions to say
 * which streams run as copies. Public stream numbers are 1-based and are shifted to row indexes
 * inside each method.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Britetec.VidosLite.ConfigManager.Utility;



namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>Represents H.264 non-trivial mode of operation capabilities.</summary>
    public class H264OperationModeCaps
    {
        /// <summary>Raw configuration information.</summary>
        public byte[] ByteConfig;
        /// <summary>Number of streams in table.</summary>
        public int StreamCount;
        /// <summary>Permutations of configurations.</summary>
        private List<List<uint>> m_permutations = new List<List<uint>>();

        /// <summary>
        /// Expects a 32-bit stream count at offset 0, followed by rows of StreamCount 32-bit
        /// values; input that fails any check leaves the table empty.
        /// </summary>
        public H264OperationModeCaps(byte[] arr)
        {
            ByteConfig = arr;
            if (arr == null)
                return;
            if (arr.Length < 4)
                return;
            this.StreamCount = arr.ToInt32(0);
            // (Length - 4) / 4 is the number of words after the header, so the count must be at
            // least 1 and leave room for one full row.
            if (this.StreamCount <= 0 || this.StreamCount > (arr.Length - 1 * 4) / 4)
                return;
            // Only whole rows are read and leftover bytes are ignored; for example, 28 bytes with
            // StreamCount 3 give 24 / 12 = 2 rows, starting at offsets 4 and 16.
            int n = (arr.Length - 1 * 4) / (this.StreamCount * 4);
            int nIdx = 4;
            for (int i = 0; i < n; i++)
            {
                List<uint> lst = new List<uint>();
                for (int j = 0; j < this.StreamCount; j++)
                {
                    lst.Add(arr.ToUInt32(nIdx));
                    nIdx += 4;
                }

                m_permutations.Add(lst);
            }
        }

        /// <summary>Gets H.264 modes for target stream based on mode for mater stream.</summary>
        /// <param name="masterStream">Master stream number.</param>
        /// <param name="targetStream">Target stream number.</param>
        /// <param name="masterStreamProperty">Master streams property, equal to ModeId or -1 id no filter.</param>
        public List<int> GetModes(int masterStream, int targetStream, int masterStreamProperty)
        {
            // Using SortedList keys drops duplicate modes and returns them in ascending order.
            var res = new SortedList<int, int>();
            targetStream = targetStream - 1;
            masterStream = masterStream - 1;
            foreach (var item in m_permutations)
            {
                // A row qualifies when no filter applies (the target is the master, the row lacks
                // a master column, or the property is -1) or when the master's mode matches;
                // targetStream must still index into the row.
                if (masterStream == targetStream || item.Count <= masterStream || masterStreamProperty == -1 || item[masterStream] == masterStreamProperty)
                {
                    var val = (int)item[targetStream];
                    if (!res.ContainsKey(val))
                        res.Add(val, val);
                }
            }
            return res.Keys.ToList();
        }

        /// <summary>For H264 modes checks that stream has a copy mode.</summary>
        /// <param name="stream">Stream number.</param>
        /// <param name="combination">Mode combination.</param>
        /// <param name="desc">Mode description to get type of compression.</param>
        /// <returns>True if stream has a copy mode.</returns>
        private bool IsS1Copy(int stream, List<uint> combination, Dictionary<uint, EncModeDesc> desc)
        {
            // Stream 1 maps to index 0 and is rejected, so the first stream is never reported as a
            // copy.
            stream = stream - 1;
            if (stream <= 0)
                return false;
            if (stream >= combination.Count)
                return false;
            // Mode ID 0 counts as a copy without a lookup, and IDs missing from the map count as
            // not a copy.
            if (combination[stream] == 0)
                return true;
            EncModeDesc modeDesc;
            if (desc.TryGetValue(combination[stream], out modeDesc))
            {
                return modeDesc.Copy;
            }
            return false;
        }


        /// <summary>Gets readable name of H.264 special operation mode.</summary>
        public string GetModeName(uint modeID, int stream, Dictionary<uint, EncModeDesc> desc)
        {
            stream = stream - 1;
            if (stream < 0)
                return string.Empty;
            if (m_permutations.Any(x => x.Count > 2))
            {
                foreach (var item in m_permutations)
                {
                    if (item.Count > stream && item[stream] == modeID)
                    {
                        // A suffix is given only when exactly one row has modeID for this stream,
                        // so a mode shared by several combinations yields an empty string.
                        if (m_permutations.Count(x => x[stream] == modeID) == 1)
                        {
                            // Contiguous copy streams collapse into one phrase; for example,
                            // copies on the S3 and S4 streams but not S2 give "- Streams 3-4 as
                            // copy".
                            if (IsS1Copy(EncoderStreamsControlManager.S2, item, desc))
                            {
                                if (IsS1Copy(EncoderStreamsControlManager.S3, item, desc))
                                {
                                    if (IsS1Copy(EncoderStreamsControlManager.S4, item, desc))
                                        return "- Streams 2-4 as copy";
                                    return " - Stream 2-3 as copy";
                                }
                                else
                                    return " - Stream 2 as copy";
                            }
                            else if (IsS1Copy(EncoderStreamsControlManager.S3, item, desc))
                            {
                                if (IsS1Copy(EncoderStreamsControlManager.S4, item, desc))
                                    return "- Streams 3-4 as copy";
                                return " - Stream 3 as copy";
                            }
                            else if (IsS1Copy(EncoderStreamsControlManager.S4, item, desc))
                                return " - Stream 4 as copy";
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares StreamCount and every row in order, value by value; ByteConfig is not compared.
        /// </summary>
        public bool Equals(H264OperationModeCaps caps)
        {
            if (this.StreamCount != caps.StreamCount)
                return false;
            if (m_permutations.Count != caps.m_permutations.Count)
                return false;
            for (int i = 0; i < m_permutations.Count; i++)
            {
                if (m_permutations[i].Count != caps.m_permutations[i].Count)
                    return false;
                if (m_permutations[i].SequenceEqual<uint>(caps.m_permutations[i]) == false)
                    return false;
            }
            return true;
        }
    }
}
