using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>RCP+ commands of the analytics pages that have no name in OpCode.</summary>
    public static class RcppC
    {
        /// <summary>Analytics (VCA) commands.</summary>
        public static class RA
        {
            /// <summary>The fire detection configuration (tags without the 4-byte target).</summary>
            public const OpCode VCAImgFireParameter = (OpCode)0x0D100C30;
            public const OpCode VCAImgFireParameterWrite = (OpCode)0x0D100C31;
            /// <summary>The fire detection areas the camera suggests.</summary>
            public const OpCode VCAImgFireDetectionMask = (OpCode)0x0D110C30;
        }
    }
}
