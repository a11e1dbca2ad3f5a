/*
 * Lets a styled Button be used through the IControl interface by implementing each of that
 * interface's events and properties explicitly and passing them straight to the button's own
 * members.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout {
    using System;
    using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
    using Britetec.VidosLite.ConfigManager.Design;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

    /// <summary>
    /// Represents a dynamically configurable button control.
    /// </summary>
    public class DynButtonControl : Button, Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl {
        public DynButtonControl() {
            // Makes the button paint with the system visual style background instead of a flat
            // BackColor.
            UseVisualStyleBackColor = true;
        }

        /// <summary>
        /// Subscriptions made through IControl land on the button's own TextChanged event, so
        /// removing a handler only works when the same delegate instance is passed.
        /// </summary>
        event EventHandler IControl.TextChanged {
            add {
                TextChanged += value;
            }

            remove {
                TextChanged -= value;
            }
        }

        event EventHandler IControl.Click {
            add {
                Click += value;
            }

            remove {
                Click -= value;
            }
        }

        /// <summary>
        /// These properties pass values through without checks, so sizes and positions set through
        /// IControl change the button's real bounds at once.
        /// </summary>
        bool IControl.Enabled {
            get {
                return Enabled;
            }

            set {
                Enabled = value;
            }
        }

        int IControl.Height {
            get {
                return Height;
            }

            set {
                Height = value;
            }
        }

        int IControl.Left {
            get {
                return Left;
            }

            set {
                Left = value;
            }
        }

        string IControl.Name {
            get {
                return Name;
            }

            set {
                Name = value;
            }
        }

        int IControl.Top {
            get {
                return Top;
            }

            set {
                Top = value;
            }
        }

        int IControl.Width {
            get {
                return Width;
            }

            set {
                Width = value;
            }
        }
    }
}
