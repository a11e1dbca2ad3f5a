/*
 * Describes one network transfer job. Callers can subscribe to its progress, finish and status
 * events, call Start and Cancel, and read its state, URL, options and name. Update and Dispose are
 * declared directly on this contract.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    interface INetworkDataTransferTask
    {
        event NetworkDataTransferTask.TransferProgressChangedDelegate transferProgressChanged;
        event NetworkDataTransferTask.OperationFinishedDelegate operationFinished;
        event NetworkDataTransferTask.StatusChangedDelegate statusChanged;
        NetworkDataTransferDialog.StateEn State { get; }
        Url URL { get; }
        string Name { get; set; }
        NetworkDataTransferOptions TransferOptions { get; }

        void Start();
        void Cancel();
        void Dispose();

        void Update();
    }
}
