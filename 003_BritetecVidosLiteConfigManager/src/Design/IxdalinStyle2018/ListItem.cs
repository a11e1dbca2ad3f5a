/*
 * Draws and drives one entry of a WinForms navigation list: a row with an optional left icon (font
 * glyph, SVG markup or bitmap from a list), text and a right icon, which can be selected, grouped
 * with radio peers, or given child items. Child items either stack inside the row itself, which
 * animates its height when Collapsed flips, or sit in a nested SubMenuPanel that is placed on the
 * form beside or below the row and animated open. A mouse-up either toggles the children or raises
 * icon events and changes the selection. The style object reports state changes back through
 * OnStateChange, and OnPaint draws from that same style. Sub menus close one another through a
 * shared static callback, a timer closes a panel once the pointer leaves it, and ListItemAppName
 * is a fixed title row that can't be selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

using WinFormAnimation;

using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Control for main menu items.
    /// A main menu item has an icon and some text.
    /// </summary>
    public class ListItem : Control, IIxdalinControl, IControl, IStatus
    {
        /// <summary>
        /// Raised on every frame of the Collapsed height animation, after Height has been updated.
        /// </summary>
        public event EventHandler Animated;
        /// <summary>
        /// Raised once the Collapsed animation has finished and layout has been resumed.
        /// </summary>
        public event EventHandler AnimationDone;

        ///<summary>An event that clients can use to be notified whenever the read only status of this control changes</summary>
        public event EventHandler ReadOnlyChanged;

        /// <summary>
        /// Raised only by SetSelected, that is by the Selected setter or a click; SelectedNoEvent
        /// never raises it.
        /// </summary>
        public event Action<ListItem, SelectedEventArgs> SelectionChanged;

        /// <summary>
        /// Raised before the selection changes; setting Cancel keeps the old state. IsMouse tells
        /// whether a click caused it.
        /// </summary>
        public event Action<ListItem, MouseCancelEventArgs> BeforeSelectionChanged;

        /// <summary>
        /// Raised on a mouse-up inside the left icon rectangle of an item without children; it
        /// can't be cancelled, and the selection still toggles afterwards.
        /// </summary>
        public event EventHandler LeftIconClicked;

        /// <summary>
        /// Raised on a mouse-up inside the right icon rectangle; setting Cancel stops the selection
        /// toggle that would otherwise follow.
        /// </summary>
        public event CancelEventHandler RightIconClicked;

        /// <summary>
        /// Down stacks children inside this control below its own row, while Right puts them in a
        /// SubMenuPanel that floats on the form.
        /// </summary>
        public enum ExpandDirection
        {
            Down,
            Right,
        }

        bool m_readOnly;

        /// <summary>
        /// Specifies the explicit theme for this item
        /// </summary>
        public enum ThemeEnum
        {
            /// <summary>
            /// The default theme
            /// </summary>
            Light,
            /// <summary>
            /// The dark theme
            /// </summary>
            Dark,
            /// <summary>
            /// The expert theme
            /// </summary>
            Expert,
        };

        /// <summary>
        /// Copied to every child when Theme is set, so a whole tree shares one theme.
        /// </summary>
        private ThemeEnum m_theme;

        bool m_selected;

        /// <summary>
        /// Starts true, so a Down item shows only its own row until it is first expanded.
        /// </summary>
        bool m_collapsed = true;

        /// <summary>
        /// Windows message id checked in WndProc to drop focus requests on items that must not take
        /// focus.
        /// </summary>
        private const int WM_SETFOCUS = 0x0007;

        /// <summary>
        /// Vertical opens the sub menu to the right and draws the selection bar on the left edge;
        /// Horizontal opens it below and draws the bar along the bottom.
        /// </summary>
        internal System.Windows.Forms.Orientation m_orientation = Orientation.Vertical;

        /// <summary>
        /// When this item becomes selected, every other item in the list is cleared through
        /// SelectedNoEvent; the list may contain this item, which is skipped.
        /// </summary>
        public List<ListItem> RadioSet;

        /// <summary>
        /// Full expanded height for Down expansion: the item's own row plus its visible children.
        /// Collapsed animates towards it.
        /// </summary>
        private int m_requiredHeight;

        /// <summary>
        /// The style must exist before InitializeComponent. The designer size of 120x48 is then
        /// replaced by the style height, which also becomes the initial expanded height, so an item
        /// without children expands to just its own row.
        /// </summary>
        public ListItem(IxdalinStyle.Size size = IxdalinStyle.Size.Standard)
        {
            m_style = new ListViewItemStyle(ListViewItemStyle.ItemTypeEnum.Item, this, size);

            InitializeComponent();
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            Height = m_style.Height;
            m_requiredHeight = Size.Height;

            Style.SetStyleChangedhandler(OnStateChange);
            Font = Style.FontContent.Font;
        }

        /// <summary>
        /// Action and Link items give up focus on click. An extra control is anchored to the top
        /// right and placed in the bottom-right corner.
        /// </summary>
        public ListItem(string text, ListViewItemStyle.ItemTypeEnum type, string icon = null, Control control = null, IxdalinStyle.Size size=IxdalinStyle.Size.Standard) : this(size)
        {
            Text = text;

            IconLeft = icon;

            m_style.ItemType = type;

            if (type == ListViewItemStyle.ItemTypeEnum.Action || type == ListViewItemStyle.ItemTypeEnum.Link)
                m_focusOnClick = false;

            if (control != null)
            {
                control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                // Example: with a 120x48 item and a 40x20 control, the control lands at (80, 28)
                // and moves with the right edge when the item is resized.
                control.Location = new Point(Width - control.Width, Height - control.Height);

                Controls.Add(control);
            }
        }

        /// <summary>
        /// Defines the explicit theme for this instance (defaults to ThemeEnum::Light)
        /// </summary>
        public ThemeEnum Theme
        {
            get { return m_theme; }
            set
            {
                m_theme = value;
                // Each theme picks its own color table; after the colors are applied, the children
                // receive the same value through this setter, which recurses down the tree.
                Color[][][] flags = null;
                switch (value)
                {
                    case ThemeEnum.Dark: flags = ListViewItemStyle.DarkColorTable; break;
                    case ThemeEnum.Expert: flags = ListViewItemStyle.ExpertColorTable; break;
                    case ThemeEnum.Light: flags = ColorScheme.ListViewDefaultColorTable; break;
                }
                m_style.SetColors(flags);

                m_items.ForEach(i => { i.Theme = value; });

                Invalidate();
            }
        }

        protected ListViewItemStyle m_style;

        /// <summary>
        /// The same object as m_style, exposed as its base type.
        /// </summary>
        public IxdalinStyle Style => m_style;

        public string Label
        {
            get
            {
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// Raises ReadOnlyChanged on every assignment, even when the value stays the same.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                m_readOnly = value;
                ReadOnlyChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Always reads Default and ignores assignments, so SetDisplayStatus repaints for any state
        /// other than Default.
        /// </summary>
        public ControlStatus Status { get => ControlStatus.Default; set { } }

        public int TopLevelHeigh => Style.Height;

        public bool HasStatusArea => true;
        /// <summary>
        /// Position among the parent's controls, or -1 when there is no parent.
        /// </summary>
        public int Index
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.Controls.IndexOf(this);
                }
                return -1;
            }
        }

        /// <summary>
        /// When true, OnPaint also draws the navigation bar while the pointer hovers, not only
        /// while the item is selected.
        /// </summary>
        public bool HotTracking { get; set; }

        public string SecondLine { get; set; }

        /// <summary>
        /// Defaults to Right, so AddItem creates a SubMenuPanel unless this is set to Down before
        /// the first child is added.
        /// </summary>
        internal ExpandDirection ExpandDir = ExpandDirection.Right;

        /// <summary>
        /// A value that starts with "&lt;svg" switches OnPaint to rasterizing the markup instead of
        /// rendering a glyph.
        /// </summary>
        public virtual string IconLeft
        {
            get { return m_leftIcon; }
            set
            {
                m_leftIcon = value;
                if (value != null && value.StartsWith("<svg"))
                    m_useSvgIcon = true;
            }
        }

        public string IconRight { get; set; }

        /// <summary>
        /// In icon-only mode, hovering shows Text as a tooltip and OnPaint stops after the icons
        /// and border. Only children stacked Down follow the change; sub menu children keep their
        /// own setting.
        /// </summary>
        public bool LeftIconOnly
        {
            get { return m_leftIconOnly; }
            set
            {
                m_leftIconOnly = value;
                if (ExpandDir == ExpandDirection.Down)
                    m_items.ForEach(x => x.LeftIconOnly = value);
            }
        }

        /// <summary>
        /// Stored in its own backing field instead of going through the base setter.
        /// </summary>
        public override string Text { get; set; }

        // Mono takes the window caption from Text and fails on null; items without text get an empty caption.
        protected override CreateParams CreateParams
        {
            get { CreateParams cp = base.CreateParams; cp.Caption = cp.Caption ?? ""; return cp; }
        }


        public ListViewItemStyle.ItemTypeEnum ItemType => m_style.ItemType;

        private bool m_selectable = true;

        /// <summary>
        /// The getter is internal. Turning selection off goes through Selected, so both selection
        /// events fire, and a handler that cancels leaves the item selected.
        /// </summary>
        public bool Selectable
        {
            internal get { return m_selectable; }
            set
            {
                m_selectable = value;
                if (Selected && value == false)
                    Selected = false;
            }
        }

        /// <summary>
        /// Write-only. PaintBorder then also draws the left edge, plus a top line when this is the
        /// first control of its parent.
        /// </summary>
        internal bool BorderAround { set { m_borderAround = value; } }

        /// <summary>
        /// One tooltip shared by all items, created on the first hover over an icon-only item.
        /// </summary>
        private static ToolTip s_toolTip;

        /// <summary>
        /// If selected the item uses active colors
        /// </summary>
        public virtual bool Selected
        {
            get { return m_selected; }
            set { SetSelected(value); }
        }

        /// <summary>
        /// Same rules as Selected, but it notifies only the style's OnSelectionChanged and not the
        /// public events. Radio peers are cleared through it; a peer being set to false never walks
        /// its own RadioSet, so the clearing can't loop.
        /// </summary>
        public bool SelectedNoEvent
        {
            get { return m_selected; }
            set
            {
                if (!m_selectable)
                    value = false;
                if (value != m_selected)
                {
                    m_selected = value;
                    if (value)
                    {
                        if (RadioSet != null)
                        {
                            foreach (ListItem i in RadioSet)
                            {
                                if (i != this)
                                    i.SelectedNoEvent = false;
                            }
                        }
                    }
                    m_style.OnSelectionChanged(this, new SelectedEventArgs(this, value));
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Passes the flag to every child recursively and repaints each one at once. While it is
        /// set, PaintBorder skips the borders and SubMenuPanel.Toggle ignores clicks.
        /// </summary>
        internal bool Animating
        {
            get { return m_animating; }
            set
            {
                m_animating = value;
                m_items.ForEach(i =>
                {
                    i.Animating = value;
                    i.Refresh();
                });
            }
        }

        /// <summary>
        /// An unselectable item is forced to false, and an unchanged value does nothing.
        /// BeforeSelectionChanged runs before any state changes so it can veto; radio peers are
        /// cleared silently, and SelectionChanged fires only after the repaint is queued.
        /// </summary>
        private void SetSelected(bool selected, bool mouse = false)
        {

            if (!m_selectable)
                selected = false;
            if (selected != m_selected)
            {
                MouseCancelEventArgs e = new MouseCancelEventArgs(mouse);
                BeforeSelectionChanged?.Invoke(this, e);
                if (e.Cancel)
                    return;

                m_selected = selected;
                if (selected)
                {
                    if (RadioSet != null)
                    {
                        foreach (ListItem i in RadioSet)
                        {
                            if (i != this)
                                i.SelectedNoEvent = false;
                        }
                    }
                }

                Invalidate();

                SelectionChanged?.Invoke(this, new SelectedEventArgs(this, selected));
            }
        }

        /// <summary>
        /// Changing the value swaps the right glyph and animates the height over 400 ms, down to
        /// Style.Height when collapsing or up to m_requiredHeight when expanding. Example: a 48 px
        /// row with two visible 48 px Down children has m_requiredHeight 144 and grows from 48 to
        /// 144.
        /// </summary>
        public bool Collapsed
        {
            get { return m_collapsed; }
            set

            {
                if (value == m_collapsed)
                    return;

                m_collapsed = value;

                IconRight = m_collapsed ? "\uE147" : "\uE296";

                int targetHeight = m_requiredHeight;

                if (m_collapsed)
                    targetHeight = Style.Height;

                // Layout stays suspended for the whole animation and is resumed only in the
                // completion callback; the children are marked animating so their borders aren't
                // drawn mid-way.
                SuspendLayout();
                Animating = true;
                m_items.ForEach(i => i.Invalidate());

                // The path starts from the current Height, so a change made during an animation
                // continues from wherever the height is.
                Animator animator = new Animator(new Path((float)Height, (float)targetHeight, 400));
                animator.Play(new SafeInvoker<float>(h =>
                {
                    Height = (int)h;

                    m_items.ForEach(i => i.Invalidate());
                    Animated?.Invoke(this, new EventArgs());
                }, this), new SafeInvoker(() =>
                {
                    ResumeLayout();
                    Animating = false;
                    AnimationDone?.Invoke(this, new EventArgs());
                }, this));
            }
        }


        /// <summary>
        /// Panel hosted directly on the form that holds the children of a Right-expanding item. It
        /// opens by growing from zero height, and it hides on a second toggle, when an unrelated
        /// panel opens, when a child without its own sub menu is clicked, or when the timer finds
        /// the pointer outside it.
        /// </summary>
        internal class SubMenuPanel : Panel
        {
            /// <summary>
            /// Every panel subscribes in its constructor, and Show invokes it before opening, so
            /// each other panel decides whether to close.
            /// </summary>
            public static Action<SubMenuPanel> beforeMenuShown;

            /// <summary>
            /// Fires every 200 ms once a child has been entered. SynchronizingObject makes Elapsed
            /// run on the panel's UI thread.
            /// </summary>
            public System.Timers.Timer MouseTimer;
            public Point LastMouseLocation = Point.Empty;

            private ListItem OwnerControl;
            private bool m_expanded;
            /// <summary>
            /// -1 means the open height hasn't been recorded yet; the first Show or HideMenu
            /// captures the panel's height at that moment.
            /// </summary>
            private int m_targetHeight = -1;

            public SubMenuPanel(ListItem owner)
            {
                OwnerControl = owner;

                Padding = new Padding(0);
                Margin = new Padding(0);
                MouseTimer = new System.Timers.Timer(200);
                MouseTimer.Elapsed += MouseTimer_Elapsed;

                MouseTimer.SynchronizingObject = this;

                beforeMenuShown += OnOtherMenushown;
            }

            /// <summary>
            /// Removes the VisibleChanged handlers that OnControlAdded attached to each child.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                foreach (Control c in Controls)
                {
                    c.VisibleChanged -= Control_VisibleChanged;
                }

                base.Dispose(disposing);
                MouseTimer.Stop();
                MouseTimer.Elapsed += MouseTimer_Elapsed;
            }



            /// <summary>
            /// True when any direct child ListItem has its own sub menu visible and attached, which
            /// keeps this panel open while the nested one is in use.
            /// </summary>
            private bool ChildItemsVisible()
            {
                foreach (Control child in Controls)
                {
                    if (child is ListItem childItem && childItem.SubMenu is SubMenuPanel chhildMenu)
                        if (chhildMenu.Visible == true && chhildMenu.Parent != null)
                            return true;
                }
                return false;
            }

            /// <summary>
            /// Records the open height before shrinking if it isn't known yet, and clears
            /// m_expanded so the next Toggle opens the panel again.
            /// </summary>
            private void HideMenu()
            {
                this.Hide();
                if (m_targetHeight == -1)
                    this.m_targetHeight = this.Height;
                this.Height = -1;
                m_expanded = false;
            }



            /// <summary>
            /// parentHeight is the owner's row height, used when Show has to pull the panel up.
            /// Clicks made while the owner is animating are ignored.
            /// </summary>
            public void Toggle(int parentHeight)
            {
                if (OwnerControl != null && OwnerControl.Animating)  // make sure animation is over
                    return;

                if (m_expanded)
                {
                    HideMenu();
                    return;
                }
                Show(300, parentHeight);
            }

            /// <summary>
            /// Sequence: record the target height, let the other panels close, place the panel in
            /// form coordinates, attach it to the form, then animate the height from 0 over
            /// animationTime milliseconds.
            /// </summary>
            private void Show(ulong animationTime, int parentHeight)
            {
                if (m_targetHeight == -1)
                    m_targetHeight = this.Height;

                // sub menu panels register here to close each other before opening.
                beforeMenuShown?.Invoke(this);

                // Without a form nothing is shown, although the other panels have already been
                // told to close.
                Form form = OwnerControl.FindForm();
                if (form == null)
                    return;

                // In a Vertical list the panel opens to the right of the owner, offset only by
                // CollapsedWidth in icon-only mode; in a Horizontal list it opens below. The point
                // is converted from the owner's parent to the screen and then to the form's client
                // area.
                int x = OwnerControl.Location.X;
                int y = OwnerControl.Location.Y;
                if (OwnerControl.m_orientation == Orientation.Vertical)
                {
                    if (OwnerControl.LeftIconOnly)
                        x += ListItem.CollapsedWidth;
                    else
                        x += OwnerControl.Width;
                }
                else
                    y += OwnerControl.Height;

                Point p = form.PointToClient(OwnerControl.Parent.PointToScreen(new Point(x, y)));

                // The panel is shifted so it stays inside the form's bounds when it would run past
                // the bottom (of the client area, where p lies) or right edge.
                if (p.Y + m_targetHeight > form.ClientSize.Height)
                    p.Y = form.ClientSize.Height - m_targetHeight - parentHeight;
                // Example: form width 800, panel width 240, p.X 700: p.X becomes 560.
                if (p.X + this.Width > form.Width)
                    p.X = form.Width - this.Width;

                this.Location = p;

                // The panel starts at zero height so the animation grows it to m_targetHeight.
                if (OwnerControl.m_orientation == Orientation.Vertical)
                    this.Height = 0;
                else
                    Height = 0;


                // Added to the form only once; BringToFront makes it float above the form's other
                // controls.
                if (!form.Controls.Contains(this))
                    form.Controls.Add(this);
                this.BringToFront();

                // Removing the handler before adding it leaves each child with a single
                // subscription however often Show runs.
                foreach (Control c in Controls)
                {
                    c.MouseEnter -= Control_MouseEnter;
                    c.MouseEnter += Control_MouseEnter;
                }

                // Blocks Toggle until the completion callback clears the flag again.
                this.OwnerControl.Animating = true;

                // Shown before the animation, so a panel that another one closes while it opens
                // stays closed and counts as closed (its owner's next click opens it).
                Visible = true;
                Animator animator = new Animator(new Path(0, (float)m_targetHeight, animationTime));
                animator.Play(new SafeInvoker<float>(h =>
                {
                    Height = (int)h;
                }, this), new SafeInvoker(() =>
                {
                    // Uses Visible instead of true, so a panel hidden by another one during its
                    // animation doesn't count as expanded.
                    OwnerControl.Animating = false;
                    m_expanded = Visible;
                    Invalidate();
                }, this));
            }

            /// <summary>
            /// Hides the panel and stops the timer only when the pointer is outside it and no
            /// nested sub menu is open; the next MouseEnter on a child restarts the timer.
            /// </summary>
            private void MouseTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                bool b = ClientRectangle.Contains(PointToClient(Cursor.Position));
                if (b == false)
                {
                    if (!ChildItemsVisible())
                    {
                        MouseTimer.Enabled = false;
                        HideMenu();
                    }
                }
            }

            /// <summary>
            /// Walks up the parent chain of the panel being shown. This panel stays open only if it
            /// is one of those ancestors; otherwise it stops its timer and hides.
            /// </summary>
            protected void OnOtherMenushown(ListItem.SubMenuPanel menu)
            {
                if (menu == this)
                    return;

                Control parent = menu.Parent;
                bool ischild = false;
                while (parent != null)
                {
                    if (parent == this)
                    {
                        ischild = true;
                        break;
                    }

                    parent = parent.Parent;
                }

                if (ischild == false)
                {
                    MouseTimer.Enabled = false;

                    HideMenu();
                }
            }

            /// <summary>
            /// Starts the leave check the first time the pointer enters any child.
            /// </summary>
            private void Control_MouseEnter(object sender, EventArgs e)
            {
                if (!MouseTimer.Enabled)
                {
                    MouseTimer.Enabled = true;
                    MouseTimer.Start();
                }
            }


            protected override void OnControlAdded(ControlEventArgs e)
            {
                base.OnControlAdded(e);
                // Showing or hiding a child re-stacks the owner's children and resizes this panel.
                e.Control.VisibleChanged += Control_VisibleChanged;
                // A chosen item closes the menu (an item with a menu of its own opens that one).
                e.Control.Click += (s, a) => { if ((s as ListItem)?.SubMenu == null) HideMenu(); };
            }

            /// <summary>
            /// Lets UpdateHeight close or open the gap left by a child that became hidden or
            /// visible.
            /// </summary>
            private void Control_VisibleChanged(object sender, EventArgs e)
            {
                OwnerControl?.UpdateHeight();
            }
        }



        /// <summary>
        /// Created by AddItem only for Right expansion; while it is null, OnMouseUp toggles
        /// Collapsed instead.
        /// </summary>
        internal ListItem.SubMenuPanel SubMenu;
        /// <summary>
        /// When false, OnMouseDown doesn't call Focus and WndProc drops WM_SETFOCUS.
        /// </summary>
        protected bool m_focusOnClick = true;
        /// <summary>
        /// Alternative left icon: a bitmap from ImageList, used only when the index is inside the
        /// list.
        /// </summary>
        internal int IconIndex = -1;
        internal List<Bitmap> ImageList;

        /// <summary>
        /// Stacks the children top to bottom at Left 0; hidden children keep their slot position
        /// but take no height. Right expansion starts at 0 and sizes SubMenu, so it needs a prior
        /// AddItem, for example three visible 48 px children give 144. Down starts below the item's
        /// own row, records m_requiredHeight every time, and changes Height only while expanded.
        /// </summary>
        internal void UpdateHeight()
        {
            int y = ExpandDir == ExpandDirection.Right ? 0 : Style.Height;
            foreach (ListItem item in m_items)
            {
                item.Top = y;
                if (item.Visible)
                    y += item.Height;
                item.Left = 0;
            }


            if (ExpandDir == ExpandDirection.Right)
            {
                SubMenu.Height = y;
            }
            else
            {
                if (!m_collapsed)
                    Height = y;
                m_requiredHeight = y;
            }
        }

        /// <summary>
        /// Passing -1 for width uses this item's current width. The anchors stretch the children
        /// with their container. For Right expansion the panel takes the width of the latest child
        /// added. Afterwards the layout is rebuilt and the right glyph is set to match the expand
        /// direction.
        /// </summary>
        public void AddItem(ListItem item, int width = -1)
        {
            SuspendLayout();
            m_items.Add(item);
            if (width == -1)
                width = Width;

            item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            item.Width = width;
            if (ExpandDir == ExpandDirection.Right)
            {
                if (SubMenu == null)
                    SubMenu = new SubMenuPanel(this);
                SubMenu.Width = width;
                SubMenu.Controls.Add(item);
            }
            else
            {
                Controls.Add(item);
            }



            UpdateHeight();
            IconRight = ExpandDir == ExpandDirection.Right ? "\uE181" : "\uE147";

            ResumeLayout();

        }

        /// <summary>
        /// Width of an item in icon-only mode; Show also uses it to offset a sub menu.
        /// </summary>
        public static int CollapsedWidth => WinUtil.REM_3_0;
        
        public void SetDisplayStatus(ControlStatus state, string message)
        {
            bool imprt = Status != state;

            Status = state;
            if (imprt)
                Invalidate();
        }

        private bool m_leftIconOnly;


        /// <summary>
        /// Skipped while animating and when the style has fewer than four borders. Border 1 colors
        /// the top line and border 3 the bottom line, plus the optional left edge.
        /// </summary>
        protected virtual void PaintBorder(PaintEventArgs e)
        {
            if (Animating)  // We don't want pens to flicker on animation  
                return;
            if (Style.Borders == null || Style.Borders.Length < 4)
                return;

            using (Pen p = new Pen(Style.Borders[1].Color))
            {

                e.Graphics.DrawLine(p, 0, 0, Width, 0);
            }
            using (Pen p = new Pen(Style.Borders[3].Color))
            {

                e.Graphics.DrawLine(p, 0, Height - 1, Width, Height - 1);

                if (m_borderAround)
                {
                    e.Graphics.DrawLine(p, 0, 0, 0, Height);
                    if (Parent != null && Parent.Controls[0] == this)
                        e.Graphics.DrawLine(p, 0, 0, Width, 0);
                }
            }
        }


        /// <summary>
        /// Carries the item and its new selection state.
        /// </summary>
        public class SelectedEventArgs : EventArgs
        {
            public ListItem SelectedItem { get; private set; }
            public bool Selected { get; private set; }

            public SelectedEventArgs(ListItem item, bool selected)
            {
                SelectedItem = item;
                Selected = selected;
            }
        }
        /// <summary>
        /// IsMouse is true only when the change comes from a click in OnMouseUp.
        /// </summary>
        public class MouseCancelEventArgs : CancelEventArgs
        {
            bool m_mouse;
            public bool IsMouse => m_mouse;
            public MouseCancelEventArgs(bool mouse)
            {
                m_mouse = mouse;
            }
        }



        /// <summary>
        /// Children in the order they were added, used by both expand modes.
        /// </summary>
        private List<ListItem> m_items = new List<ListItem>();
        internal bool m_animating;


        /// <summary>
        /// Placeholders in the SVG markup that are replaced by hex colors before rasterizing.
        /// </summary>
        private const string BackKEY = "_BACK_COLOR_";
        private const string ForeKEY = "_FORE_COLOR_";

        /// <summary>
        /// Rasterizing tasks keyed by "fore_back" hex. The task is stored as soon as it starts, so
        /// later paints don't start it again, and they draw it only once it has completed.
        /// </summary>
        Dictionary<string, Task<Bitmap>> m_bitmapByColors = new Dictionary<string, Task<Bitmap>>();

        /// <summary>
        /// Time of the previous mouse-up, used to drop a second release that comes within the
        /// double-click time.
        /// </summary>
        private DateTime LastClick;
        /// <summary>
        /// Called by the style whenever the state changes. Colors are copied and a repaint queued
        /// only when the fore, back or border color actually differs.
        /// </summary>
        private void OnStateChange(IxdalinStyle.State s)
        {
            if (s.HasFlag(IxdalinStyle.State.Hover))
            {
                if (LeftIconOnly)
                {
                    if (s_toolTip == null)
                    {
                        s_toolTip = new System.Windows.Forms.ToolTip();

                        s_toolTip.ShowAlways = true;
                        s_toolTip.InitialDelay = 500;
                        s_toolTip.AutoPopDelay = 10000;
                        s_toolTip.ReshowDelay = 500;
                    }
                    s_toolTip.SetToolTip(this, Text);
                }
            }
            if (ForeColor != Style.ForeColor || BackColor != Style.BackColor || Style.BorderColor != m_lastBorder)
            {
                ForeColor = Style.ForeColor;
                BackColor = Style.BackColor;

                m_lastBorder = Style.BorderColor;
                Invalidate();
            }
        }

        /// <summary>
        /// LastClick is updated even for releases that are ignored. Example: with a 500 ms
        /// double-click time, a release 300 ms after the previous one does nothing. An item with
        /// children opens its sub menu or flips Collapsed and never changes its selection.
        /// Otherwise the icon events run first and a cancelled right icon click skips the selection
        /// toggle.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            DateTime lastClick = LastClick;
            LastClick = DateTime.Now;
            if ((LastClick - lastClick).TotalMilliseconds < SystemInformation.DoubleClickTime)
                return;

            if (m_items.Count > 0)
            {
                if (this.SubMenu != null)
                {
                    SubMenu.Toggle(Height);
                    return;
                }

                Collapsed = !Collapsed;
            }
            else
            {
                if (IconLeft != null && Style.GetIconLefttRect().Contains(e.Location))
                {
                    LeftIconClicked?.Invoke(this, new EventArgs());
                }

                if (IconRight != null && Style.GetIconRightRect().Contains(e.Location))
                {
                    CancelEventArgs args2 = new CancelEventArgs();
                    RightIconClicked?.Invoke(this, args2);
                    if (args2.Cancel)
                        return;
                }
                SetSelected(!Selected, true);
            }
        }

        /// <summary>
        /// Takes standard input focus unless the item was made non-focusing.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (m_focusOnClick)
                Focus();  // Using standard input focus here
        }

        /// <summary>
        /// Shows the hand cursor over a drawable left icon and over the right icon, except over the
        /// glyph that OnPaint hides on unselected items.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if ((IconLeft != null || IconIndex != -1 && ImageList != null && ImageList.Count > IconIndex)
                && Style.GetIconLefttRect().Contains(e.Location))
            {
                Cursor = HdpiCursor.SystemHandCursor;
            }
            else if (IconRight != null && Style.GetIconRightRect().Contains(e.Location))
            {
                if (IconRight == "\uE118" && Selected == false)
                    Cursor = Cursors.Default;
                else
                    Cursor = HdpiCursor.SystemHandCursor;
            }
            else
                Cursor = Cursors.Default;
        }

        /// <summary>
        /// Focus messages are dropped for items that must not take focus, so even programmatic
        /// focus doesn't land on them.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SETFOCUS && !m_focusOnClick)
                return;

            base.WndProc(ref m);
        }

        /// <summary>
        /// Repaints after a move, because PaintBorder's top line depends on the item's position
        /// among its siblings.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
	    {
		    base.OnLocationChanged(e);
		    Invalidate();
	    }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            Invalidate();
        }

        /// <summary>
        /// Fills only the clip rectangle, with a fixed dark gray when there is no style.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            using (SolidBrush brush = new SolidBrush(Style != null ? Style.BackColor : IxdalinColors2.IxdalinDarkGray))
            {
                pevent.Graphics.FillRectangle(brush, pevent.ClipRectangle);
            }
        }

        /// <summary>
        /// The explicit IIxdalinControl and IControl members forward to the control's own events
        /// and properties, so code holding an interface shares the same subscriptions and values.
        /// </summary>
        event EventHandler IIxdalinControl.GotFocus
        {
            add
            {
                GotFocus += value;
            }
            remove
            {
                GotFocus -= value;
            }
        }

        event EventHandler IIxdalinControl.LostFocus
        {
            add
            {
                LostFocus += value;
            }
            remove
            {
                LostFocus -= value;
            }
        }

        event MouseEventHandler IIxdalinControl.MouseDown
        {
            add
            {
                MouseDown += value;
            }
            remove
            {
                MouseDown -= value;
            }
        }

        event MouseEventHandler IIxdalinControl.MouseUp
        {
            add
            {
                MouseUp += value;
            }
            remove
            {
                MouseUp -= value;
            }
        }

        event MouseEventHandler IIxdalinControl.MouseMove
        {
            add
            {
                MouseMove += value;
            }
            remove
            {
                MouseMove -= value;
            }
        }

        event EventHandler IIxdalinControl.MouseLeave
        {
            add
            {
                MouseLeave += value;
            }
            remove
            {
                MouseLeave -= value;
            }
        }
        event EventHandler IIxdalinControl.MouseEnter
        {
            add
            {
                MouseEnter += value;
            }
            remove
            {
                MouseEnter -= value;
            }
        }

        event EventHandler IIxdalinControl.EnabledChanged
        {
            add
            {
                EnabledChanged += value;
            }
            remove
            {
                EnabledChanged -= value;
            }
        }

        event EventHandler IControl.TextChanged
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

        event EventHandler IControl.Click
        {
            add
            {
                this.Click += value;
            }
            remove
            {
                this.Click -= value;
            }
        }

        bool IControl.Enabled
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

        int IControl.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }

        int IControl.Left
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }

        string IControl.Name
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

        int IControl.Top
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }

        int IControl.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        /// <summary>
        /// Border color applied last; OnStateChange compares against it to avoid needless repaints.
        /// </summary>
        private Color m_lastBorder = Color.Empty;

        private string m_leftIcon;
        private bool m_borderAround;

        /// <summary>
        /// Set by IconLeft when the value is SVG markup.
        /// </summary>
        private bool m_useSvgIcon;

        /// <summary>
        /// Paint order: navigation bar, left glyph or SVG, ImageList bitmap, border, then, unless
        /// icon-only, text and right icon.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var controlState = Style.GetStyleState();
            var navColor = Style.GetNavElementColor(controlState);

            // The bar uses Style.Height rather than Height, so it covers only the row itself and
            // not the area of expanded Down children.
            if (Selected == true || (HotTracking == true && controlState.HasFlag(IxdalinStyle.ControlState.Hover)))
            {
                using (SolidBrush brush = new SolidBrush(navColor))
                {
                    if (m_orientation == Orientation.Vertical)
                        e.Graphics.FillRectangle(brush, new Rectangle(0, 0, WinUtil.REM_0_25, Style.Height));
                    else
                    {
                        if (!LeftIconOnly)
                            e.Graphics.FillRectangle(brush, new Rectangle(0, Style.Height - WinUtil.REM_0_25, Width, WinUtil.REM_0_25));
                    }
                }
            }

            bool iconDrawn = false;
            if (IconLeft != null)
            {
                iconDrawn = true;
                Rectangle iconRect = Style.GetIconLefttRect();

                if (m_useSvgIcon == false)
                {
                    Style.RenderIcon(IconLeft, e.Graphics, ForeColor, IxdalinStyle.Icon.Left);

                }
                else
                {
                    // Enlarges the icon rectangle by 20 percent on each side. Example: 24x24 at
                    // (10,12) gives a spacing of 4 and a 32x32 rectangle at (6,8).
                    int widthSpacing = (int)((float)iconRect.Width * 0.2);
                    int heigtSpace = (int)((float)iconRect.Height * 0.2);
                    iconRect = new Rectangle(iconRect.X - heigtSpace, iconRect.Y - heigtSpace, iconRect.Width + 2 * widthSpacing, iconRect.Height + 2 * heigtSpace);
                    string foreHex = GetColorHex(ForeColor);
                    string backHex = GetColorHex(BackColor);
                    // Each color pair, such as normal, hover or selected, gets its own bitmap.
                    string bmpKey = string.Format("{0}_{1}", foreHex, backHex);
                    if (m_bitmapByColors.TryGetValue(bmpKey, out Task<Bitmap> cachedSvg))
                    {
                        if (cachedSvg.IsCompleted && cachedSvg.Result != null)
                            e.Graphics.DrawImage(cachedSvg.Result, iconRect.Location);
                    }
                    else
                    {
                        if (IconLeft.StartsWith("<svg"))
                        {
                            string svgStr = IconLeft;
                            svgStr = svgStr.Replace(ForeKEY, foreHex);
                            svgStr = svgStr.Replace(BackKEY, backHex);
                            Task<Bitmap> map = SVG.ToBitmap(svgStr, iconRect.Size);
                            m_bitmapByColors.Add(bmpKey, map);
                            // Once rendering has finished, the repaint is posted back to the UI
                            // thread so the cached bitmap gets drawn.
                            map.ContinueWith(t => BeginInvoke(new Action(Invalidate)));
                        }
                    }

                }
            }

            // Each dimension is clamped to a Height x Height square on its own and the result is
            // centered. Example: Height 48 and a 32x64 image give 32x48 at (8,0).
            if (IconIndex != -1 && ImageList != null && ImageList.Count > IconIndex)
            {
                iconDrawn = true;
                Bitmap img = ImageList[IconIndex];
                if (img != null)
                {
                    RectangleF recImg = new Rectangle(0, 0, Height, Height);

                    float imgHeight = img.Height;
                    float imgWidth = img.Width;
                    if (imgHeight > recImg.Height)
                        imgHeight = recImg.Height;
                    if (imgWidth > recImg.Width)
                        imgWidth = recImg.Width;

                    recImg = new RectangleF((recImg.Width - imgWidth) / 2, (recImg.Height - imgHeight) / 2, imgWidth, imgHeight);
                    e.Graphics.DrawImage(ImageList[IconIndex], recImg);
                }

            }

            PaintBorder(e);

            // Icon-only items draw neither text nor the right icon.
            if (LeftIconOnly)
                return;

            if (Text != null)
            {
                // The last two arguments reserve room for the left and right icons when they are
                // present.
                Rectangle recT = Style.GetTextRect(this.Width, iconDrawn ? 1 : 0, IconRight != null ? 1 : 0);
                TextRenderer.DrawText(e.Graphics, Text, Font, recT, Style.ForeColor, Style.BackColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoClipping | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);

            }

            if (IconRight != null)
            {
                // Expand glyphs are drawn in the navigation color. The glyph checked next is drawn
                // only while the item is selected.
                var color = ForeColor;
                if (IconRight == "\uE181" || IconRight == "\uE147" || IconRight == "\uE181")
                    color = navColor;
                if (IconRight == "\uE118" && Selected == false)
                    return;
                Style.RenderIcon(IconRight, e.Graphics, color, IxdalinStyle.Icon.Right);
            }
        }

        /// <summary>
        /// RGB as six hex digits without alpha. Example: FromArgb(255, 10, 20, 30) gives "0A141E".
        /// </summary>
        private string GetColorHex(Color color) => string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Margin = new Padding(0);
            Name = "ListItem";
            Size = new Size(120, 48);
            ResumeLayout(false);
        }
        #endregion

        private IContainer components;
    }


    /// <summary>
    /// Title row with the dark color table, a minimum height of REM_4 and no selection.
    /// </summary>
    public class ListItemAppName : ListItem
    {
        private IContainer components;

        public ListItemAppName() : base(IxdalinStyle.Size.Standard)
        {
            InitializeComponent();

            m_style.SetColors(ListViewItemStyle.DarkColorTable);
            MinimumSize = new Size(Width, WinUtil.REM_4);
            Selectable = false;
        }

        /// <summary>
        /// Reports a left icon only in icon-only mode, so in full mode OnPaint skips the glyph and
        /// the text gets no icon space.
        /// </summary>
        public override string IconLeft
        {
            get { return LeftIconOnly ? base.IconLeft : null; }
            set { base.IconLeft = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs after the base constructor, so it overrides the base item type with Title and sets
        /// the fixed glyphs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            IconRight = "\uE0F0";
            IconLeft = "\uE1C1";
            m_style.ItemType = ListViewItemStyle.ItemTypeEnum.Title;
        }
    }
}
