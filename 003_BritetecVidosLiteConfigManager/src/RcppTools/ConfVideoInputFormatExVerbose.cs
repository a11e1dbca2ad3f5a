/*
 * Splits a buffer into a list of video input format items, each starting with a 2-byte size. One
 * item is built per entry from the whole buffer and the entry's start offset.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoInputFormatExVerbose
    {
        public List<ConfVideoInputFormatExVerboseItem> Items { get; private set; } = new List<ConfVideoInputFormatExVerboseItem>();

        public ConfVideoInputFormatExVerbose(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            ushort sizeOfItem = ConvertArray.ToUInt16(arr, 0);
            int pos = 0;

            // Stops at a size of 0, or when no more than two bytes remain after pos. Set appends
            // to Items without clearing it.
            while (sizeOfItem > 0)
            {
                this.Items.Add(new ConfVideoInputFormatExVerboseItem(arr, pos));
                pos += sizeOfItem;

                if (arr.Length > pos + 2)
                {
                    sizeOfItem = ConvertArray.ToUInt16(arr, pos);
                }
                else
                {
                    sizeOfItem = 0;
                }
            }
        }
    }
}
