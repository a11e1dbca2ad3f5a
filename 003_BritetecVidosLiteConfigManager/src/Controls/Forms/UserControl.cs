using System;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Controls.Forms
{
    /// <summary>
    /// A WinForms UserControl that also implements IControl. Every interface member forwards
    /// explicitly to the inherited control member of the same name. It also records a validation
    /// status and message that derived controls can read through protected fields. Events and
    /// layout values set through IControl therefore act on the real control.
    /// </summary>
    public class UserControl : System.Windows.Forms.UserControl, IControl
    {
        /// <summary>
        /// Written only by SetDisplayStatus. Subclasses read these fields to decide how to present
        /// the validation state.
        /// </summary>
        protected ControlStatus m_validationResult;
        protected string m_validationMessage;
        /// <summary>
        /// Only stores the two values. It does not invalidate or repaint the control, so any
        /// display change depends on a subclass acting on the fields.
        /// </summary>
        public void SetDisplayStatus(ControlStatus state, string message)
        {
            m_validationResult = state;
            m_validationMessage = message;
        }



        /// <summary>
        /// Subscribing through IControl attaches the handler to the control's own TextChanged, and
        /// unsubscribing removes it from there.
        /// </summary>
        event EventHandler IControl.TextChanged
        {
            add
            {
                TextChanged += value;
            }
            remove
            {
                TextChanged -= value;
            }
        }
        event EventHandler IControl.Click
        {
            add
            {
                Click += value;
            }
            remove
            {
                Click -= value;
            }
        }
        /// <summary>
        /// Get and set go straight to the inherited property, so disabling through the interface
        /// disables the real control and its children.
        /// </summary>
        bool IControl.Enabled
        {
            get
            {
                return Enabled;
            }
            set
            {
                Enabled = value;
            }
        }
        int IControl.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }
        int IControl.Left
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }
        string IControl.Name
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }
        int IControl.Top
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }
        int IControl.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }
    }
}
