using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Inherits TextBox, adds a file open button
    /// </summary>
    public class OpenFileTextBox : Design.IxdalinStyle2018.TextBox
    {
        public event EventHandler openClicked;

        /// <summary>
        /// Handles was should happen when a button is pressed down
        /// </summary>
        /// <param name="index">Index of the button</param>
        protected override void OnButtonDown(UInt32 index)
        {
            // Fires openClicked for any button index; only one button is created.
            base.OnButtonDown(index);
            // Checks for null first so pressing the button with no subscriber does not throw.
            if (openClicked != null)
                openClicked(this, new EventArgs());
        }

        public OpenFileTextBox()
        {
            // A single button with a glyph from the icon font and no second argument.
            m_buttonStates = new Design.IxdalinStyle2018.TextBox.ButtonInfo[] { new Design.IxdalinStyle2018.TextBox.ButtonInfo("\uE17D", null) };
        }
    }
}
