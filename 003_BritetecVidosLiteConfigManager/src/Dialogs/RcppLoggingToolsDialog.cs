/*
 * Reads a text log of device traffic into an in-memory device object so that the existing device
 * info and value viewers can show it offline. Choosing a file sets the label and calls
 * ParseLogFile. That method rebuilds the shared m_rcppDevice from the connect line and from each
 * received packet with its following hex dump lines. The two show buttons only open their viewers
 * once m_rcppDevice is non-null, so a file must be chosen first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class RcppLoggingToolsDialog : Form
    {
        /// <summary>
        /// Holds the device built by the last parse; it stays null until a file has been chosen and
        /// found on disk.
        /// </summary>
        private RcppDevice m_rcppDevice = null;


        public RcppLoggingToolsDialog()
        {
            InitializeComponent();
        }

        private bool ParseLogFile(string filePath)
        {
            // Clearing first means that when the file is missing, the show buttons see null rather
            // than the device from an earlier file.
            m_rcppDevice = null;

            if (!File.Exists(filePath))
                return false;
            // A fresh device for each parse, so values from an earlier log do not mix in.
            m_rcppDevice = new RcppDevice(DeviceType.RemoteRcpp, string.Empty,new RcppTools.Url());
            var lines = File.ReadAllLines(filePath);
            var urlPrefix = "tls connect ";

            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                var line = lines[lineIndex];
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                // A line containing the prefix sets the URL to the trimmed text after it; if
                // several lines match, the last one wins.
                if (line.Contains(urlPrefix))
                {
                    int startIndex = line.IndexOf(urlPrefix) + urlPrefix.Length;
                    string remaining = line.Substring(startIndex).Trim();
                    m_rcppDevice.URL.URL = remaining;
                }
                else
                {
                    // Other lines are split on spaces. A packet header needs at least four tokens,
                    // the third being "recv" in any case; sent packets and shorter lines are
                    // skipped.
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 4)
                    {
                        var direction = parts[2];
                        if (string.Equals(direction, "recv", StringComparison.OrdinalIgnoreCase))
                        {
                            // The fourth token, minus trailing colons, must have at least four
                            // dot-separated fields. The first field is the packet type, and the
                            // first four characters of the fourth field are converted to the
                            // object ID.
                            var packetInfo = parts[3].TrimEnd(':');
                            var packetParts = packetInfo.Split('.');
                            if (packetParts.Length >= 4)
                            {
                                var packetType = packetParts[0];
                                var rcppObjectID = GuardedConvert.ToUInt16(packetParts[3].Substring(0, 4), 16);
                                List<byte> byteList = new List<byte>();
                                //parse Hex in next lines if they start with '  '
                                while (lineIndex + 1 < lines.Length && lines[lineIndex + 1].StartsWith("  "))
                                {
                                    // Following lines that start with two spaces are this packet's
                                    // dump and are consumed here, so the outer loop resumes after
                                    // them.
                                    lineIndex++;
                                    line = lines[lineIndex];
                                    var trimmedLine = line.TrimStart();
                                    // The first run of two spaces after the leading indent marks
                                    // the start of the hex columns. The next run of two spaces
                                    // marks their end. For "  0000  0a 1b 2c3d  ...." the cut is
                                    // "0a 1b 2c3d".
                                    var idx = trimmedLine.IndexOf("  ");
                                    if (idx >= 0)
                                    {
                                        var hexPart = trimmedLine.Substring(idx).TrimStart();
                                        var cut = hexPart;
                                        int p = hexPart.IndexOf("  ");
                                        if (p >= 0)
                                            cut = hexPart.Substring(0, p);
                                        var hexWords = cut.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        foreach (var word in hexWords)
                                        {
                                            // Each word is read two characters at a time, so
                                            // "2c3d" gives 0x2c and 0x3d. A lone last character of
                                            // an odd-length word is dropped, and pairs that are
                                            // not hex are skipped.
                                            for (int j = 0; j + 1 < word.Length; j += 2)
                                            {
                                                var hexPair = word.Substring(j, 2);
                                                if (byte.TryParse(hexPair, System.Globalization.NumberStyles.HexNumber,
                                                    System.Globalization.CultureInfo.InvariantCulture, out var b))
                                                    byteList.Add(b);
                                            }
                                        }
                                    }
                                }
                                var data = byteList.ToArray();
                                // The lookup key joins the type and the decimal ID, e.g. type "T"
                                // and ID 2591 give "rcpp:Tn2591".
                                var opCode = RcpPlusValue.GetOpCode("rcpp:" + packetType + "n" + rcppObjectID);
                                RcppDataType dataType = RcpPlusValue.GetRcppDataType(opCode);
                                object value = null;
                                // The data type of the opcode picks how the bytes become a value;
                                // a type not listed here leaves value null.
                                switch (dataType)
                                {
                                    case RcppDataType.Flag:
                                    case RcppDataType.TOctet:
                                        // Flag and octet values take only the first byte, and a
                                        // word needs two bytes; with too few bytes the value stays
                                        // null.
                                        if (data.Length >= 1)
                                            value = data[0];
                                        break;
                                    case RcppDataType.TWord:
                                        if (data.Length >= 2)
                                            value = ConvertArray.ToUInt16(data, 0);
                                        break;
                                    case RcppDataType.TInt:
                                        value = ConvertArray.ToInt32(data, 0);
                                        break;
                                    case RcppDataType.TDWord:
                                        value = ConvertArray.ToUInt32(data, 0);
                                        break;
                                    case RcppDataType.POctet:
                                        value = data;
                                        break;
                                    case RcppDataType.PString:
                                    case RcppDataType.PUnicode:
                                        value = ConvertArray.ToString(data);
                                        break;
                                }

                                // Every received packet is added, even one whose value stayed
                                // null.
                                m_rcppDevice.AddRcppValue(RcpPlusValue.GetOpCode("rcpp:" + packetType + "n" + rcppObjectID), rcppObjectID, value, null, true);

                            }
                        }
                    }
                }




            }
            // True once the file existed, even if no line matched a connect or recv pattern.
            return true;
        }

        private void m_buttonSelectFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Log files (*.log)|*.log";
                ofd.Title = "Select a Log File";

                // The path is shown in the label before parsing. If the parse fails, the label
                // keeps the path while m_rcppDevice is null.
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    m_labelLogFile.Text = ofd.FileName;
                    if (!ParseLogFile(m_labelLogFile.Text))
                    {
                        TopMostMessageBox.Show("Failed to parse log file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void m_buttonShowDeviceInfo_Click(object sender, EventArgs e)
        {
            // Guards against opening the viewer before any file has produced a device.
            if (m_rcppDevice == null)
            {
                TopMostMessageBox.Show("Please select and parse a log file first.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DeviceInfoDialog deviceInfoDialog = new DeviceInfoDialog(m_rcppDevice, null);
            deviceInfoDialog.ShowDialog();
        }

        private void m_buttonShowDeviceValues_Click(object sender, EventArgs e)
        {
            if (m_rcppDevice == null)
            {
                TopMostMessageBox.Show("Please select and parse a log file first.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Shown modally, so this dialog waits until the viewer closes.
            DeviceValueViewer deviceValueViewer = new DeviceValueViewer(m_rcppDevice);
            deviceValueViewer.ShowDialog();
        }
    }
}
