/*
 * A tool strip of text buttons keyed by string ID, where at most one button is checked at a time
 * and that ID is exposed as SelectedID. Buttons live both in Items, with a separator before every
 * button but the first, and in m_buttons, which every selection method iterates. CheckButton
 * changes the selection quietly, while a user click goes through toolStripButton_Click, which also
 * raises buttonChecked. Both set m_buttonEventsLocked while they rewrite the other buttons'
 * Checked states, and toolStripButton_Click returns early while it is set. SetVisibleButtons drops
 * buttons missing from a new list and, if the checked one was dropped, clicks a neighbour in its
 * place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using ToolStripButton = Britetec.VidosLite.ConfigManager.Design.ToolStripButton;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynToolStrip : ToolStrip, IDynToolStrip
    {
        public string SelectedID
        {
            get { return m_selectedID; }
        }

        internal int ButtonsCount
        {
            get { return m_buttons.Count; }
        }

        /// <summary>
        /// Keyed by button Name, which is the ID. SetVisibleButtons takes this dictionary's
        /// enumeration order as the left-to-right button order when it picks neighbours.
        /// </summary>
        private Dictionary<string, ToolStripButton> m_buttons = new Dictionary<string, ToolStripButton>();

        /// <summary>
        /// An empty string means nothing is selected.
        /// </summary>
        private string m_selectedID = "";
        private bool m_buttonEventsLocked = false;

        /// <summary>
        /// Used only to draw the overflow button's glyph.
        /// </summary>
        private Font IconFont = IxdalinStyle.GetIconFont();
        public event ButtonCheckedEvent buttonChecked;

        public DynToolStrip()
        {
            this.GripStyle = ToolStripGripStyle.Hidden;
            this.Cursor = HdpiCursor.SystemHandCursor;
            // The height is pinned to REM_3_0 by this line, by the equal minimum and maximum
            // heights and by FixedHeight. Each button copies this height when it is created.
            this.Height = WinUtil.REM_3_0;
            this.MaximumSize = new Size(Int32.MaxValue, this.Height);
            this.MinimumSize = new Size(0, this.Height);
            this.Font = IxdalinStyle.GetFontInfo(FontStyle.Regular, IxdalinStyle.Size.Standard).Font;
            this.RenderMode = ToolStripRenderMode.Professional;
            this.Renderer = new BlueBarRenderer(true);
            this.OverflowButton.BackColor = Color.Blue;
            this.OverflowButton.Paint += OverflowButton_Paint;
            this.OverflowButton.AutoSize = false;
            // The left margin widens the overflow area to REM_3_0 in total. For example, with
            // REM_3_0 at 36 and a 16-wide button, the margin is 20.
            this.OverflowButton.Margin = new Padding(WinUtil.REM_3_0 - this.OverflowButton.Width, 0, 0, 0);
            this.SetStyle(ControlStyles.FixedHeight, true);
            this.SetStyle(ControlStyles.FixedWidth, true);
        }

        private void OverflowButton_Paint(object sender, PaintEventArgs e)
        {
            // Needs Renderer to still be the BlueBarRenderer set in the constructor.
            e.Graphics.Clear((Renderer as BlueBarRenderer).Background[0]);

            using (SolidBrush sb = new SolidBrush(BlueBarRenderer.Text[3]))
            {
                // IconPos places the glyph inside the button's full rectangle.
                e.Graphics.DrawString("\uE147", this.IconFont, sb, IxdalinStyle.IconPos(new Rectangle(Point.Empty, OverflowButton.Size), e.Graphics, "\uE147", this.IconFont));
            }
        }

        /// <summary>
        /// Numbers separators so their names are unique. Clear resets it to zero.
        /// </summary>
        private int separatorID;

        /// <summary>
        /// Adds buttons to the DynToolStrip Control
        /// </summary>
        /// <param name="values">Consisting of: Key = string key, value = display string</param>
        public void AddButtons(Dictionary<string, string> values)
        {
            // The selection is reset even when the method then returns early on empty input.
            this.m_selectedID = "";
            if (values.Count == 0)
            { return; }

            string firstSel = "";

            foreach (KeyValuePair<string, string> entry in values)
            {
                AddButton(entry.Key, entry.Value);

                // The first key in enumeration order becomes the initial selection.
                if (firstSel.Length == 0)
                { firstSel = entry.Key; }
            }

            TriggerHighlight();

            // CheckButton runs after every button exists, so the first one is checked without
            // raising buttonChecked.
            this.CheckButton(firstSel);
            this.PerformLayout();
        }

        /// <summary>
        /// Adds buttons to the DynToolStrip Control
        /// </summary>
        /// <param name="values">Consisting of: Key = string key, value = display string</param>
        public void AddButtons(IEnumerable<string> values)
        {
            this.m_selectedID = "";
            // Count() enumerates the sequence once before the loop walks it again.
            if (values == null || values.Count() == 0)
            {
                return;
            }

            string firstSel = "";

            foreach (string line in values)
            {
                if (!String.IsNullOrEmpty(line))
                {
                    // Each entry has the form "id|text". For example, "a|Alpha" yields ID a with
                    // text Alpha. "a|b|c" splits into three parts and is skipped, as is any entry
                    // with no pipe.
                    string[] arr = line.Split("|".ToCharArray());
                    if (arr != null && arr.Length == 2)
                    {
                        AddButton(arr[0], arr[1]);

                        if (firstSel.Length == 0)
                        { firstSel = arr[0]; }
                    }
                }
            }

            this.TriggerHighlight();

            this.CheckButton(firstSel);
        }

        private void AddButton(string id, string text)
        {
            ToolStripButton button = new ToolStripButton();
            button.CheckOnClick = true;
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.ImageTransparentColor = System.Drawing.Color.Magenta;

            button.Name = id;

            button.Font = this.Font;

            button.ForeColor = IxdalinColors2.IxdalinDarkBlue;

            button.AutoSize = false;
            button.Height = this.Height;
            // The width is the text width plus padding on both sides. For example, with padding 10
            // and text 60 wide, the width is 10*2+60 = 80.
            button.Width = BlueBarRenderer.PaddingLeftRight * 2 + TextRenderer.MeasureText(text, this.Font).Width;

            button.Text = text;

            button.Click += this.toolStripButton_Click;

            // A separator goes before every item except the first. Its name has the form
            // "separator0", "separator1" and so on, which Clear matches on.
            if (this.Items.Count > 0)
            {
                ToolStripSeparator sep = new ToolStripSeparator()
                {
                    AutoSize = false,
                    Name = "separator" + (this.separatorID++)
                };
                sep.Size = new Size(2, this.Height);
                this.Items.Add(sep);
            }

            this.Items.Add(button);
            // A duplicate ID makes Add throw. By then, the button and its separator are already in
            // Items.
            m_buttons.Add(button.Name, button);

            this.Invalidate();
        }

        internal void SetVisibleButtons(IEnumerable<string> visible)
        {
            if (this.InvokeRequired)
            {
                // Reposts the call to the UI thread and returns at once, so the work finishes
                // after this call has returned.
                this.BeginInvoke(new System.Action<IEnumerable<string>>(this.SetVisibleButtons), visible);
                return;
            }
            this.SuspendLayout();

            Dictionary<string, string> newValues = new Dictionary<string, string>();
            foreach (string line in visible)
            {
                if (!String.IsNullOrEmpty(line))
                {
                    string[] arr = line.Split("|".ToCharArray());
                    if (arr != null && arr.Length == 2)
                    {
                        // The list uses the same "id|text" format as AddButtons. A repeated ID
                        // makes Add throw.
                        newValues.Add(arr[0], arr[1]);
                    }
                }
            }

            ToolStripItem toSelectFirst = null;
            ToolStripItem toSelectSecond = null;

            bool triggerClickEvent = false;
            List<string> toDelete = new List<string>();

            // m_buttons is not changed inside this loop, so ElementAt indices stay stable. Only
            // the button is removed from Items, and its separator stays.
            for (int i = 0; i < m_buttons.Count; i++)
            {
                var kvP = m_buttons.ElementAt(i);
                if (!newValues.ContainsKey(kvP.Key))
                {
                    if (kvP.Value.Checked)
                    {
                        triggerClickEvent = true;
                    }

                    kvP.Value.Click -= this.toolStripButton_Click;
                    this.Items.Remove(kvP.Value);

                    toDelete.Add(kvP.Key);

                    // The first candidate is the button just left of the first hidden one.
                    if (i > 0 && toSelectFirst == null)
                    {
                        toSelectFirst = m_buttons.ElementAt(i - 1).Value;
                    }

                    if (i < m_buttons.Count - 1)
                    {
                        // The right-hand candidate moves on while it is itself being hidden. For
                        // example, with A,B,C,D where B and C are hidden and B is checked: at B,
                        // first=A and second=C. At C, second==C, so second becomes D, and D takes
                        // over.
                        if (toSelectSecond == null || toSelectSecond == kvP.Value)
                        {
                            toSelectSecond = m_buttons.ElementAt(i + 1).Value;
                        }
                    }
                }
            }

            // A candidate that is itself being hidden cannot take over the selection.
            if (toSelectSecond != null && toDelete.Contains(toSelectSecond.Name))
            {
                toSelectSecond = null;
            }
            if (toSelectFirst != null && toDelete.Contains(toSelectFirst.Name))
            {
                toSelectFirst = null;
            }

            toDelete.ForEach(x => m_buttons.Remove(x));

            // This runs only if the checked button was hidden. Calling the click handler directly
            // raises buttonChecked. With no candidate, m_selectedID keeps the removed ID.
            if (triggerClickEvent)
            {
                //Select another here!
                if (toSelectSecond != null)
                {
                    this.toolStripButton_Click(toSelectSecond, new EventArgs());
                }
                else if (toSelectFirst != null)
                {
                    this.toolStripButton_Click(toSelectFirst, new EventArgs());
                }
            }
            this.ResumeLayout();
            this.Invalidate();
        }

        public void Clear()
        {
            // Unsubscribes each button first, so a removed button no longer reaches
            // toolStripButton_Click.
            foreach (var item in m_buttons)
            {
                item.Value.Click -= this.toolStripButton_Click;
                this.Items.Remove(item.Value);
            }

            var itemsToRemove = new List<ToolStripItem>();

            // Separators are collected first and then removed, because Items cannot be modified
            // while it is being enumerated. Any item whose name contains "separator" is removed.
            foreach (ToolStripItem item in this.Items)
            {
                if (item.Name.Contains("separator"))
                {
                    itemsToRemove.Add(item);
                }
            }

            foreach (ToolStripItem separator in itemsToRemove)
            {
                this.Items.Remove(separator);
            }

            this.m_buttons.Clear();
            this.m_selectedID = "";
            this.separatorID = 0;
            // Refresh repaints at once, not on the next paint cycle.
            this.Refresh();
        }

        public void CheckButton(string id)
        {
            if (String.IsNullOrEmpty(id))
            { return; }

            ToolStripButton button = null;

            // An unknown ID that contains '|' is treated as a list of fallbacks tried in order.
            // The loop stops at the first one that becomes selected. For example, with "x|b" where
            // only b exists, x does nothing and b gets checked.
            if (!this.m_buttons.TryGetValue(id, out button))
            {
                if (id.Contains("|"))
                {
                    var ids = id.Split("|".ToCharArray());
                    foreach (string iD in ids)
                    {
                        this.CheckButton(iD);
                        if (this.SelectedID == iD)
                        { break; }
                    }
                }
                return;
            }

            if (!this.m_buttons.TryGetValue(id, out button))
            { return; }

            // The lock makes toolStripButton_Click return early if it is entered while states are
            // being rewritten.
            m_buttonEventsLocked = true;

            foreach (var entry in this.m_buttons)
            {
                // Only buttons whose state differs from the target are toggled. The requested
                // button ends up checked and all others unchecked. No buttonChecked event is
                // raised.
                if ((entry.Value == button) != entry.Value.Checked)
                {
                    entry.Value.Checked = !entry.Value.Checked;
                    entry.Value.Invalidate();
                }
            }
            m_buttonEventsLocked = false;
            this.m_selectedID = id;
            this.Invalidate();
        }

        public bool GroupExists(string groupID)
        {
            if (this.m_buttons.ContainsKey(groupID))
            { return true; }

            return false;
        }

        private void toolStripButton_Click(object sender, EventArgs e)
        {
            // Returns at once while a selection update is in progress.
            if (m_buttonEventsLocked)
            {
                return;
            }

            ToolStripButton button = (ToolStripButton)sender;
            if (button == null)
            { return; }

            m_buttonEventsLocked = true;

            // Unchecks every other checked button to keep the selection exclusive.
            foreach (var entry in m_buttons)
            {
                if (entry.Value != button && entry.Value.Checked)
                {
                    entry.Value.Checked = false;
                    entry.Value.Invalidate();
                }
            }
            m_buttonEventsLocked = false;

            this.m_selectedID = button.Name;
            // Forces the clicked button to be checked, whatever its state was on entry.
            button.Checked = true;

            // Passes the button ID to handlers, both for user clicks and for the fallback
            // selection in SetVisibleButtons.
            buttonChecked?.Invoke(button.Name);
            this.Invalidate();
        }

        /// <summary>
        /// Repaints every button without changing any state.
        /// </summary>
        public void TriggerHighlight()
        {
            foreach (var entry in this.m_buttons)
            {
                entry.Value.Invalidate();
            }
        }

        /// <summary>
        /// Each IControl member is implemented explicitly and forwards to the matching member of
        /// the Control.
        /// </summary>
        event System.EventHandler Controls.Forms.Interfaces.IControl.TextChanged
        {
            add
            {
                TextChanged += value;
            }
            remove
            {
                TextChanged -= value;
            }
        }

        event System.EventHandler Controls.Forms.Interfaces.IControl.Click
        {
            add
            {
                Click += value;
            }
            remove
            {
                Click -= value;
            }
        }

        bool Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Enabled
        {
            get
            {
                return Enabled;
            }
            set
            {
                Enabled = value;
            }
        }

        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }

        string Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Name
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }
    }
}
