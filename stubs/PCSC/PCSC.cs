// Stand-in for pcsc-sharp (namespaces PCSC and PCSC.Monitoring): a smart-card resource manager with no reader attached.
using System;

namespace PCSC
{
    public enum SCardScope
    {
        User = 0,
        Terminal = 1,
        System = 2
    }

    public enum SCardError
    {
        Success = 0,
        InvalidHandle = unchecked((int)0x80100003),
        UnknownReader = unchecked((int)0x80100009),
        NoReadersAvailable = unchecked((int)0x8010002E)
    }

    public enum SCardShareMode
    {
        Exclusive = 1,
        Shared = 2,
        Direct = 3
    }

    [Flags]
    public enum SCardProtocol
    {
        Unset = 0,
        T0 = 1,
        T1 = 2,
        Raw = 4
    }

    public enum SCardAttribute
    {
        AtrString = 0x00090303
    }

    public enum SCardReaderDisposition
    {
        Leave = 0,
        Reset = 1,
        Unpower = 2,
        Eject = 3
    }

    [Flags]
    public enum SCRState
    {
        Unaware = 0x0000,
        Ignore = 0x0001,
        Changed = 0x0002,
        Unknown = 0x0004,
        Unavailable = 0x0008,
        Empty = 0x0010,
        Present = 0x0020,
        AtrMatch = 0x0040,
        Exclusive = 0x0080,
        InUse = 0x0100,
        Mute = 0x0200,
        Unpowered = 0x0400
    }

    public class SCardReaderState
    {
        public string ReaderName { get; set; }
        public SCRState EventState { get; set; }
        public byte[] Atr { get; set; } = new byte[0];
    }

    public interface ISCardContext : IDisposable
    {
        string[] GetReaders();
        SCardReaderState[] GetReaderStatus(string[] readerNames);
        bool IsValid();
        void Cancel();
    }

    public interface IContextFactory
    {
        ISCardContext Establish(SCardScope scope);
    }

    public class ContextFactory : IContextFactory
    {
        public static IContextFactory Instance { get; } = new ContextFactory();

        /// <summary>
        /// The scope argument is ignored here, unlike pcsc-sharp, which establishes the resource
        /// manager context in the scope it is given; this stub always returns a new SCardContext
        /// that stays valid until disposed.
        /// </summary>
        public ISCardContext Establish(SCardScope scope)
        {
            return new SCardContext();
        }
    }

    /// <summary>A resource manager context: valid until disposed; it knows no reader.</summary>
    public class SCardContext : ISCardContext
    {
        private bool m_disposed;

        public string[] GetReaders() => new string[0];

        /// <summary>Every reader asked for is reported as unavailable.</summary>
        public SCardReaderState[] GetReaderStatus(string[] readerNames)
        {
            return Array.ConvertAll(readerNames ?? new string[0],
                name => new SCardReaderState { ReaderName = name, EventState = SCRState.Unavailable });
        }

        public bool IsValid() => !m_disposed;

        public void Cancel()
        {
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }

    /// <summary>A card reader connection: with no reader attached, no connect succeeds.</summary>
    public class SCardReader : IDisposable
    {
        private readonly ISCardContext m_context;

        public SCardReader(ISCardContext context)
        {
            m_context = context;
        }

        public bool IsConnected { get; private set; }

        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol)
        {
            return Array.IndexOf(m_context.GetReaders(), readerName) < 0 ? SCardError.UnknownReader : SCardError.NoReadersAvailable;
        }

        public SCardError GetAttrib(SCardAttribute attribute, out byte[] value)
        {
            value = null;
            return SCardError.InvalidHandle;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            IsConnected = false;
            return SCardError.Success;
        }

        public void Dispose()
        {
            IsConnected = false;
        }
    }
}

namespace PCSC.Monitoring
{
    public class CardStatusEventArgs : EventArgs
    {
        public CardStatusEventArgs(string readerName, SCRState state, byte[] atr)
        {
            ReaderName = readerName;
            State = state;
            Atr = atr;
        }

        public string ReaderName { get; }
        public SCRState State { get; }
        public byte[] Atr { get; }
    }
}
