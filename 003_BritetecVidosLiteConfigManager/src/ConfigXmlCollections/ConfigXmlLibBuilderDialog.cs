/*
 * Shows build status and output lines in a read-only text box, which other code reaches through
 * the static Instance while the window is open. Lines can come from any thread and are shown on
 * the UI thread; they are dropped when no window is open.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    /// <summary>
    /// Output window of the hook library build: the builder's status messages and the output of
    /// a "--buildConfigLibs" run, line by line. Instance is the open window, if any.
    /// </summary>
    public class ConfigXmlLibBuilderDialog : Form
    {
        private readonly TextBox m_output = new TextBox();

        public static ConfigXmlLibBuilderDialog Instance { get; private set; }

        public ConfigXmlLibBuilderDialog()
        {
            Text = "ConfigXmlLib Builder";
            Width = 800;
            Height = 500;
            m_output.Multiline = true;
            m_output.ReadOnly = true;
            m_output.ScrollBars = ScrollBars.Both;
            m_output.Dock = DockStyle.Fill;
            Controls.Add(m_output);
            Instance = this;
            FormClosed += (s, e) => Instance = null;
        }

        /// <summary>
        /// Status handler that writes one line made of the sender, the status, an optional "
        /// (error)" mark and the message, e.g. "X Y (error): text".
        /// </summary>
        public void CreateLoadLibStatus(object sender, ConfigXmlLibLoader.CreateLoadLibSenderEn senderEn,
            ConfigXmlLibLoader.CreateLoadLibStatusEn status, bool error, string message)
        {
            AppendTextLine($"{senderEn} {status}{(error ? " (error)" : "")}: {message}");
        }

        public static void OutputAppendTextLine(string line)
        {
            Instance?.AppendTextLine(line);
        }

        private void AppendTextLine(string line)
        {
            if (line == null || IsDisposed)
                return;
            // A call from another thread is posted to the UI thread with BeginInvoke and returns
            // without waiting for the line to be shown.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AppendTextLine), line);
                return;
            }
            m_output.AppendText(line + Environment.NewLine);
        }
    }
}
