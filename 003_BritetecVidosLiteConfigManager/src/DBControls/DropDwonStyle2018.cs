/*
 * Three helpers for a styled filter combo box. NativeEditCombo subclasses the combo's edit field,
 * sizes it so it stops at the first right-hand icon, and pads its text area with EM_SETRECT.
 * NativeCombo subclasses the drop-down list window, tracks the mouse position and raises mouseDown
 * on a left click. FilterCombobox keeps a filter history and bookmarks loaded from the app config
 * under FilterItemPath. Leaving the field or pressing Return pushes the text to the front of the
 * history and raises changed. The right icons switch between history, clear and bookmark actions.
 * History entries whose delete button is hit are blanked and then removed when the list closes,
 * and SaveFilteritems writes the history back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Width and Height are stored here and applied by UpdateSize and UpdateTextRect. Update is the
    /// usual entry point and applies both in order.
    /// </summary>
    public class NativeEditCombo : NativeWindow         //WndProc tritt im Editfeld auf, nicht im DropDownFeld
    {                 //http://stackoverflow.com/questions/28136883/tooltip-winforms-combobox
        /// <summary>
        /// Win32 edit-control message that sets the formatting rectangle the text is drawn in.
        /// </summary>
        protected const int EM_SETRECT = 0xb3;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT lParam);
                                 
        public int Width;
        public int Height;

        public Design.IxdalinStyle2018.DroDownListStyle Style;

        /// <summary>
        /// Keeps the edit window's current position and only resizes it. The width is the left edge
        /// of right icon 0, so the text never runs under the icons, and the height is the stored
        /// Height. For example, if the icon's left edge is 180, the edit window becomes 180 wide.
        /// Nothing happens before a style is set or a handle exists.
        /// </summary>
        public void UpdateSize()
        {
            if (Style == null || Handle == IntPtr.Zero)
                return;

            Design.IxdalinStyle2018.DropDownList.RECT r;
            Design.IxdalinStyle2018.DropDownList.GetWindowRect(Handle, out r);
            int w = Style.GetIconRightRect(0).Left;
            Design.IxdalinStyle2018.DropDownList.SetWindowPos(Handle, IntPtr.Zero, r.left, r.top, w, Height, 0x206u);    //SWP_NOOWNERZORDER | SWP_NOZORDER | SWP_NOMOVE
        }
        public void UpdateTextRect()
        {
            if (Style == null || Handle == IntPtr.Zero)
                return;

            var paddingTop = Style.PaddingContent.Top;     //2019_12_13 textansicht anpadden
            var paddingLeft = Style.PaddingContent.Left;
            var paddingRight = Style.PaddingContent.Right;
            // Left and top padding move the text inward, and the right edge is Width minus the
            // right padding. For example, Width 200 with right padding 4 gives a right edge of
            // 196. The bottom is the full Height.
            var textRect = new RECT(paddingLeft, paddingTop, Width - paddingRight, Height);    //so long the text is too large

            SendMessage(Handle, EM_SETRECT, 0, ref textRect);
        }

        /// <summary>
        /// -1 and null mean "keep the current value". Size is always reapplied before the text
        /// rectangle, which depends on the same Width and Height.
        /// </summary>
        public void Update(int width = -1, int height = -1, Design.IxdalinStyle2018.DroDownListStyle style = null)
        {
            if (style != null)
                Style = style;
            if (width != -1)
                Width = width;
            if (height != -1)
                Height = height;
            UpdateSize();
            UpdateTextRect();
        }

        /// <summary>
        /// Exposes the protected WndProc so an owner can pass messages to this edit window.
        /// </summary>
        public void CallWndProc(ref Message m)          //zugriff auf proteced WndProc                                                      !== "CallWindowProc"
        {
            WndProc(ref m);
        }

    }


    public class NativeCombo : NativeWindow             //WndProc tritt im DropDownFeld auf
    {
        [DllImport("user32.dll")]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 message, bool wParam, Int32 lParam);

        /// <summary>
        /// Last known client position of the mouse in the list, updated on mouse move and on left
        /// button down.
        /// </summary>
        public Point MausePoint = new Point(0, 0);

        public event Action<Point> mouseDown;


        /// <summary>
        /// Unpacks a mouse lParam: the low 16 bits are x and the next 16 are y, each read as signed
        /// short so negative coordinates keep their sign. Example: 0x0020FFF6 gives x = -10 and y =
        /// 32. On 64-bit only the lower 32 bits are used.
        /// </summary>
        public static Point GetMouse(IntPtr ptr)    //http://www.codeproject.com/Articles/36489/Maximizable-Dropdown-Combobox-in-Windows-Forms-DEP
        {
            uint v = (IntPtr.Size == 8) ? (uint)ptr.ToInt64() : (uint)ptr.ToInt32();
            int x = unchecked((short)v);
            int y = unchecked((short)(v >> 16));
            return new Point(x, y);
        }


        /// <summary>
        /// Every message still reaches base.WndProc, so the list's normal behaviour is unchanged.
        /// Only the position is captured, and mouseDown is raised.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x200)             //WM_MOUSEMOVE
                MausePoint = GetMouse(m.LParam);
            if (m.Msg == 0x201)             //WM_LBUTTONDOWN
            {
                MausePoint = GetMouse(m.LParam);
                mouseDown?.Invoke(MausePoint);
            }
            base.WndProc(ref m);
        }

        public NativeCombo(IntPtr hwnd)
        {
            // Attaches to an existing window handle, so its messages pass through this WndProc.
            AssignHandle(hwnd);
        }
    }


    public class FilterCombobox : Design.IxdalinStyle2018.DropDownList
    {
        #region CONSTANTS
        /// <summary>
        /// Limits how many history and bookmark entries are kept, and how long each stored
        /// HTML-encoded value may be.
        /// </summary>
        public const int MAX_BOOKMARKS_COUNT = 10;
        public const int MAX_BOOKMARK_LENGTH = 1024;

        /// <summary>
        /// Slot indexes of the right-hand icons passed to SetRightIcon and OnRightIconClick.
        /// </summary>
        private const int Warning = 2;
        private const int Close_Open = 1;
        private const int BookMark = 0;
        #endregion CONSTANTS

        #region MEMBER
        /// <summary>
        /// Caret position saved on user edits, read back by the filter after a change.
        /// </summary>
        private int m_lastSelectionStart = 0;
        /// <summary>
        /// Number of upcoming TextChanged calls that should not overwrite m_lastSelectionStart.
        /// Each such call uses up one.
        /// </summary>
        private int m_lastSelectionLock = 0;
        private bool m_bookmarksEnabled = false;

        /// <summary>
        /// List last copied into Items. SetItems uses it together with a content check to skip
        /// rebuilding.
        /// </summary>
        private IList m_currentList = null;

        /// <summary>
        /// Bookmark texts and filter history, loaded from config keys under FilterItemPath and kept
        /// as strings.
        /// </summary>
        private List<object> m_bookmarksItems = new List<object>();
        private List<object> m_filterItems = new List<object>();

        private string m_filterItemPath = string.Empty;


        /// <summary>
        /// When true, Return is left to the base handling and does not commit the filter.
        /// </summary>
        internal bool ignoreEnter = false;
        #endregion MEMBER


        #region PROPERTIES

        public event Action changed;
        public event Action clearClicked;

        public int LastSelectionStart
        {
            get { return m_lastSelectionStart; }
            set { m_lastSelectionStart = value; }
        }

        public int LastSelectionLock
        {
            set { m_lastSelectionLock = value; }
        }

        public bool BookmarksEnabled
        {
            set
            {
                m_bookmarksEnabled = value;
                UpdateBokmarIcon();
            }
        }

        /// <summary>
        /// An empty path clears both lists but leaves the drop-down Items as they are. Otherwise it
        /// reloads FilterItem1..10 and BookmarkItem1..10 from the config and shows the history in
        /// the drop-down.
        /// </summary>
        public string FilterItemPath
        {
            get { return m_filterItemPath; }
            set
            {
                m_filterItemPath = value;

                if (string.IsNullOrEmpty(value))
                {
                    m_filterItems.Clear();
                    m_bookmarksItems.Clear();
                    return;
                }

                ReadItems(m_filterItems, m_filterItemPath + "/Filter/FilterItem");
                ReadItems(m_bookmarksItems, m_filterItemPath + "/Filter/BookmarkItem");

                SetItems(m_filterItems);
            }
        }

        /// <summary>
        /// Maps an item index to the rectangle of its delete button in the open list. A key marks
        /// that item as deletable for ProcessCmdKey, and the rectangles are used for hit tests in
        /// onListMouseDown.
        /// </summary>
        public Dictionary<int, Rectangle> DeleteButtons = new Dictionary<int, Rectangle>();


        #endregion PROPERTIES

        public FilterCombobox()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
            // Runs the text-changed logic once so the right icons and caret state are set before
            // any text is typed.
            OnTextChanged(new EventArgs());
            CueText = tr("Filter");
        }

        /// <summary>
        /// Passes the status to the inner text box and shows a matching icon in the warning slot.
        /// States other than Warning and Error clear that icon.
        /// </summary>
        public override void SetDisplayStatus(Design.IxdalinStyle2018.ControlStatus state, string message)
        {
            m_textBox?.SetDisplayStatus(state, message);
            m_textBox.Invalidate();
            Status = state;
            StatusMessage = message;
            switch (state)
            {
                case Design.IxdalinStyle2018.ControlStatus.Warning: SetRightIcon(Warning, "\uEB0C", message); break;
                case Design.IxdalinStyle2018.ControlStatus.Error: SetRightIcon(Warning, "\uEB08", message); break;
                default: SetRightIcon(Warning, null, message); break;
            }
        }

        /// <summary>
        /// Moves the text to the front of the history and removes the older copy. Example: [a,b,c]
        /// with text b becomes [b,a,b,c], then IndexOf from 1 finds index 2, giving [b,a,c]. Only
        /// one entry can be added, so removing index 10 keeps the list at most 10 long. Empty text
        /// changes nothing and does not raise changed.
        /// </summary>
        protected override void OnTextBoxLeave(object sender, EventArgs e)
        {
            if (Text.Length == 0)
                return;

            m_filterItems.Insert(0, Text);

            var idx = m_filterItems.IndexOf(Text, 1);

            if (idx != -1)
                m_filterItems.RemoveAt(idx);

            if (m_filterItems.Count > MAX_BOOKMARKS_COUNT)
                m_filterItems.RemoveAt(MAX_BOOKMARKS_COUNT);

            SetItems(m_filterItems);

            changed?.Invoke();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Leaving the whole control commits the text just as leaving the inner text box does.
            OnTextBoxLeave(this, e);
        }

        protected override void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            base.OnTextBoxKeyDown(sender, e);

            // Return commits the text and moves focus to the parent. The key press is suppressed
            // so it goes no further.
            if (e.KeyCode == Keys.Return && !ignoreEnter)
            {
                OnTextBoxLeave(this, new EventArgs());
                Parent.Focus();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }


            // Escape acts like clicking the clear icon: it clears the text and raises changed and
            // clearClicked, even when the text is already empty.
            if (e.KeyCode == Keys.Escape)
                OnRightIconClick(Close_Open, "\uE0F0");    //remove
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Text changes made by code consume the lock and keep the saved caret position. The caret is saved
            // before the TextChanged listeners run: the filter puts it back there (FilterControl.SetFocus).
            if (m_lastSelectionLock > 0)
            {
                m_lastSelectionLock--;
            }
            else
            {
                m_lastSelectionStart = SelectionStart;
            }
            base.OnTextChanged(e);
            UpdateBokmarIcon();
            // The glyph chosen here for non-empty text is the same string OnRightIconClick checks
            // to tell "clear" apart from "show history".
            SetRightIcon(Close_Open, string.IsNullOrEmpty(Text) ? "\uE235" : "\uE0F0", string.IsNullOrEmpty(Text) ? tr("Search history") : tr("Clear filter"));
        }

        /// <summary>
        /// The count check comes before the element-by-element comparison. Both sequences must hold
        /// strings.
        /// </summary>
        private bool sameContent(IEnumerable<string> a1, IEnumerable<string> a2)
        {
            if (a1.Count() != a2.Count())
                return false;
            return System.Linq.Enumerable.SequenceEqual(a1, a2);
        }

        /// <summary>
        /// Rebuilds Items only when a different list is shown or its contents differ, so showing
        /// the same list again leaves the drop-down items as they are.
        /// </summary>
        private void SetItems(IList list)
        {
            if (list != m_currentList || !sameContent(Items.Cast<string>(), list.Cast<string>()))
            {
                Items.Clear();
                foreach (var h in list)
                    Items.Add(h);
            }
            m_currentList = list;
        }

        /// <summary>
        /// Bookmark slot, when bookmarks are on: with text it toggles the bookmark and returns
        /// true; with empty text it shows the bookmark list and returns false. Close/open slot: the
        /// clear glyph resets the selection and text, raises changed and then clearClicked, and
        /// returns true; any other glyph shows the history and returns false.
        /// </summary>
        protected override bool OnRightIconClick(uint index, string icon)
        {
            if (index == BookMark)      //white/empty or filled star, not left, clicked Bookmarkbutton
            {
                if (m_bookmarksEnabled)
                {
                    if (!string.IsNullOrEmpty(Text))
                    {
                        SetBookmarkClicked();
                        return true;
                    }
                    else
                    {
                        SetItems(m_bookmarksItems);
                        return false;
                    }
                }
            }


            if (index == Close_Open)      //grey search symbol or X, right, Bookmarkbutton
            {
                if (icon == "\uE0F0")     //X -> cleared text
                {
                    this.SelectedIndex = -1;
                    SelectedItem = null;
                    Text = null;
                    TextValue = null;

                    changed?.Invoke();


                    clearClicked?.Invoke();

                    return true;
                }
                else
                    SetItems(m_filterItems);         //show grey search symbol

            }

            return false;
        }

        /// <summary>
        /// Removes items that a delete left as empty strings. The indexes are collected first so
        /// the list is not changed while it is being scanned. The selection is reset before
        /// removal, and changed and Invalidate run only when something was actually removed.
        /// </summary>
        private void RemoveEmpty()                  //With empty string and undisposed objects event handler will become lost.
        {
            Dictionary<int, object> emptyStrings = new Dictionary<int, object>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] != null && string.IsNullOrEmpty(Items[i].ToString()))
                    emptyStrings.Add(i, Items[i]);
            }

            if (emptyStrings.Count > 0)
            {
                this.SelectedIndex = -1;
                SelectedItem = null;
            }

            foreach (var e in emptyStrings)
            {
                Items.Remove(e.Value);
                DeleteButtons.Remove(e.Key);
            }

            if (emptyStrings.Count > 0)
            {
                Invalidate();
                changed?.Invoke();
            }

        }

        /// <summary>
        /// Acts only while the list is open and the point falls inside some delete rectangle. It
        /// then sends a synthetic Delete key-down through ProcessCmdKey, which acts on the current
        /// SelectedIndex.
        /// </summary>
        protected override void onListMouseDown(Point point)
        {
            lock (this)
            {
                if (DeleteButtons.Count == 0 || !m_dropDownState.HasFlag(Design.IxdalinStyle2018.DropDownList.State.DropDownOpened))
                    return;
                var positiveResults = DeleteButtons.Where(kvp => kvp.Value.Contains(point));
                if (positiveResults.Count() == 0)
                    return;

                Message m = new Message();       //imitate keys
                m.Msg = 0x100;  //WM_KEYDOWN
                ProcessCmdKey(ref m, Keys.Delete);
            }
        }

        /// <summary>
        /// Delete on a selected item that has a delete button clears the selection and raises
        /// changed. It then blanks that item and marks the message as handled. RemoveEmpty drops
        /// the blanked item when the drop-down closes. Any other key, or an item without a button,
        /// goes to the base handling. The nested locks on the same object are re-entrant for one
        /// thread.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.Msg == 0x100)       //WM Keyboard events
            {
                lock (this)
                {
                    if ((keyData & Keys.KeyCode) == Keys.Delete)             //delete history item on click
                    {
                        lock (this)
                        {
                            int deleteIdx = -1;
                            int curIdx = this.SelectedIndex;
                            if (curIdx != -1)
                            {
                                Rectangle test = Rectangle.Empty;
                                bool found = DeleteButtons.TryGetValue(curIdx, out test);
                                if (found)
                                    deleteIdx = curIdx;
                            }
                            

                            if (deleteIdx != -1)
                            {
                                this.SelectedIndex = -1;
                                SelectedItem = null;
                                changed?.Invoke();  //auto-delete undisposed event handles

                                if (Items.Count > deleteIdx)
                                {
                                    Items[deleteIdx] = string.Empty;     //write empty string -> will be removed later (on dropdown close or text-change)
                                    msg.Result = new IntPtr(1);
                                    return true;
                                }

                            }
                        }
                    }
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            lock (this)
            {
                // Closing the list is when blanked history items are actually removed.
                RemoveEmpty();
            }
        }

        /// <summary>
        /// Reads keys path1..path10 and skips empty values, so gaps in the stored keys are closed
        /// up. Values are HTML-decoded to match the encoding used when saving. An empty path
        /// returns without clearing the target.
        /// </summary>
        public void ReadItems(List<object> target, string path)
        {
            if (path.Length == 0)
                return;

            target.Clear();
            string value = "";
            for (int i = 1; i <= MAX_BOOKMARKS_COUNT; ++i)
            {
                value = Config.GetValue(Config.ConfigFile.AppConfig, path + i, "");
                if (value.Length != 0)
                    target.Add(System.Net.WebUtility.HtmlDecode(value));
            }
        }

        /// <summary>
        /// Translates text in the "FilterControl" context.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate(
                "FilterControl",
                text);
        }

        /// <summary>
        /// Toggles the current text as a bookmark. It rebuilds the list without that text, keeping
        /// at most 10. If the text was already there, removal needs a Yes confirmation. Otherwise
        /// the text is appended, or it replaces the last entry when all 10 are used. All ten config
        /// keys are then written, with unused ones set to "".
        /// </summary>
        private void SetBookmarkClicked()
        {
            if (Text.Length == 0)
                return;

            string value = Text;

            List<string> items = new List<string>();
            bool found = false;
            foreach (var i in m_bookmarksItems)
            {
                var strV = i?.ToString();
                if (strV != value)
                {
                    if (items.Count < MAX_BOOKMARKS_COUNT)
                        items.Add(strV);
                }
                else
                    found = true;
            }

            if (found)
            {
                DialogResult result = Dialogs.TopMostMessageBox.Show(tr("Do you really want to delete the selected bookmark?"), tr("Remove bookmark"),
                                                              MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result != DialogResult.Yes)
                    return;
            }
            else
            {
                if (items.Count < MAX_BOOKMARKS_COUNT)
                    items.Add(value);
                else
                    items[MAX_BOOKMARKS_COUNT - 1] = value;
            }

            for (int j = 0; j < MAX_BOOKMARKS_COUNT; ++j)
            {
                if (items.Count > j)
                {
                    // Values are HTML-encoded and then cut to 1024 characters, so a long entry may
                    // be stored cut short.
                    string encoded = System.Net.WebUtility.HtmlEncode(items[j]);
                    if (encoded.Length > MAX_BOOKMARK_LENGTH)
                        encoded = encoded.Substring(0, MAX_BOOKMARK_LENGTH);

                    Config.SetValue(Config.ConfigFile.AppConfig, m_filterItemPath + "/Filter/BookmarkItem" + (j + 1), encoded);
                }
                else
                {
                    Config.SetValue(Config.ConfigFile.AppConfig, m_filterItemPath + "/Filter/BookmarkItem" + (j + 1), "");
                }
            }

            // Assigning the property to itself reloads both lists from the config just written and
            // shows the history again.
            FilterItemPath = FilterItemPath;
            UpdateBokmarIcon();
        }

        /// <summary>
        /// The bookmark slot shows nothing when bookmarks are off. With empty text it offers to
        /// open the bookmarks; with text it offers remove or add, depending on an exact match in
        /// m_bookmarksItems.
        /// </summary>
        private void UpdateBokmarIcon()
        {
            string value = Text;

            if (m_bookmarksEnabled)
            {
                if (string.IsNullOrEmpty(value))
                {
                    SetRightIcon(BookMark, "\uE200", tr("Bookmarks"));    //Open bookmarks
                }
                else
                {
                    if (m_bookmarksItems.Contains(value))
                        SetRightIcon(BookMark, "\uE118", tr("Remove bookmark")); //Remove bookmark
                    else
                        SetRightIcon(BookMark, "\uE200", tr("Add bookmark"));    //Add bookmark
                }
            }
            else
                SetRightIcon(BookMark, null, null);
        }

        /// <summary>
        /// Writes FilterItem1 through FilterItem11 (i runs 0..10 and is incremented before each
        /// write). If Text is non-empty and differs from history[0], Text goes to key 1 and the
        /// history follows from key 2. Otherwise the history starts at key 1. Example: Text "x"
        /// with history [a,b] gives 1=x, 2=a, 3=b and 4..11 empty.
        /// </summary>
        public void SaveFilteritems()
        {

            int next = -1;
            for (int i = 0; i <= MAX_BOOKMARKS_COUNT;)
            {
                string value = string.Empty;
                if (next < 0)
                {
                    if (string.IsNullOrEmpty(Text))
                        next = 0;
                    else
                    {
                        if (m_filterItems.Count > 0 && Text == m_filterItems[0].ToString())
                            next = 0;
                        else
                            value = Text;
                    }
                }

                if (next >= 0)
                {
                    // An exception while reading an entry leaves that slot's value as an empty
                    // string.
                    try
                    {
                        value = (m_filterItems.Count > next) ? m_filterItems[next].ToString() : "";
                    }
                    catch (Exception)
                    {
                    }
                }

                
                // Encoded the same way SetBookmarkClicked does, so ReadItems can decode both kinds
                // of value.
                value = System.Net.WebUtility.HtmlEncode(value);    //encode efore storing to config

                if (value.Length > MAX_BOOKMARK_LENGTH)
                    value = value.Substring(0, MAX_BOOKMARK_LENGTH);

                ++next;
                ++i;
                Config.SetValue(Config.ConfigFile.AppConfig, m_filterItemPath + "/Filter/FilterItem" + i, value);

            }
        }
    }
}
