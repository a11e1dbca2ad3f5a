/*
 * Wraps a filter combo box with a label and an optional toggle icon, and passes each text change
 * to textChangedEvent listeners with the current text and a scroll flag. Filter() raises the same
 * event on demand and turns a listener's SetFocus call into a no-op, while a typed change raises
 * it with no such guard. Typed edits, the combo box's own changed notification and a differing
 * item count mark the control as changed, and SaveFilteritems stores the combo box's items only
 * then. Layout keeps the button panel at the right edge and lets the combo box fill the width to
 * its left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Onvif;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class FilterControl : UserControl
    {

        /// <summary>
        /// scroll is true for typed changes; Filter passes the caller's value through.
        /// </summary>
        public delegate void TextChangedEvent(FilterControl sender, string text, bool scroll);
        public event TextChangedEvent textChangedEvent;
        /// <summary>
        /// Raised with no arguments when the toggle icon is clicked.
        /// </summary>
        public event Action toggleSelected;

        ReflectionAutocomplete m_reflectionAutocomplete;
       
        private ToolTip m_toolTipOnlySelected = null;
        private bool m_changed;
        /// <summary>
        /// The item count differs from m_initItems when items were added or removed since
        /// FilterItemPath was last set, which counts as a change even if nothing was typed.
        /// </summary>
        private bool Changed => m_changed || (m_comboBoxFilter != null && m_comboBoxFilter.Items != null && m_comboBoxFilter.Items.Count != m_initItems);
        /// <summary>
        /// Baseline item count, captured in the FilterItemPath setter.
        /// </summary>
        private int m_initItems = 0;
        private bool m_ignoreFocusTry = false;
        /// <summary>
        /// Also records whether the 10 pixels of extra height are currently applied.
        /// </summary>
        private bool m_drawBorders = false;

        public static string tr(string text) => Translator.Translate("FilterControl", text);

        PropertySolver.PropertyItem[] m_lastProperties;
        public PropertySolver.PropertyItem[] LastProperties { get => m_lastProperties; set => m_lastProperties = value;}

        public bool IsFocused => m_comboBoxFilter.Focused;

        public bool DrawBorders
        {
            set
            {
                // Height changes only when the value actually switches, so setting true twice
                // grows the control by 10 once, not by 20.
                if (value && !m_drawBorders)
                {
                    this.Height += 10;
                }
                else if (!value && m_drawBorders)
                {
                    this.Height -= 10;
                }
                m_drawBorders = value;
                // Repaint so OnPaintBackground adds or drops the border lines.
                this.Invalidate();
            }
        }

        public string FilterItemPath { get => m_comboBoxFilter.FilterItemPath; set
            {
                m_comboBoxFilter.FilterItemPath = value;
                // Taken after the path is assigned, so the items the combo box holds for the new
                // path become the baseline and do not count as a change.
                m_initItems = m_comboBoxFilter.Items.Count;
            } }

        private DateTime m_scanAt = DateTime.MinValue;

        public bool ShowToggleSelected
        {
            set
            {
                m_toggleSelecteted.Visible = value;
                // The tooltip is created once, on the first set, whether the icon is being shown
                // or hidden.
                if (m_toolTipOnlySelected == null)
                {
                    m_toolTipOnlySelected = new ToolTip();
                    m_toolTipOnlySelected.SetToolTip(m_toggleSelecteted, tr("Show selected only/all"));
                }
            }
        }
        public string Value => m_comboBoxFilter.Text;

        public FilterControl(bool bookmarksEnabled = true, bool toggleSelected = false)
        {
            InitializeComponent();
            m_toggleSelecteted.Image = IconManager.GetImage("Property_16x16");
            ShowToggleSelected = toggleSelected;
            m_comboBoxFilter.BookmarksEnabled = bookmarksEnabled;
            m_panelButtons.PerformLayout();
            PerformLayout();
            // The panel sits at the right edge with a 1-pixel gap, and the combo box runs from x=0
            // up to the panel; with Width 320 and a panel 90 wide, the panel's Left is 229 and the
            // box is 229 wide.
            m_panelButtons.Left = Width - m_panelButtons.Width - 1;
            m_comboBoxFilter.Width = m_panelButtons.Left;
            Height = WinUtil.REM_3_0;
            // Re-runs the same placement on every later resize so the panel stays right-aligned.
            SizeChanged += (s, a) =>
            {
                m_panelButtons.Left = Width - m_panelButtons.Width - 1;
                m_comboBoxFilter.Width = m_panelButtons.Left;
            };

        }

        public void SetReflectionAutocompleteParent(Control parent)
        {
            // No-op while reflection autocomplete is disabled.
            if (m_reflectionAutocomplete != null)
            {
                m_reflectionAutocomplete.SetParent(parent);
            }
        }

        public bool ReflectionAutocompleteEnabled
        {
            get => m_reflectionAutocomplete != null;
            set
            {
                if (value)
                {
                    // Enabling twice keeps the existing instance.
                    if (m_reflectionAutocomplete == null)
                    {
                        m_reflectionAutocomplete = new ReflectionAutocomplete(m_comboBoxFilter);
                    }

                }
                else
                {
                    if (m_reflectionAutocomplete != null)
                    {
                        // Disabling disposes the instance; a later enable builds a fresh one.
                        m_reflectionAutocomplete.Dispose();
                        m_reflectionAutocomplete = null;
                    }
                }
            }
        }

        /// <summary>
        /// Set first thing in Dispose so focus and caret calls after disposal are ignored.
        /// </summary>
        bool m_disposed = false;

        public void SetActiveAtLastPos()
        {
            if (!m_disposed)
            {
                if (m_comboBoxFilter != null)
                {
                    // Re-sets the current text with the caret index equal to its length, which
                    // puts the caret at the end.
                    m_comboBoxFilter.SetText(m_comboBoxFilter.Text, m_comboBoxFilter.Text.Length);
                }
            }
        }
        /// <summary>
        /// A call made while Filter() runs is swallowed and only clears the flag, so running a filter
        /// does not pull focus back into the box.
        /// </summary>
        public void SetFocus()
        {
            if (m_ignoreFocusTry)
            {
                m_ignoreFocusTry = false;
                return;
            }
            if (!m_disposed)
            {
                if (m_comboBoxFilter != null)
                {
                    m_comboBoxFilter.Focus();
                    var text = m_comboBoxFilter.Text;
                    // The remembered position is used only while it still fits the text; once the
                    // text is shorter than that position, the caret goes to the end instead.
                    if (m_comboBoxFilter.LastSelectionStart >= 0 && text.Length >= m_comboBoxFilter.LastSelectionStart)
                    {
                        m_comboBoxFilter.Select(m_comboBoxFilter.LastSelectionStart, 0);
                    }
                    else
                    {
                        m_comboBoxFilter.Select(text.Length, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the event with the current text and arms m_ignoreFocusTry so a SetFocus call
        /// made by the listener is skipped. The flag ends with the call: a listener that does not
        /// call SetFocus (empty tree, no scroll) must not swallow the one of the next typed key.
        /// </summary>
        public void Filter(bool scroll = true)
        {
            m_ignoreFocusTry = true;
            textChangedEvent?.Invoke(this, m_comboBoxFilter.Text, scroll);
            m_ignoreFocusTry = false;
    
        }

        public void SaveFilteritems()
        {
            // Skips the save when nothing was typed, no changed notification came and the item
            // count still matches the baseline.
            if(!Changed)
            {
                return;
            }
            m_comboBoxFilter.SaveFilteritems();
        }

        private void OnToggleSelectetedClick(object sender, EventArgs e)
        {
            toggleSelected?.Invoke();
        }

        private void m_comboBoxFilter_TextChanged(object sender, EventArgs e)
        {
            // Unlike Filter, m_ignoreFocusTry is not set here, so a listener's SetFocus call on a
            // typed change does take effect.
            textChangedEvent?.Invoke(this, m_comboBoxFilter.Text, true);
            // A call with a null sender raises the event without marking the control as changed.
            if (sender != null)
            {
                m_changed = true;
            }
        }

        /// <summary>
        /// Marking the wheel event handled stops the combo box's default wheel handling, so
        /// scrolling over it does not step through its items.
        /// </summary>
        private void onMouseWheel(object sender, MouseEventArgs args)
        {
            (args as HandledMouseEventArgs).Handled = true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (m_drawBorders)
            {
                using (Pen pen = new Pen(Color.FromArgb(255, 179, 199, 225)))
                {
                    // Width-1 and Height-1 put the lines on the last visible pixel column and row;
                    // only the bottom and right edges get a border.
                    int w = Width - 1;
                    int h = Height - 1;
                    e.Graphics.DrawLine(pen, 0, h, w, h);
                    e.Graphics.DrawLine(pen, w, 0, w, h); // Vertical right

                }
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel m_panelButtons;
        private System.Windows.Forms.Label m_labelFilter;
        private FilterCombobox m_comboBoxFilter;
        private System.Windows.Forms.PictureBox m_toggleSelecteted;

        protected override void Dispose(bool disposing)
        {
            // Flag set before children are disposed, so later SetFocus or SetActiveAtLastPos calls
            // do nothing.
            m_disposed = true;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the label, combo box, toggle icon and right-to-left button panel, and wires the
        /// text, wheel, changed and click handlers; the panel padding of 10 set here is reset to 0
        /// a few lines later.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterControl));

            this.m_labelFilter = new System.Windows.Forms.Label();
            this.m_comboBoxFilter = new Britetec.VidosLite.ConfigManager.DBControls.FilterCombobox();
            this.m_toggleSelecteted = new System.Windows.Forms.PictureBox();
            this.m_panelButtons = new System.Windows.Forms.FlowLayoutPanel();
            
            ((System.ComponentModel.ISupportInitialize)(m_toggleSelecteted)).BeginInit();
            SuspendLayout();

            m_panelButtons.SuspendLayout();


            // 
            // FilterControl
            // 
            this.Name = "FilterControl";
            this.Size = new System.Drawing.Size(320, 26);
            this.BackColor = IxdalinColors.IxdalinWhite;
            // 
            // m_labelFilter
            // 
            this.m_labelFilter.AutoSize = true;
            this.m_labelFilter.Location = new System.Drawing.Point(0, 0);

            this.m_labelFilter.Name = "m_labelFilter";
            this.m_labelFilter.Size = new System.Drawing.Size(29, 13);
            this.m_labelFilter.Padding = new Padding(3, 6, 10, 0);
            this.m_labelFilter.TabIndex = 0;
            this.m_labelFilter.Text = "Filter";
            this.m_labelFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            // 
            // m_comboBoxFilter
            // 
            this.m_comboBoxFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.m_comboBoxFilter.FormattingEnabled = true;
            this.m_comboBoxFilter.Location = new System.Drawing.Point(0, 0);
            this.m_comboBoxFilter.MaxLength = 1024;
            this.m_comboBoxFilter.Name = "m_comboBoxFilter";
            this.m_comboBoxFilter.TabIndex = 2;
            this.m_comboBoxFilter.TextChanged += new System.EventHandler(this.m_comboBoxFilter_TextChanged);
            this.m_comboBoxFilter.MouseWheel += new MouseEventHandler(onMouseWheel);

            this.m_comboBoxFilter.changed += m_comboBoxFilter_changed;

            // 
            // m_panelButtons
            // 
            this.m_panelButtons.FlowDirection = FlowDirection.RightToLeft;
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);

            this.m_panelButtons.Size = new System.Drawing.Size(90, 25);
            this.m_panelButtons.MinimumSize = new System.Drawing.Size(0, 25);
            this.m_panelButtons.MaximumSize = new System.Drawing.Size(90, 25);
            this.m_panelButtons.Margin = this.m_panelButtons.Padding = new Padding(0);
            this.m_panelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_panelButtons.AutoSize = true;
            this.m_panelButtons.Anchor = AnchorStyles.Right;

            // 
            // m_toggleSelecteted
            // 
            this.m_toggleSelecteted.Anchor = AnchorStyles.Top| AnchorStyles.Right;
            this.m_toggleSelecteted.Cursor = HdpiCursor.SystemHandCursor;
            this.m_toggleSelecteted.Name = "m_toggleSelecteted";
            this.m_toggleSelecteted.Size = new System.Drawing.Size(16, 16);
            this.m_toggleSelecteted.TabIndex = 3;
            this.m_toggleSelecteted.TabStop = false;
            this.m_toggleSelecteted.Visible = false;
            this.m_toggleSelecteted.Click += new EventHandler(OnToggleSelectetedClick);
            this.m_panelButtons.Controls.Add(this.m_toggleSelecteted);

            this.Controls.Add(this.m_comboBoxFilter);
            this.Controls.Add(this.m_labelFilter);
            this.Controls.Add(this.m_panelButtons);
            
            ((System.ComponentModel.ISupportInitialize)(m_toggleSelecteted)).EndInit();
            ResumeLayout(false);

            m_panelButtons.ResumeLayout(true);
            PerformLayout();
        }
        #endregion


        #region Controls


        public void SetWarningMessage(ControlStatus status, string message)
        {
            // The combo box shows the status and message, and Invalidate makes it repaint with
            // them.
            m_comboBoxFilter.SetDisplayStatus(status, message);
            m_comboBoxFilter.Invalidate();
        }



        #endregion

        /// <summary>
        /// Handles the combo box's own changed notification by marking the control changed, so
        /// SaveFilteritems will save.
        /// </summary>
        private void m_comboBoxFilter_changed()
        {
            m_changed = true;
        }
    }
}
