/*
 * Adapts an RCP+ client to firmware upload events for one device. The constructor subscribes to
 * the upload notification opcodes. OnMessage reads each notification's value and posts it to
 * DeviceManager.SynchronizingObject, where MessageReceived turns it into a FirmwareUploadEventArgs
 * for the handler. A new-session notification swaps in a fresh upload client from the device.
 * StartFirmwareUpload sends a file path, and Dispose removes the current subscription.
 */
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class RcppFirmwareUpload : IFirmwareUpload, IDisposable
    {
        /// <summary>
        /// The subscription set used both at construction and after a new session. UPLOAD_PROGRESS
        /// is absent and arises only by relabelling CONFMAN_PROGRESS.
        /// </summary>
        internal static readonly OpCode[] OpCodes =
        {
            RcpPlusDef.BVIP_CONFMAN_PROGRESS,
            RcpPlusDef.BVIP_UPLOAD_INIT,
            RcpPlusDef.BVIP_UPLOAD_COMPLETE,
            RcpPlusDef.BVIP_UPLOAD_FAIL,
            RcpPlusDef.BVIP_CONFMAN_NEWSESSION,
        };

        private protected RcpClient m_rcppClient;
        protected long m_messageSubId;
        protected IDevice m_device;
        /// <summary>
        /// Holds the most recent status other than Unknown; it is assigned in MessageReceived.
        /// </summary>
        protected FirmwareUploadStatusEn m_lastState;
        protected Action<FirmwareUploadEventArgs> m_eventHander;

        public RcppFirmwareUpload(IDevice device, RcpClient rcppClient, Action<FirmwareUploadEventArgs> eventHander)
        {
            m_device = device;

            m_rcppClient = rcppClient;
            m_eventHander = eventHander;

            m_messageSubId = rcppClient.subscribeMessageCallback(OnMessage, this, OpCodes);
        }

        /// <summary>
        /// Runs in the RCP+ client's callback context, so it only decodes the value and defers all
        /// event work through BeginInvoke.
        /// </summary>
        protected void OnMessage(object @object, RcpHeader hdr, RcpInputStream payload)
        {
            if (hdr.action != (int)RcpActionDef.NOTIFICATION)
            {
                return;
            }

            if (hdr.opCode == RcpPlusDef.BVIP_CONFMAN_NEWSESSION)
            {
                // Replaces both the client and the subscription ID. If the device has no RCP+
                // class or no client is created, the field becomes null and no new subscription is
                // made.
                m_rcppClient = m_device.RcppDeviceClass?.CreateFirmwareUploadClient();
                if (m_rcppClient != null)
                {
                    m_messageSubId = m_rcppClient.subscribeMessageCallback(OnMessage, this, OpCodes);
                }
                return;
            }

            // A CONFMAN_PROGRESS payload of exactly four bytes is relabelled so it is decoded, and
            // later reported, as UPLOAD_PROGRESS.
            if (hdr.opCode == (OpCode)RcpPlusDef.BVIP_CONFMAN_PROGRESS && payload.available() == 4)
            {
                hdr.opCode = (OpCode)RcpPlusDef.BVIP_UPLOAD_PROGRESS;
            }

            // Stays -1 when the opcode's data type is neither octet nor dword or the read fails;
            // the exception is swallowed.
            int value = -1;
            try
            {
                switch (RcpPlusValue.GetRcppDataType(hdr.opCode))
                {
                    case RcppDataType.TOctet:
                        value = payload.readOctet();
                        break;
                    case RcppDataType.TDWord:
                        value = (int)payload.readULong();
                        break;
                }
            }
            catch (Exception)
            { }

            // BeginInvoke does not wait, so events reach the handler asynchronously on the
            // synchronizing object's thread.
            DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => MessageReceived(hdr.opCode, value)), null);

        }

        private void MessageReceived(OpCode opCode, int val)
        {
            if (m_device == null)
                return;

            // Opcodes outside the switch leave the status Unknown, but the handler is still
            // invoked with it.
            FirmwareUploadEventArgs args = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Unknown);
            switch (opCode)
            {
                case (OpCode)RcpPlusDef.BVIP_CONFMAN_PROGRESS:
                    {
                        args.Progress = val;
                        args.FirmwareUploadStatus = FirmwareUploadStatusEn.UpdatingDevice;
                        break;
                    }
                case (OpCode)RcpPlusDef.BVIP_UPLOAD_PROGRESS:
                    args.Progress = val;
                    args.FirmwareUploadStatus = FirmwareUploadStatusEn.UpdatingDevice;
                    break;
                case (OpCode)RcpPlusDef.BVIP_UPLOAD_INIT:
                    args.FirmwareUploadStatus = FirmwareUploadStatusEn.Connecting;
                    Util.Logger.LogInfo("Firmware upload connecting for device " + m_device.URL.ID);
                    break;
                case (OpCode)RcpPlusDef.BVIP_UPLOAD_COMPLETE:
                    args.FirmwareUploadStatus = FirmwareUploadStatusEn.Completed;
                    break;
                case (OpCode)RcpPlusDef.BVIP_UPLOAD_FAIL:
                    args.FirmwareUploadStatus = FirmwareUploadStatusEn.Failed;
                    break;
            }

            // Values above 100 are treated as error codes. For example, 101 sets Failed, sets
            // ErrorCode to 101, stores the text from ConfUploadProgress.GetErrorString, and writes
            // to the log. A value of exactly 100 counts as completion; -1 from a failed read stays
            // below both thresholds.
            if (args.Progress > 100)
            {
                args.FirmwareUploadStatus = FirmwareUploadStatusEn.Failed;
                args.Message = ConfUploadProgress.GetErrorString(args.Progress);
                args.ErrorCode = args.Progress;
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "Error on firmware upload for device " + m_device.URL.ID + ", Error " + val.ToString() + ", " + args.Message);
            }
            else if (args.Progress == 100)
            {
                args.FirmwareUploadStatus = FirmwareUploadStatusEn.Completed;
            }

            if (args.FirmwareUploadStatus != FirmwareUploadStatusEn.Unknown)
            {
                m_lastState = args.FirmwareUploadStatus;
            }
            m_eventHander?.Invoke(args);
        }

        /// <summary>
        /// Unsubscribes only when a subscription ID is set, then drops the client reference.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_messageSubId != 0)
            {
                m_rcppClient?.unsubscribeMessageCallback(m_messageSubId);
            }
            m_rcppClient = null;
        }

        /// <summary>
        /// Passes the target file's full path to the current client and returns the client's result
        /// unchanged.
        /// </summary>
        public virtual int StartFirmwareUpload(StartFirmwareUploadArgs args)
        {
            return m_rcppClient.startFirmwareUpload(args.File.FullPath);
        }
    }
}
