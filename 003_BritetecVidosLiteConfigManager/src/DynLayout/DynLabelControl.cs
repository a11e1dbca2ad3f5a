/*
 * A Windows Forms label used by FormsDynLabel. It applies the "width" attribute when built and
 * resizes itself to its preferred size whenever its text changes. It exposes the IControl members
 * by forwarding each one explicitly to the inherited Label member of the same name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynLabelControl : Design.IxdalinStyle2018.Label, IControl
    {
        /// <summary>
        /// Chains to this() first, so the background colour is set before the width is applied.
        /// </summary>
        public DynLabelControl(Attributes a)
            : this()
        {
            DynSizeTools.SetWidth(a, this);
            // Applies only when a "width" attribute is present: the width is capped and the label
            // can grow up to 1000 pixels tall.
            if (a != null && a.ContainsKey("width"))
            {
                this.MaximumSize = new Size(Width, 1000);
                this.AutoSize = true;
            }
        }

        public DynLabelControl()
        {
            BackColor = ColorScheme.GroupBoxBackColor;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Runs after the base raises TextChanged, so IControl subscribers see the event before
            // the resize.
            Size = GetPreferredSize(Size);
        }

        /// <summary>
        /// IControl events are routed to the inherited Label events, so handlers that DynLabelBase
        /// attaches through IControl receive the real Windows Forms events.
        /// </summary>
        event EventHandler IControl.TextChanged
        {
            add { this.TextChanged += value; }
            remove { this.TextChanged -= value; }
        }

        event EventHandler IControl.Click
        {
            add { this.Click += value; }
            remove { this.Click -= value; }
        }

        bool IControl.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }

        int IControl.Height
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        int IControl.Left
        {
            get { return this.Left; }
            set { this.Left = value; }
        }

        string IControl.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        int IControl.Top
        {
            get { return this.Top; }
            set { this.Top = value; }
        }

        int IControl.Width
        {
            get { return this.Width; }
            set { this.Width = value; }
        }
    }
} //namespace Britetec.VidosLite.ConfigManager.DynLayout
