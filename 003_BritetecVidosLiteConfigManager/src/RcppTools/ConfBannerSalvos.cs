/*
 * Reads and writes a list of banner salvos. Each salvo is a length-prefixed record of 16-bit
 * fields: length, type, identifier, a reserved word, cycle time, another reserved word, then any
 * number of banner IDs. The container walks the array through Create, which validates each record
 * before the constructor consumes it and advances the shared start offset. GetByteArray
 * concatenates each salvo's own serialization. Salvos are found and removed by identifier, first
 * match only.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfBannerSalvos
    {
        public List<ConfBannerSalvo> Items { get; private set; } = new List<ConfBannerSalvo>();

        public ConfBannerSalvos(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            // Arrays too short for a length field are ignored; parsed salvos are appended to the
            // items already held.
            if (arr == null || arr.Length < 2)
            {
                return;
            }

            int start = 0;
            // Each accepted record is at least 12 bytes long, so start always moves forward. The
            // loop stops at the first record that fails Create's checks, ignoring any bytes after
            // it.
            while (start < arr.Length)
            {
                ConfBannerSalvo banSal = ConfBannerSalvo.Create(arr, ref start);
                if (banSal == null) break;

                this.Items.Add(banSal);
            }
        }

        public ConfBannerSalvo GetSalvo(UInt16 id)
        {
            foreach (ConfBannerSalvo salvo in Items)
            {
                if (salvo.BannerIdentiefer == id)
                {
                    return salvo;
                }
            }
            return null;
        }

        public byte[] GetByteArray()
        {
            List<byte> arr = new List<byte>();
            foreach (ConfBannerSalvo salvo in Items)
            {
                arr.AddRange(salvo.GetByteArray());
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Removes only the first salvo with that identifier; an unknown identifier changes
        /// nothing.
        /// </summary>
        public void Remove(UInt16 id)
        {
            ConfBannerSalvo remove = null;
            foreach (ConfBannerSalvo salvo in Items)
            {
                if (salvo.BannerIdentiefer == id)
                {
                    remove = salvo;
                    break;
                }
            }
            if (remove != null)
            {
                Items.Remove(remove);
            }
        }
    }

    public class ConfBannerSalvo
    {
        public UInt16 Type;
        public UInt16 BannerIdentiefer;             // unique Identifier 0..65535
        /// <summary>
        /// Reserved words keep their parsed values so GetByteArray writes them back unchanged;
        /// salvos built from fields write zero.
        /// </summary>
        private UInt16 Reserved;
        public UInt16 CycleTime;
        private UInt16 BSReserved;

        public List<UInt16> BannerIDs = new List<UInt16>();

        /// <summary>
        /// Relies on Create having checked that the declared length is at least 12 and fits the
        /// array. Banner IDs fill the rest of the record two bytes at a time; for example, length
        /// 16 gives two IDs. start moves by the declared length.
        /// </summary>
        public ConfBannerSalvo(byte[] arr, ref int start)
        {
            int index = start;
            UInt16 length = ConvertArray.ToUInt16(arr, index);
            index += 2;

            Type = ConvertArray.ToUInt16(arr, index); index += 2;
            BannerIdentiefer = ConvertArray.ToUInt16(arr, index); index += 2;
            Reserved = ConvertArray.ToUInt16(arr, index); index += 2;
            CycleTime = ConvertArray.ToUInt16(arr, index); index += 2;
            BSReserved = ConvertArray.ToUInt16(arr, index); index += 2;

            // now following banner identifiers
            while (index < start + (int)length)
            {
                BannerIDs.Add(ConvertArray.ToUInt16(arr, index));
                index += 2;
            }
            start += length;
        }

        /// <summary>
        /// Builds a salvo with a single banner and both reserved words zero.
        /// </summary>
        public ConfBannerSalvo(UInt16 type, UInt16 bannerIdentiefer, UInt16 bannerID, UInt16 cycleTime)
        {
            Type = type;
            BannerIdentiefer = bannerIdentiefer;
            BannerIDs.Add(bannerID);
            CycleTime = cycleTime;
        }

        public static ConfBannerSalvo Create(byte[] arr, ref int start)
        {
            if (arr == null || start < 0 || arr.Length < start + 2)
            {
                return null;
            }
            int length = ConvertArray.ToUInt16(arr, start);
            // 12 bytes is the fixed part: the length word plus five 16-bit fields.
            if (length < 12 || start + length > arr.Length)
            {
                return null;
            }
            return new ConfBannerSalvo(arr, ref start);
        }

        public byte[] GetByteArray()
        {
            List<byte> arr = new List<byte>();
            arr.AddRange(ConvertArray.FromUInt16(Type));
            arr.AddRange(ConvertArray.FromUInt16(BannerIdentiefer));
            arr.AddRange(ConvertArray.FromUInt16(Reserved));
            arr.AddRange(ConvertArray.FromUInt16(CycleTime));
            arr.AddRange(ConvertArray.FromUInt16(BSReserved));            
            foreach (UInt16 id in BannerIDs)
            {
                arr.AddRange(ConvertArray.FromUInt16(id));
            }
            // The length counts itself: with one banner ID the body is 12 bytes and the prefix
            // written is 14.
            arr.InsertRange(0, ConvertArray.FromUInt16((UInt16)(arr.Count + 2)));
            return arr.ToArray();
        }
    }
}
