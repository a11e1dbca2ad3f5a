namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Class that allows to add some additional features like checkboxes to our message dialogs.
    /// </summary>
    public class DialogExtension
    {
        #region Properties
        public string CheckboxText { get; set; } = "";
        /// <summary>
        /// MessageIxdalinDialog shows CheckboxText on its checkbox and writes the checked state back
        /// here when it closes.
        /// </summary>
        public bool CheckboxChecked { get; set; }
        #endregion

        #region Interface
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="checkboxText"></param>
        /// <param name="checkBoxChecked"></param>
        public DialogExtension(string checkboxText, bool checkBoxChecked = false)
        {
            CheckboxText = checkboxText;
            CheckboxChecked = checkBoxChecked;
        }
        #endregion
    }
}
