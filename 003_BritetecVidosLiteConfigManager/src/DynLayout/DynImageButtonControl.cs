/*
 * Adapts the shared ImageButton to the IControl interface so it can be used as a dynamic-layout
 * control. Each explicit interface member simply forwards to the inherited property or event of
 * the same name, and the constructor sets the group-box back colour and a minimum size of two REM
 * units in both directions.
 */
using System;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;


using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynImageButtonControl : Britetec.Forms.ImageButton, IControl
    {
        public DynImageButtonControl()
        {
            this.BackColor = ColorScheme.GroupBoxBackColor;
            MinimumSize = new Size(WinUtil.REM_2, WinUtil.REM_2);
        }
        
        /// <summary>
        /// Explicit add and remove forward handlers to the inherited event, so subscribing through
        /// IControl or directly gives the same result.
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
}
