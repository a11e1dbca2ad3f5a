/*
 * Desktop text box built on DynTextBoxControl. The constructors add key handling and a click
 * handler that opens the colour picker for rgb content. An "icon" attribute adds a button that
 * runs the control's OnAction script.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynTextBox : DynTextBoxBase<DynTextBoxControl>
    {
        public DynTextBox(DynTextBoxControl control) : base(control)
        {
            DControl.KeyDown += this.KeyDown;
            DControl.Click += this.OnEnter;
        }

        public DynTextBox() : base()
        {
            DControl.KeyDown += this.KeyDown;
            DControl.Click += this.OnEnter;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            // button with icon
            DynImageButton.Icon icon;
            // Only icon names that TryGetIxdalinIcon resolves add a button. Each accepted icon
            // attribute adds another button and another click handler.
            if (key == "icon" &&
                DynImageButton.TryGetIxdalinIcon(val, out icon))
            {
                DControl.AddButton(
                    new ButtonInfo(icon.IconText));
                DControl.ButtonClicked += (ButtonInfo buttonInfo) =>
                {
                    // call dyncommand.onaction action 
                    ExecuteScript(
                        Methods.OnAction,
                        null);
                };
            }
        }

        public override void Reset()
        {
            // UserInput is cleared before the base reset empties the text and stored value.
            if (DControl != null)
            {
                DControl.UserInput = false;
            }
            base.Reset();
        }
    }
}
