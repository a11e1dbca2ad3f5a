/*
 * Defines the desktop button used in dynamic layouts, built on the shared button base with a
 * StandardButton as its control. The constructor wires key presses and clicks to the base
 * handlers, and SetAttribute lets the base handle common keys first before applying width, flat
 * style and image keys that only this control type understands.
 */
using System;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynButton : DynButtonBase<StandardButton>
    {
        /// <summary>
        /// The attributes are ignored; every button starts empty and is configured afterwards
        /// through SetAttribute.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynButton();
        }

        public DynButton()
        { 
            this.DControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.This_KeyDown);
            // Clicks go through button_Click so disabled or read-only buttons never reach OnClick.
            this.DControl.Click += new System.EventHandler(this.button_Click);
            this.DControl.AdjustSize = true;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            System.Drawing.Image img = null;
            switch (key)
            {
                case "width":
                    {
                        int widthInChars = DynLayoutTools.ToInt(val);
                        // A width of zero or below leaves the control's default character width in
                        // place.
                        if (widthInChars > 0)
                        {
                            DControl.DefaultChars = widthInChars;
                        }
                    }
                    break;
                case "FlatStyle":
                    System.Windows.Forms.FlatStyle f = System.Windows.Forms.FlatStyle.Standard;
                    // Unrecognised style names leave the control's current FlatStyle unchanged.
                    if (System.Enum.TryParse(val, out f)) { DControl.FlatStyle = f; break; }
                    break;
                case "ButtonBackgroundImage":
                    img = Appearance.GetImage(val);
                    if (img != null)
                    {
                        DControl.BackgroundImage = img;
                    }
                    break;
                case "image":
                    // A value with a dot is treated as an image file name for Appearance;
                    // otherwise it is looked up as an icon name, and a failed lookup leaves img
                    // null so nothing changes.
                    if(val.Contains("."))
                    {
                        img = Appearance.GetImage(val);
                    }
                    else
                    {
                        try
                        {
                            img = IconManager.GetImage(val);
                        }
                        catch { }
                    }
                    if(img != null)
                    {
                        DControl.Image = img;
                        DControl.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        DControl.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
                        DControl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                    }
                break;
                default:
                    break;
            }
        }

        void button_Click(object sender, EventArgs e)
        {
            if(this.DControl.Enabled && !this.DControl.ReadOnly)
            {
                this.OnClick();
            }
        }

    }
}
