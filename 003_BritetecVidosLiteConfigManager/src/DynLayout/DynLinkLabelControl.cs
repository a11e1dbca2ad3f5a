/*
 * A Windows Forms label that acts as a hyperlink. It stores a link string, remembers whether the
 * link was visited, and sets its colour and cursor from the current style state. It implements
 * ILinkLabel and IControl by forwarding explicitly to the inherited Label members.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynLinkLabelControl : Design.IxdalinStyle2018.Label, ILinkLabel, IControl
    {
        /// <summary>
        /// Chains to this() first, so the hand cursor is set before the "width" attribute is
        /// applied.
        /// </summary>
        public DynLinkLabelControl(Attributes a)
            :this()
        {

          DynSizeTools.SetWidth(a, this);
          if (a != null && a.ContainsKey("width")) {
            this.MaximumSize = new Size(Width, 1000);
            this.AutoSize = true;
          }
        }

        /// <summary>
        /// Read only in the default branch of OnStyleChanged, where it chooses between the visited
        /// and not-visited colours.
        /// </summary>
        private bool m_visited;
        /// <summary>
        /// Gets/sets the HyperLink
        /// </summary>
        public String HyperLink
        {
            get { return m_link; }
            set { m_link = value; }
        }
        /// <summary>
        /// Null until assigned; DynLinkLabelBase assigns an empty string when a value has no
        /// "|link" part.
        /// </summary>
        private String m_link;

        /// <summary>
        /// Sets whether the link has been visited 
        /// </summary>
        public Boolean LinkVisited
        {
            // Write-only. Invalidate requests a repaint after the flag changes.
            set { m_visited = value; Invalidate();  }
        }

        /// <summary>
        /// Constructs a new LinkLabelControl
        /// </summary>
        public DynLinkLabelControl()
        {
            // Initialize the Label
            Cursor = HdpiCursor.SystemHandCursor;
        }

        /// <summary>
        /// Changes to label depending on the state
        /// </summary>
        /// <param name="state">The current state</param>
        internal override void OnStyleChanged(Design.IxdalinStyle2018.IxdalinStyle.State state)
        {
           // ReadOnly and Disabled get the disabled colour and the default cursor. Hover and
           // Focused get the hand cursor. MouseDown changes only the colour and keeps the current
           // cursor. Any other state uses the visited or not-visited colour and resets the cursor
           // to the default, replacing the hand cursor set in the constructor.
           switch (state)
           {
               case Design.IxdalinStyle2018.IxdalinStyle.State.ReadOnly:
               case Design.IxdalinStyle2018.IxdalinStyle.State.Disabled: ForeColor = ColorScheme.LinkLabelDisabledReadonly; Cursor = DefaultCursor; break;
               case Design.IxdalinStyle2018.IxdalinStyle.State.Hover: 
               case Design.IxdalinStyle2018.IxdalinStyle.State.Focused: ForeColor = ColorScheme.LinkLabelFocusedHover; Cursor = HdpiCursor.SystemHandCursor; break;
               case Design.IxdalinStyle2018.IxdalinStyle.State.MouseDown: ForeColor = ColorScheme.LinkLabelMouseDown; break;
               default: ForeColor = m_visited?ColorScheme.LinkLabelDefaultVisited: ColorScheme.LinkLabelDefaultNotVisited;
                        Cursor = DefaultCursor; break;
           }
        }

        /// <summary>
        /// ILinkLabel.Click and IControl.Click both forward to the same inherited Click event.
        /// </summary>
        event EventHandler ILinkLabel.Click
        {
            add {this.Click += value;}
            remove {this.Click -= value;}
        }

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
    } //class DynLinkLabelControl
} //namespace Britetec.VidosLite.ConfigManager.DynLayout
