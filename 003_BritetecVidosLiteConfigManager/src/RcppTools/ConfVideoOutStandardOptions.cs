using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /*
        typedef struct _VIDEO_TV_CONFIG
        {
             DWORD dwStandardID;              // video standards ID
             DWORD dwWidth;                   // width in pixel
             DWORD dwHeight;                  // height in pixel
             DWORD dwFlags;                   // Flags
             DWORD dwMHz;                     // MHz of the Dot Clock
             char Reserved[12];               // Reserved for future use
        } VIDEO_TV_CONFIG, *PVIDEO_TV_CONFIG;
    */

    // Avoid the .Net Enumerable conflict with the c++ type by deriving the enum.
    public class ConfVideoOutStandardOptions : ConfBase
    {
        // This indicates the supported flags and is not a mandatory field.
        public enum FlagsEn : int
        {
            Off = 0x0001,	//	TV-Out is switched off
            Auto = 0x0002,  //  TV-Out automatically switches to the best supported format
            CVBS = 0x0004,   // Select TV-Out connector: CVBS (BNC)
            CROP = 0x0008,	// Crop to select the visible range e.g. 1024x768 >> 960x720 aka 3% left/right
        };

        public ConfVideoOutStandardOptions(byte[] arr)
            : base(arr)
        {
        }

        /// <summary>
        /// Entries are 32 bytes each: five 32-bit values followed by 12 reserved bytes. A buffer
        /// under 32 bytes yields an empty list.
        /// </summary>
        public List<ConfVideoOutStandardOptionsItem> Get()
        {
            List<ConfVideoOutStandardOptionsItem> values = new List<ConfVideoOutStandardOptionsItem>();

            if (m_valArr == null || m_valArr.Length < 32)
            {
                return values;  // corrupt data
            }

            int pos = 0;

            while (pos < m_valArr.Length)
            {
                ParseItem(values, ref pos);
            }

            return values;
        }

        private void ParseItem(List<ConfVideoOutStandardOptionsItem> values, ref int pos)
        {
            // A trailing partial entry is dropped. Moving pos to the end ends the caller's loop.
            if (pos + 32 > m_valArr.Length)
            {
                pos = m_valArr.Length;
                return; // corrupt data
            }

            ConfVideoOutStandardOptionsItem item = new ConfVideoOutStandardOptionsItem();
            values.Add(item);

            item.ID = ConvertArray.ToInt32(m_valArr, pos);
            item.Width = ConvertArray.ToInt32(m_valArr, pos + 4);
            item.Height = ConvertArray.ToInt32(m_valArr, pos + 8);
            item.Flags = ConvertArray.ToInt32(m_valArr, pos + 12);
            // The reserved tail is skipped by the 32-byte step below.
            item.MHz = ConvertArray.ToInt32(m_valArr, pos + 16);
            //after 20 bytes the struct is filled with 'reserved'

            pos = pos + 32;
        }
    }

    public class ConfVideoOutStandardOptionsItem
    {
        public int ID;
        public int Width;
        public int Height;
        public int Flags;
        public int MHz;
    }
}
