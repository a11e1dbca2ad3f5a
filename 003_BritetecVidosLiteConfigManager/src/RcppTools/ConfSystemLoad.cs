/*
 * Parses a system-load reply made of consecutive TLV entries and collects the recorder entries
 * (tag 2) into a dictionary keyed by recorder index. Each entry starts with a 2-byte total length
 * and a 2-byte tag. The constructor walks the outer entries and passes the start offset of each
 * tag-2 entry to ParseRecorder. ParseRecorder then walks the nested entries inside it to read the
 * index (tag 4) and the media status (tag 9).
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfSystemLoad
    {
        public class Recorder
        {
            public int Index { get; set; }
            public uint RecordingMediaStatus { get; set; }
        }

        /// <summary>
        /// Stays null until the first recorder is parsed, so a reply shorter than 4 bytes or with
        /// no tag-2 entry leaves it null. A repeated recorder index makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, Recorder> Recorders { get; private set; }

        public ConfSystemLoad(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            // The length field counts the 4-byte header too, so adding it to pos lands on the next
            // entry. A zero length ends the walk.
            ushort tlvLen = ConvertArray.ToUInt16(arr, 0);
            int pos = 0;

            while (tlvLen > 0)
            {
                ushort tag = ConvertArray.ToUInt16(arr, pos + 2);

                switch (tag)
                {
                    case 2:
                        Recorder recorder = ParseRecorder(arr, pos);
                        if (recorder != null)
                        {
                            if (Recorders == null)
                            {
                                Recorders = new Dictionary<int, Recorder>();
                            }
                            Recorders.Add(recorder.Index, recorder);
                        }
                        break;

                    default:
                        break;
                }
                pos += tlvLen;
                // Ends the walk once pos has reached the end of the array.
                if (arr.Length > pos)
                {
                    tlvLen = ConvertArray.ToUInt16(arr, pos);
                }
                else
                {
                    tlvLen = 0;
                }
            }
        }

        public Recorder ParseRecorder(byte[] arr, int index)
        {
            if (arr == null || arr.Length < 4)
            {
                return null;
            }

            Recorder recorder = new Recorder();

            ushort tlvSize = ConvertArray.ToUInt16(arr, index);
            ushort tag = ConvertArray.ToUInt16(arr, index + 2);

            if (tag != 2)
            {
                return null;
            }

            //set index to payload
            index += 4;
            // From here tlvSize counts only the nested entries. Example: a 17-byte recorder entry
            // holding a 5-byte index entry and an 8-byte status entry gives 13, then 8 after the
            // first entry, then 0, which ends the loop.
            tlvSize -= 4;

            ushort tlvLen = ConvertArray.ToUInt16(arr, index);

            while (tlvLen > 0)
            {
                tag = ConvertArray.ToUInt16(arr, index + 2);

                switch (tag)
                {
                    case 4:
                        // The index is the single payload byte after the nested entry's 4-byte
                        // header.
                        recorder.Index = arr[index + 4];
                        break;

                    case 9:
                        recorder.RecordingMediaStatus = ConvertArray.ToUInt32(arr, index + 4);
                        break;

                    default:
                        break;
                }

                index += tlvLen;
                tlvSize -= tlvLen;

                if (tlvSize > 0)
                {
                    tlvLen = ConvertArray.ToUInt16(arr, index);
                }
                else
                {
                    tlvLen = 0;
                }
            }

            return recorder;
        }
    }
}
