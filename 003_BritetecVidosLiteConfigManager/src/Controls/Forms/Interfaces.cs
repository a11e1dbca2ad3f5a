/*
 * ITextBox adds length, wrap, read-only, password and trim settings to a basic IControl that
 * mirrors common WinForms members; IStatus reads and sets a ControlStatus together with a message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Controls.Forms
{
    public interface ITextBox : Interfaces.IControl
    {
        int MinLength { get; set; }
        int MaxLength { get; set; }
        bool WordWrap { get; set; }
        bool ReadOnly { get; set; }
        char PasswordChar { get; set; }
        bool Trim { get; set; }
    }
}

namespace Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces
{
    public interface IControl
    {
        event EventHandler TextChanged;
        event EventHandler Click;
        bool AutoSize { get; set; }
        bool Enabled { get; set; }
        int Height { get; set; }
        int Left { get; set; }
        Size MaximumSize { get; set; }
        string Name { get; set; }
        string Text { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        Cursor Cursor { get; set; }
        /// <summary>
        /// Dispose is declared directly instead of through IDisposable, so a using statement cannot
        /// take an IControl.
        /// </summary>
        void Dispose();
    }

    public interface IStatus
    {
        ControlStatus Status { get; }
        bool HasStatusArea { get; }
        void SetDisplayStatus(ControlStatus state, string message);
    }
}
