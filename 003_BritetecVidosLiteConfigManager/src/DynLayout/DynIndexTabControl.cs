/*
 * Provides a vertical tab bar: a top-down FlowLayoutPanel of IxdalinStyle2018.ListItem rows, set
 * up from an Attributes map in the constructor. Each row carries a TabDesc with its index, key and
 * display value. Callers add, remove, select, enable and rename tabs through the public methods,
 * and the item events are turned into Selecting, Deselecting, Selected, tabTextChanged and
 * tabDeleteButtonPressed. The m_init flag is set around programmatic changes so that the item
 * handlers which test it return early. Each tab shows a badge bitmap, built by GetImage from a
 * TabIcon and appended to a shared ImageList, unless an Ixdalin font icon is mapped to its key.
 * Renaming runs through SwitchTabEditable, which hosts one reused text box in a borderless
 * EditTabNameForm placed over the item.
 */
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using IxdalinStyle2018 = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// A panel that serves as both an IControl and an IIndexTab. The tab bar sits at its left edge,
    /// and on Windows a border is drawn around the area to the right of the bar.
    /// </summary>
    public class DynIndexTabControl : Panel, IControl, IIndexTab
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set while the control changes items itself. The SelectionChanged, RightIconClicked and
        /// MouseDoubleClick handlers return early while it is true.
        /// </summary>
        private bool m_init;
        private bool m_editable = true;
        private bool m_tabsAppendable;
        private bool m_tabsRemovable;
        private List<Bitmap> m_imageList;
        private bool m_namesEditable;
        private bool m_iconsOnly;
        /// <summary>
        /// Filled only in icons-only mode. AddTabPage matches an entry's Value against the tab key
        /// and uses that entry's DisplayString as the left icon.
        /// </summary>
        private ValueMap m_ixdalinIcons;
        /// <summary>
        /// Chooses the text DefaultIcon prints on a badge: the key, the initials of the display
        /// value, or nothing.
        /// </summary>
        public IconTextModeEn IconTextMode = IconTextModeEn.Key;
        /// <summary>
        /// Chooses the palette DefaultIcon uses: IxdalinIconColors when true, ColorQueue.Colors
        /// otherwise.
        /// </summary>
        internal bool UseIxdalinColors = true;
        public DynIndexTabControl() : this(null) { }

        /// <summary>
        /// DefaultIcon indexes this palette by tab index. Tab 0 gets the first colour, and tab 8
        /// gets the first colour of the second group.
        /// </summary>
        public static Color[] IxdalinIconColors = new[]
        {
            //magenta
            IxdalinColors2.IxdalinFuchsia, 
            //violet
            IxdalinColors2.IxdalinViolet, 
            //dark blue
            IxdalinColors2.IxdalinDarkBlue, 
            //light blue
            IxdalinColors2.IxdalinLightBlue, 
            //turquoise
            IxdalinColors2.IxdalinTurquoiseW25, 
            //light nature green
            IxdalinColors2.IxdalinLightGreen, 
            //dark green
            IxdalinColors2.IxdalinDarkGreen, 
            //sand yellow
            IxdalinColors2.IxdalinYellow, 

            IxdalinColors2.IxdalinFuchsiaB25,
            IxdalinColors2.IxdalinVioletB25,
            IxdalinColors2.IxdalinDarkBlueB25,
            IxdalinColors2.IxdalinLightBlueB25,
            IxdalinColors2.IxdalinTurquoise,
            IxdalinColors2.IxdalinLightGreenB25,
            IxdalinColors2.IxdalinDarkGreenB25,
            IxdalinColors2.IxdalinYellowB25,

            IxdalinColors2.IxdalinFuchsiaB50,
            IxdalinColors2.IxdalinVioletB50,
            IxdalinColors2.IxdalinDarkBlueB50,
            IxdalinColors2.IxdalinLightBlueB50,
            IxdalinColors2.IxdalinTurquoiseB25,
            IxdalinColors2.IxdalinLightGreenB50,
            IxdalinColors2.IxdalinDarkGreenB50,
            IxdalinColors2.IxdalinYellowB50,

            IxdalinColors2.IxdalinFuchsiaW25,
            IxdalinColors2.IxdalinVioletW25,
            IxdalinColors2.IxdalinDarkBlueW25,
            IxdalinColors2.IxdalinLightBlueW25,
            IxdalinColors2.IxdalinTurquoiseW50,
            IxdalinColors2.IxdalinLightGreenW25,
            IxdalinColors2.IxdalinDarkGreenW25,

            IxdalinColors2.IxdalinFuchsiaW50,
            IxdalinColors2.IxdalinVioletW50,
            IxdalinColors2.IxdalinDarkBlueW50,
            IxdalinColors2.IxdalinDarkGreenW50,
        };

        /// <summary>
        /// Reads listWidth, width and icons_only from the attributes. It then builds the tab bar at
        /// the chosen width with a height of 300 and switches the panel to auto size.
        /// </summary>
        public DynIndexTabControl(Attributes a)
        {
            int nLineWidth = IxdalinStyle2018.WinUtil.REM(20);
            int nContentWidth = 300 * (int)Math.Ceiling(this.Font.Size);
            int nContentHeight = 300;
            if (a != null)
            foreach (var kvp in a)
            {
                // A listWidth that does not parse falls back to REM(20). Entries are read in
                // order, so a listWidth entry that comes after icons_only replaces the narrow
                // icons-only width.
                if (kvp.Key == "listWidth")
                {
                    var value = kvp.Value;
                    if (!IxdalinStyle2018.WinUtil.TryGetSize(value, out nLineWidth))
                    {
                        nLineWidth = IxdalinStyle2018.WinUtil.REM(20);
                    }
                }
                if (kvp.Key == "width")
                {
                    var value = kvp.Value;
                    if (!IxdalinStyle2018.WinUtil.TryGetSize(value, out nContentWidth))
                    {
                        nContentWidth = 300 * (int)Math.Ceiling(this.Font.Size);
                    }
                }
                // In icons-only mode the bar narrows to a fixed width. The ixdalin_colors and icons
                // attributes are read only in this mode.
                if (kvp.Key == "icons_only" && kvp.Value == "true")
                {
                    // If several ixdalin_colors entries exist, the last one wins. Any value other
                    // than true selects the other palette.
                    foreach (var ixdalin_colors_a in a.Where(x => x.Key == "ixdalin_colors"))
                    {
                        this.UseIxdalinColors = ixdalin_colors_a.Value == "true";
                    }

                    foreach (var icons_a in a.Where(x => x.Key == "icons"))
                    {
                        // Each icons entry replaces the previous map, so only the last one takes
                        // effect.
                        m_ixdalinIcons = new ValueMap(icons_a.Value);
                        foreach (var item in m_ixdalinIcons)
                        {
                            // An icons entry may name a IxdalinFonts constant, matched without
                            // regard to case. The entry is then replaced by that constant's value.
                            // Names that do not match are kept as given.
                            var prop = typeof(IxdalinStyle2018.IxdalinFonts).GetField(item.DisplayString,
                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
                            if (prop != null)
                            {
                                item.DisplayString = prop.GetRawConstantValue().ToString();
                            }
                        }
                    }

                    m_iconsOnly = true;
                    nLineWidth = IxdalinStyle2018.WinUtil.REM_3_0;
                }
            }

            // Layout is suspended while the tab bar is built and attached.
            this.SuspendLayout();

            this.Padding = new Padding(0);
            this.Margin = new Padding(0);


            // Tab bar

            this.Tabs = new FlowLayoutPanel();
            this.Tabs.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.TabPageBackgroundColor;
            this.Tabs.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            this.Tabs.FlowDirection = FlowDirection.TopDown;
            this.Tabs.Location = new System.Drawing.Point(0, 0);
            this.Tabs.Margin = new Padding(0);
            // The top padding leaves an empty band above the first tab.
            this.Tabs.Padding = new Padding(0, IxdalinStyle2018.WinUtil.REM_3_0, 0, 0);
            this.Tabs.Name = "Tabs";
            this.Tabs.Size = new System.Drawing.Size(nLineWidth, nContentHeight);
            this.Tabs.TabIndex = 0;


            // DynIndexTabControl

            this.Name = "DynIndexTabControl";
            this.Controls.Add(this.Tabs);
            this.Size = new System.Drawing.Size(nLineWidth, nContentHeight);
            this.ResumeLayout(false);
            // Auto size is turned on only after ResumeLayout. From then on the panel grows and
            // shrinks to fit the tab bar.
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsHandleCreated)
                return;

            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        //hwnd is the handler of the control which owns the non-client area we want to repaint
        private void PaintBorder(IntPtr hwnd)
        {
            // Draws on the whole window DC. ReleaseDC below hands it back once the Graphics has
            // been disposed.
            IntPtr hdc = FlatTabControl.Win32.GetWindowDC(hwnd);

            using (Graphics g = Graphics.FromHdc(hdc))
            {
                Point toppoint = Point.Empty;

                using (Pen p = new Pen(IxdalinColors2.IxdalinLightGrayW50))
                {
                    //move this all the way to the right, so that also the top side paints a right border
                    // => I subtract 1 only to make the left and bottom border coincide.
                    g.DrawRectangle(p, new Rectangle(this.Tabs.Right, 0, this.Width - this.Tabs.Right - 1, this.Height - 1));
                }

                // A white line over the border beside the selected tab opens the frame there. For
                // a tab with Top 40 and Bottom 80, the line runs at x = Tabs.Right from y 41 to y
                // 78.
                var selected = this.ListItems.FirstOrDefault(x => x.Selected);
                if (selected != null)
                {
                    using (Pen p = new Pen(Color.White))
                    {
                        g.DrawLine(p, this.Tabs.Right, selected.Top + 1, this.Tabs.Right, selected.Bottom - 2);
                    }
                }
            }

            FlatTabControl.Win32.ReleaseDC(hwnd, hdc);
        }

        /// <summary>
        /// The border is drawn after the base paint so normal painting cannot cover it. It is
        /// redrawn on every WM_PAINT.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PAINT)
            {
                base.WndProc(ref m);
                // Outside Windows (Mono) there is no window DC (user32 GetWindowDC) to draw the border into.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    this.PaintBorder(m.HWnd);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private const int WM_NCPAINT = 0x85;
        private const int WM_PAINT = 0xF;

        public int GetSelectedTabPageIndex()
        {
            // Returns -1 when no tab is selected.
            return SelectedIndex;
        }

        /// <summary>
        /// Renders a badge of REM(1.9) by REM_1_75 pixels, filled with the background colour and
        /// with the text centred. NoWrap keeps long text on one line instead of wrapping it.
        /// </summary>
        private static Bitmap GetImage(Color bgColor, Color textColor, Color border, string text)
        {

            var font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard);
            var boldfont = IxdalinStyle.GetFontContent(IxdalinStyle.Size.StandardBold);

            var sf = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            sf.Trimming = StringTrimming.None;
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            var img = new Bitmap(WinUtil.REM(1.9), WinUtil.REM_1_75, PixelFormat.Format32bppArgb);

            using (var g = Graphics.FromImage(img))
            {
                g.Clear(bgColor);
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // With a border colour, the text is drawn first in the bold font in that colour
                // and then in the regular font on top. The wider bold glyphs show as an outline
                // around the regular ones.
                if (border != Color.Empty)
                {
                    using (var brush = new SolidBrush(border))
                    {
                        g.DrawString(text, boldfont.Font, brush,
                            new RectangleF(0, 0, img.Width, img.Height),
                            sf);
                    }
                }
                using (var brush = new SolidBrush(textColor))
                {
                    g.DrawString(text, font.Font, brush,
                        new RectangleF(0, 0, img.Width, img.Height),
                        sf);
                }
            }

            return img;
        }

        /// <summary>
        /// Returns the ImageList position of a tab's badge, or -1 when no TabIcon is produced
        /// (DefaultIcon gives none for a negative index). A TabIcon found in m_iconMap by Equals
        /// returns its stored position. Otherwise the badge is rendered and appended, so its index
        /// is the count before the add; with two bitmaps present, the new one gets 2.
        /// </summary>
        private int GetImageIndex(int tabIndex, string key, string value)
        {
            var image = -1;
            // A missing callback, or one that returns null, falls back to DefaultIcon.
            var iconRes = this.GetTabIcon?.Invoke(tabIndex, key, value);
            if (iconRes == null)
            {
                iconRes = this.DefaultIcon(tabIndex, key, value);
            }

            if (iconRes != null)
            {
                if (this.ImageList == null)
                    this.ImageList = new List<Bitmap>();

                foreach (var kvp in m_iconMap)
                {
                    if (kvp.Key.Equals(iconRes))
                    {
                        image = kvp.Value;
                        break;
                    }
                }
                if (image == -1)
                {
                    image = this.ImageList.Count;
                    this.ImageList.Add(GetImage(iconRes.BgColor, iconRes.Color, iconRes.TextBorderColor, iconRes.Text));
                }
            }

            return image;
        }

        /// <summary>
        /// Applies to every tab with that Index. An unknown index changes nothing.
        /// </summary>
        public void SetTabEnabled(int index, bool enabled)
        {
            foreach (var item in ListItems.Where(x => x.Index == index))
            {
                item.Enabled = enabled;
            }
        }

        /// <summary>
        /// Selection goes through SelectedIndex with m_init set, so Item_SelectionChanged does not
        /// raise Selected for this change.
        /// </summary>
        public void SetTabPage(int index)
        {
            m_init = true;
            SelectedIndex = index;
            m_init = false;
        }

        /// <summary>
        /// Appends a tab at the end of the bar. The index is stored in the TabDesc and picks the
        /// default badge colour, and the key can select an Ixdalin font icon. A displayValue of +
        /// creates a non-selectable add tab with empty text.
        /// </summary>
        public void AddTabPage(int index, string key, string displayValue)
        {
            m_init = true;
            // The badge is computed from the original displayValue, before the + is cleared.
            var image = GetImageIndex(index, key, displayValue);

            var isAddTab = displayValue == "+";
            if (isAddTab)
                displayValue = string.Empty;

            var item = new IxdalinStyle2018.ListItem(displayValue, IxdalinStyle2018.ListViewItemStyle.ItemTypeEnum.TabItem, null, null, IxdalinStyle.Size.Standard);
            item.Tag = new TabDesc(index, key, displayValue);
            item.BeforeSelectionChanged += Item_BeforeSelectionChanged;
            item.SelectionChanged += Item_SelectionChanged;
            item.RightIconClicked += Item_RightIconClicked;
            item.MouseDoubleClick += Item_MouseDoubleClick;
            // Each item takes the bar's width, so it fills one row of the top-down flow.
            item.Width = this.Tabs.Width;

            // When the attributes map a Ixdalin font icon to this key, the font glyph replaces the
            // bitmap badge.
            var ixdalinIcon = m_ixdalinIcons == null ? null : m_ixdalinIcons.FirstOrDefault(x => x.Value == key);
            if (ixdalinIcon != null)
            {
                item.IconLeft = ixdalinIcon.DisplayString;
            }
            else
            {
                item.ImageList = this.ImageList;
                item.IconIndex = image;
            }
            // The add tab keeps its text layout even in icons-only mode. Item_RightIconClicked
            // switches it to icon-only once it is clicked.
            if (this.m_iconsOnly && !isAddTab) item.LeftIconOnly = true;
            item.BorderAround = true;
            if (!isAddTab)
                item.IconRight = this.TabsRemovable ? "\ue118" : null;
            else
            {
                item.IconRight = "\ue087";
                item.Selectable = false;
            }

            // The first tab added to an empty bar becomes selected, and m_init suppresses the
            // Selected event for it.
            if (Tabs.Controls.Count == 0)
            {
                item.Selected = true;
            }

            this.Tabs.Controls.Add(item);

            // The minimum height reserves one row more than the tab count. For example, three tabs
            // of height 40 give 160.
            this.MinimumSize = new System.Drawing.Size(this.Width, (this.Tabs.Controls.Count + 1) * item.Height);

            m_init = false;
        }

        /// <summary>
        /// Builds the fallback badge. The tab index selects a palette colour with white text. An
        /// index past the end of the palette gives a white badge with dark blue text.
        /// IxdalinIconColors has 35 entries, so index 35 and above fall back to white.
        /// </summary>
        private TabIcon DefaultIcon(int index, string keyText, string valueText)
        {
            if (index < 0) return null;
            var color = Color.White;
            var textColor = IxdalinColors2.IxdalinDarkBlue;

            var colors = this.UseIxdalinColors ? IxdalinIconColors : ColorQueue.Colors;
            if (index >= 0 && index < colors.Length)
            {
                color = colors[index];
                textColor = Color.White;
            }

            var text = string.Empty;
            // NoText leaves the text empty. DisplayValue takes the first letter of each
            // space-separated word, so Main Camera View gives MCV, and a null value gives an empty
            // string.
            switch (this.IconTextMode)
            {
                case IconTextModeEn.Key: text = keyText; break;
                case IconTextModeEn.DisplayValue:
                    text = string.Join(string.Empty, (valueText ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(word => word.First()));
                    break;
            }

            return new TabIcon(color, textColor, text);
        }

        /// <summary>
        /// Clears the bitmaps and rebuilds a badge for every tab from its stored TabDesc, so that
        /// changes to IconTextMode, UseIxdalinColors or GetTabIcon take effect. Items whose Tag is
        /// not a TabDesc keep their old IconIndex.
        /// </summary>
        public void UpdateIcons()
        {
            // The list is cleared in place and stays shared with every item, so the rebuilt badges
            // are appended again from position 0 in tab order.
            this.ImageList?.Clear();
            foreach (var c in Tabs.Controls)
            {
                var lstItem = c as IxdalinStyle2018.ListItem;
                if (lstItem != null && lstItem.Tag is TabDesc)
                {
                    var tab = lstItem.Tag as TabDesc;
                    lstItem.IconIndex = this.GetImageIndex(tab.Index, tab.Key, tab.DisplayValue);
                    lstItem.Invalidate();
                }
            }
        }

        /// <summary>
        /// Can set a new name and turns an add tab into a normal one. It then rebuilds the badge
        /// from the key and the new name and opens the name editor. It does nothing when no tab has
        /// that index.
        /// </summary>
        public void EditTabName(int index, string key, string defaultName = null)
        {
            var li = this.ListItems.FirstOrDefault(x => x.Index == index);
            if (li == null) return;

            if (defaultName != null)
            {
                li.Text = defaultName;
            }

            // An add tab becomes a normal tab here: its right icon becomes the delete icon or
            // none, depending on TabsRemovable.
            if (li.IconRight == "\ue087")
                li.IconRight = this.TabsRemovable ? "\ue118" : null;

            // defaultName is passed even when it is null, in which case the DisplayValue badge
            // text is empty.
            var image = this.GetImageIndex(index, key, defaultName);
            li.IconIndex = image;

            // keepChanges is false, so an edit still open on another tab is abandoned and its old
            // name restored before this edit starts.
            SwitchTabEditable(li, true, false);
        }

        private void HideEditControl()
        {
            // Closes whichever edit form is current. The text box is kept because the form removes
            // it before closing.
            EditTabNameForm.s_form?.Close();
        }

        /// <summary>
        /// The text box is created once, and its Enter, Esc and LostFocus handlers are wired once.
        /// Each call hosts it in a new EditTabNameForm, which closes any earlier one.
        /// </summary>
        private void ShowEditControl(IxdalinStyle2018.ListItem item)
        {
            if (this.m_editControl == null)
            {
                this.m_editControl = new IxdalinStyle2018.TextBox();
                this.m_editControl.EnterPressed += this.OnEditControl_EnterPressed;
                this.m_editControl.EscPressed += this.OnEditControl_EscPressed;
                this.m_editControl.LostFocus += this.OnEditControl_LostFocus;
            }

            // In icons-only mode the narrow item width is not applied, so the box keeps its
            // previous width.
            if (!m_iconsOnly)
                this.m_editControl.Width = item.Width;
            this.m_editControl.Text = item.Text;

            _ = new EditTabNameForm(item, this.m_editControl);

            this.m_editControl.SelectAll();
            this.m_editControl.Focus();
        }

        /// <summary>
        /// With activate true it starts editing the item. With activate false it ends the current
        /// edit, copying the text box back when keepChanges is true. EditedItem and m_tabOldText
        /// hold the edit state between the start call and the end call.
        /// </summary>
        private void SwitchTabEditable(IxdalinStyle2018.ListItem item, bool activate = true, bool keepChanges = true)
        {
            // Does nothing unless tab names are editable and the control is Editable.
            if (!this.TabNamesEditable) return;

            // Restores the saved name. The commit below copies the text box back only when changes
            // are kept, so Esc leaves the item text as it was.
            if (!keepChanges && EditedItem != null)
                EditedItem.Text = m_tabOldText;

            // On commit, tabTextChanged receives the index, the old name and the new name, even
            // when the name has not changed.
            if (!activate && keepChanges && EditedItem != null)
            {
                EditedItem.Text = this.m_editControl.Text;
                EditedItem.Invalidate();
                this.tabTextChanged?.Invoke(EditedItem.Index, m_tabOldText, EditedItem.Text);
            }

            if (!activate)
            {
                EditedItem = null;
                m_tabOldText = null;
                this.HideEditControl();
                this.Invalidate();
                return;
            }

            EditedItem = item;
            m_tabOldText = item.Text;
            this.ShowEditControl(item);
            this.Invalidate();
        }

        /// <summary>
        /// Removes the tabs whose Index is in indexes, or every tab when indexes is null, and then
        /// selects the first remaining tab if none is selected. Returns the selected index, or -1
        /// when the bar is empty.
        /// </summary>
        public int RemoveTabPages(IEnumerable<int> indexes = null)
        {
            m_init = true;
            if (indexes == null)
            {
                // ToList takes a snapshot because RemoveItem changes Tabs.Controls, which
                // ListItems reads lazily. The Clear that follows also removes any child controls
                // that are not ListItems.
                foreach (var item in this.ListItems.ToList())
                {
                    this.RemoveItem(item);
                }
                this.Tabs.Controls.Clear();
            }
            else
            {
                // Matching tabs are collected first and removed afterwards, so Tabs.Controls is
                // not changed while ListItems is being enumerated.
                var remItems = new List<IxdalinStyle2018.ListItem>();
                foreach (var item in ListItems)
                {
                    if (indexes.Contains(item.Index))
                    {
                        remItems.Add(item);
                    }
                }

                foreach (var item in remItems)
                {
                    this.RemoveItem(item);
                }
            }

            // Removing the selected tab leaves none selected. The first remaining tab is then
            // selected while m_init is still set.
            if (this.SelectedIndex == -1)
            {
                var item = this.ListItems.FirstOrDefault();
                if (item != null) item.Selected = true;
            }

            m_init = false;

            return SelectedIndex;
        }

        /// <summary>
        /// Deselects the item before its handlers are detached and it leaves the bar.
        /// </summary>
        private void RemoveItem(IxdalinStyle2018.ListItem item)
        {
            if (item.Selected)
            {
                item.Selected = false;
            }

            item.BeforeSelectionChanged -= Item_BeforeSelectionChanged;
            item.SelectionChanged -= Item_SelectionChanged;
            item.RightIconClicked -= Item_RightIconClicked;

            this.Tabs.Controls.Remove(item);
        }

        /// <summary>
        /// A double-click on a selectable tab opens the name editor.
        /// </summary>
        private void Item_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (m_init) return;

            var item = sender as IxdalinStyle2018.ListItem;
            if (item == null || !item.Selectable || !this.TabNamesEditable) return;

            this.SwitchTabEditable(item);
        }

        /// <summary>
        /// The delete icon acts only on the selected tab and passes the item's CancelEventArgs to
        /// tabDeleteButtonPressed. Clicking the add icon makes the tab selectable, narrows it to
        /// its icon in icons-only mode and opens the name editor.
        /// </summary>
        private void Item_RightIconClicked(object sender, CancelEventArgs e)
        {
            if (m_init) return;
            var item = sender as IxdalinStyle2018.ListItem;

            if (item == null) return;

            if (item.Selected && item.IconRight == "\ue118")
            {
                this.tabDeleteButtonPressed?.Invoke(item.Index, e);
            }
            else if (item.IconRight == "\ue087")
            {
                item.Selectable = true;

                if (this.m_iconsOnly)
                    item.LeftIconOnly = true;

                SwitchTabEditable(item);
            }
        }

        /// <summary>
        /// Raises Selected with the item's Index for selections only, never for deselections, and
        /// only when m_init is not set.
        /// </summary>
        private void Item_SelectionChanged(IxdalinStyle2018.ListItem li, IxdalinStyle2018.ListItem.SelectedEventArgs args)
        {
            if (m_init) return;
            if (li == null) return;

            if (args.Selected)
            {
                this.Selected?.Invoke(li.Index);
            }
        }

        /// <summary>
        /// A deselection is cancelled when no other enabled, selectable tab exists, so the last
        /// selectable tab stays selected. Otherwise Deselecting is raised for it.
        /// </summary>
        private void Item_BeforeSelectionChanged(IxdalinStyle2018.ListItem target, IxdalinStyle2018.ListItem.MouseCancelEventArgs args)
        {
            if (target.Selected)
            {
                //deselection
                var numSelectables = this.ListItems.Count(x => x != target && x.Enabled && x.Selectable);
                if (numSelectables == 0)
                {
                    args.Cancel = true;
                }
                else
                {
                    this.Deselecting?.Invoke(target.Index);
                }
            }
            else
            {
                //selection
                var formerSelected = this.ListItems.FirstOrDefault(x => x != target && x.Selected);
                // Deselecting is raised for the current tab first, then Selecting, whose handlers
                // may set Cancel. The old tab is cleared only when the change is not cancelled,
                // and this handler is detached from it meanwhile so that clearing it does not run
                // this handler.
                if (formerSelected != null)
                {
                    this.Deselecting?.Invoke(formerSelected.Index);
                }

                this.Selecting?.Invoke(target.Index, args);

                if (!args.Cancel && formerSelected != null)
                {
                    formerSelected.BeforeSelectionChanged -= this.Item_BeforeSelectionChanged;
                    formerSelected.Selected = false;
                    formerSelected.BeforeSelectionChanged += this.Item_BeforeSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Losing focus closes the form without committing. EditedItem and m_tabOldText stay set
        /// until the next SwitchTabEditable call.
        /// </summary>
        private void OnEditControl_LostFocus(object sender, EventArgs e)
        {
            EditTabNameForm.s_form?.Close();
        }

        private void OnEditControl_EscPressed(object sender, EventArgs e)
        {
            // Ends the edit without keeping changes: the saved name is put back and tabTextChanged
            // is not raised.
            this.SwitchTabEditable(EditedItem, false, false);
        }

        private void OnEditControl_EnterPressed(object sender, EventArgs e)
        {
            // Ends the edit and keeps the typed name, which raises tabTextChanged.
            this.SwitchTabEditable(EditedItem, false, true);
        }

        /// <summary>
        /// Lazily yields the ListItem children of the tab bar in control order and skips any other
        /// controls. It yields nothing when Tabs is null.
        /// </summary>
        private IEnumerable<IxdalinStyle2018.ListItem> ListItems
        {
            get
            {
                if (this.Tabs != null)
                    foreach (var it in this.Tabs.Controls)
                    {
                        var item = it as IxdalinStyle2018.ListItem;
                        if (item != null)
                            yield return item;
                    }
            }
        }


        /// <summary>
        /// The getter returns the Index of the first selected tab, or -1. The setter selects every
        /// tab whose Index equals the value and clears the rest, so an unknown value leaves no tab
        /// selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                foreach (var item in ListItems)
                {
                    if (item.Selected)
                        return item.Index;
                }

                return -1;
            }
            set
            {
                foreach (var item in ListItems)
                {
                    item.Selected = item.Index == value;
                }
            }
        }

        /// <summary>
        /// Setting the list repaints the panel and hands the same instance to every current item.
        /// </summary>
        private List<Bitmap> ImageList
        {
            get
            {
                return m_imageList;
            }
            set
            {
                this.m_imageList = value;
                this.Invalidate();
                foreach (var li in this.ListItems)
                {
                    li.ImageList = value;
                }
            }
        }

        public bool Editable
        {
            get
            {
                return m_editable;
            }
            set
            {
                m_editable = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Delete icons appear only when removal is allowed, the control is Editable and it is not
        /// in icons-only mode. The setter refreshes the right icon of every tab except the add tab.
        /// </summary>
        public bool TabsRemovable
        {
            get
            {
                return m_tabsRemovable && m_editable && !this.m_iconsOnly;
            }
            set
            {
                this.m_tabsRemovable = value;
                foreach (var x in this.ListItems)
                {
                    if (x.IconRight != "\ue087")
                    {
                        x.IconRight = this.TabsRemovable ? "\ue118" : null;
                    }
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// The value is only stored; the getter also requires Editable.
        /// </summary>
        public bool TabsAppendable
        {
            get
            {
                return m_tabsAppendable && m_editable;
            }
            set
            {
                this.m_tabsAppendable = value;
            }
        }

        public bool TabNamesEditable
        {
            get
            {
                return m_namesEditable && m_editable;
            }
            set
            {
                this.m_namesEditable = value;
                if (!m_iconsOnly)
                {
                    foreach (var x in this.ListItems.Where(x => x.IconLeft == null))
                    {
                        x.IconLeft = this.TabNamesEditable ? "\ue152" : null;
                    }
                }
            }
        }

        /// <summary>
        /// Optional badge callback taking the tab index, key and display value. Returning null
        /// falls back to DefaultIcon.
        /// </summary>
        public Func<int, string, string, TabIcon> GetTabIcon;
        /// <summary>  Index control </summary>
        private System.Windows.Forms.FlowLayoutPanel Tabs;
        /// <summary>Control/Pane which is displayed in editing mode</summary>
        private IxdalinStyle2018.ListItem EditedItem;
        /// <summary>Tab name under edit mode</summary>
        private string m_tabOldText;
        /// <summary>Textbox control for tab name editing</summary>
        private IxdalinStyle2018.TextBox m_editControl;

        /// <summary>
        /// Maps a TabIcon, matched by TabIcon.Equals, to an ImageList position for GetImageIndex.
        /// </summary>
        private Dictionary<TabIcon, int> m_iconMap = new Dictionary<TabIcon, int>();

        public event Action<int, string, string> tabTextChanged;

        /// <summary>
        /// Raised when the delete icon of the selected tab is clicked. Handlers get the tab index
        /// and the item's CancelEventArgs.
        /// </summary>
        public event Action<int, CancelEventArgs> tabDeleteButtonPressed;

        /// <summary>
        /// Describes a badge: background colour, text colour, an optional outline colour and the
        /// text.
        /// </summary>
        public class TabIcon
        {
            public Color BgColor;
            public Color Color;
            public Color TextBorderColor = Color.Empty; 
            public string Text;
            public bool UseIconFont;

            public TabIcon(Color backgroundColor, Color textColor, string text, bool useIconFont = false)
            {
                this.Color = textColor;
                this.BgColor = backgroundColor;
                this.Text = text;
                this.UseIconFont = useIconFont;
            }

            /// <summary>
            /// Outline badge: a transparent background, with the text drawn over a bold copy in the
            /// border colour.
            /// </summary>
            public TabIcon(string text, Color border, Color textColor)
            {
                this.Color = textColor;
                this.BgColor = Color.Transparent;
                this.TextBorderColor = border;
                this.Text = text;
                this.UseIconFont = false;
            }

            /// <summary>
            /// Picks a readable text colour: dark blue on white, and white on any other background.
            /// </summary>
            public TabIcon(Color backgroundColor, string text, bool useIconFont = false) :
                this(backgroundColor, backgroundColor == Color.White ? IxdalinColors2.IxdalinDarkBlue : Color.White, text, useIconFont)
            {
            }

            /// <summary>
            /// Two icons are equal when background, text and UseIconFont match. Text and outline
            /// colours are ignored, so icons that differ only in those share one m_iconMap entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                var icon = obj as TabIcon;
                if (icon == null)
                {
                    return false;
                }
                return icon.BgColor == this.BgColor && icon.Text == this.Text && icon.UseIconFont == this.UseIconFont;
            }

            /// <summary>
            /// Combines only the text and background, both of which Equals compares, so equal icons
            /// get equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                var hash = 0;
                if (this.Text != null)
                {
                    hash += this.Text.GetHashCode();
                }
                return hash + this.BgColor.ToArgb();
            }
        }

        /// <summary>
        /// Stored in each item's Tag so UpdateIcons can rebuild badges from the arguments first
        /// given to AddTabPage.
        /// </summary>
        private class TabDesc
        {
            public int Index;
            public string Key;
            public string DisplayValue;

            public TabDesc(int index, string key, string displayValue)
            {
                this.Index = index;
                this.Key = key;
                this.DisplayValue = displayValue;
            }
        }

        /// <summary>
        /// A borderless owned form, sized to the hosted control and kept at the screen position of
        /// the parent item. s_form refers to the latest one, and creating a new one closes the
        /// previous form.
        /// </summary>
        public class EditTabNameForm : Form
        {
            private Control m_parentControl;
            private Control m_targetControl;

            internal static EditTabNameForm s_form;

            public EditTabNameForm(Control parentControl, Control control)
            {
                if (s_form != null)
                {
                    s_form.Close();
                }
                s_form = this;

                this.m_parentControl = parentControl;
                this.m_targetControl = control;
                this.BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
                // Equal minimum and maximum sizes fix the form at the size of the text box.
                this.MaximumSize = MinimumSize = new Size(control.Width, control.Height);
                this.MinimizeBox = false;
                this.MaximizeBox = false;

                this.Name = "EditTabNameForm";
                this.ShowIcon = false;
                this.SizeGripStyle = SizeGripStyle.Hide;
                this.FormBorderStyle = FormBorderStyle.None;
                this.ShowInTaskbar = false;

                // Both the item and its form are watched, because moving either one shifts the
                // item on screen.
                parentControl.LocationChanged += ParentControl_LocationChanged;
                parentControl.FindForm().LocationChanged += ParentControl_LocationChanged;

                m_targetControl.Dock = DockStyle.Top;
                this.Controls.Add(m_targetControl);

                // Shown as owned by the item's form, then placed at once over the item's top-left
                // corner.
                this.Show(m_parentControl.FindForm());
                this.ParentControl_LocationChanged(this, new EventArgs());
            }

            /// <summary>
            /// The hosted control is removed first, which keeps it out of the form's disposal so
            /// the same text box can be reused.
            /// </summary>
            protected override void OnClosing(CancelEventArgs e)
            {
                this.Controls.Clear();
                base.OnClosing(e);
            }

            /// <summary>
            /// Moves the form to the item's top-left screen point. It is skipped when the item is
            /// no longer on a form.
            /// </summary>
            private void ParentControl_LocationChanged(object sender, EventArgs e)
            {
                var form = m_parentControl.FindForm();
                if (form == null)
                    return;

                var p = m_parentControl.PointToScreen(new Point(0, 0));
                this.Location = p;
            }
        }

        public enum IconTextModeEn { NoText, Key, DisplayValue }

        /// <summary>
        /// The explicit IControl members forward to the Panel's own events and properties.
        /// </summary>
        event System.EventHandler IControl.TextChanged
        {
            add
            {
                this.TextChanged += value;
            }
            remove
            {
                this.TextChanged -= value;
            }
        }

        event System.EventHandler IControl.Click
        {
            add
            {
                base.Click += value;
            }
            remove
            {
                base.Click -= value;
            }
        }

        /// <summary>
        /// Raised with the target index and cancel args before a tab is selected. Selected follows
        /// once the change is made, and Deselecting comes before the old tab is cleared.
        /// </summary>
        public event Action<int, CancelEventArgs> Selecting;
        public event Action<int> Selected;
        public event Action<int> Deselecting;

        bool IControl.Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        int IControl.Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }

        int IControl.Left
        {
            get { return base.Left; }
            set { base.Left = value; }
        }

        string IControl.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        int IControl.Top
        {
            get { return base.Top; }
            set { base.Top = value; }
        }

        int IControl.Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }
    }
}
