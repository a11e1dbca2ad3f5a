/*
 * Combines the shared control and status contracts with focus, mouse, enabled and read-only
 * events, plus a label, a read-only switch and a style.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public interface IIxdalinControl : IControl, IStatus
    {
        event EventHandler GotFocus;
        event EventHandler LostFocus;
        event MouseEventHandler MouseDown;
        event MouseEventHandler MouseUp;
        event MouseEventHandler MouseMove;
        event EventHandler MouseLeave;
        event EventHandler MouseEnter;
        event EventHandler EnabledChanged;
        event EventHandler ReadOnlyChanged;

        string Label { get; set; }
        bool ReadOnly { get; set; }
        /// <summary>
        /// Style is get-only here, so callers through this interface cannot replace it.
        /// </summary>
        IxdalinStyle Style { get; }
    }
}
