/*
 * Uploads a firmware file to a device over HTTP as a multipart form post to upload.htm, and turns
 * the transfer's progress into firmware upload events. StartFirmwareUpload builds the transfer
 * options, wires two callbacks to a new HttpNetworkDataTransferTask and starts it.
 * OnTaskStateChanged reports Connecting and UploadingFile. OnOperationFinished reports Completed
 * or Failed. Both handlers pass their events to the handler given to the base constructor, and
 * both go quiet once the base class's m_lastState holds a final status.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
  using System;
  using System.Linq;
  using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
  using Britetec.VidosLite.ConfigManager.FirmwareUpload;
  using Britetec.VidosLite.ConfigManager.Logging;
  using Britetec.VidosLite.ConfigManager.Net;
  using Britetec.VidosLite.ConfigManager.Utility;
  using Britetec.RcpPlus;

  /// <summary>
  /// Upload of firmware to device via HTTP / NET
  /// </summary>
  internal class NetFirmwareUpload : RcppFirmwareUpload
  {
    /// <summary>
    /// Final statuses: when m_lastState is Failed, Completed or Reboot, both task callbacks log and
    /// return without raising an event.
    /// </summary>
    private readonly FirmwareUploadStatusEn[] s_ignoreStates = new FirmwareUploadStatusEn[] { FirmwareUploadStatusEn.Failed, FirmwareUploadStatusEn.Completed, FirmwareUploadStatusEn.Reboot };

    /// <summary>
    /// Transfer task for the current upload; it is created in StartFirmwareUpload and released and
    /// cleared in Dispose.
    /// </summary>
    private HttpNetworkDataTransferTask m_task;

    public NetFirmwareUpload(IDevice device, RcpClient rcppClient, Action<FirmwareUploadEventArgs> eventHander)
      : base(device, rcppClient, eventHander)
    { }

    /// <summary>
    /// Returns 0 right after starting the task, without waiting for the transfer; success or
    /// failure only arrives later through the event handler.
    /// </summary>
    public override int StartFirmwareUpload(StartFirmwareUploadArgs args)
    {
      TargetFile OEF = args.File;

      // Upload mode with the net client, a form field named "file" carrying the target file's
      // name, a binary content type, and a 15-minute TimeSpan given to the options constructor.
      NetworkDataTransferOptions options = new NetworkDataTransferOptions(TimeSpan.FromMinutes(15));
      options.Mode = NetworkDataTransferOptions.ModeEn.Upload;
      options.UseNetClient = true;
      options.MimeInfo = new MimeInfo();
      options.MimeInfo.AddContentDisposition("name", "file");
      options.MimeInfo.AddContentDisposition("filename", OEF.FileName);
      options.MimeInfo.AddContentType("application/octet-stream");
      options.UrlPath = "upload.htm";
      options.UploadFile = OEF;

      // Both callbacks must be attached before Start so the first state changes are not missed.
      m_task = new HttpNetworkDataTransferTask(options, m_device, "File upload " + m_device.URL.ID + " file: " + OEF.FullPath, options.UseNetClient);
      m_task.onStateChanged += this.OnTaskStateChanged;
      m_task.operationFinished += this.OnOperationFinished;
      m_task.Start();

      CmLog.Log(LoggingCategory.FirmwareUpload, "StartFirmwareUpload: " + m_device.URL.ID
        + " - device type: \"" + m_device.TypeInfo.Name + "\""
        + " - current firmware version: " + VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, m_device.SWVersion)
        + " - target file version: " + OEF.FileVersion.ToString()
        + " - platform: " + OEF.Platform.ToString()
        + " - file name: " + OEF.FileName
        + " - file size: " + MathTools.GetSizeIEC(OEF.Size));

      return 0;
    }

    private void OnOperationFinished(string urlID, NetworkDataTransferDialog.StateEn state, Object Tag, string error, System.IO.MemoryStream stream)
    {
      // append error text for verbose logging
      string errorMsg = string.IsNullOrEmpty(error) ? "" : (", error: \"" + error + "\"");

      CmLog.Log(LoggingCategory.FirmwareUpload, string.Format("OnOperationFinished: {0} - State: {1}{2}", m_device.URL.ID, state, errorMsg));

      // check for end of firmware upload
      if (s_ignoreStates.Contains(m_lastState) == true)
      {
        return;
      }

      FirmwareUploadEventArgs EventArg = null;

      // Done maps to Completed, and Canceled and Error both map to Failed with the task's error
      // text; any other end state raises nothing.
      switch (state)
      {
        case NetworkDataTransferDialog.StateEn.Done:
          EventArg = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Completed);
          break;

        case NetworkDataTransferDialog.StateEn.Canceled:
          EventArg = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Failed, error);
          break;

        case NetworkDataTransferDialog.StateEn.Error:
          EventArg = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Failed, error);
          break;
      }

      // check for event
      if (EventArg != null)
      {
        m_eventHander?.Invoke(EventArg);
      }
    }

    private void OnTaskStateChanged(NetworkDataTransferDialog.StateEn state)
    {
      CmLog.Log(LoggingCategory.FirmwareUpload, string.Format("OnTaskStateChanged: {0} - State changed: {1}, old state {2}", m_device.URL.ID, state, m_lastState));

      // check if state was set to stop monitoring
      if (s_ignoreStates.Contains(m_lastState) == true)
      {
        return;
      }

      FirmwareUploadEventArgs EventArg = null;

      // Only Started (reported as Connecting) and Transfering (reported as UploadingFile) produce
      // events; all other intermediate states are just logged.
      switch (state)
      {
        case NetworkDataTransferDialog.StateEn.Started:
          EventArg = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.Connecting);
          break;

        case NetworkDataTransferDialog.StateEn.Transfering:
          EventArg = new FirmwareUploadEventArgs(m_device, FirmwareUploadStatusEn.UploadingFile);
          break;
      }

      // check for event
      if (EventArg != null)
      {
        m_eventHander?.Invoke(EventArg);
      }
    }

    /// <summary>
    /// Detaches the state-change callback before disposing the task, then clears the field so a
    /// second Dispose skips the task.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      if (m_task != null)
      {
        m_task.onStateChanged -= this.OnTaskStateChanged;
      }
      m_task?.Dispose();
      m_task = null;
    }
  }
}
