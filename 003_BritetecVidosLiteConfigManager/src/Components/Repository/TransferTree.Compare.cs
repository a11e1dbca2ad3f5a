/*
 * Holds the per-device row of a transfer tree, with a status text cell, a tooltip and a hosted
 * progress bar. Status changes raise statusChanged, but the row does not repaint itself. UpdateGUI
 * must be called to copy the status text, the error message and the progress value into the cells.
 * Cells are found through the header list passed to the constructor, and a column missing from it
 * is silently skipped.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public partial class DeviceNode
    {
        #region Fields
        public bool Encrypted = false;

        private IDevice m_device;
        private DevComponents.DotNetBar.Controls.ProgressBarX m_progressBar;
        #endregion

        #region Events
        public event System.Action<DeviceNode, StatusEn, StatusEn> statusChanged;

        #endregion

        #region Properties
        /// <summary>
        /// Error is terminal: once set, further assignments are ignored. Assigning the current
        /// value raises no event.
        /// </summary>
        public StatusEn Status
        {
            get { return m_status; }
            internal set
            {
                if (m_status == StatusEn.Error || m_status == value)
                    return;
                StatusEn oldStatus = m_status;
                m_status = value;
                if (statusChanged != null)
                    statusChanged(this, oldStatus, value);
            }
        }

        public string Error
        {
            get { return m_error; }
        }

        /// <summary>
        /// The tooltip is written to the Status column cell when that column exists, and a null
        /// value reads back as an empty string.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                if (m_toolTip == null)
                    return string.Empty;

                return m_toolTip;
            }
            set
            {
                m_toolTip = value;


                var index = this.GetColumnIndex(TreeViewCol.Status);
                if (index != -1) this.GetCellInfo(index).ToolTip = m_toolTip;
            }
        }


        /// <summary>
        /// Gets the associated device
        /// </summary>
        public IDevice Device
        {
            get { return m_device; }
        }
        #endregion
    }

    public partial class DeviceNode
    {
        #region Methods
        /// <summary>
        /// CheckingPolicy and Inactive have no entry, so UpdateGUI writes a null text for them.
        /// </summary>
        private static System.Collections.Generic.Dictionary<StatusEn, string> s_statusText = new System.Collections.Generic.Dictionary<StatusEn, string>
        {
            { StatusEn.Waiting, tr("Waiting...") },
            { StatusEn.Uploading, tr("Uploading...") },
            { StatusEn.Downloading, tr("Downloading...") },
            { StatusEn.RebootingDevice, tr("Rebooting") },
            { StatusEn.BackingupSettings, tr("Backing up settings...") },
            { StatusEn.ResolvingURL, tr("Resolving URL...") },
            { StatusEn.Completed, tr("Done") },
            { StatusEn.Error, tr("Error") },

            { StatusEn.LoadingSettings, tr("Loading settings...") },
            { StatusEn.Sealing, tr("Sealing configuration") },
            { StatusEn.LoadingInitialValues, tr("Loading initial values") },
            { StatusEn.Applying, tr("Applying...") },
            { StatusEn.Dequeued, tr("Executing...") },
            { StatusEn.Discovering, tr("Discovering...") },

        };

        /// <summary>
        /// Returns the header position of the column, which is also its cell index, or -1 for
        /// Undefined or absent columns.
        /// </summary>
        private int GetColumnIndex(TreeViewCol column)
        {
            if (column == TreeViewCol.Undefined)
                return -1;
            for (int i = 0; i < m_headers.Count; i++)
            {
                if (m_headers[i].Column == column)
                    return i;
            }
            return -1;
        }

        public void SetColumnValue(TreeViewCol column, string value)
        {
            var index = this.GetColumnIndex(column);
            if (index != -1) this.GetCellInfo(index).Text = value;
        }

        /// <summary>
        /// Error and Completed both fill the bar to its maximum, with Error switching to the error
        /// colour. The colour and value are assigned only when they differ from the bar's current
        /// state.
        /// </summary>
        internal void UpdateGUI()
        {
            // Text
            string statusText;
            s_statusText.TryGetValue(m_status, out statusText);
            if (Status == StatusEn.Error && !string.IsNullOrEmpty(m_error))
                statusText = m_error;
            var index = this.GetColumnIndex(TreeViewCol.Status);
            if (index != -1)
                this.GetCellInfo(index).Text = statusText;


            // Progress
            if (Status == StatusEn.Error || Status == StatusEn.Completed)
                m_progress = m_progressBar.Maximum;

            DevComponents.DotNetBar.eProgressBarItemColor statusColorTable = (Status == StatusEn.Error ? DevComponents.DotNetBar.eProgressBarItemColor.Error : DevComponents.DotNetBar.eProgressBarItemColor.Normal);
            if (statusColorTable != m_progressBar.ColorTable)
                m_progressBar.ColorTable = statusColorTable;

            if (m_progressBar.Value != m_progress)
                m_progressBar.Value = m_progress;
        }

        /// <summary>
        /// The message is stored before the status changes, so statusChanged handlers see it. If
        /// the node is already in Error, the message and tooltip still change but no event fires.
        /// </summary>
        public void SetError(String message, String tooltip)
        {
            ToolTipText = tooltip;
            m_error = message;
            Status = StatusEn.Error;
        }

        /// <summary>
        /// Scales to the bar range: value 3 of max 12 on a 0–100 bar gives 25. Results above the
        /// maximum are clamped, and a max of 0 throws DivideByZeroException. The bar only shows the
        /// new value after UpdateGUI.
        /// </summary>
        internal void SetProgress(int value, int max)
        {
            m_progress = m_progressBar.Maximum * value / max;
            if (m_progress > m_progressBar.Maximum)
                m_progress = m_progressBar.Maximum;
        }
        #endregion
    }

    public partial class DeviceNode : Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode
    {
        public DeviceNode(Device device, List<HttpTransferDialog.Header> headers) : base((IDevice)device)
        {
            // Headers must be set before any GetColumnIndex call below.
            this.m_headers = headers;
            m_dataSource.propertiesChanged -= OnPropertyChangedInvoke;

            this.ImageIndex = this.IconID;

            this.m_device = device;
            int index = this.GetColumnIndex(TreeViewCol.Status);
            // UpdateGUI at the end replaces this text with the text for the initial Waiting
            // status.
            if (index != -1) this.GetCellInfo(index).Text = tr("Completed");

            m_progressBar = new DevComponents.DotNetBar.Controls.ProgressBarX();

            m_progressBar.Minimum = 0;
            // The 0–100 range is what SetProgress scales against.
            m_progressBar.Maximum = 100;
            m_progressBar.Step = 1;
            m_progressBar.Value = 0;

            m_progressBar.Height = 18;
            m_progressBar.Width = 135;

            m_progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            index = this.GetColumnIndex(TreeViewCol.Progress);
            if (index != -1) this.GetCellInfo(index).Cell.HostedControl = m_progressBar;

            UpdateGUI();
        }

        private static string tr(string text)
        {
            return Translator.Translate("SettingsDownloadUploadDialog_DeviceNode", text);
        }
        #region Variables & Properties
        StatusEn m_status = StatusEn.Waiting;
        string m_error;
        int m_progress = 0;
        string m_toolTip;
        List<HttpTransferDialog.Header> m_headers;
        public enum StatusEn
        {
            Waiting,
            Dequeued,
            Uploading,
            Downloading,
            CheckingPolicy,
            ResolvingURL,
            RebootingDevice,
            BackingupSettings,
            LoadingInitialValues,
            LoadingSettings,
            Sealing,
            Applying,
            Completed,
            Error,
            Discovering,
            Inactive
        }
        #endregion
    }
}
