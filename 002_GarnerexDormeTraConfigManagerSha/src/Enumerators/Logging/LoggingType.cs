using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging
{
    /// <summary>
    /// Flags, so members combine with bitwise or; each value is a single bit and bits 0x08, 0x40
    /// and 0x4000 are unused.
    /// </summary>
    [Flags]
    public enum LoggingType
    {
        /// <summary>
        /// None is zero, so a mask test against None is always false; compare for equality instead.
        /// </summary>
        None = 0x00000000,

        Info = 0x00000001,
        Debug = 0x00000002,
        Diagnostics = 0x00000004,
        Error = 0x00000010,
        InternalError = 0x00000020,

        Request = 0x00000080,
        Read = 0x00000100,
        Received = 0x00000200,
        ReadError = 0x00000400,

        Write = 0x00000800,
        Written = 0x00001000,
        WriteError = 0x00002000,

        Message = 0x00008000,
    }
}
