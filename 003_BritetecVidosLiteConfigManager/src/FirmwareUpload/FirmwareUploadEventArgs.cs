/*
 * Carries one firmware upload notification for a device: status, progress, error code, and an
 * optional message and tooltip text. The device reference is marked to be skipped by
 * System.Text.Json. Message and TooltipText each have a flag that records whether the text was
 * ever assigned, so a receiver can tell "not set" apart from an assigned value.
 */
using System;
using System.Text.Json.Serialization;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class FirmwareUploadEventArgs
    {
        private string m_message = "";
        private bool m_messageIsSet = false;

        private string m_tooltipText = "";
        private bool m_tooltipTextIsSet = false;

        [JsonIgnore]
        public IDevice Device;
        public FirmwareUploadStatusEn FirmwareUploadStatus;
        /// <summary>
        /// Any assignment sets MessageIsSet, even an empty string.
        /// </summary>
        public string Message
        {
            get { return m_message; }
            set
            {
                m_message = value;
                m_messageIsSet = true;
            }
        }
        /// <summary>
        /// Remains 0 unless a constructor or caller sets it.
        /// </summary>
        public int Progress = 0;
        public int ErrorCode { get; set; } = 0;

        public bool MessageIsSet
        {
            get { return m_messageIsSet; }
        }

        public string TooltipText
        {
            get { return m_tooltipText; }
            set
            {
                m_tooltipText = value;
                m_tooltipTextIsSet = true;
            }
        }

        public bool TooltipTextIsSet
        {
            get { return m_tooltipTextIsSet; }
        }

        /// <summary>
        /// A call that passes only device and status resolves to this overload rather than the one
        /// with optional parameters, so neither text flag is set.
        /// </summary>
        public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status)
        {
            Device = device;
            FirmwareUploadStatus = status;
        }

        /// <summary>
        /// An empty message or an empty or null tooltip is not assigned, so its IsSet flag stays
        /// false.
        /// </summary>
        public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status, string message = "", string tooltipText = "")
        {
            Device = device;
            FirmwareUploadStatus = status;

            if (message.Length > 0)
            {
                Message = message;
            }

            if (!string.IsNullOrEmpty(tooltipText))
            {
                TooltipText = tooltipText;
            }
        }

        /// <summary>
        /// Like the overload above, but also records a progress value; an empty message or tooltip
        /// leaves its flag unset.
        /// </summary>
        public FirmwareUploadEventArgs(IDevice device, FirmwareUploadStatusEn status, int progress, string message = "", string tooltipText = "")
        {
            Device = device;
            FirmwareUploadStatus = status;
            Progress = progress;

            if (message.Length > 0)
            {
                Message = message;
            }

            if (tooltipText.Length > 0)
            {
                TooltipText = tooltipText;
            }
        }
    }
}
