using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Controls.Forms
{
    /// <summary>
    /// A standard WinForms Label that also implements IControl. Each IControl member is implemented
    /// explicitly and forwards to the Label's own inherited member of the same name, so code
    /// written against IControl reads and changes the real label. Nothing is stored separately, and
    /// no member adds logic of its own.
    /// </summary>
    public class Label:System.Windows.Forms.Label, IControl

    {
        /// <summary>
        /// Handlers added through IControl subscribe to the label's real TextChanged. They fire
        /// whenever the label text changes, and removing the same delegate through IControl
        /// detaches it.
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
        /// Setting a value through the interface changes the actual control. For example, setting
        /// IControl.Width to 100 resizes the label on screen.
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
