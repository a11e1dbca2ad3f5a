/*
 * Reads a fixed sealing-status record through ConfBase accessors: a status byte at offset 0 and
 * three little-endian 32-bit values at offsets 4, 8 and 12. Bytes 1 to 3 are never read. VVItems
 * pairs each display label with a property name for RcppValueView.Get.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using K = Garnerex.DormeTra.ConfigManager.Shared.Enumerators;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfConfigSealingStatus : ConfBase, IValueView, IReflectionAware
    {
        public enum StatusEn : byte
        {
            SealingOff = 0x00,

            SealingOnAndSealValid = 0x01,

            SealingOnAndSealBroken = 0x02,
        }

        /// <summary>
        /// The second column names the property behind each label, so renaming a property means
        /// updating its entry here.
        /// </summary>
        public string[,] VVItems
        {
            get
            {
                return new string[,] {
                    {"Status","Status"},
                    {"Seal SetT imestamp","SealSetTimestamp"},
                    {"Seal Random","SealRandom"},
                    {"System Timestamp","SystemTimestamp"}
                };
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfConfigSealingStatus confConfigSealingStatus = new ConfConfigSealingStatus(value);
            return RcppValueView.Get(typeof(ConfConfigSealingStatus), confConfigSealingStatus);
        }


        public StatusEn Status
        {
            // A byte outside 0 to 2 still casts, giving an unnamed StatusEn value.
            get { return (StatusEn)GetByte(0); }
        }

        public UInt32 SealSetTimestamp
        {
            get { return GetUInt(4, 4, K.Byte.ByteOrder.LittleEndian); }
        }

        public UInt32 SealRandom
        {
            get { return GetUInt(8, 4, K.Byte.ByteOrder.LittleEndian); }
        }

        public UInt32 SystemTimestamp
        {
            get { return GetUInt(12, 4, K.Byte.ByteOrder.LittleEndian); }
        }

        public ConfConfigSealingStatus(byte[] arr)
            : base(arr)
        {
        }
    }
}
