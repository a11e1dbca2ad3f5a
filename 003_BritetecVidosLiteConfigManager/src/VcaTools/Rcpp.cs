/*
 * Groups constant opcodes, tag ids and command strings used by the VCA tools. TagHeader reads a
 * tag id and a payload size from a byte buffer.
 */
using Britetec.RcpPlus;


namespace Britetec.VidosLite.ConfigManager.VcaTools
{
    public class Rcpp
    {
        public const OpCode ViprocDllNameList = (OpCode)0x08081030;

        public const OpCode ViprocParams = (OpCode)0x08020c30;

        public const OpCode LoadedViprocConfig = (OpCode)0x0a3d0830;

        public const OpCode ActiveViprocConfig = (OpCode)0x0a3f0830;

        public const OpCode ViprocId = (OpCode)0x08030c30;

        public const OpCode ViprocTaggedConfig = (OpCode)0x0a420c30;

        public const OpCode SetVcaLine = (OpCode)0x130;

        public const OpCode StartViprocEditing = (OpCode)0x0a380830;

        /// <summary>
        /// Value ids of the recorder's user database. No page or opcode table carries the schema
        /// version's id, so the id is its name.
        /// </summary>
        public class User
        {
            public const string DB_SCHEMA_VERSION = "DB_SCHEMA_VERSION";
        }
    }

    class TagHeader
    {
        public const ushort TamperDetection2Tag = 0x0012;
        public const ushort TamperDetection3Tag = 0x0049;
        public const ushort TamperDetection4Tag = 0x04e;
        public const ushort SettingsBlockBasedVmd = 0x0008;

        public ushort tag;
        public ushort size;
        /// <summary>
        /// Reads two big-endian 16-bit values at offset, so bytes 01 02 00 10 give tag 0x0102 and
        /// size 16. With fewer than four bytes left, both are 0. Returns this, so one instance can
        /// be reused and read within a single expression.
        /// </summary>
        public TagHeader set(byte[] data, int offset)
        {
            if (offset > data.Length - 4)
            {
                size = tag = 0;
            }
            else
            {
                tag = (ushort)((data[offset] << 8) | data[offset + 1]);
                size = (ushort)((data[offset + 2] << 8) | data[offset + 3]);
            }
            return this;
        }
    }

    class Commands
    {
        public class VMD
        {
            public const string global_change_area_percentage = "C0008c04";
            public const string alarm_sensitivity = "C0008s05";
            public const string alarm_area_size = "C0008s07";

        }
    }
}
