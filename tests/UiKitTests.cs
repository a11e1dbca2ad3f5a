using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Xunit;
using StyledButton = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using StyledTextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The program's log-in dialog, built from the styled controls, shown under Xvfb: its OK
    /// button follows the user name and the check box that a caller can make mandatory.
    /// </summary>
    public class UiKitTests
    {
        private static void RunOnUiThread(Action action)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return parent.Controls.Find(name, true).OfType<T>().Single();
        }

        [Fact]
        public void PasswordInputDialog_OkFollowsUserNameAndRequiredCheck()
        {
            RunOnUiThread(() =>
            {
                using (PasswordInputDialog dialog = new PasswordInputDialog("", "", "Log in", false))
                {
                    dialog.Show();
                    Application.DoEvents();
                    StyledButton ok = (StyledButton)dialog.AcceptButton;
                    StyledTextBox user = Find<StyledTextBox>(dialog, "m_textBoxUser");

                    Assert.False(ok.Enabled);

                    user.Text = "service";
                    Assert.True(ok.Enabled);

                    dialog.RequiresCheck = true;
                    Assert.False(ok.Enabled);

                    dialog.CheckBox.Checked = true;
                    Assert.True(ok.Enabled);

                    user.Text = "";
                    Assert.False(ok.Enabled);
                    Assert.Equal("", dialog.User);
                    dialog.Close();
                }
            });
        }
    }
}
