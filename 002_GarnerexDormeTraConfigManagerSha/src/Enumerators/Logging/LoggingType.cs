using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging
{
    /// <summary>
    /// Flags, so members combine with bitwise or; each value is a single bit and bits 0x40 and
    /// 0x4000 are unused.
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

        /// <summary>
        /// Takes the free bit 0x08. The members below it are other names the callers use for the
        /// same kinds, so each maps to the bit of its kind.
        /// </summary>
        Warning = 0x00000008,

        Information = Info,
        information = Info,
        INFO = Info,
        General = Info,
        System = Info,
        Task = Info,
        MainModule = Info,
        Platform = Info,
        UserIO = Info,
        EventTrace = Info,
        DeviceController = Info,
        Database = Info,
        FirmwareUpload = Info,
        DevDiscovery = Info,
        OperativeLow = Info,
        IMPORTANT = Info,
        DEBUG = Debug,
        VERBOSE = Debug,
        WARN = Warning,
        NeedsAttention = Warning,
        ERROR = Error,
        error = Error,
        LOG_APPL_ERROR = Error,
        MajorError = Error,
        Severe = Error,
        VIDEO_ERROR = Error,
        DebugError = Error,
        DeviceIoBiComError = Error,
        Exception = InternalError,
        EXCEPTION = InternalError,

        // Device I/O steps, as RcppDevice logs them.
        NO_TYPE = None,
        Ping = Request,
        OutCom = Request,
        READ_START = Request,
        InCom = Received,
        READ_DONE = Received,
        RcppGetRelated = Received,
        READ_FAILED = ReadError,
        RcpWRelated = Write,
        WRITE_START = Write,
        RcpWReply = Written,
        WRITE_SUCCESSFUL = Written,
        WRITE_FAILED = WriteError,
        WRITE_DONE_ERROR = WriteError,
        MessageRelated = Message,
    }
}
