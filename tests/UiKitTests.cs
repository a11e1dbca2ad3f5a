using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Xunit;
using TreeNode = Britetec.Forms.TreeNode;
using TreeView = Britetec.Forms.TreeView;
#if PASSWORD_INPUT_DIALOG
using Britetec.VidosLite.ConfigManager.Dialogs;
using StyledButton = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using StyledTextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The UI kit as the program uses it: its log-in dialog shown under Xvfb, the column sorting
    /// of the multi-column tree, and the style sheet that gives the ReactPrime scheme its colours.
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

#if PASSWORD_INPUT_DIALOG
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
                    StyledTextBox user = dialog.Controls.Find("m_textBoxUser", true).OfType<StyledTextBox>().Single();

                    Assert.False(ok.Enabled);

                    user.Text = "service";
                    Assert.True(ok.Enabled);

                    dialog.RequiresCheck = true;
                    Assert.False(ok.Enabled);

                    dialog.CheckBox.Checked = true;
                    Assert.True(ok.Enabled);

                    user.Text = "";
                    Assert.False(ok.Enabled);
                    dialog.Close();
                }
            });
        }

        [Fact]
        public void BackupPasswordDialog_OkAfterTheCorrectedConfirmationOnceTheCheckBoxItNamesIsTicked()
        {
            RunOnUiThread(() =>
            {
                // As HttpTransferDialog asks for the first password of the configuration backups.
                using (PasswordInputDialog dialog = new PasswordInputDialog("", "", "Password for configuration backups", true, false, null, true, false, "All configuration backups on this PC will be encrypted."))
                {
                    dialog.CheckBox.Label = "The password has been stored in a safe place.";
                    dialog.RequiresCheck = true;
                    dialog.Show();
                    Application.DoEvents();
                    StyledButton ok = (StyledButton)dialog.AcceptButton;

                    dialog.PasswordControl.TextBoxPassword1.Text = "Secret-1";
                    dialog.PasswordControl.TextBoxPassword2.Text = "Secret-2";
                    dialog.CheckBox.Checked = true;
                    Assert.False(ok.Enabled);
                    dialog.PasswordControl.TextBoxPassword2.Text = "Secret-1";
                    Assert.True(ok.Enabled);
                    // The box the OK button waits for says what ticking it confirms.
                    Assert.Equal("The password has been stored in a safe place.", dialog.CheckBox.Text);
                    dialog.Close();
                }
            });
        }
#endif

        [Fact]
        public void TreeView_SortsByColumn_IpAddressesByValue_AndDescending()
        {
            RunOnUiThread(() =>
            {
                using (TreeView tree = new TreeView())
                {
                    foreach (string text in new[] { "b\t10.0.0.10", "a\t10.0.0.2", "c\t9.1.1.1" })
                        tree.Nodes.Add(new TreeNode(text));
                    Func<string> order = () => string.Join(",", tree.Nodes.Cast<TreeNode>().Select(n => n.GetText(0)));

                    tree.Sorting = 2;
                    tree.ColIsIpAddress = true;
                    tree.Sort();
                    Assert.Equal("c,a,b", order());

                    tree.Sorting = -2;
                    tree.Sort();
                    Assert.Equal("b,a,c", order());

                    tree.Sorting = 1;
                    tree.Sort();
                    Assert.Equal("a,b,c", order());

                    // A row without an address sorts before the addresses.
                    tree.Nodes.Add(new TreeNode("d"));
                    tree.Sorting = 2;
                    tree.Sort();
                    Assert.Equal("d,c,a,b", order());
                }
            });
        }

        [Fact]
        public void WarningLabel_DrawsItsIconAfterAnotherLabelWasClosed()
        {
            RunOnUiThread(() =>
            {
                new Britetec.VidosLite.ConfigManager.Controls.WarningLabel().Dispose();
                using (var label = new Britetec.VidosLite.ConfigManager.Controls.WarningLabel { WarningText = "Warning" })
                using (var bitmap = new Bitmap(label.Width, label.Height))
                using (Graphics g = Graphics.FromImage(bitmap))
                    typeof(Control).GetMethod("OnPaint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(label, new object[] { new PaintEventArgs(g, new Rectangle(Point.Empty, label.Size)) });
            });
        }

        [Fact]
        public void TrackBar_ShowsTheMappersValueAndLetsTabLeave()
        {
            RunOnUiThread(() =>
            {
                var mapper = new Britetec.VidosLite.ConfigManager.DynLayout.Util.DynNumMapper { Min = 0, Max = 1000 };
                mapper.UpdateFromValueString("500");
                using (var bar = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TrackBar(mapper))
                {
                    Assert.Equal(500m, bar.Value);
                    Message tab = Message.Create(IntPtr.Zero, 0x100, (IntPtr)Keys.Tab, IntPtr.Zero);
                    object[] args = { tab, Keys.Tab };
                    Assert.False((bool)typeof(Control).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(bar, args));
                }
            });
        }

        [Fact]
        public void FlatTabControl_AClickOnTheDeleteButtonOfTheSelectedTabAsksToDeleteIt()
        {
            RunOnUiThread(() =>
            {
                using (var form = new Form { Size = new Size(400, 200) })
                {
                    var tabs = new global::FlatTabControl.FlatTabControl { Dock = DockStyle.Fill, TabsRemovable = true };
                    tabs.TabPages.Add(new TabPage("First view"));
                    tabs.TabPages.Add(new TabPage("Second view"));
                    form.Controls.Add(tabs);
                    form.Show();
                    int deleted = -1;
                    tabs.TabDeleteButtonPressed += (s, e) => deleted = e.TabPageIndex;

                    // The 12 x 12 button sits 16 pixels in from the selected tab's right edge.
                    Rectangle tab = tabs.GetTabRect(0);
                    Point button = new Point(tab.Right - 10, 8);
                    var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                    typeof(Control).GetMethod("OnMouseMove", flags).Invoke(tabs, new object[] { new MouseEventArgs(MouseButtons.None, 0, button.X, button.Y, 0) });
                    typeof(Control).GetMethod("OnMouseDown", flags).Invoke(tabs, new object[] { new MouseEventArgs(MouseButtons.Left, 1, button.X, button.Y, 0) });
                    Assert.Equal(0, deleted);
                }
            });
        }

        [Fact]
        public void CssTheme_ResolvesVariablesShorthandsAndSelectorLists_ElseFallback()
        {
            CssThemeParser css = new CssThemeParser();
            css.LoadCssContent(
                ":root { --primary-color: #112233; --primary-color-dark: var(--primary-color); /* note */ --shade: rgba(255, 0, 0, 0.5); --bad: 12px; }\n" +
                ".p-button, .p-inputtext:enabled:hover { background: var(--primary-color-dark); border-color: 1px solid #abc !important; }");

            Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), css.GetColor(css.CssVariables["primary-color-dark"], Color.Empty).ToArgb());
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), css.GetColor(css.CssVariables["shade"], Color.Empty));
            Assert.Equal(Color.Blue, css.GetColor(css.CssVariables["bad"], Color.Blue));
            Assert.Equal(Color.FromArgb(0xaa, 0xbb, 0xcc).ToArgb(), css.GetComponentColor(".p-inputtext:enabled:hover", "border-color", Color.Empty).ToArgb());
            Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), css.GetComponentColor(".p-button", "background", Color.Empty).ToArgb());
            Assert.Equal(Color.Green, css.GetComponentColor(".p-button", "color", Color.Green));
            Assert.Equal(Color.Green, css.GetComponentColor(".p-disabled", "background", Color.Green));
        }
    }
}
