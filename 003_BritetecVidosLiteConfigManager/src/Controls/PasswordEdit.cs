/*
 * Provides a Windows Forms password entry control with a thin strength bar, a password box and an
 * optional confirmation box stacked under it. Typing in either box runs OnTextChanged, which marks
 * the control as changed, validates through PasswordValid, raises passwordChanged, refreshes the
 * strength bar and sets error status and a tooltip whose text comes from GetErrorMessage. Setting
 * Password stores a known value without counting as an edit. While it does so, m_initRunning stops
 * OnTextChanged from reacting to the text writes. In masked mode a stored password is not written
 * into the box, and SetCue shows a watermark of mask characters instead. Validation combines hard
 * rules (minimum length, denied or unencodable characters) with policy checks that come either
 * from a local setting or from CMSecurity.PasswordPolicy.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Drawing;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;

using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Certificates;
using DevComponents.DotNetBar.Controls;
using System.Drawing.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using System.Runtime.InteropServices;
using Britetec.VidosLite.ConfigManager.Design;
using System.Linq;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;


namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Implements IIxdalinControl and IControl by forwarding to the control itself, and IStatus by
    /// forwarding to the first password box.
    /// </summary>
    public class PasswordEdit : UserControl, IIxdalinControl, IControl, IStatus
    {
        #region Defines 

        /// <summary>
        /// Raised from OnTextChanged after validation on every user edit of either box, but not
        /// during the Password or MultiplePassword setters or Reset.
        /// </summary>
        public delegate void PasswordChangedEvent(PasswordEdit sender);
        public event PasswordChangedEvent passwordChanged;

        /// <summary>
        /// Chooses the watermark SetCue puts in the first box: none, a fixed row of mask characters
        /// standing for a stored password, or the multiple-values text.
        /// </summary>
        private enum CUE
        {
            Off = 1,
            HasPassword = 2,
            Multiple = 3
        }
        #endregion Defines

        #region Variables

        /// <summary>
        /// When false, the second box is hidden and PasswordValid accepts any value without further
        /// checks.
        /// </summary>
        private bool m_confirmPassword = true;
        /// <summary>
        /// When true, IsValidData reports valid without running any check.
        /// </summary>
        private bool m_multiplePassword = false;
        /// <summary>
        /// Set by the Password and MultiplePassword setters around their own text writes, so
        /// OnTextChanged does not treat those writes as user input.
        /// </summary>
        private bool m_initRunning = false;
        /// <summary>
        /// Serves the same purpose as m_initRunning, but for Reset.
        /// </summary>
        private bool m_onTextChangedLocked = false;
        /// <summary>
        /// Set by the first user edit. After that, the Password getter returns the typed text
        /// instead of the stored value, and confirmation mismatches are checked. The Password
        /// setter clears it.
        /// </summary>
        private bool m_changed = false;

        private PasswordStrengthMeter m_passwordStrengthMeter = new PasswordStrengthMeter();
        private ToolTip m_toolTip = new ToolTip();

        protected TextBox m_textBoxPassword1;
        protected TextBox m_textBoxPassword2;

        private System.ComponentModel.Container components;

        /// <summary>
        /// Characters that count for the SpecialChar policy; FilteredSpecialChars removes any
        /// denied ones from this set.
        /// </summary>
        private const string SpecialChars = "!?\"#$%(){}[]*-=.,;^_|~\\";
        /// <summary>
        /// Enables the delete button in the first box; while it is true, an empty password passes
        /// IsValid.
        /// </summary>
        private bool m_allowClearig = false;
        /// <summary>
        /// Set by OnDeletePass so that PasswordValid accepts the empty value; setting Password
        /// clears it.
        /// </summary>
        private bool m_cleared = false;
        private string m_filteredSpecialChars = null;
        /// <summary>
        /// Built once on first use and cached, so later changes to CharsDenied are not reflected.
        /// Example: with CharsDenied "#;" the cached set is !?"$%(){}[]*-=.,^_|~\.
        /// </summary>
        private string FilteredSpecialChars
        {
            get
            {
                if (m_filteredSpecialChars == null)
                {
                    m_filteredSpecialChars = SpecialChars;
                    foreach (char c in m_charsDenied)
                    {
                        m_filteredSpecialChars = m_filteredSpecialChars.Replace(c.ToString(), string.Empty);
                    }
                }
                return m_filteredSpecialChars;
            }
        }

        /// <summary>
        /// The stored value last given to the Password setter; it is returned until the user edits
        /// a box.
        /// </summary>
        protected string m_password = "";
        protected string m_password2 = "";
        private string m_charsDenied = "";
        private string m_charsAllowed = "";
        /// <summary>
        /// Hard minimum for the TooShort flag. The value -1 means no hard minimum, because no
        /// string length is below it.
        /// </summary>
        private int m_minLength = -1;
        private int m_policyMinLength = 8; // display message in case of min char is enable
        private PasswordStrength m_passwordStrength;
        private string m_userName;
        /// <summary>
        /// AppData defers PolicyCheckEnabled to CMSecurity.PasswordPolicy; the other two values
        /// force policy checks on or off.
        /// </summary>
        private PolicyStatus m_policyStatus = PolicyStatus.AppData;
        #endregion Variables

        #region tooltip texts

        /// <summary>
        /// These texts are translated once, when the type is initialised; {0} is filled with
        /// MinLength or with the list of invalid characters.
        /// </summary>
        public static string TooShortMessage = tr("Password is too short.\nUse at least {0} characters.");
        public static string InvalidCharacter = tr("Characters {0} are not allowed");
        public static string TooLong = tr("Max. password length has been reached.");
        public static string EntryNotValid = tr("Entry not valid");
        /// <summary>
        /// Maps policy flags to the lines GetErrorMessage shows. SameAsUser has no entry, so it can
        /// fail validation without producing a line of its own.
        /// </summary>
        public static Dictionary<PolicyCheck, string> PolicyErrorStrings = new Dictionary<PolicyCheck, string>()
        {
            { PolicyCheck.Length, tr("At least {0} characters") },
            { PolicyCheck.Number, tr("At least 1 number")},
            { PolicyCheck.SpecialChar, tr("At least 1 special character out of !?#$%(){}[]*-=.,;^_|~\\") },
            { PolicyCheck.MixedCase, tr("Uppercase and lowercase letters")},
            { PolicyCheck.Confirmation, tr("Confirm password must match password")}
        };

        #endregion tooltip texts

        #region Flags

        /// <summary>
        /// Hard input errors, reported whether or not policy checks are enabled.
        /// </summary>
        [Flags]
        public enum InvalidStatus
        {
            TooShort = 0x01,
            TooLong = 0x02,
            DeniedCharacter = 0x04
        }

        /// <summary>
        /// Bit flags combined by PasswordValid, one for each policy rule that fails.
        /// </summary>
        [Flags]
        public enum PolicyCheck
        {
            Length = 0x01,
            Number = 0x02,
            SpecialChar = 0x04,
            MixedCase = 0x08,
            SameAsUser = 0x10,
            Confirmation = 0x20
        }

        /// <summary>
        /// Disabled and Enabled have the values 0 and 1, so the PolicyCheckEnabled setter can cast
        /// a bool to them directly.
        /// </summary>
        public enum PolicyStatus
        {
            Disabled,
            Enabled,
            AppData
        }

        #endregion Flags

        #region Win32

        [DllImport("user32", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private const int EM_SETCUEANNER = 0x1501;

        #endregion Win32

        #region properties

        /// <summary>
        /// Write-only input to MinLength.
        /// </summary>
        internal int PolicyMinLength
        {
            set { m_policyMinLength = value; }
        }

        /// <summary>
        /// Set is only for intern use :-)
        /// </summary>
        public string Password
        {
            // Returns the stored value until the user has typed, and the first box's text
            // afterwards. A null value becomes empty, so callers can always read Length.
            get
            {
                string result = m_password;
                if (m_changed)
                {
                    result = m_textBoxPassword1.Text;
                }
                if (result == null) result = string.Empty;
                return result;
            }
            // m_initRunning is raised first so that the cue change and text writes below do not
            // fire the edit logic or mark the control as changed. A non-empty value in masked mode
            // is not copied into the boxes; the cue stands in for it, and the strength bar then
            // scores the box text rather than the stored value.
            set
            {
                m_initRunning = true;
                m_password = value;
                m_cleared = false;
                if (PasswordChar != 0)
                {
                    SetCue(string.IsNullOrEmpty(value) ? CUE.Off : CUE.HasPassword);
                }

                // string.empty hinzugefügt, um textbox auch zu leeren, nachdem mit delete entfernt wurde aber man die seite verlassen hat
                //und zurückkommt
                if (PasswordChar == 0 || string.IsNullOrEmpty(value))
                {
                    m_textBoxPassword1.Text = m_password;
                    m_textBoxPassword2.Text = m_password;
                }

                m_passwordStrength.Strength = m_passwordStrengthMeter.GetScore(m_textBoxPassword1.Text);

                int pstrength = 0;
                string info = "";
                Color color = Color.White;
                m_passwordStrengthMeter.CheckPasswordWithDetails(m_textBoxPassword1.Text, ref pstrength, ref info, ref color);

                UpdateDeleteIcon();

                m_changed = false;
                m_initRunning = false;
            }
        }

        /// <summary>
        /// if string not empty and <see cref="m_allowClearig"/> is true, delete icon is shown
        /// </summary>
        /// <param name="clear">when true delete button is removed.Should be true right before password will be set to empty ("delete pressed")</param>
        private void UpdateDeleteIcon(bool clear = false)
        {
            if (m_allowClearig && !string.IsNullOrEmpty(m_password) && !clear)
            {
                m_textBoxPassword1.AddButton(new TextBox.ButtonInfo("\uE118", null));
                // Removing the handler before adding it keeps exactly one subscription, however
                // often this runs.
                m_textBoxPassword1.ButtonClicked -= OnDeletePass;
                m_textBoxPassword1.ButtonClicked += OnDeletePass;
            }
            else
            {
                // Reached when clearing is not allowed, no password is stored, or a clear was
                // requested (for example on entering a box).
                m_textBoxPassword1.RemoveButton("\uE118");
            }
        }

        /// <summary>
        /// Ignores any other text box button. m_cleared must be set after the Password assignment,
        /// because the setter resets it to false.
        /// </summary>
        private void OnDeletePass(TextBox.ButtonInfo obj)
        {
            if (obj.Icon != "\uE118" || !AllowClearing)
                return;

            Password = string.Empty;
            m_cleared = true;
        }

        /// <summary>
        /// Gets if the data is valid.
        /// </summary>
        /// <remarks>
        /// Valid data is needed before apply of data
        /// </remarks>
        public bool IsValidData
        {
            // Multiple-values mode is always valid; otherwise the full validation runs on the
            // current Password.
            get
            {
                if (MultiplePassword) return true;
                InvalidStatus status = 0;
                PolicyCheck policyErrors = 0;
                return IsValid(out status, out policyErrors);
            }
        }

        /// <summary>
        /// overrides the min length from policy settings.
        /// </summary>
        public int MinLength
        {
            // Takes the larger of the policy minimum and the local minimum. Example: a policy
            // minimum of 8 with m_minLength -1 gives 8, and m_minLength 12 gives 12.
            private get { return Math.Max(m_policyMinLength, m_minLength); }
            set { m_minLength = value; }
        }

        public int MaxLength
        {
            // Write-only. OnTextChanged and the KeyDown handler read the boxes' MaxLength to
            // decide when to show the TooLong tooltip.
            set
            {
                m_textBoxPassword1.MaxLength = value;
                m_textBoxPassword2.MaxLength = value;
            }
        }

        public bool PolicyCheckEnabled
        {
            get
            {
                if (m_policyStatus == PolicyStatus.AppData)
                {
                    return CMSecurity.PasswordPolicy;
                }
                else
                {
                    return m_policyStatus == PolicyStatus.Enabled;
                }
            }
            set
            {
                // Convert.ToInt32 turns false into 0 (Disabled) and true into 1 (Enabled), so
                // AppData cannot be restored through this setter.
                m_policyStatus = (PolicyStatus)Convert.ToInt32(value);
            }
        }

        public string UserName
        {
            get { return m_userName; }
            set
            {
                // Re-runs the edit logic when text is present so that the SameAsUser check uses
                // the new name. This also marks the control as changed and raises passwordChanged.
                m_userName = value;
                if (!string.IsNullOrEmpty(m_textBoxPassword1.Text))
                {
                    OnTextChanged(this, new EventArgs());
                }
            }
        }

        public virtual bool MultiplePassword
        {
            get
            {
                return m_multiplePassword;
            }
            set
            {
                // Enabling multiple-values mode shows its watermark, and SetCue then clears any
                // typed text in both boxes while edit handling is suppressed.
                m_initRunning = true;
                m_multiplePassword = value;
                SetCue(value ? CUE.Multiple : CUE.Off);
                m_initRunning = false;
            }
        }

        public TextBox TextBoxPassword1
        {
            get { return m_textBoxPassword1; }
        }

        public TextBox TextBoxPassword2
        {
            get { return m_textBoxPassword2; }
        }

        public bool ReadOnly
        {
            get
            {
                return m_textBoxPassword1.ReadOnly;
            }
            set
            {
                m_textBoxPassword1.ReadOnly = value;
                m_textBoxPassword2.ReadOnly = value;
            }
        }

        /// <summary>
        /// Every character listed here is rejected by CharDenied and is also stripped from the
        /// special-character policy line.
        /// </summary>
        public string CharsDenied
        {
            get
            {
                return m_charsDenied;
            }
            set
            {
                m_charsDenied = value;
            }
        }

        /// <summary>
        /// When non-empty, acts as a whitelist: any character not in it is denied. When empty, this
        /// check does not apply.
        /// </summary>
        public string CharsAllowed
        {
            get
            {
                return m_charsAllowed;
            }
            set
            {
                m_charsAllowed = value;
            }
        }

        /// <summary>
        /// Refreshes the delete button at once so the button matches the new setting.
        /// </summary>
        internal bool AllowClearing
        {
            get { return m_allowClearig; }
            set
            {
                m_allowClearig = value;
                UpdateDeleteIcon();
            }
        }

        /// <summary>
        /// Name of an encoding; a character is denied if encoding it and decoding it does not give
        /// the same character back.
        /// </summary>
        internal string AllowedEncoding { get; set; } = null;

        /// <summary>
        /// Shows or hides the second box and shrinks or grows the control to the bottom of the last
        /// visible box.
        /// </summary>
        public bool ConfirmPassword
        {
            get { return m_confirmPassword; }
            set
            {
                m_confirmPassword = value;

                TextBoxPassword2.Enabled = value;
                TextBoxPassword2.Visible = value;

                //size
                if (value)
                {
                    this.MinimumSize = new Size(this.Width, m_textBoxPassword2.Bottom);
                    this.Height = m_textBoxPassword2.Bottom;
                }
                else
                {
                    this.MinimumSize = new Size(this.Width, m_textBoxPassword1.Bottom);
                    this.Height = m_textBoxPassword1.Bottom;
                }
            }
        }

        #endregion properties

        #region constructor

        /// <summary>
        /// Both boxes share the same text, key and enter handlers. The tooltip has no initial delay
        /// so validation hints appear straight away.
        /// </summary>
        public PasswordEdit()
        {
            InitializeComponent();

            m_textBoxPassword1.Label = tr("Password");
            m_textBoxPassword2.Label = tr("Confirm");

            m_textBoxPassword1.TextChanged += OnTextChanged;
            m_textBoxPassword1.KeyDown += OnTextBoxPassword_KeyDown;
            m_textBoxPassword1.Enter += OnEnter;
            m_textBoxPassword2.TextChanged += OnTextChanged;
            m_textBoxPassword2.KeyDown += OnTextBoxPassword_KeyDown;
            m_textBoxPassword2.Enter += OnEnter;

            m_toolTip.InitialDelay = 0;
            m_toolTip.ShowAlways = true;
        }

        /// <summary>
        /// Forwards subscriptions to the first box only.
        /// </summary>
        public event EventHandler ReadOnlyChanged
        {
            add { ((IIxdalinControl)m_textBoxPassword1).ReadOnlyChanged += value; }
            remove { ((IIxdalinControl)m_textBoxPassword1).ReadOnlyChanged -= value; }
        }

        #endregion constructor

        /// <summary>
        /// Keeps both boxes and the strength bar as wide as the control.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            m_textBoxPassword1.Width = this.Width;
            m_textBoxPassword2.Width = this.Width;
            m_passwordStrength.Width = m_textBoxPassword1.Width;
        }

        /// <summary>
        /// The tooltip is deactivated, disposed and set to null; the text and key handlers check it
        /// for null before using it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (m_toolTip != null)
            {
                m_toolTip.Active = false;
                m_toolTip.Dispose();
                m_toolTip = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the 3-pixel strength bar at the top, the first box below it and the second box
        /// below that. The control's height is set to the bottom of the second box, and that size
        /// becomes the minimum size.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_textBoxPassword1 = new TextBox(null, IxdalinStyle.Size.Standard, TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect);
            this.m_textBoxPassword2 = new TextBox(null, IxdalinStyle.Size.Standard, TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect);

            this.m_passwordStrength = new PasswordStrength();

            this.SuspendLayout();

            this.Width = WinUtil.REM(20); // has impact on ellipsis size !!!!

            this.m_passwordStrength.Location = new System.Drawing.Point(0, 0);
            this.m_passwordStrength.Name = "m_passwordStrength";
            this.m_passwordStrength.Size = new System.Drawing.Size(this.Width, 3);
            this.m_passwordStrength.TabIndex = 0;
            this.m_passwordStrength.TabStop = false;

            this.m_textBoxPassword1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right;
            this.m_textBoxPassword1.Location = new System.Drawing.Point(0, m_passwordStrength.Bottom);
            this.m_textBoxPassword1.Name = "m_textBoxPassword1";
            this.m_textBoxPassword1.PasswordChar = '*';
            this.m_textBoxPassword1.Width = this.Width;
            this.m_textBoxPassword1.TabIndex = 0;

            this.m_textBoxPassword2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right;
            this.m_textBoxPassword2.Location = new System.Drawing.Point(0, m_textBoxPassword1.Bottom);
            this.m_textBoxPassword2.Name = "m_textBoxPassword2";
            this.m_textBoxPassword2.PassPreviewEnabled = false;
            this.m_textBoxPassword2.PasswordChar = '*';
            this.m_textBoxPassword2.Width = this.Width;
            this.m_textBoxPassword2.TabIndex = 1;

            this.Height = m_textBoxPassword2.Bottom;
            this.MinimumSize = this.Size;

            this.Controls.Add(this.m_textBoxPassword2);
            this.Controls.Add(this.m_textBoxPassword1);
            this.Controls.Add(this.m_passwordStrength);

            this.Name = "PasswordEdit";

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Sets the first box's watermark. If a watermark is shown while text is present, both
        /// boxes are emptied so the watermark becomes visible. The Password and MultiplePassword
        /// setters raise m_initRunning before calling this, so the clearing is not seen as an edit.
        /// </summary>
        private void SetCue(CUE cue)
        {
            string cueString = string.Empty;

            if (cue == CUE.HasPassword)
            {
                // Always six mask characters, whatever the real length; with '*' the watermark is
                // ******.
                cueString = new string(Enumerable.Repeat(PasswordChar, 6).ToArray());
            }
            else if (cue == CUE.Multiple)
            {
                cueString = DynLayoutTools.MultipleText_tr;
            }

            if (!string.IsNullOrEmpty(cueString) && !string.IsNullOrEmpty(m_textBoxPassword1.Text))
            {
                // delete input-text if password-hash is present
                m_textBoxPassword1.Text = string.Empty;
                m_textBoxPassword2.Text = string.Empty;
            }
            m_textBoxPassword1.Watermark = cueString;
        }

        /// <summary>
        /// Only the first box receives the control's status and message.
        /// </summary>
        public void SetDisplayStatus(ControlStatus state, string message)
        {
            m_textBoxPassword1.SetDisplayStatus(state, message);
        }

        /// <summary>
        /// When clearing is allowed, an empty password is accepted before any rule is checked.
        /// </summary>
        public bool IsValid(out InvalidStatus status, out PolicyCheck policyErrors)
        {
            status = 0;
            policyErrors = 0;

            if (m_allowClearig && Password.Length == 0)
                return true;

            return PasswordValid(Password, out status, out policyErrors);
        }

        /// <summary>
        /// Hard checks run first, then the policy checks if they are enabled. Example: policy on,
        /// MinLength 8, m_minLength -1, value "abc": no TooShort flag is set, and the policy flags
        /// Length, Number, MixedCase and SpecialChar are set, so the result is false.
        /// </summary>
        private bool PasswordValid(string value, out InvalidStatus status, out PolicyCheck policyStatus)
        {
            status = 0;
            policyStatus = 0;

            if (!m_confirmPassword)
            {
                return true;
            }

            // An empty value is accepted only right after the delete button was used, because
            // setting Password resets m_cleared.
            if (m_cleared && value.Length == 0)
            {
                // password should be completly cleared
                return true;
            }

            if (value.Length < m_minLength)
            {
                status |= InvalidStatus.TooShort;
            }
            if (value.Any(c => CharDenied(c)))
            {
                status |= InvalidStatus.DeniedCharacter;
            }

            // more than one check possible
            if (m_confirmPassword && m_changed && value != m_textBoxPassword2.Text)
            {
                policyStatus |= PolicyCheck.Confirmation;
            }

            if (PolicyCheckEnabled)
            {
                if (value.Length < MinLength)
                {
                    policyStatus |= PolicyCheck.Length;
                    // The policy Length flag replaces the hard TooShort flag. Because MinLength is
                    // never below m_minLength, TooShort never survives while policy checks are
                    // enabled.
                    status &= ~InvalidStatus.TooShort;
                }

                // The comparison is exact and case-sensitive.
                if (value.Length > 0
                    && m_userName != null
                    && value == m_userName)
                {
                    policyStatus |= PolicyCheck.SameAsUser;
                }

                // Char.IsNumber also counts non-ASCII numeric characters.
                if (value.Length == 0 || !value.Any((c) => Char.IsNumber(c)))
                {
                    policyStatus |= PolicyCheck.Number;
                }

                if (value.Length == 0 || !value.Any((c) => Char.IsUpper(c)) || !value.Any((c) => Char.IsLower(c)))
                {
                    policyStatus |= PolicyCheck.MixedCase;
                }

                if (value.Length == 0 || !value.Any((c) => FilteredSpecialChars.Contains(c)))
                {
                    policyStatus |= PolicyCheck.SpecialChar;
                }

                //the last check should be the confirmation because here textBoxPassword2 could has content but the checks before has been failed
                // more than one check possible
                if (value.Length != 0 && ConfirmPassword && m_changed && value != m_textBoxPassword2.Text)
                {
                    policyStatus |= PolicyCheck.Confirmation;
                }
            }

            // default here is 0, meaning no policy flag is set.
            return status == 0
                && policyStatus == default;
        }

        /// <summary>
        /// Rules apply in order: the denied list, the CharsAllowed whitelist,
        /// XmlStringValueController.KeyPassed, then the encoding round trip. If the encoding name
        /// cannot be resolved, the exception is swallowed and the character passes that check.
        /// Example: with "us-ascii", 'ä' comes back as '?' and is denied.
        /// </summary>
        private bool CharDenied(char key)
        {
            if ((m_charsDenied.IndexOf(key) >= 0))
                return true;

            if (!string.IsNullOrEmpty(m_charsAllowed))
            {
                if (m_charsAllowed.IndexOf(key) < 0)
                    return true;
            }

            if (!XmlStringValueController.KeyPassed(key))
                return true;

            if (!string.IsNullOrEmpty(AllowedEncoding))
            {
                try
                {
                    Encoding encoding = Encoding.GetEncoding(AllowedEncoding);

                    string str = key.ToString();
                    byte[] bytes = encoding.GetBytes(str);
                    var text = encoding.GetString(bytes);
                    var testOk = string.Equals(str, text);

                    if (!testOk)
                        return true;
                }
                catch
                {

                }
            }

            return false;
        }

        /// <summary>
        /// Empties both boxes under m_onTextChangedLocked, so passwordChanged is not raised, and
        /// sets the strength bar to -1.
        /// </summary>
        public void Reset()
        {
            m_onTextChangedLocked = true;
            m_textBoxPassword1.Text = string.Empty;
            m_textBoxPassword2.Text = string.Empty;
            m_textBoxPassword1.UserInput = false;
            m_textBoxPassword2.UserInput = false;
            m_onTextChangedLocked = false;

            SetCue(CUE.Off);
            m_textBoxPassword2.BackColor = Color.White;
            m_textBoxPassword1.BackColor = Color.White;
            m_passwordStrength.Strength = -1;
        }

        /// <summary>
        /// Builds one line per problem with the first box's text. Returns empty whenever no
        /// non-excluded policy flag is set, even if InvalidStatus flags are set.
        /// </summary>
        public string GetErrorMessage(PolicyCheck exclude = default)
        {
            InvalidStatus invalidStatus = 0;
            PolicyCheck policyStatus = 0;

            StringBuilder sb = new StringBuilder();

            if (!PasswordValid(m_textBoxPassword1.Text, out invalidStatus, out policyStatus))
            {
                if ((policyStatus & ~exclude) == 0)
                    return string.Empty;

                sb.AppendLine(EntryNotValid);
            }

            // The equality comparisons mean each hard-error line is added only when that flag is
            // the only InvalidStatus flag set.
            if (invalidStatus == PasswordEdit.InvalidStatus.DeniedCharacter)
            {
                sb.AppendLine(InvlaidCharactersMessage());
            }
            if (invalidStatus == PasswordEdit.InvalidStatus.TooShort)
            {
                sb.AppendLine(InvalidTooShortMessage);
            }
            // Walks every PolicyCheck value in declared order and adds a line for each flag that
            // is set, not excluded, and has an entry in PolicyErrorStrings. The Length line gets
            // MinLength, and the SpecialChar line has denied non-alphanumeric characters removed.
            foreach (PasswordEdit.PolicyCheck check in Enum.GetValues(policyStatus.GetType()))
            {
                if (!exclude.HasFlag(check))
                {
                    string policyErrorString = string.Empty;
                    if (policyStatus.HasFlag(check) && PasswordEdit.PolicyErrorStrings.TryGetValue(check, out policyErrorString))
                    {
                        if (check == PasswordEdit.PolicyCheck.Length)
                        {
                            policyErrorString = String.Format(policyErrorString, MinLength);
                        }
                        if (check == PasswordEdit.PolicyCheck.SpecialChar)
                        {
                            foreach (char k in m_charsDenied)
                            {
                                if (!char.IsLetterOrDigit(k))
                                    policyErrorString = policyErrorString.Replace(k.ToString(), String.Empty);
                            }
                        }
                        sb.AppendLine(policyErrorString);
                    }
                }
            }

            return sb.ToString();
        }

        public string InvlaidCharactersMessage()
        {
            char[] invalidChars = null;
            // Collects candidates from the denied list and both boxes, keeps those CharDenied
            // rejects, and removes duplicates. Example: CharsDenied "<>" and the text "a<b" (if a
            // and b pass the other checks) produce "<, >".
            IEnumerable<char> chars = (m_charsDenied + m_textBoxPassword1.Text + m_textBoxPassword2.Text).Where((c) => CharDenied(c));
            if (chars.Count() > 0)
            {
                chars = chars.Distinct();
                invalidChars = chars.ToArray();
            }

            if (invalidChars != null && invalidChars.Length > 0)
            {
                StringBuilder builder = new StringBuilder();
                foreach (char c in invalidChars)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                    }
                    // A space is shown as ' ' so that it stays visible in the list.
                    if (c == ' ')
                    {
                        builder.Append("' '");
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
                return String.Format(InvalidCharacter, builder.ToString());
            }
            else
            {
                // Used when no offending character can be found.
                return PolicyInfo.InvalidCharsMessage;
            }

        }

        public string InvalidTooShortMessage
        {
            get { return String.Format(TooShortMessage, MinLength); }
        }

        /// <summary>
        /// Changes the mask character of both boxes and resets the cue from the stored password.
        /// The value 0 means unmasked, which makes the Password setter write the value into the
        /// boxes.
        /// </summary>
        public char PasswordChar
        {
            get { return m_textBoxPassword1.PasswordChar; }
            internal set
            {
                m_textBoxPassword1.PasswordChar = value;
                m_textBoxPassword2.PasswordChar = value;
                SetCue(string.IsNullOrEmpty(m_password) ? CUE.Off : CUE.HasPassword);
            }
        }

        #region IStatus

        /// <summary>
        /// The IStatus members report the first box's style, label, status and status area.
        /// </summary>
        public IxdalinStyle Style
        {
            get { return m_textBoxPassword1.Style; }
        }

        public string Label
        {
            get { return m_textBoxPassword1.Label; }
            set
            {
                m_textBoxPassword1.Label = value;
            }
        }

        public ControlStatus Status
        {
            get { return m_textBoxPassword1.Status; }
        }

        public bool HasStatusArea
        {
            get { return m_textBoxPassword1.HasStatusArea; }
        }

        #endregion

        /// <summary>
        /// Handles edits in either box. The first box reports invalid only when a hard error or a
        /// non-confirmation policy flag is present, because a confirmation mismatch is shown on the
        /// second box instead.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            if (!m_initRunning && !m_onTextChangedLocked)
            {
                m_changed = true;

                // strength, validate confirmation
                bool isConfimOk = m_textBoxPassword1.Text == m_textBoxPassword2.Text;

                InvalidStatus invalidStatus = 0;
                PolicyCheck policyStatus = 0;

                bool validated = PasswordValid(m_textBoxPassword1.Text, out invalidStatus, out policyStatus);

                if (passwordChanged != null)
                {
                    passwordChanged(this);
                }

                if (m_confirmPassword && !isConfimOk)
                {
                    TextBoxPassword2.SetDisplayStatus(ControlStatus.Error, PolicyErrorStrings[PolicyCheck.Confirmation]);
                }
                else
                {
                    TextBoxPassword2.SetDisplayStatus(ControlStatus.Default, string.Empty);
                }

                bool valid = validated;
                // Example: text "Abc12345!" in the first box and "Abc" in the second gives a lone
                // Confirmation flag. The first box stays Default and the second shows the
                // confirmation error.
                if (invalidStatus == 0 && (policyStatus == 0 || policyStatus == PolicyCheck.Confirmation))
                {
                    valid = true;
                }

                m_passwordStrength.Strength = m_passwordStrengthMeter.GetScore(m_textBoxPassword1.Text);

                int pstrength = 0;
                string info = "";
                Color color = Color.White;
                m_passwordStrengthMeter.CheckPasswordWithDetails(m_textBoxPassword1.Text, ref pstrength, ref info, ref color);

                if (!valid)
                {
                    SetDisplayStatus(ControlStatus.Error, EntryNotValid);
                }
                else
                {
                    SetDisplayStatus(ControlStatus.Default, string.Empty);
                }

                // tooltip
                // full length of password reached
                String errorText = string.Empty;
                bool maxLengthReached = false;
                // If either box has reached its MaxLength, the tooltip starts with TooLong and
                // stays for 50000 ms instead of 5000 ms.
                if (m_textBoxPassword1.Text.Length >= m_textBoxPassword1.MaxLength
                    || m_textBoxPassword2.Text.Length >= m_textBoxPassword2.MaxLength)
                {
                    errorText = string.Concat(TooLong, "\r\n");
                    maxLengthReached = true;
                }
                errorText += string.Format(tr("Score {0}: {1}\n{2}"), pstrength, info, GetErrorMessage());
                if (m_toolTip != null)
                {
                    // Edits in the first box always show the tooltip; edits in the second show it
                    // only when validation failed.
                    if (sender == m_textBoxPassword1)
                    {
                        m_toolTip.Show(errorText, this,
                            m_textBoxPassword1.Right + 2,
                            m_textBoxPassword1.Top,
                            5000 * (maxLengthReached ? 10 : 1));
                    }
                    else if (!validated)
                    {
                        m_toolTip.Show(errorText, this,
                            (sender as Control).Right + 2,
                            (sender as Control).Top,
                            5000 * (maxLengthReached ? 10 : 1));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the TooLong hint when another key is pressed in a full box; Backspace is excluded
        /// because it shortens the text.
        /// </summary>
        private void OnTextBoxPassword_KeyDown(object sender, KeyEventArgs e)
        {
            //if full length of password is reached and another key are hit display tooltip
            if (((System.Windows.Forms.TextBox)sender).Text.Length >= ((System.Windows.Forms.TextBox)sender).MaxLength
                && e.KeyCode != Keys.Back
                && m_toolTip != null)
            {
                m_toolTip.Show(TooLong, this,
                    (sender as Control).Right + 2,
                    (sender as Control).Top,
                    5000);
            }
        }

        /// <summary>
        /// Clears the user control's own Text (not the box text) when the entered box is editable,
        /// and hides the delete button while the user is typing.
        /// </summary>
        private void OnEnter(object sender, EventArgs e)
        {
            System.Windows.Forms.TextBox tb = sender as System.Windows.Forms.TextBox;
            if (!tb.ReadOnly && Text != "")
            {
                Text = "";
            }

            UpdateDeleteIcon(true);
        }

        #region IIxdalinControl

        /// <summary>
        /// The IIxdalinControl events are routed to the user control's own events.
        /// </summary>
        event EventHandler IIxdalinControl.GotFocus
        {
            add { GotFocus += value; }
            remove { GotFocus -= value; }
        }
        event EventHandler IIxdalinControl.LostFocus
        {
            add { LostFocus += value; }
            remove { LostFocus -= value; }
        }
        event MouseEventHandler IIxdalinControl.MouseDown
        {
            add { this.MouseDown += value; }
            remove { this.MouseDown -= value; }
        }
        event MouseEventHandler IIxdalinControl.MouseUp
        {
            add { this.MouseUp += value; }
            remove { this.MouseUp -= value; }
        }
        event MouseEventHandler IIxdalinControl.MouseMove
        {
            add { this.MouseMove += value; }
            remove { this.MouseMove -= value; }
        }
        event EventHandler IIxdalinControl.MouseLeave
        {
            add { this.MouseLeave += value; }
            remove { this.MouseLeave -= value; }
        }
        event EventHandler IIxdalinControl.MouseEnter
        {
            add { this.MouseEnter += value; }
            remove { this.MouseEnter -= value; }
        }
        event EventHandler IIxdalinControl.EnabledChanged
        {
            add { this.EnabledChanged += value; }
            remove { this.EnabledChanged -= value; }
        }
        #endregion

        #region IControl

        /// <summary>
        /// The IControl members map directly onto the user control's own members.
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
        bool IControl.Enabled { get { return this.Enabled; } set { this.Enabled = value; } }
        int IControl.Height { get { return this.Height; } set { this.Height = value; } }
        int IControl.Left { get { return this.Left; } set { this.Left = value; } }
        string IControl.Name { get { return this.Name; } set { this.Name = value; } }
        int IControl.Top { get { return this.Top; } set { this.Top = value; } }
        int IControl.Width { get { return this.Width; } set { this.Width = value; } }

        #endregion

        /// <summary>
        /// Sets the size of the control and all sub controls.
        /// </summary>
        /// <param name="size">The rem notation.</param>
        /// <param name="offset2">The second offset between textbox 1 and 2</param>
        public void SetSize(string size, int offset2 = -1)
        {
            // Applies the rem-based width to both boxes and the control, then matches the strength
            // bar to the first box.
            DynSizeTools.SetWidth(size, m_textBoxPassword1);
            DynSizeTools.SetWidth(size, m_textBoxPassword2);
            DynSizeTools.SetWidth(size, this);
            m_passwordStrength.Width = m_textBoxPassword1.Width;
        }

        /// <summary>
        /// Translates text in the "PasswordEdit" context; the static messages above are translated
        /// through this helper.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("PasswordEdit", text);
        }
    }
}
