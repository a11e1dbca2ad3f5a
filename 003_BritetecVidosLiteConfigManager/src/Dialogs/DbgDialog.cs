/*
 * Implements a single-instance debug form whose buttons run one-off checks: deserializing sample
 * JSON, reading and writing values through an RCPP device, connecting to a CBS system config, and
 * turning pasted XML-like text into switch-case source. The static m_instance and
 * m_closeDialogRunning are shared by the static show/close methods and the FormClosed handler.
 * CloseDbgDialog sets the flag before closing so the handler returns early. Both close paths reset
 * the instance to null, so the next ShowDbgDialog builds a new form. ModeNameParser is stateless
 * and only touches its input string.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using DevComponents.AdvTree;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class DbgDialog : Form
    {
        /// <summary>
        /// Lazily created by Instance; set back to null by CloseDbgDialog or DbgDialog_FormClosed.
        /// </summary>
        private static DbgDialog m_instance;
        /// <summary>
        /// True only while CloseDbgDialog runs; it stops a nested CloseDbgDialog call and makes
        /// DbgDialog_FormClosed return early.
        /// </summary>
        private static bool m_closeDialogRunning;

        //TRAS8-294: Material Upgrades
        ESeriesDeviceSA m_ESeriesDeviceV2 = new ESeriesDeviceSA();

        #region Constructor(s)
        public DbgDialog()
        {
            this.InitializeComponent();
            this.BackColor = ColorScheme.DialogBackgroundColor;
        }
        #endregion Constructor(s)

        #region Properties
        /// <summary>
        /// Returns the existing form, or creates one when none exists or the last one was closed.
        /// </summary>
        public static DbgDialog Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new DbgDialog();
                }
                return m_instance;
            }
        }
        #endregion Properties

        //---------------------------------------------------------------------
        #region Methods
        //--------
        // public	
        //---------------------------------------------------------------------
        private void M_comboTree_SelectionChanged(object sender, AdvTreeNodeEventArgs e)
        {
            Node node = e.Node;
        }

        /// <summary>
        /// Repeated calls reuse the same form and bring it back to focus rather than opening
        /// another window.
        /// </summary>
        public static void ShowDbgDialog()
        {
            DbgDialog.Instance.Show();
            DbgDialog.Instance.Focus();
        }
        //---------------------------------------------------------------------
        public static void CloseDbgDialog()
        {
            if (m_closeDialogRunning)
                return;
            m_closeDialogRunning = true;
            // Nothing is open, so the flag is cleared again before returning, or later calls would
            // be ignored.
            if (m_instance == null)
            {
                m_closeDialogRunning = false;
                return;
            }
            // Close raises FormClosed while the flag is still set, so the handler skips its own
            // cleanup; the instance is disposed and cleared here instead.
            m_instance.Close();
            m_instance.Dispose();
            m_instance = null;
            m_closeDialogRunning = false;
        }
        //---------------------------------------------------------------------

        private void RequestSantricitySettings()
        {
            // Queued to the thread pool so the connect and query calls do not block the UI thread.
            ThreadPool.QueueUserWorkItem(RequestSantricitySettingsThreadProc);
        }


        private void RequestSantricitySettingsThreadProc(Object o)
        {
            string managementIP = "203.0.113.10";

            // System and port information are queried only after connect returns true.
            if (m_ESeriesDeviceV2.connect(managementIP, "<password>"))
            {
                m_ESeriesDeviceV2.getSystemInformation(out IESeriesIscsiStorageSystem systemInformation);
                string systemName = "";
                // systemName stays empty when no system information comes back.
                if (systemInformation != null)
                {
                    systemName = systemInformation.Name;
                }

                var portinformation = m_ESeriesDeviceV2.getPortInformation();
            }
        }
        #endregion Methods

        //--------------------------------------------------------------------- 
        #region Member
        private AdvHttpClient m_httpClient;
        private RcppDevice m_rcppDevice;
        private SystemConfigCBS m_systemConfigCBS;
        private CMComboTree m_comboTree;
        #endregion Member

        #region Event Handlers

        //---------------------------------------------------------------------
        private void DbgDialog_FormClosed(Object sender, FormClosedEventArgs e)
        {
            // Closing through CloseDbgDialog ends here; that method clears m_instance itself.
            if (m_closeDialogRunning)
                return;

            // Cleared first so Instance creates a fresh form next time, even when the device
            // fields are null.
            m_instance = null;
            if (m_httpClient != null)
            {
                m_httpClient.Dispose();
                m_httpClient = null;
            }

            if (m_rcppDevice != null)
            {
                // The device is disconnected before it is disposed; the field is then nulled so
                // this runs once per form.
                m_rcppDevice.Disconnect();
                m_rcppDevice.Dispose();
                m_rcppDevice = null;
            }

            if (m_systemConfigCBS != null)
            {
                m_systemConfigCBS.Disconnect();
                m_systemConfigCBS = null;
            }
        }
        //---------------------------------------------------------------------

        #endregion Event Handlers

        //---------------------------------------------------------------------
        #region Methods
        //--------
        // public
        //--------
        //---------------------------------------------------------------------
        //--------
        // private
        //--------

        //---------------------------------------------------------------------

        private void m_buttonClearInput_Click(object sender, EventArgs e)
        {
            m_textBoxImput.Text = "";
        }

        private void Button0_Click(object sender, EventArgs e)
        {
            // dc stays null if the JSON cannot be parsed.
            DiskPoolExpansionCandidates dc = null;
            var json = "{\r\n  \"returnCode\": \"uninitialized\",\r\n  \"candidates\": [\r\n    {\r\n      \"drives\": [\r\n        \"string\"\r\n      ],\r\n      \"trayLossProtection\": true,\r\n      \"wastedCapacity\": \"string\",\r\n      \"spindleSpeedMatch\": true,\r\n      \"drawerLossProtection\": true,\r\n      \"usableCapacity\": \"string\",\r\n      \"driveBlockFormat\": \"unknown\"\r\n    }\r\n  ]\r\n}";
            try
            {
                // Deserializes the fixed sample document above into DiskPoolExpansionCandidates. A
                // JsonException is caught and ignored.
                dc = JsonSerializer.Deserialize<DiskPoolExpansionCandidates>(json);
            }
            catch (JsonException)
            {
                // Handle failures if you want
            }
        }
        //---------------------------------------------------------------------
        private void Button1_Click(object sender, EventArgs e)
        {
            // Does nothing when no RCPP device is set.
            if (m_rcppDevice == null)
            {
                return;
            }
            // Requests all initial values from the device.
            m_rcppDevice.LoadInitialValues(LoadInitialValuesMode.All, null);
        }
        //---------------------------------------------------------------------
        private void Button2_Click(object sender, EventArgs e)
        {
            if (m_rcppDevice == null)
            {
                return;
            }
            // Writes a fixed test string to one fixed device value.
            m_rcppDevice.WriteDeviceValue("rcpp:00251431n0", "Teeest", new ValueOptions());
        }
        //---------------------------------------------------------------------
        private void Button3_Click_1(object sender, EventArgs e)
        {
            m_systemConfigCBS.Connect();
        }

        private void m_buttonCreateModeNameVM_Click(object sender, EventArgs e)
        {
            // Replaces the output box with the generated case lines; empty input gives an empty
            // output.
            m_richTextBoxOutput.Text = ModeNameParser.CreateSwitchCaseSourceCode(m_textBoxImput.Text);
        }

        //---------------------------------------------------------------------
        protected virtual void OnHttpClientOperationFinished(AdvHttpClientResponse r)
        {
            // Responses with no user token are ignored completely, including any error they carry.
            if (r == null || r.UserToken == null)
            {
                return;
            }

            #region Error handling
            if (r.Error)
            {
                // Errors are only logged; nothing is returned or shown to the user.
                CmLog.Log(LoggingType.Error, "AdvHttpClient.OperationFinished: " + r.ErrorMessage);
            }
            #endregion
        }
        //---------------------------------------------------------------------
        #endregion Methods

        protected override void Dispose(Boolean disposing)
        {
            // Disposes the designer container before the base form releases its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox m_textBoxImput;
        private System.Windows.Forms.Button m_button0;
        private System.Windows.Forms.Button m_buttonClearInput;
        private System.Windows.Forms.Button m_button1;
        private System.Windows.Forms.Button m_button2;
        private System.Windows.Forms.Button m_button3;
        private System.Windows.Forms.Label m_labelInput;
        private System.Windows.Forms.RichTextBox m_richTextBoxOutput;
        private System.Windows.Forms.Label m_labeloutput;
        private System.Windows.Forms.Button m_buttonCreateModeNameCreateSwitchCaseSourceCode;
        private System.Windows.Forms.Label m_labelInfoCreateModeNameSC;

        /// <summary>
        /// Creates and lays out the controls, attaches each button's Click handler, and attaches
        /// DbgDialog_FormClosed to the form.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DbgDialog));
            this.m_textBoxImput = new System.Windows.Forms.TextBox();
            this.m_button0 = new System.Windows.Forms.Button();
            this.m_buttonClearInput = new System.Windows.Forms.Button();
            this.m_button1 = new System.Windows.Forms.Button();
            this.m_button2 = new System.Windows.Forms.Button();
            this.m_button3 = new System.Windows.Forms.Button();
            this.m_labelInput = new System.Windows.Forms.Label();
            this.m_richTextBoxOutput = new System.Windows.Forms.RichTextBox();
            this.m_labeloutput = new System.Windows.Forms.Label();
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode = new Button();
            this.m_labelInfoCreateModeNameSC = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // m_textBoxImput
            //
            this.m_textBoxImput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxImput.Location = new System.Drawing.Point(13, 84);
            this.m_textBoxImput.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_textBoxImput.Multiline = true;
            this.m_textBoxImput.Name = "m_textBoxImput";
            this.m_textBoxImput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_textBoxImput.Size = new System.Drawing.Size(1630, 387);
            this.m_textBoxImput.TabIndex = 0;
            //
            // m_button0
            //
            this.m_button0.Location = new System.Drawing.Point(1144, 562);
            this.m_button0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_button0.Name = "m_button0";
            this.m_button0.Size = new System.Drawing.Size(208, 35);
            this.m_button0.TabIndex = 5;
            this.m_button0.Text = "Create client";
            this.m_button0.UseVisualStyleBackColor = true;
            this.m_button0.Click += new System.EventHandler(this.Button0_Click);
            //
            // m_buttonClearInput
            //
            this.m_buttonClearInput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonClearInput.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonClearInput.Image")));
            this.m_buttonClearInput.Location = new System.Drawing.Point(1601, 14);
            this.m_buttonClearInput.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_buttonClearInput.Name = "m_buttonClearInput";
            this.m_buttonClearInput.Size = new System.Drawing.Size(42, 35);
            this.m_buttonClearInput.TabIndex = 6;
            this.m_buttonClearInput.UseVisualStyleBackColor = true;
            this.m_buttonClearInput.Click += new System.EventHandler(this.m_buttonClearInput_Click);
            //
            // m_button1
            //
            this.m_button1.Location = new System.Drawing.Point(1386, 562);
            this.m_button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_button1.Name = "m_button1";
            this.m_button1.Size = new System.Drawing.Size(112, 35);
            this.m_button1.TabIndex = 7;
            this.m_button1.Text = "Read";
            this.m_button1.UseVisualStyleBackColor = true;
            this.m_button1.Click += new System.EventHandler(this.Button1_Click);
            //
            // m_button2
            //
            this.m_button2.Location = new System.Drawing.Point(1531, 562);
            this.m_button2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_button2.Name = "m_button2";
            this.m_button2.Size = new System.Drawing.Size(112, 35);
            this.m_button2.TabIndex = 8;
            this.m_button2.Text = "Write";
            this.m_button2.UseVisualStyleBackColor = true;
            this.m_button2.Click += new System.EventHandler(this.Button2_Click);
            //
            // m_button3
            //
            this.m_button3.Location = new System.Drawing.Point(1449, 504);
            this.m_button3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.m_button3.Name = "m_button3";
            this.m_button3.Size = new System.Drawing.Size(194, 35);
            this.m_button3.TabIndex = 9;
            this.m_button3.Text = "Connect to CBS";
            this.m_button3.UseVisualStyleBackColor = true;
            this.m_button3.Click += new System.EventHandler(this.Button3_Click_1);
            //
            // m_labelInput
            //
            this.m_labelInput.AutoSize = true;
            this.m_labelInput.Location = new System.Drawing.Point(9, 43);
            this.m_labelInput.Name = "m_labelInput";
            this.m_labelInput.Size = new System.Drawing.Size(46, 20);
            this.m_labelInput.TabIndex = 10;
            this.m_labelInput.Text = "Input";
            //
            // m_richTextBoxOutput
            //
            this.m_richTextBoxOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_richTextBoxOutput.Location = new System.Drawing.Point(12, 735);
            this.m_richTextBoxOutput.Name = "m_richTextBoxOutput";
            this.m_richTextBoxOutput.Size = new System.Drawing.Size(1632, 348);
            this.m_richTextBoxOutput.TabIndex = 11;
            this.m_richTextBoxOutput.Text = "";
            //
            // m_labeloutput
            //
            this.m_labeloutput.AutoSize = true;
            this.m_labeloutput.Location = new System.Drawing.Point(12, 700);
            this.m_labeloutput.Name = "m_labeloutput";
            this.m_labeloutput.Size = new System.Drawing.Size(58, 20);
            this.m_labeloutput.TabIndex = 12;
            this.m_labeloutput.Text = "Output";
            //
            // m_buttonCreateModeNameCreateSwitchCaseSourceCode
            //
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.Location = new System.Drawing.Point(16, 504);
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.Name = "m_buttonCreateModeNameCreateSwitchCaseSourceCode";
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.Size = new System.Drawing.Size(397, 35);
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.TabIndex = 13;
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.Text = "Create mode name switch case source code";
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.UseVisualStyleBackColor = true;
            this.m_buttonCreateModeNameCreateSwitchCaseSourceCode.Click += new System.EventHandler(this.m_buttonCreateModeNameVM_Click);
            //
            // m_labelInfoCreateModeNameSC
            //
            this.m_labelInfoCreateModeNameSC.Location = new System.Drawing.Point(12, 552);
            this.m_labelInfoCreateModeNameSC.Name = "m_labelInfoCreateModeNameSC";
            this.m_labelInfoCreateModeNameSC.Size = new System.Drawing.Size(916, 73);
            this.m_labelInfoCreateModeNameSC.TabIndex = 14;
            this.m_labelInfoCreateModeNameSC.Text = resources.GetString("m_labelInfoCreateModeNameSC.Text");
            //
            // DbgDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1656, 1095);
            this.Controls.Add(this.m_labelInfoCreateModeNameSC);
            this.Controls.Add(this.m_buttonCreateModeNameCreateSwitchCaseSourceCode);
            this.Controls.Add(this.m_labeloutput);
            this.Controls.Add(this.m_richTextBoxOutput);
            this.Controls.Add(this.m_labelInput);
            this.Controls.Add(this.m_button3);
            this.Controls.Add(this.m_button2);
            this.Controls.Add(this.m_button1);
            this.Controls.Add(this.m_buttonClearInput);
            this.Controls.Add(this.m_button0);
            this.Controls.Add(this.m_textBoxImput);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "DbgDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Debug Tools";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DbgDialog_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        /// <summary>
        /// Static helper holding only the parser below.
        /// </summary>
        public class ModeNameParser
        {
            /// <summary>
            /// Scans each line for "_codec" followed by a number and a closing quote, then takes
            /// the text between the line's first '&gt;' and the next '&lt;'. For example, the line
            /// &lt;m id="_codec12"&gt;Fast&lt;/m&gt; yields id "12" and name "Fast" and emits "case
            /// 12:" followed by return "Fast";. Lines whose id converts below 5, or that lack any
            /// marker, produce nothing.
            /// </summary>
            public static string CreateSwitchCaseSourceCode(String messagesXML)
            {
                if(string.IsNullOrEmpty(messagesXML))
                {
                    return "";
                }

                var sb = new StringBuilder();

                // Marker directly in front of the numeric mode id.
                var mode_prefix = "_codec";

                //read xml line by line
                StringReader strReader = new StringReader(messagesXML);

                // ReadLine returns null after the last line, which ends the loop.
                while (true)
                {
                    String _line = strReader.ReadLine();

                    // read on as long as there are more lines
                    if (_line == null)
                    {
                        break;
                    }

                    //extract mode name
                    int index_modename;
                    if ((index_modename = _line.IndexOf(mode_prefix)) != -1)
                    {
                        int mode_end;
                        // The quote search starts at the marker, so it finds the quote that closes
                        // the id.
                        if ((mode_end = _line.IndexOf("\"",  index_modename)) != -1)
                        {
                            int mode_start = index_modename + mode_prefix.Length;
                            // For "_codec12\"", mode_start points just past the marker and the
                            // substring is "12".
                            var modeid = _line.Substring(mode_start, mode_end - mode_start);

                            if(GuardedConvert.ToInt32(modeid) >= 5)
                            {
                                //search bindtext
                                if ((index_modename = _line.IndexOf(">")) != -1)
                                {
                                    if ((mode_end = _line.IndexOf("<", index_modename)) != -1)
                                    {
                                        var modename = _line.Substring(index_modename + 1, mode_end - index_modename - 1);

                                        // The "\n" inside the format splits case and return;
                                        // AppendLine then adds the environment newline after each
                                        // entry.
                                        var messageEnumCode = string.Format("\t\t\t\tcase {0}:\n\t\t\t\t\treturn \"{1}\";", modeid, modename);
                                        sb.AppendLine(messageEnumCode);
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns an empty string when no line matched.
                return sb.ToString();
            }

        }

        #endregion
    }
}
