using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Options and result of one device read or write: who asked (control, callback, tag), what was
    /// asked (CommandID, read or write, time-outs) and how it ended (Status, ErrorMessage). The
    /// device fills in the result and answers through SendResponse or SendError.
    /// </summary>
    public class ValueOptions
    {
        public IDevice Device { get; set; }
        public IDynControl DynControl { get; set; }
        public Device.ValueResponseEvent Callback { get; set; }
        /// <summary>The callback runs through this object when it is set and another thread answers.</summary>
        public ISynchronizeInvoke Sync { get; set; }

        public object Tag { get; set; }
        public string sTag { get { return Tag as string; } }
        public int iTag { get; set; }
        public object ProtocolManagerTag { get; set; }

        public string CommandID { get; set; }
        public bool IsReadOperation { get; set; } = true;
        public object Value { get; set; }
        public int StreamID { get; set; }
        public uint SessionID { get; set; }
        public ushort ConfBicomCommandNumDescr { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }

        public int Status { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>A nonzero status or an error message marks the request as failed.</summary>
        public bool Error { get { return Status != 0 || !string.IsNullOrEmpty(ErrorMessage); } }

        public ValueOptions()
        {
        }

        public ValueOptions(ValueOptions vo)
        {
            Device = vo.Device;
            DynControl = vo.DynControl;
            Callback = vo.Callback;
            Sync = vo.Sync;
            Tag = vo.Tag;
            iTag = vo.iTag;
            ProtocolManagerTag = vo.ProtocolManagerTag;
            CommandID = vo.CommandID;
            IsReadOperation = vo.IsReadOperation;
            Value = vo.Value;
            StreamID = vo.StreamID;
            SessionID = vo.SessionID;
            ConfBicomCommandNumDescr = vo.ConfBicomCommandNumDescr;
            ReadTimeout = vo.ReadTimeout;
            WriteTimeout = vo.WriteTimeout;
            Status = vo.Status;
            ErrorMessage = vo.ErrorMessage;
        }

        public ValueOptions(Device.ValueResponseEvent callback, object tag = null)
        {
            Callback = callback;
            Tag = tag;
        }

        /// <summary>The answer goes to the control's ValueResponse on the control's page thread.</summary>
        public ValueOptions(IDynControl ctrl, object tag = null)
            : this(ctrl, ctrl != null ? ctrl.ValueResponse : (Device.ValueResponseEvent)null, tag)
        {
        }

        public ValueOptions(IDynControl ctrl, Device.ValueResponseEvent callback, object tag = null)
        {
            DynControl = ctrl;
            Callback = callback;
            Tag = tag;
            if (ctrl != null && ctrl.Info != null)
            {
                Sync = ctrl.Info.Sync;
                StreamID = ctrl.Info.StreamID;
                if (ctrl.Info.IDynParentControl != null)
                {
                    SessionID = ctrl.Info.IDynParentControl.SessionID;
                }
            }
        }

        public ValueOptions(ISynchronizeInvoke sync, Device.ValueResponseEvent callback, object tag = null)
        {
            Sync = sync;
            Callback = callback;
            Tag = tag;
        }

        public static ValueOptions ReadValueOptions()
        {
            return new ValueOptions { IsReadOperation = true };
        }

        public ValueOptions IntTag(int tag)
        {
            iTag = tag;
            return this;
        }

        public ValueOptions BicomNumDescr(ushort numDescr)
        {
            ConfBicomCommandNumDescr = numDescr;
            return this;
        }

        /// <summary>The callback is called on the answering thread.</summary>
        public ValueOptions NoSync()
        {
            Sync = null;
            return this;
        }

        /// <summary>
        /// Hands the value to the callback under the given id, or under CommandID when none is
        /// given; without a callback, to the control that asked (DynControl.GetValueOptions(null)
        /// binds to the callback overload and gives a null callback). Returns false when there is
        /// no one to answer.
        /// </summary>
        public bool SendResponse(object val, string id = null)
        {
            Device.ValueResponseEvent callback = Callback ?? (DynControl != null ? DynControl.ValueResponse : (Device.ValueResponseEvent)null);
            if (callback == null)
            {
                return false;
            }
            string cmd = id ?? CommandID;
            ISynchronizeInvoke sync = Sync;
            if (sync != null && sync.InvokeRequired)
            {
                sync.BeginInvoke(callback, new object[] { cmd, val, this });
            }
            else
            {
                callback(cmd, val, this);
            }
            return true;
        }

        public bool SendError(int status, string message)
        {
            Status = status;
            ErrorMessage = message;
            return SendResponse(null);
        }
    }
}
