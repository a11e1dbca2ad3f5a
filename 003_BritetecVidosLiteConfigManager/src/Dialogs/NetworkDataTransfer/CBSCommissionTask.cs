/*
 * Commissions a device through RCP+ value writes and reports progress from status values supplied
 * from outside. Start writes a two-byte CONF_CBS_STATUS value. When that write succeeds,
 * OnValueResponse writes the bytes held in the transfer options' Tag to CONF_CBS_COMMISSION.
 * Update is then called repeatedly and turns the socket knocker state and the second CBSStatus
 * byte from the tag's value collection into status text, finishing once with Done or Error. Write
 * callbacks are marshalled through DeviceManager.SynchronizingObject, so their state changes run
 * on that object's thread.
 */
using System;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using StateEn = Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.NetworkDataTransferDialog.StateEn;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class CBSCommissionTask : NetworkDataTransferTask
    {
        string tr(string text) { return Translator.Translate("CBSCommissionTask", text); }
        IDevice m_device;
        /// <summary>
        /// Stays null when the constructor tag is not a ValueCollection; Update then returns at
        /// once, so no status is ever reported from device values.
        /// </summary>
        CmCBS.ValueCollection m_valueCollection;

        public CBSCommissionTask(NetworkDataTransferOptions to, IDevice device, string name, object tag)
            : base(to, new Url(device.HttpUrl), name)
        {
            m_device = device;
            if (tag is CmCBS.ValueCollection)
            {
                m_valueCollection = tag as CmCBS.ValueCollection;
            }
        }

        public override void Start()
        {
            base.Start();
            State = StateEn.Transfering;

            // Only the first write; the commission write waits for this write's callback in
            // OnValueResponse.
            WriteRcppValue(OpCode.CONF_CBS_STATUS, 1, new byte[] { 0, 0 });
        }

        public override void Cancel()
        {
            base.Cancel();
            // Only sent while Transfering, so cancelling after Done or Error writes nothing to the
            // device.
            if (State == StateEn.Transfering)
            {
                WriteRcppValue(OpCode.CONF_CBS_COMMISSION, 1, new byte[] { 0 });
            }
        }

        public override void Update()
        {
            // After the first Done or Error, State leaves Transfering, so each later call returns
            // here and the finish is reported only once.
            if (State != StateEn.Transfering)
                return;

            if (m_valueCollection == null)
                return;

            string status = "";
            string detail = "";
            StateEn state = StateEn.Transfering;

            // These defaults apply when the collection has no knocker status or a CBSStatus
            // shorter than two bytes; 255 is then looked up like any other dialog code.
            ConfSocketKnockerStatus.SKSStateEn knockerState = ConfSocketKnockerStatus.SKSStateEn.NotRunning;
            if (m_valueCollection.SocketKnockerStatus != null)
            {
                knockerState = m_valueCollection.SocketKnockerStatus.State;
            }

            byte knockerDlgState = 255;
            if (m_valueCollection.CBSStatus != null && m_valueCollection.CBSStatus.Length >= 2)
            {
                knockerDlgState = m_valueCollection.CBSStatus[1];
            }

            if (knockerState == ConfSocketKnockerStatus.SKSStateEn.Connected)
            {
                // While connected, the dialog code from CBSStatus[1] decides the outcome; a code
                // missing from the table ends the task as an error naming the code.
                if (!CmCBS.m_knockerDialogState.TryGetValue(knockerDlgState, out status))
                {
                    status = tr(string.Format("An error occurred {0}", knockerDlgState));
                    state = StateEn.Error;
                }

                detail = status;
                // These two codes override the table text: detail keeps that text plus two fixed
                // error lines for the tooltip, and the task ends in Error.
                if (knockerDlgState == 0xe0 || knockerDlgState == 0xfb)
                {
                    status = tr(@"Error commissioning device. For details use the tooltip.");
                    detail += "\r\n" + CmCBS.ErrorMsgE0FB01;
                    detail += "\r\n" + CmCBS.ErrorMsgE0FB02;
                    state = StateEn.Error;
                }
                // Code 0 wins even over a failed lookup: for CBSStatus [x, 0] while connected, the
                // status becomes Done, progress jumps to 100 and the task finishes.
                if (knockerDlgState == 0)
                {
                    status = tr(@"Done");
                    state = StateEn.Done;
                    SenTransferProgressChanged(100, 0);
                }
            }
            else if (!CmCBS.m_knockerState.TryGetValue((uint)knockerState, out status))
            {
                status = tr(string.Format("An error occurred {0}", knockerState));
                state = StateEn.Error;
            }

            SendStatusChanged(status, detail);
            if (state != StateEn.Transfering)
            {
                State = state;
                SendOperationFinished(State, status, null);
            }
        }

        internal void WriteRcppValue(OpCode opcode, ushort numDes, byte[] value)
        {
            ValueOptions vo = new ValueOptions();
            vo.Callback = OnValueResponse;
            // OnValueResponse receives the result of this write, with the opcode and designation
            // encoded in its id.
            m_device.WriteDeviceValue(opcode, numDes, value, vo);
        }

        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            // Runs on the synchronizing object's thread; an id that cannot be parsed into opcode
            // and designation is ignored.
            EventHandler  setSetup=delegate(Object a, EventArgs b){
                UInt32 opCode = 0;
                UInt16 designation = 0;
                if (!RcpPlusValue.ParseControlId(id, ref opCode, ref designation))
                {
                    return;
                }

                if (vo.Error)
                {
                    // error writing device values
                    State = StateEn.Error;
                    string message = "";
                    switch ((OpCode)opCode)
                    {
                        case OpCode.CONF_CBS_COMMISSION:
                            message = "CONF_CBS_COMMISSION";
                            break;
                        case OpCode.CONF_CBS_STATUS:
                            message = "CONF_CBS_STATUS";
                            break;
                        default:
                            break;
                    }
                    // A failed write of either value ends the task as Error, with the opcode name
                    // and the client's error text as both status and result.
                    string errorMsg = tr(string.Format("Error writing {0}, {1}", message, string.IsNullOrEmpty(vo.ErrorMessage) ? "" : vo.ErrorMessage));
                    SendStatusChanged(errorMsg, null);
                    SendOperationFinished(State, errorMsg, null);

                    return;
                }

                switch ((OpCode)opCode)
                {
                    case OpCode.CONF_CBS_STATUS:
                        // Success of the status write triggers the commission write with the
                        // caller-supplied bytes from Tag; a successful commission write needs
                        // nothing more, since Update reports completion.
                        WriteRcppValue(OpCode.CONF_CBS_COMMISSION, 1, (byte[])(m_transferOptions.Tag));
                        break;
                    case OpCode.CONF_CBS_COMMISSION:
                        break;
                    default:
                        break;
                }
            };
            DeviceManager.SynchronizingObject.BeginInvoke(setSetup, null);
        }
    }
}
