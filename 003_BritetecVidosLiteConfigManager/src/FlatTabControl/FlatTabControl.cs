/*
 * A custom-drawn tab control that paints flat tab headers with a baseline and an underline under
 * the selected tab, an optional delete glyph and a trailing "+" tab, and an animated placeholder
 * when there are no tabs. The mouse handlers store hover, press and delete-glyph state in fields,
 * and GetPaintTools reads those fields when it picks brushes for each tab. Tab names can be edited
 * in place: a double-click, F2 or SetTabToEditMode starts editing, the key handlers change the
 * text through ChangeText, and each paint measures the characters so that mouse positions map to
 * character indexes and the Win32 caret can be placed. A native up-down scroller child, when
 * present, is subclassed so that DrawIcons paints its arrows. Nested classes script two moving,
 * fading squares and render them into frame bitmaps, which are cached per background colour and
 * cycled by a timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace FlatTabControl
{
  /// <summary>
  /// Headers are drawn entirely by OnPaint and DrawControl on top of the native tab control, which
  /// still supplies tab geometry through GetTabRect and DisplayRectangle.
  /// </summary>
  [ToolboxBitmap(typeof(TabControl))]
  public class FlatTabControl : TabControl
  {
    /// <summary>
    /// Each colour pair goes to GetBrush as top and bottom colours. Equal entries give a solid
    /// brush; different ones give a vertical gradient. These arrays are public static, so changing
    /// one affects every instance.
    /// </summary>
    public static Color[] backgroundDisabled = new Color[2]
    {
      IxdalinColors2.IxdalinLightGrayW75,
      IxdalinColors2.IxdalinLightGrayW75
    };
    public static Color[] backgroundNotSelected = new Color[2]
    {
      IxdalinColors2.IxdalinWhite,
      IxdalinColors2.IxdalinWhite
    };
    public static Color[] backgroundSelected = new Color[2]
    {
      IxdalinColors2.IxdalinWhite,
      IxdalinColors2.IxdalinWhite
    };
    public static Color[] backgroundSelectedMouseDown = new Color[2]
    {
      IxdalinColors2.IxdalinWhite,
      IxdalinColors2.IxdalinWhite
    };
    public static Color[] backgroundMouseHover = new Color[2]
    {
      IxdalinColors2.IxdalinWhite,
      IxdalinColors2.IxdalinWhite
    };
    /// <summary>
    /// GetPaintTools picks the text colour in this order: disabled, then hover, then selected
    /// (pressed or not), then not selected.
    /// </summary>
    private static Color tabTextDisabled = IxdalinColors.IxdalinGray50;
    public static Color tabTextSelected = IxdalinColors2.IxdalinDarkBlue;
    private static Color tabTextSelectedMouseDown = IxdalinColors2.IxdalinLightBlue;
    public static Color tabTextNotSelected = IxdalinColors.IxdalinBlack;
    public static Color tabTextHover = IxdalinColors2.IxdalinLightBlueB25;
    /// <summary>
    /// Border colours become the tab outline pen, which is drawn only when
    /// ColorScheme.TabControlTabsBorders is set. borderDefault is the fallback when no other pen
    /// was made.
    /// </summary>
    private static Color borderDefault = IxdalinColors.IxdalinGray75;
    private static Color borderDisabled = IxdalinColors.IxdalinGray10;
    private static Color borderSelected = IxdalinColors.IxdalinGray75;
    private static Color borderSelectedMouseDown = IxdalinColors.IxdalinGray75;
    private static Color borderNotSelected = IxdalinColors.IxdalinGray75;
    private static Color borderNotSelectedMouseDown = IxdalinColors.IxdalinGray75;
    /// <summary>
    /// Baseline colours: the thin line along the header bottom and the thicker underline under the
    /// selected tab.
    /// </summary>
    public static Color baseLineNotSelectedColor = IxdalinColors2.IxdalinDarkGrayW75;
    public static Color baseLineSelectedColor = ColorScheme.BlueBarActive;
    /// <summary>
    /// Outline drawn around the page area when both PaintPages and Border are true.
    /// </summary>
    private static Pen pBorder = new Pen(SystemColors.ControlDark);
    /// <summary>
    /// These pens are static and are built again in every constructor from the current colours and
    /// WinUtil widths, so creating a new instance changes the pens that all instances draw with.
    /// </summary>
    public static Pen baseLineNotSelected = new Pen(FlatTabControl.baseLineNotSelectedColor, (float) WinUtil.LU_1);
    public static Pen baseLineSelected = new Pen(FlatTabControl.baseLineSelectedColor, (float) WinUtil.LU_2);
    /// <summary>
    /// Fills the header strip above the pages, and again the strip to the right of the last tab.
    /// </summary>
    public static SolidBrush HeaderBG = new SolidBrush(ColorScheme.GroupBoxBackColor);
    /// <summary>
    /// Background of the selected tab while its name is being edited.
    /// </summary>
    private static Color[] editMode = new Color[2]
    {
      Color.White,
      Color.White
    };
    /// <summary>
    /// DrawControl fills the whole client area with PageBGWin when UseWindowDefBG is set, and with
    /// PageBG otherwise. The constructor replaces both brushes.
    /// </summary>
    private static SolidBrush PageBG = new SolidBrush(ColorScheme.TabPageBackgroundColor);
    private static SolidBrush PageBGWin = new SolidBrush(ColorScheme.DialogBackgroundColor);
    /// <summary>
    /// Index of the tab under the pointer at mouse-down, or -1 once the button is released;
    /// GetPaintTools uses it for the pressed look. The "last" copy survives the release, so a later
    /// press on that same tab can hit its delete glyph.
    /// </summary>
    private int m_mouseDownIndex = -1;
    private int m_lastMouseDownIndex = -1;
    /// <summary>
    /// setMouseTabIndex changes this only while the pointer is over some tab; over empty header
    /// space the previous value stays. Mouse-leave resets it to -1.
    /// </summary>
    private int m_mouseHoverIndex = -1;
    private bool m_namesEditable = true;
    private bool m_editable = true;
    /// <summary>
    /// Index of the tab whose name is being edited, or -1 when none is.
    /// </summary>
    private int m_editModeIndex = -1;
    /// <summary>
    /// Character indexes into the edited tab text. Start is the anchor and End moves with drags and
    /// arrow keys; they may be in either order. Both are -1 outside edit mode.
    /// </summary>
    private int m_tabNameCharIndexSelectionStart = -1;
    private int m_tabNameCharIndexSelectionEnd = -1;
    /// <summary>
    /// Screen bounds of the edited text, measured during the last paint, or empty when no tab is
    /// being edited. Hover tests use it for the I-beam cursor, and GetPos falls back to its X when
    /// there are no character bounds.
    /// </summary>
    private RectangleF m_activeTextArea = RectangleF.Empty;
    /// <summary>
    /// When false, DisplayRectangle extends the pages to the top and OnPaint skips DrawControl
    /// entirely.
    /// </summary>
    public bool HeadersVisible { get; set; } = true;

    /// <summary>
    /// Raised by a click on the delete glyph of the selected tab or by the Delete key. The control
    /// itself does not remove the page.
    /// </summary>
    public event TabControlEventHandler TabDeleteButtonPressed;

    /// <summary>
    /// Clears hover state and repaints, so the hover look and the delete-glyph highlight disappear
    /// once the pointer leaves.
    /// </summary>
    private void tabControlMouseLeave(object sender, EventArgs args)
    {
      this.m_mouseHoverIndex = -1;
      this.m_mouseHoverTextArea = false;
      this.Invalidate();
      if (this.Cursor == Cursors.Default)
        return;
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// While editing, a left-button drag moves the selection end to the character under the
    /// pointer; GetPos's pixel result is not used here.
    /// </summary>
    private void tabControlMouseMove(object sender, MouseEventArgs args)
    {
      // m_ignoreUntilMouseUp is set when editing starts on the tab under the pointer, so the drag
      // of the click that started editing keeps the select-all selection.
      if (this.EditMode != -1 && args.Button == MouseButtons.Left && !this.m_ignoreUntilMouseUp)
      {
        this.GetPos(args.X, out this.m_tabNameCharIndexSelectionEnd);
        this.Invalidate();
      }
      // The delete glyph is hit-tested only when the left button is up, so dragging does not
      // toggle its highlight.
      this.setMouseTabIndex(args, args.Button != MouseButtons.Left);
      // The cursor is an I-beam over the edited text (but not over the delete glyph), a hand over
      // any other tab or over the delete glyph, and default elsewhere. Each branch returns early
      // when the cursor already matches, so Cursor is not set again.
      if (this.EditMode != -1 && this.m_mouseHoverIndex == this.EditMode && this.m_mouseHoverTextArea && !this.m_mouseHoverDelete)
      {
        if (this.Cursor == Cursors.IBeam)
          return;
        this.Cursor = Cursors.IBeam;
      }
      else if (this.m_mouseHoverIndex != -1 && (this.EditMode != this.m_mouseHoverIndex || this.m_mouseHoverDelete))
      {
        if (this.Cursor == HdpiCursor.SystemHandCursor)
          return;
        this.Cursor = HdpiCursor.SystemHandCursor;
      }
      else if (this.Cursor != Cursors.Default)
        this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Mouse-down with a single tab in a removable or appendable control only selects index 0
    /// again, passing through -1 first. Hover, delete and edit handling are skipped on that path.
    /// </summary>
    private void tabControlMouseDown(object sender, MouseEventArgs args)
    {
      // Example: with TabsRemovable true and TabCount 1, a click anywhere ends here even when the
      // pointer is on the delete glyph.
      if ((this.TabsRemovable || this.TabsAppendable) && this.TabCount == 1)
      {
        this.SelectedIndex = -1;
        this.SelectedIndex = 0;
      }
      else
      {
        this.setMouseTabIndex(args, false);
        // A press counts on the delete glyph when the tab under the pointer is either the selected
        // one or the tab pressed last time, and m_mouseHoverDelete is set (it is only ever set for
        // the selected tab). Any edit is cancelled first, restoring the old name, and then the
        // event fires with SelectedTab and the hovered index.
        if (this.SelectedIndex == this.m_mouseHoverIndex || this.m_lastMouseDownIndex == this.m_mouseHoverIndex)
        {
          if (this.m_mouseHoverDelete && this.TabDeleteButtonPressed != null)
          {
            if (this.EditMode != -1)
              this.SwitchTabEditable(false, false);
            this.TabDeleteButtonPressed(this, new TabControlEventArgs(this.SelectedTab, this.m_mouseHoverIndex, TabControlAction.Selected));
          }
        }
        // Recorded before the edit checks below, so pressed-look painting works whether or not a
        // tab is being edited.
        this.m_mouseDownIndex = this.m_mouseHoverIndex;
        this.m_lastMouseDownIndex = this.m_mouseDownIndex;
        // Only a left press during editing, outside the ignore window, affects the selection. A
        // press on another tab cancels the edit and restores the old name; a press on the edited
        // tab places both anchor and caret at the character under the pointer.
        if (this.EditMode == -1 || args.Button != MouseButtons.Left || this.m_ignoreUntilMouseUp)
          return;
        if (this.EditMode != this.m_mouseDownIndex)
        {
          this.SwitchTabEditable(false, false);
        }
        else
        {
          this.GetPos(args.X, out this.m_tabNameCharIndexSelectionStart);
          this.m_tabNameCharIndexSelectionEnd = this.m_tabNameCharIndexSelectionStart;
          this.Invalidate();
        }
      }
    }

    /// <summary>
    /// Mouse-up ends the pressed look. The first release after editing began from the pointer only
    /// clears the ignore flag, which leaves the full-text selection in place.
    /// </summary>
    private void tabControlMouseUp(object sender, MouseEventArgs args)
    {
      this.m_mouseDownIndex = -1;
      if (this.m_ignoreUntilMouseUp)
      {
        this.m_ignoreUntilMouseUp = false;
      }
      else
      {
        // The selection end and caret are set only when an anchor exists and the characters have
        // already been measured by a paint; otherwise GetPos has no bounds to map against.
        if (this.EditMode == -1 || this.m_tabNameCharIndexSelectionStart == -1 || args.Button != MouseButtons.Left)
          return;
        if (this.m_characterRegions == null)
          return;
        this.SetCaretPosPriv(Convert.ToInt32(this.GetPos(args.X, out this.m_tabNameCharIndexSelectionEnd)));
        this.Invalidate();
      }
    }

    /// <summary>
    /// Hit-tests a 1x1 rectangle at the pointer against each tab rectangle; the first tab hit wins,
    /// and a miss keeps the old hover index. The delete flag is recomputed only when checkDelete is
    /// true. A hover change invalidates just the old and new tab rectangles, while a change of the
    /// delete flag repaints the whole control.
    /// </summary>
    private void setMouseTabIndex(MouseEventArgs args, bool checkDelete)
    {
      int mouseHoverIndex = this.m_mouseHoverIndex;
      Rectangle rectangle = new Rectangle(args.X, args.Y, 1, 1);
      // Uses the text area from the last paint, so it is only meaningful while a tab is being
      // edited.
      this.m_mouseHoverTextArea = this.m_activeTextArea.IntersectsWith((RectangleF) rectangle);
      for (int nIndex = 0; nIndex < this.TabCount; ++nIndex)
      {
        if (this.GetTabRect(nIndex).IntersectsWith(rectangle))
        {
          this.m_mouseHoverIndex = nIndex;
          break;
        }
      }
      if (checkDelete)
      {
        RectangleF hoverTextRect;
        // The delete glyph applies only when tabs are removable and the hovered tab is the
        // selected one, tested against GetTabDeleteRect of the full-height drawing rectangle.
        bool hoverDelete = this.TabsRemovable && this.m_mouseHoverIndex >= 0 && this.m_mouseHoverIndex == this.SelectedIndex && this.GetTabDeleteRect(this.GetTabDrawrect(this.m_mouseHoverIndex, out hoverTextRect)).IntersectsWith(rectangle);
        if (hoverDelete != this.m_mouseHoverDelete)
        {
          this.m_mouseHoverDelete = hoverDelete;
          this.Invalidate();
        }
      }
      if (mouseHoverIndex == this.m_mouseHoverIndex)
        return;
      if (mouseHoverIndex >= 0)
        this.Invalidate(this.GetTabRect(mouseHoverIndex));
      if (this.m_mouseHoverIndex < 0)
        return;
      this.Invalidate(this.GetTabRect(this.m_mouseHoverIndex));
    }

    /// <summary>
    /// 12x12 glyph placed 16 px in from the tab's right edge and 3 px below its top. Example: a tab
    /// spanning x 100..180 puts the glyph at x 164..176.
    /// </summary>
    private Rectangle GetTabDeleteRect(Rectangle tabArea)
    {
      return new Rectangle(tabArea.Right - 16, tabArea.Top + 3, 12, 12);
    }

    /// <summary>
    /// Runs on the timer's thread; the repaint is asked on the control's thread, as an Invalidate
    /// from the timer's thread meets the paint there (under Mono a crash in GdipDeleteRegion).
    /// </summary>
    private void OnAnimate(object sender, ElapsedEventArgs e)
    {
      // Ticks can arrive before the handle exists or after it is gone, and BeginInvoke needs a
      // handle, so such ticks are dropped.
      if (this.IsHandleCreated)
        this.BeginInvoke(new Action(this.Invalidate));
    }

    /// <summary>
    /// True while the pointer is on the delete glyph of the selected tab; DrawTab then picks the
    /// highlighted glyph image.
    /// </summary>
    private bool m_mouseHoverDelete;
    /// <summary>
    /// Each instance creates its own switcher, whose timer starts running at construction. The
    /// frame bitmaps come from the per-colour cache and are shared.
    /// </summary>
    private FlatTabControl.ImageSwitcher imageSwitcher = new FlatTabControl.ImageSwitcher(ColorScheme.TabPageBackgroundColor);
    /// <summary>
    /// Raw flag. When set, a last tab whose text is exactly "+" is drawn as a plus button. The
    /// drawing code reads this field directly, not the TabsAppendable property.
    /// </summary>
    private bool m_tabsAppendable;
    private bool m_tabsRemovable;
    public bool PaintTabBaseline;
    /// <summary>
    /// Limit applied by ChangeText to typed text and by DrawTab to the edited tab's text before
    /// measuring.
    /// </summary>
    private int m_maxTabNameLength = 32;
    private bool m_border;
    /// <summary>
    /// When set and it returns non-null, its brushes and pen replace the built-in ones. DrawTab
    /// disposes them after each tab, so the delegate must return fresh objects on every call.
    /// </summary>
    internal FlatTabControl.GetPaintToolsDelegate CustomPaintTools;
    private System.ComponentModel.Container components;
    /// <summary>
    /// Subclass of the native up-down child found by FindUpDown; bUpDown tells whether one is
    /// attached.
    /// </summary>
    private SubClass scUpDown;
    private bool bUpDown;
    /// <summary>
    /// leftRightImages comes from the "TabIcons" resource and is used by DrawIcons only when it
    /// holds exactly four images. In editImages, indexes 0 and 2 are the plus button (selected and
    /// unselected) and 1 and 3 are the delete glyph (hovered and not hovered).
    /// </summary>
    private ImageList leftRightImages;
    private ImageList editImages;
    /// <summary>
    /// Added to the display width to get the right limit for tabs, and subtracted again when that
    /// limit becomes the clip.
    /// </summary>
    private const int nMargin = 5;
    /// <summary>
    /// Message numbers sent in OnFontChanged to push the font to the native control.
    /// </summary>
    private const int WM_SETFONT = 48;
    private const int WM_FONTCHANGE = 29;
    /// <summary>
    /// Set when editing begins on the hovered tab; mouse move and mouse down leave the selection
    /// alone until the next mouse-up clears it.
    /// </summary>
    private bool m_ignoreUntilMouseUp;
    /// <summary>
    /// Per-character bounds of the edited text from the last paint. It is null before the first
    /// paint in edit mode, and after a text change it lags until the next paint.
    /// </summary>
    private RectangleF[] m_characterRegions;
    private bool m_mouseHoverTextArea;
    /// <summary>
    /// Name at the moment editing began. Cancelling restores it, and it is passed as the old text
    /// when editing ends.
    /// </summary>
    private string m_tabOldText;
    /// <summary>
    /// Ensures HideCaret is only called after a ShowCaret.
    /// </summary>
    private bool m_caretVisible;
    /// <summary>
    /// Set by Dispose so that paints arriving afterwards do nothing.
    /// </summary>
    private bool stopPainting;
    /// <summary>
    /// Chooses the dialog background instead of the tab page background for the whole client fill.
    /// </summary>
    public bool UseWindowDefBG;
    /// <summary>
    /// With no tabs, the first paint only hooks the animation timer and draws no image; later
    /// paints draw the current frame. It is set back to true whenever tabs exist.
    /// </summary>
    private bool m_firstBlankPage = true;

    /// <summary>
    /// Only has an effect together with PaintPages, and only on the next repaint.
    /// </summary>
    public bool Border
    {
      get
      {
        return this.m_border;
      }
      set
      {
        this.m_border = value;
      }
    }

    /// <summary>
    /// Master switch: TabsRemovable, TabsAppendable and TabNamesEditable all report false while
    /// this is false.
    /// </summary>
    public bool Editable
    {
      get
      {
        return this.m_editable;
      }
      set
      {
        this.m_editable = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Combined with Editable in the getter, so clearing Editable hides the delete glyph and
    /// disables the Delete key without changing the stored flag.
    /// </summary>
    public bool TabsRemovable
    {
      get
      {
        return this.m_tabsRemovable && this.m_editable;
      }
      set
      {
        this.m_tabsRemovable = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// The getter requires Editable, but the plus-tab drawing reads m_tabsAppendable, so "+" is
    /// still drawn when Editable is false.
    /// </summary>
    public bool TabsAppendable
    {
      get
      {
        return this.m_tabsAppendable && this.m_editable;
      }
      set
      {
        this.m_tabsAppendable = value;
      }
    }

    /// <summary>
    /// Name editing is not wired here: the double-click, key and focus handlers are attached only
    /// when the TabNamesEditable setter runs, even though m_namesEditable starts true.
    /// </summary>
    public FlatTabControl()
    {
      this.InitializeComponent();
      // Brushes and pens are read again from ColorScheme and WinUtil at each construction, so an
      // instance picks up the values current at that time.
      PageBG = new SolidBrush(ColorScheme.TabPageBackgroundColor);
      PageBGWin = new SolidBrush(ColorScheme.DialogBackgroundColor);
      FlatTabControl.baseLineNotSelected = new Pen(FlatTabControl.baseLineNotSelectedColor, (float) WinUtil.LU_1);
      FlatTabControl.baseLineSelected = new Pen(FlatTabControl.baseLineSelectedColor, (float) WinUtil.LU_2);
      // UserPaint with AllPaintingInWmPaint and double buffering lets OnPaint draw everything
      // without a separate background pass; ResizeRedraw repaints the whole control on resize.
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.DoubleBuffer, true);
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.bUpDown = false;
      this.ControlAdded += new ControlEventHandler(this.FlatTabControl_ControlAdded);
      this.ControlRemoved += new ControlEventHandler(this.FlatTabControl_ControlRemoved);
      this.SelectedIndexChanged += new EventHandler(this.FlatTabControl_SelectedIndexChanged);
      this.Deselecting += new TabControlCancelEventHandler(this.TabSelectChange);
      this.leftRightImages = new ImageList();
      // If the "TabIcons" resource is missing, leftRightImages stays empty and DrawIcons draws
      // nothing.
      Bitmap @object = (Bitmap) new System.Resources.ResourceManager(typeof (FlatTabControl)).GetObject("TabIcons");
      if (@object != null)
      {
        @object.MakeTransparent(Color.White);
        this.leftRightImages.Images.AddStrip((Image) @object);
      }
      // Images are taken from the strip by index; see the editImages field for the meaning of each
      // index.
      this.editImages = new ImageList();
      this.editImages.Images.AddStrip(Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance.GetImage("TabIcons2.png"));
      this.MouseMove += new MouseEventHandler(this.tabControlMouseMove);
      this.MouseDown += new MouseEventHandler(this.tabControlMouseDown);
      this.MouseUp += new MouseEventHandler(this.tabControlMouseUp);
      this.MouseLeave += new EventHandler(this.tabControlMouseLeave);
      // Setting Font raises OnFontChanged, which sends the font to the native control.
      this.Font = IxdalinStyle.GetFontInfo(FontStyle.Regular, IxdalinStyle.Size.Standard).Font;
      this.SizeMode = TabSizeMode.Normal;
    }

    /// <summary>
    /// Runs once the handle exists: the font is pushed again, the header height is set from
    /// WinUtil.REM_3_0 minus 4 while the width stays as it is, and the up-down child is looked for.
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();
      this.OnFontChanged(EventArgs.Empty);
      this.ItemSize = new Size(this.ItemSize.Width, WinUtil.REM_3_0 - 4);
      this.Padding = new Point(WinUtil.REM_1, 0);
      this.FindUpDown();
    }

    /// <summary>
    /// Sends the managed Font to the native control as an HFONT, so that tab widths from GetTabRect
    /// match the font DrawTab paints with. Reading Handle creates the handle if it does not exist
    /// yet.
    /// </summary>
    protected override void OnFontChanged(EventArgs e)
    {
      base.OnFontChanged(e);
      IntPtr hfont = this.Font.ToHfont();
      FlatTabControl.SendMessage(this.Handle, FlatTabControl.WM_SETFONT, hfont, new IntPtr(-1));
      FlatTabControl.SendMessage(this.Handle, FlatTabControl.WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
      this.UpdateStyles();
    }

    /// <summary>
    /// Win32 caret calls. The caret is created after Focus() in SwitchTabEditable, placed during
    /// each edit paint, and hidden when editing ends.
    /// </summary>
    [DllImport("User32.dll")]
    private static extern bool CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);

    [DllImport("User32.dll")]
    private static extern bool SetCaretPos(int x, int y);

    [DllImport("User32.dll")]
    private static extern bool ShowCaret(IntPtr hWnd);

    [DllImport("User32.dll")]
    private static extern bool HideCaret(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Cancels deselection when the tab under the pointer is disabled, so clicking a disabled tab
    /// leaves the current one selected. The check uses the hover index, not the target of the
    /// change.
    /// </summary>
    private void TabSelectChange(object sender, TabControlCancelEventArgs e)
    {
      if (e.Action != TabControlAction.Deselecting || this.m_mouseHoverIndex == -1 || this.TabPages.Count <= this.m_mouseHoverIndex || this.TabPages[this.m_mouseHoverIndex].Enabled)
        return;
      e.Cancel = true;
    }

    /// <summary>
    /// tabEditStarted receives the index and the name; it is raised when editing starts and again,
    /// with index -1 and empty text, when editing ends.
    /// </summary>
    public event Action<int, string> tabEditStarted;

    /// <summary>
    /// Receives the index, the old text and the new text. It is raised on every text assignment
    /// through EditTabText and once more when editing ends.
    /// </summary>
    public event Action<int, string, string> tabTextChanged;

    /// <summary>
    /// The setter re-evaluates the combined flag, so with Editable false the editing handlers are
    /// removed even if true is assigned.
    /// </summary>
    public bool TabNamesEditable
    {
      get
      {
        return this.m_namesEditable && this.m_editable;
      }
      set
      {
        this.m_namesEditable = value;
        // AddEventsEditable removes the handlers before adding them, so assigning true repeatedly
        // does not subscribe twice.
        if (this.TabNamesEditable)
          this.AddEventsEditable();
        else
          this.RemoveEventsEditable();
      }
    }

    /// <summary>
    /// Returns 0 when not editing or when the index is past the current page count, for example
    /// after a page was removed during editing.
    /// </summary>
    private int EditTabTextLength
    {
      get
      {
        if (this.m_editModeIndex == -1)
          return 0;
        if (this.TabPages.Count <= this.m_editModeIndex)
          return 0;
        return this.TabPages[this.m_editModeIndex].Text.Length;
      }
    }

    /// <summary>
    /// Empty string in the same two cases as EditTabTextLength, and the setter does nothing in
    /// those cases.
    /// </summary>
    private string EditTabText
    {
      get
      {
        if (this.m_editModeIndex == -1)
          return string.Empty;
        if (this.TabPages.Count <= this.m_editModeIndex)
          return string.Empty;
        return this.TabPages[this.m_editModeIndex].Text;
      }
      // Every assignment raises tabTextChanged with the old and new text, including the restore
      // done on cancel.
      set
      {
        if (this.m_editModeIndex == -1 || this.TabPages.Count <= this.m_editModeIndex)
          return;
        string text = this.TabPages[this.m_editModeIndex].Text;
        this.TabPages[this.m_editModeIndex].Text = value;
        if (this.tabTextChanged == null)
          return;
        this.tabTextChanged(this.m_editModeIndex, text, value);
      }
    }

    private int EditMode
    {
      get
      {
        return this.m_editModeIndex;
      }
    }

    /// <summary>
    /// Also detaches from the application-wide mouse-down filter that SwitchTabEditable subscribes
    /// to. Removing a handler that is not attached has no effect.
    /// </summary>
    private void RemoveEventsEditable()
    {
      if (GlobalState.Instance.MessageFilter != null)
        GlobalState.Instance.MessageFilter.mouseDown -= new Action(this.OnMouseFilter);
      this.MouseDoubleClick -= new MouseEventHandler(this.OnMouseDoubleClick);
      this.KeyPress -= new KeyPressEventHandler(this.FlatTabControl_KeyPress);
      this.KeyDown -= new KeyEventHandler(this.FlatTabControl_KeyDown);
      this.LostFocus -= new EventHandler(this.FlatTabControl_LostFocus);
    }

    /// <summary>
    /// Removing first keeps exactly one subscription of each handler.
    /// </summary>
    private void AddEventsEditable()
    {
      this.RemoveEventsEditable();
      this.MouseDoubleClick += new MouseEventHandler(this.OnMouseDoubleClick);
      this.KeyPress += new KeyPressEventHandler(this.FlatTabControl_KeyPress);
      this.KeyDown += new KeyEventHandler(this.FlatTabControl_KeyDown);
      this.LostFocus += new EventHandler(this.FlatTabControl_LostFocus);
    }

    /// <summary>
    /// Losing focus commits the edit with the typed text kept.
    /// </summary>
    private void FlatTabControl_LostFocus(object sender, EventArgs e)
    {
      this.SwitchTabEditable(false, true);
    }

    /// <summary>
    /// F2 and Delete act only when no tab is being edited. Every other key below acts only during
    /// editing and marks the key handled, so the base control does not also react to it.
    /// </summary>
    private void FlatTabControl_KeyDown(object sender, KeyEventArgs e)
    {
      // F2 edits the selected tab by passing it as the forced index, independent of where the
      // pointer is.
      if (e.KeyCode == Keys.F2 && this.TabNamesEditable && (this.EditMode == -1 && this.SelectedIndex != -1))
      {
        this.SwitchTabEditable(true, false, this.SelectedIndex);
      }
      else
      {
        // Delete outside editing asks handlers to remove the selected tab; the page itself stays
        // until a handler removes it.
        if (e.KeyCode == Keys.Delete && this.TabsRemovable && (this.EditMode == -1 && this.SelectedIndex != -1))
        {
          if (this.EditMode != -1)
            this.SwitchTabEditable(false, false);
          this.TabDeleteButtonPressed?.Invoke(this, new TabControlEventArgs(this.SelectedTab, this.SelectedIndex, TabControlAction.Selected));
          this.Invalidate();
        }
        else
        {
          if (this.EditMode == -1)
            return;
          // Escape restores the old name; Return keeps the typed one. Both leave edit mode.
          if (e.KeyCode == Keys.Escape)
          {
            this.SwitchTabEditable(false, false);
            e.Handled = true;
          }
          else if (e.KeyCode == Keys.Return)
          {
            this.SwitchTabEditable(false, true);
            e.Handled = true;
          }
          else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
          {
            // Arrow keys collapse the selection and move from its End by one, clamped to
            // 0..length. Example: text "abc" with End 3 and Right gives min(max(4,0),3) = 3.
            if (this.m_characterRegions != null)
            {
              // Without measured character bounds the keys are still marked handled, but the caret
              // does not move.
              int charNr = this.m_tabNameCharIndexSelectionEnd + (e.KeyCode == Keys.Right ? 1 : -1);
              this.m_tabNameCharIndexSelectionStart = this.m_tabNameCharIndexSelectionEnd = Math.Min(Math.Max(charNr, 0), this.EditTabTextLength);
              this.Invalidate();
            }
            e.Handled = true;
          }
          else if (e.KeyCode == Keys.Delete)
          {
            // "\0" means insert nothing: Delete removes the selection or the character after the
            // caret.
            this.ChangeText(false, true, "\0");
            e.Handled = true;
          }
          else if (e.KeyCode == Keys.Back)
          {
            // Backspace removes the selection or the character before the caret.
            this.ChangeText(true, false, "\0");
            e.Handled = true;
          }
          else
          {
            // Ctrl+V replaces the selection with the clipboard text, cut to the name length limit
            // by ChangeText.
            if (e.KeyCode == Keys.V && e.Modifiers == Keys.Control)
            {
              // An empty clipboard text leaves the name unchanged.
              string text = System.Windows.Forms.Clipboard.GetText();
              if (text.Length > 0)
                this.ChangeText(false, false, text);
              e.Handled = true;
            }
            else
            {
              // Only Ctrl+X and Ctrl+C continue; any other key is left unhandled.
              if (e.KeyCode != Keys.X && e.KeyCode != Keys.C || e.Modifiers != Keys.Control)
                return;
              // The selection is ordered and clamped to the text length before Substring, because
              // a stale End can exceed the current text.
              string text = string.Empty;
              int selStart = this.m_tabNameCharIndexSelectionStart;
              int selEnd = this.m_tabNameCharIndexSelectionEnd;
              if (selEnd < selStart)
              {
                selEnd = selStart;
                selStart = this.m_tabNameCharIndexSelectionEnd;
              }
              if (selStart > this.EditTabTextLength)
                selStart = this.EditTabTextLength;
              if (selEnd > this.EditTabTextLength)
                selEnd = this.EditTabTextLength;
              if (selStart >= 0 && selEnd > selStart)
                text = this.EditTabText.Substring(selStart, selEnd - selStart);
              // Cut deletes the selection before the copied text goes to the clipboard. With no
              // selection, ChangeText leaves the text and the caret as they are.
              if (e.KeyCode == Keys.X)
                this.ChangeText(false, false, "\0");
              if (!string.IsNullOrEmpty(text))
                System.Windows.Forms.Clipboard.SetText(text);
              e.Handled = true;
            }
          }
        }
      }
    }

    private void ChangeText(bool removeBefore, bool removeAfter, string @add = "\0")
    {
      if (this.EditMode == -1)
        return;
      int selStart = this.m_tabNameCharIndexSelectionStart;
      int selEnd = this.m_tabNameCharIndexSelectionEnd;
      if (selEnd < selStart)
      {
        selEnd = selStart;
        selStart = this.m_tabNameCharIndexSelectionEnd;
      }
      // Example: Backspace with the caret at 2 in "Tab1" widens the selection to 1..2 and gives
      // "Tb1", with the caret at 1.
      if (selStart == selEnd)
      {
        if (removeBefore)
          --selStart;
        if (removeAfter)
          ++selEnd;
      }
      int charNr = 0;
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      string editTabText = this.EditTabText;
      // After a Backspace at position 0, selStart is -1 and no prefix is kept; the start is clamped to
      // the text length so Substring stays in range.
      if (selStart >= 0)
      {
        if (selStart > this.EditTabTextLength)
          selStart = this.EditTabTextLength;
        stringBuilder.Append(editTabText.Substring(0, selStart));
      }
      // A string whose first character is '\0' is treated as "no insertion", whatever follows it.
      if ((int) @add[0] != 0)
        stringBuilder.Append(@add);
      // A Delete at the end pushes selEnd past the text, so no suffix is added and the text stays
      // the same.
      if (selEnd < this.EditTabTextLength)
        stringBuilder.Append(editTabText.Substring(selEnd));
      string text = stringBuilder.ToString();
      // Text longer than m_maxTabNameLength is cut after the edit. Example: with the limit 32,
      // pasting into a 30-character name keeps only the first 32 characters of the result.
      if (text.Length > this.m_maxTabNameLength)
        text = text.Substring(0, this.m_maxTabNameLength);
      // The caret ends up right after the inserted part, or where the removed part began.
      charNr = Math.Min(Math.Max(selStart, 0) + ((int) @add[0] != 0 ? @add.Length : 0), text.Length);
      this.EditTabText = text;
      this.m_tabNameCharIndexSelectionStart = this.m_tabNameCharIndexSelectionEnd = charNr;
    }

    /// <summary>
    /// Characters below 32 are ignored here, since Backspace, Return and Escape are handled in
    /// KeyDown. ChangeText itself does nothing outside edit mode.
    /// </summary>
    private void FlatTabControl_KeyPress(object sender, KeyPressEventArgs e)
    {
      if ((int) e.KeyChar < 32)
        return;
      this.ChangeText(false, false, new string(e.KeyChar, 1));
      e.Handled = true;
    }

    /// <summary>
    /// Ignored when names are not editable or the page is not in this control.
    /// </summary>
    public void SetTabToEditMode(TabPage tabPage, bool editMode)
    {
      if (!this.TabNamesEditable || !this.TabPages.Contains(tabPage))
        return;
      this.SetTabToEditMode(this.TabPages.IndexOf(tabPage), editMode);
    }

    /// <summary>
    /// Indexes at or beyond the page count are ignored.
    /// </summary>
    public void SetTabToEditMode(int tabPageIndex, bool editMode)
    {
      if (!this.TabNamesEditable || tabPageIndex >= this.TabPages.Count)
        return;
      this.SwitchTabEditable(editMode, false, tabPageIndex);
    }

    /// <summary>
    /// A double-click on a tab that is not being edited starts editing it. A double-click on the
    /// edited tab, or when neither a hovered nor an edited tab exists, ends editing with the
    /// changes kept.
    /// </summary>
    private void OnMouseDoubleClick(object sender, MouseEventArgs e)
    {
      this.SwitchTabEditable(this.EditMode != this.m_mouseHoverIndex);
    }

    /// <summary>
    /// Receives mouse-downs anywhere in the application through the global message filter. It
    /// commits the edit when the pointer is over neither the edited tab nor its text area.
    /// </summary>
    private void OnMouseFilter()
    {
      if (this.EditMode == -1 || this.m_mouseHoverIndex == this.EditMode || this.m_mouseHoverTextArea)
        return;
      this.SwitchTabEditable(false, true);
    }

    /// <summary>
    /// With keepChanges false, the old name is restored first. Ending edit mode raises
    /// tabTextChanged with the old and current text. Activation targets forceToEdit when it is not
    /// -1, otherwise the hovered tab; with neither, it ends editing instead.
    /// </summary>
    private void SwitchTabEditable(bool activate = true, bool keepChanges = true, int forceToEdit = -1)
    {
      // The restore goes through the EditTabText setter, so a cancel also raises tabTextChanged
      // from the current text back to the old one.
      if (!keepChanges)
        this.EditTabText = this.m_tabOldText;
      if (this.EditMode != -1 && !activate && this.tabTextChanged != null)
        this.tabTextChanged(this.EditMode, this.m_tabOldText, this.EditTabText);
      // The state is cleared before tabEditStarted is raised, so that call sees index -1 and empty
      // text.
      if (!activate || this.m_mouseHoverIndex == -1 && forceToEdit == -1)
      {
        this.m_tabNameCharIndexSelectionStart = -1;
        this.m_tabNameCharIndexSelectionEnd = -1;
        this.m_editModeIndex = -1;
        this.m_tabOldText = null;
        this.HideCaretPriv();
        if (this.tabEditStarted != null)
          this.tabEditStarted(this.EditMode, this.EditTabText);
        if (GlobalState.Instance.MessageFilter != null)
          GlobalState.Instance.MessageFilter.mouseDown -= new Action(this.OnMouseFilter);
        this.Invalidate();
      }
      else
      {
        // Focus comes first so that keys reach this control's handlers and the Win32 caret belongs
        // to its window.
        this.Focus();
        this.m_editModeIndex = forceToEdit != -1 ? forceToEdit : this.m_mouseHoverIndex;
        if (GlobalState.Instance.MessageFilter != null)
          GlobalState.Instance.MessageFilter.mouseDown += new Action(this.OnMouseFilter);
        // Editing starts with the whole name selected, 0..length.
        this.m_tabNameCharIndexSelectionStart = 0;
        this.m_tabNameCharIndexSelectionEnd = this.EditTabTextLength;
        // When editing starts from the pointer, the drag and release of that same click must not
        // replace the select-all.
        if (this.EditMode == this.m_mouseHoverIndex)
          this.m_ignoreUntilMouseUp = true;
        this.m_tabOldText = this.EditTabText;
        this.CreateCaretPriv();
        if (this.tabEditStarted != null)
          this.tabEditStarted(this.EditMode, this.m_tabOldText);
        this.Invalidate();
      }
    }

    /// <summary>
    /// Caret is 1 px wide and one font height tall.
    /// </summary>
    private void CreateCaretPriv()
    {
      FlatTabControl.CreateCaret(this.Handle, IntPtr.Zero, 1, this.Font.Height);
    }

    /// <summary>
    /// Returns the caret x for a character boundary and outputs the boundary index. A click inside
    /// a character puts the caret before that character. Example: regions [0,10), [10,20), [20,30)
    /// with x 15 give index 1 and x (10+10)/2 = 10; x 35 gives index 3 and x 30; x 5 gives index 0
    /// and x -1.
    /// </summary>
    private int GetPos(int targetPos, out int before)
    {
      before = 0;
      // Without measured characters, index 0 and a point 2 px into the active text area are
      // returned.
      if (this.m_characterRegions == null || this.m_characterRegions.Count<RectangleF>() == 0)
        return Convert.ToInt32((double) this.m_activeTextArea.X + 2.0);
      float x = (float) targetPos;
      for (int index = 0; index < this.m_characterRegions.Length; ++index)
      {
        if ((double) x < (double) this.m_characterRegions[index].Right)
        {
          before = index;
          if (index < this.m_characterRegions.Length - 1 && (double) this.m_characterRegions[index + 1].X > (double) x)
            break;
        }
        else
          before = index + 1;
      }
      // Before the first character, the caret sits 1 px left of it; after the last, at its right
      // edge; otherwise midway between the neighbouring characters.
      if (before == 0)
        return Convert.ToInt32((double) this.m_characterRegions[0].X - 1.0);
      if (before == this.m_characterRegions.Length)
        return Convert.ToInt32(this.m_characterRegions[this.m_characterRegions.Length - 1].Right);
      return Convert.ToInt32(((double) this.m_characterRegions[before - 1].Right + (double) this.m_characterRegions[before].X) / 2.0);
    }

    /// <summary>
    /// Called on every paint in edit mode and after mouse-up, so the caret follows the text. It is
    /// shown each time and the visibility flag is recorded.
    /// </summary>
    private void SetCaretPosPriv(int x, int y = -1)
    {
      this.m_caretVisible = true;
      float height = (float) this.Font.Height;
      // The caret is centred vertically in the text area. Example: area Y 0, height 30 and font
      // height 15 give 7.5, which Convert.ToInt32 rounds to 8.
      if (y == -1)
        y = Convert.ToInt32((double) this.m_activeTextArea.Y + ((double) this.m_activeTextArea.Height - (double) height) / 2.0);
      FlatTabControl.SetCaretPos(x, y);
      FlatTabControl.ShowCaret(this.Handle);
    }

    /// <summary>
    /// HideCaret runs only when SetCaretPosPriv has shown the caret.
    /// </summary>
    private void HideCaretPriv()
    {
      if (!this.m_caretVisible)
        return;
      FlatTabControl.HideCaret(this.Handle);
      this.m_caretVisible = false;
    }

    /// <summary>
    /// Painting is stopped before anything is released, on both the disposing and the finalizer
    /// path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      this.stopPainting = true;
      if (disposing)
      {
        // Disposing the switcher stops its timer, so no further animation ticks call OnAnimate.
        if (this.imageSwitcher != null)
        {
          this.imageSwitcher.Dispose();
          this.imageSwitcher = (FlatTabControl.ImageSwitcher) null;
        }
        if (this.components != null)
          this.components.Dispose();
        if (this.leftRightImages != null)
          this.leftRightImages.Dispose();
        if (this.editImages != null)
          this.editImages.Dispose();
        this.MouseMove -= new MouseEventHandler(this.tabControlMouseMove);
        this.MouseDown -= new MouseEventHandler(this.tabControlMouseDown);
        this.MouseUp -= new MouseEventHandler(this.tabControlMouseUp);
        this.MouseLeave -= new EventHandler(this.tabControlMouseLeave);
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// With headers hidden, the page area starts at y 0 and its height grows by the former top.
    /// Example: base (4, 30, 200, 100) becomes (4, 0, 200, 130).
    /// </summary>
    public override Rectangle DisplayRectangle
    {
      get
      {
        if (!this.HeadersVisible)
          return new Rectangle(base.DisplayRectangle.X, 0, base.DisplayRectangle.Width, base.DisplayRectangle.Height + base.DisplayRectangle.Y);
        return base.DisplayRectangle;
      }
    }

    /// <summary>
    /// When PaintPages is false, base painting and the Paint event are skipped, but DrawControl
    /// still paints the headers.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (this.stopPainting)
        return;
      // Only base.OnPaint is skipped when PaintPages is false.
      if (this.PaintPages)
        base.OnPaint(e);
      if (!this.HeadersVisible)
        return;
      this.DrawControl(e.Graphics);
    }

    /// <summary>
    /// Hides the base property and returns null when the index is -1 or past the page count, rather
    /// than indexing TabPages.
    /// </summary>
    public System.Windows.Forms.TabPage SelectedTab
    {
      get
      {
        if (this.SelectedIndex != -1 && this.SelectedIndex < this.TabCount)
          return this.TabPages[this.SelectedIndex];
        return null;
      }
      set
      {
        base.SelectedTab = value;
      }
    }

    /// <summary>
    /// Size of the page area, following DisplayRectangle, so it covers the header space when
    /// headers are hidden.
    /// </summary>
    public Size TabRectSize
    {
      get
      {
        Rectangle displayRectangle = this.DisplayRectangle;
        return displayRectangle.Size;
      }
    }

    /// <summary>
    /// Paints in this order: page background, optional page border, header strip, then the tabs
    /// clipped to the area left of the up-down scroller (or the placeholder animation when there
    /// are no tabs), then the baselines, and finally the strip right of the last tab.
    /// </summary>
    internal void DrawControl(Graphics g)
    {
      if (!this.Visible)
        return;
      Rectangle clientRectangle = this.ClientRectangle;
      Rectangle displayRectangle = this.DisplayRectangle;
      // The header strip spans the full width, from the top down to the page area's top.
      RectangleF rect = new RectangleF((float) clientRectangle.X, (float) clientRectangle.Y, (float) this.Width, (float) displayRectangle.Y);
      // Page border: 2 px in from the left, starting 1 px above the page area and running to the
      // client bottom.
      Rectangle rectangle = new Rectangle(clientRectangle.X + 2, displayRectangle.Y - 1, clientRectangle.Width - 3, this.ClientRectangle.Bottom - displayRectangle.Y);
      // The whole client area is filled first, so any area that no later step paints shows the
      // page background.
      g.FillRectangle((Brush) (this.UseWindowDefBG ? FlatTabControl.PageBGWin : FlatTabControl.PageBG), this.ClientRectangle);
      if (this.PaintPages && this.Border)
        g.DrawRectangle(FlatTabControl.pBorder, rectangle);
      g.FillRectangle(FlatTabControl.HeaderBG, rect);
      Region savedClip = g.Clip;
      // Example: a display width of 400 gives a right limit of 405 and a tab clip 400 wide. A
      // visible up-down moves the limit to its left edge in client coordinates.
      int tabsRight = displayRectangle.Width + nMargin;
      if (this.bUpDown && Win32.IsWindowVisible(this.scUpDown.Handle))
      {
        Rectangle lpRect = new Rectangle();
        Win32.GetWindowRect(this.scUpDown.Handle, ref lpRect);
        tabsRight = this.RectangleToClient(lpRect).X;
      }
      // With no tabs, the animation placeholder appears only when PaintPages is set and the
      // switcher still exists.
      if (this.TabCount == 0)
      {
        if (this.PaintPages && this.imageSwitcher != null)
        {
          // The handler is removed before it is added, so repeated entries leave exactly one
          // OnAnimate subscription.
          if (this.m_firstBlankPage)
          {
            this.imageSwitcher.Timer.Elapsed -= new ElapsedEventHandler(this.OnAnimate);
            this.imageSwitcher.Timer.Elapsed += new ElapsedEventHandler(this.OnAnimate);
            this.m_firstBlankPage = false;
          }
          else
          {
            Image image = this.imageSwitcher.CurrentImage;
            // Centred within the tab area and the client height. Example: tabsRight 405 and an
            // image 60 wide give x 172.
            Point point = new Point((tabsRight - image.Width) / 2, (this.ClientRectangle.Height - image.Height) / 2);
            g.DrawImage(image, point);
          }
        }
      }
      else
      {
        this.m_firstBlankPage = true;
        // Clipping keeps tabs from painting under the up-down scroller.
        Rectangle tabsClip = new Rectangle(0, clientRectangle.Top, tabsRight - nMargin, clientRectangle.Height);
        g.SetClip(tabsClip);
        // Once tabs exist, timer ticks no longer trigger repaints. The switcher's timer itself
        // keeps running.
        if (this.imageSwitcher != null)
          this.imageSwitcher.Timer.Elapsed -= new ElapsedEventHandler(this.OnAnimate);
        for (int index = 0; index < this.TabCount; ++index)
          this.DrawTab(g, this.TabPages[index], index);
        g.Clip = savedClip;
      }
      float headerBottom = rect.Bottom;
      // A pen of width 1 or less is drawn one width above the header bottom; a wider pen is
      // centred so that its stroke ends at the bottom. Example: header bottom 30 with width 1
      // gives y 29; width 2 gives 29, covering 28 to 30.
      float baseLineY = (double) FlatTabControl.baseLineNotSelected.Width <= 1.0 ? headerBottom - FlatTabControl.baseLineNotSelected.Width : headerBottom - FlatTabControl.baseLineNotSelected.Width / 2f;
      int width = this.Width;
      // With a selected tab, the thin line runs from the tab's right edge to the control edge and
      // under the tab itself, and the thick underline is drawn inset by
      // BlueBarRenderer.PaddingLeftRight on each side.
      if (this.TabPages.Count > 0 && this.SelectedTab != null)
      {
        Rectangle tabRect = this.GetTabRect(this.SelectedIndex);
        int selectedRight = tabRect.Right;
        // For a selected "+" tab the right end is pulled back to the tab's left edge.
        if (this.m_tabsAppendable && this.SelectedTab.Text.Length == 1 && this.SelectedTab.Text[0] == '+')
          selectedRight = tabRect.Left;
        width = tabRect.Left;
        // With tab borders on, the thin line starts 1 px further right.
        if (ColorScheme.TabControlTabsBorders)
          ++selectedRight;
        g.DrawLine(FlatTabControl.baseLineNotSelected, (float) selectedRight, baseLineY, (float) this.Width, baseLineY);
        int selectedLeft = tabRect.X;
        float selectedLineY = headerBottom - FlatTabControl.baseLineSelected.Width;
        g.DrawLine(FlatTabControl.baseLineNotSelected, (float) width, baseLineY, (float) selectedRight, baseLineY);
        // Example: a tab spanning 100..180 with padding 8 draws the underline from 108 to 172.
        int underlineLeft = selectedLeft + BlueBarRenderer.PaddingLeftRight;
        int underlineRight = selectedRight - BlueBarRenderer.PaddingLeftRight;
        g.DrawLine(FlatTabControl.baseLineSelected, (float) underlineLeft, selectedLineY, (float) underlineRight, selectedLineY);
      }
      // width is the selected tab's left edge, or the control width when nothing is selected, so
      // with no selection the thin line spans the whole header.
      if (rectangle.X < width)
        g.DrawLine(FlatTabControl.baseLineNotSelected, (float) rectangle.X, baseLineY, (float) width, baseLineY);
      else if (rectangle.X == width && this.Border)
        g.DrawLine(FlatTabControl.baseLineNotSelected, (float) rectangle.X, baseLineY, (float) rectangle.X, baseLineY + 1f);
      if ((double) rect.X < (double) width)
        g.DrawLine(FlatTabControl.baseLineNotSelected, rect.X, baseLineY, (float) width, baseLineY);
      // The area right of the last tab is filled with the header background again, which covers
      // the baseline drawn there, and a new line is drawn 1 px above the strip's bottom.
      if (this.TabCount <= 0)
        return;
      Rectangle lastTabRect = this.GetTabRect(this.TabCount - 1);
      RectangleF rectangleF = new RectangleF((float) lastTabRect.Right, rect.Y, rect.Width - (float) lastTabRect.Right, rect.Height);
      g.FillRectangle(FlatTabControl.HeaderBG, rectangleF);
      g.DrawLine(FlatTabControl.baseLineNotSelected, rectangleF.X, rectangleF.Bottom - 1f, rectangleF.Right, rectangleF.Bottom - 1f);
    }

    /// <summary>
    /// Extends the tab rectangle up to y 0 by adding its Y to the height; the returned drawing
    /// rectangle is 1 px taller still. Example: tab rect (10, 2, 80, 24) gives text rect (10, 0,
    /// 80, 26) and drawing rect (10, 0, 80, 27).
    /// </summary>
    private Rectangle GetTabDrawrect(int nIndex, out RectangleF textRect)
    {
      Rectangle tabRect = this.GetTabRect(nIndex);
      textRect = (RectangleF) tabRect;
      float height = textRect.Y;
      textRect.Y -= height;
      textRect.Height += height;
      return new Rectangle((int) textRect.X, (int) textRect.Y, (int) textRect.Width, (int) ((double) textRect.Height + 1.0));
    }

    /// <summary>
    /// Draws one tab: the plus button for a trailing "+" tab, otherwise the background shape, an
    /// optional image, the delete glyph, and the name. In edit mode it also measures the
    /// characters, places the caret and fills the selection highlight.
    /// </summary>
    internal void DrawTab(Graphics g, System.Windows.Forms.TabPage tabPage, int nIndex)
    {
      bool selected = this.SelectedIndex == nIndex;
      RectangleF textRect = (RectangleF) Rectangle.Empty;
      Rectangle tabDrawrect = this.GetTabDrawrect(nIndex, out textRect);
      // The "+" look applies only to the last tab, when its text is exactly "+" (character 43) and
      // m_tabsAppendable is set.
      bool isPlusTab = this.m_tabsAppendable && nIndex == this.TabPages.Count - 1 && tabPage.Text.Length == 1 && (int) tabPage.Text[0] == 43;
      if (isPlusTab)
      {
        // The plus tab is drawn 27 px wide whatever width the native control gave it, and nothing
        // else is painted for it.
        tabDrawrect.Width = 27;
        this.DrawPlus(g, tabDrawrect, false);
      }
      else
      {
        Brush background = null;
        Pen pen = null;
        Brush text = null;
        // The tools are owned here: the pen and background are disposed after the shape is drawn,
        // and the text brush after DrawString.
        this.GetPaintTools(tabPage, nIndex, tabDrawrect, out background, out pen, out text);
        int tabControlTabsCornerRadius = ColorScheme.TabControlTabsCornerRadius;
        // A radius above zero gives rounded top corners. The figure is left open along the bottom,
        // so DrawPath draws no bottom edge while FillPath still fills the closed area.
        if (tabControlTabsCornerRadius > 0)
        {
          using (GraphicsPath path = new GraphicsPath())
          {
            path.AddLine(new Point(tabDrawrect.X, tabDrawrect.Y + tabDrawrect.Height), new Point(tabDrawrect.X, tabDrawrect.Y + tabControlTabsCornerRadius));
            path.AddArc(tabDrawrect.X, tabDrawrect.Y, tabControlTabsCornerRadius, tabControlTabsCornerRadius, 180f, 90f);
            path.AddLine(new Point(tabDrawrect.X + tabControlTabsCornerRadius, tabDrawrect.Y), new Point(tabDrawrect.X + tabDrawrect.Width - tabControlTabsCornerRadius, tabDrawrect.Y));
            path.AddArc(tabDrawrect.X + tabDrawrect.Width - tabControlTabsCornerRadius, tabDrawrect.Y, tabControlTabsCornerRadius, tabControlTabsCornerRadius, 270f, 90f);
            path.AddLine(new Point(tabDrawrect.X + tabDrawrect.Width, tabDrawrect.Y + tabControlTabsCornerRadius), new Point(tabDrawrect.X + tabDrawrect.Width, tabDrawrect.Y + tabDrawrect.Height));
            g.FillPath(background, path);
            if (ColorScheme.TabControlTabsBorders)
              g.DrawPath(pen, path);
          }
        }
        else
        {
          g.FillRectangle(background, tabDrawrect);
          if (ColorScheme.TabControlTabsBorders)
            g.DrawRectangle(pen, tabDrawrect);
        }
        pen.Dispose();
        background.Dispose();
        // The image sits 8 px from the tab's left edge, centred vertically. The text rectangle
        // shifts right by the image width only, and the text stays centred in what remains.
        if (tabPage.ImageIndex >= 0 && this.ImageList != null && (this.ImageList.Images.Count > tabPage.ImageIndex && this.ImageList.Images[tabPage.ImageIndex] != null))
        {
          int imageMargin = 8;
          Image image = this.ImageList.Images[tabPage.ImageIndex];
          Rectangle destRect = new Rectangle(tabDrawrect.X + imageMargin, tabDrawrect.Y + 1, image.Width, image.Height);
          destRect.Y += (tabDrawrect.Height - image.Height) / 2;
          textRect.X += (float) image.Width;
          textRect.Width -= (float) image.Width;
          g.DrawImage(image, destRect);
          image.Dispose();
        }
        // The delete glyph appears only on the selected, hovered tab of a removable control: image
        // 1 while the pointer is on it, image 3 otherwise.
        if (this.TabsRemovable & selected && this.m_mouseHoverIndex == nIndex && !isPlusTab)
        {
          Image image = this.editImages.Images[this.m_mouseHoverDelete ? 1 : 3];
          Rectangle tabDeleteRect = this.GetTabDeleteRect(tabDrawrect);
          g.DrawImage(image, new Point(tabDeleteRect.X, tabDeleteRect.Y));
          image.Dispose();
        }
        using (StringFormat format = new StringFormat())
        {
          format.Alignment = StringAlignment.Center;
          format.LineAlignment = StringAlignment.Center;
          format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
          // Cleared on every tab, so after a paint it holds only the edited tab's text area.
          this.m_activeTextArea = (RectangleF) Rectangle.Empty;
          // Editing decorations are drawn on the selected tab whenever any tab is in edit mode.
          if (selected && this.EditMode != -1)
          {
            if (tabPage.Text.Length > this.m_maxTabNameLength)
              tabPage.Text = tabPage.Text.Substring(0, this.m_maxTabNameLength);
            // One measurable range per character. GDI+ accepts at most 32 ranges per StringFormat,
            // so this stays valid only while m_maxTabNameLength is at most 32.
            CharacterRange[] ranges = new CharacterRange[tabPage.Text.Length];
            for (int index = 0; index < ranges.Length; ++index)
              ranges[index] = new CharacterRange(index, 1);
            format.SetMeasurableCharacterRanges(ranges);
            Region[] regionArray = g.MeasureCharacterRanges(tabPage.Text, this.Font, textRect, format);
            this.m_characterRegions = new RectangleF[regionArray.Length];
            for (int index = 0; index < regionArray.Length; ++index)
              this.m_characterRegions[index] = regionArray[index].GetBounds(g);
            // With an empty name, the caret sits at the centre of the text rectangle.
            float selStartX = textRect.X + textRect.Width / 2f;
            float selEndX = selStartX;
            bool hasSelection = this.m_tabNameCharIndexSelectionStart != this.m_tabNameCharIndexSelectionEnd;
            float right = textRect.Right;
            float left = textRect.Left;
            if (this.m_characterRegions.Length != 0)
            {
              left = this.m_characterRegions.First<RectangleF>().Left;
              right = this.m_characterRegions.Last<RectangleF>().Right;
              RectangleF characterRegion = this.m_characterRegions[this.m_characterRegions.Length - 1];
              // A trailing space measures zero width, so the right edge comes from the last
              // character with width plus 2 px, or from the centre when no character has width.
              if ((double) characterRegion.Width == 0.0 && tabPage.Text.Length > 0 && char.IsWhiteSpace(tabPage.Text.Last<char>()))
              {
                RectangleF rectangleF = this.m_characterRegions.Where<RectangleF>((Func<RectangleF, bool>) (rect => (double) rect.Width > 0.0)).DefaultIfEmpty<RectangleF>(RectangleF.Empty).Last<RectangleF>();
                right = (double) rectangleF.Right == 0.0 ? textRect.X + textRect.Width / 2f : rectangleF.Right + 2f;
              }
              // An index at or past the last character maps to the right edge. Example: in "ab",
              // index 2 maps to right.
              selStartX = this.m_tabNameCharIndexSelectionStart >= this.m_characterRegions.Length ? right : this.m_characterRegions[this.m_tabNameCharIndexSelectionStart].X;
              selEndX = this.m_tabNameCharIndexSelectionEnd >= this.m_characterRegions.Length ? right : this.m_characterRegions[this.m_tabNameCharIndexSelectionEnd].X;
            }
            this.m_activeTextArea = new RectangleF(left, textRect.Y, right - left, textRect.Height);
            // The caret goes to the larger of the two selection ends. When Start is after End the
            // x values are swapped, so the highlight always runs left to right.
            if (this.m_tabNameCharIndexSelectionStart <= this.m_tabNameCharIndexSelectionEnd)
            {
              this.SetCaretPosPriv(Convert.ToInt32(selEndX));
            }
            else
            {
              if (this.m_tabNameCharIndexSelectionStart > this.m_tabNameCharIndexSelectionEnd)
              {
                float oldStartX = selStartX;
                selStartX = selEndX;
                selEndX = oldStartX;
                this.SetCaretPosPriv(Convert.ToInt32(selEndX));
              }
            }
            // The highlight is one font height tall, centred vertically in the text rectangle.
            if (hasSelection)
            {
              using (SolidBrush solidBrush = new SolidBrush(IxdalinColors.IxdalinBlue25))
              {
                float spareHeight = textRect.Height - (float) this.Font.Height;
                RectangleF rect = new RectangleF(selStartX, textRect.Y + spareHeight / 2f, selEndX - selStartX, textRect.Height - spareHeight);
                g.FillRectangle(solidBrush, rect);
              }
            }
          }
          g.DrawString(tabPage.Text, this.Font, text, textRect, format);
        }
        text.Dispose();
      }
    }

    /// <summary>
    /// Equal colours give a solid brush. Different ones give a top-to-bottom gradient that reaches
    /// the second colour at 70% and stays flat to the bottom. The caller owns the returned brush.
    /// </summary>
    private Brush GetBrush(Color[] colors, Rectangle recBounds)
    {
      if (colors[0] == colors[1])
        return new SolidBrush(colors[0]);
      LinearGradientBrush linearGradientBrush = new LinearGradientBrush(recBounds, colors[0], colors[1], 90f, true);
      linearGradientBrush.InterpolationColors = new ColorBlend()
      {
        Colors = new Color[3]
        {
          colors[0],
          colors[1],
          colors[1]
        },
        Positions = new float[3]{ 0.0f, 0.7f, 1f }
      };
      return linearGradientBrush;
    }

    /// <summary>
    /// Builds a new background brush, border pen and text brush for one tab from its enabled,
    /// selected, edit, pressed and hover state. A non-null result from CustomPaintTools replaces
    /// all three.
    /// </summary>
    private void GetPaintTools(System.Windows.Forms.TabPage tabPage, int nIndex, Rectangle recBounds, out Brush background, out Pen border, out Brush text)
    {
      background = null;
      border = null;
      bool tabSelected = this.SelectedIndex == nIndex;
      bool tabInEditMode = nIndex == this.EditMode;
      bool mouseDown = this.m_mouseDownIndex == nIndex;
      bool isMouseHover = this.m_mouseHoverIndex == nIndex;
      if (this.CustomPaintTools != null)
      {
        FlatTabControl.PaintTools paintTools = this.CustomPaintTools(tabPage, tabSelected, tabInEditMode, mouseDown, isMouseHover);
        if (paintTools != null)
        {
          background = paintTools.background;
          text = paintTools.text;
          border = paintTools.border;
          return;
        }
      }
      // Text colour order: a disabled tab keeps its disabled colour even when hovered, and hover
      // wins over selected.
      if (!tabPage.Enabled)
        text = new SolidBrush(FlatTabControl.tabTextDisabled);
      else if (isMouseHover)
        text = new SolidBrush(FlatTabControl.tabTextHover);
      else if (tabSelected)
        text = new SolidBrush(mouseDown ? FlatTabControl.tabTextSelectedMouseDown : FlatTabControl.tabTextSelected);
      else
        text = new SolidBrush(FlatTabControl.tabTextNotSelected);
      if (!tabPage.Enabled)
      {
        border = new Pen(FlatTabControl.borderDisabled, 1f);
        background = this.GetBrush(FlatTabControl.backgroundDisabled, recBounds);
      }
      else
      {
        Color[] colors = null;
        Color color = Color.Transparent;
        if (tabSelected)
        {
          color = FlatTabControl.borderSelected;
          // Only gradient brushes depend on these bounds. They are anchored at y 0 for the
          // selected tab and y 3 for others, not at the tab's own position, and are 2 px taller
          // than the tab.
          recBounds = new Rectangle(0, 0, recBounds.Width, recBounds.Height + 2);
          if (tabInEditMode)
            colors = FlatTabControl.editMode;
          else if (mouseDown)
          {
            colors = FlatTabControl.backgroundSelectedMouseDown;
            color = FlatTabControl.borderSelectedMouseDown;
          }
          else
            colors = FlatTabControl.backgroundSelected;
        }
        else
        {
          color = FlatTabControl.borderNotSelected;
          recBounds = new Rectangle(0, 3, recBounds.Width, recBounds.Height + 2);
          if (isMouseHover)
            colors = FlatTabControl.backgroundMouseHover;
          else if (mouseDown)
          {
            colors = FlatTabControl.backgroundSelectedMouseDown;
            color = FlatTabControl.borderNotSelectedMouseDown;
          }
          else
            colors = FlatTabControl.backgroundNotSelected;
        }
        // A non-empty colour from Highlight replaces the background with a solid fill of that
        // colour on enabled tabs.
        Color highlightColor = Highlight.GetHighlightColor(this.TabPages[nIndex]);
        if (!(highlightColor == Color.Empty))
          colors = new Color[2]
          {
            highlightColor,
            highlightColor
          };
        if (colors != null)
          background = this.GetBrush(colors, recBounds);
        if (color != Color.Transparent)
          border = new Pen(color);
      }
      // Fallbacks keep both outputs non-null for DrawTab, which draws with them and disposes them.
      if (border == null)
        border = new Pen(FlatTabControl.borderDefault, 1f);
      if (background != null)
        return;
      background = this.GetBrush(FlatTabControl.backgroundNotSelected, recBounds);
    }

    /// <summary>
    /// Uses image 0 when selected and image 2 otherwise, placed 8 px left of the tab centre and 1
    /// px below its top. DrawTab always passes false.
    /// </summary>
    internal void DrawPlus(Graphics g, Rectangle tabArea, bool selected)
    {
      Point point = new Point(tabArea.X + tabArea.Width / 2 - 8, tabArea.Y + 1);
      Image image = this.editImages.Images[selected ? 0 : 2];
      g.DrawImage(image, point);
    }

    /// <summary>
    /// Paints the up-down scroller through its window DC. The left arrow uses image 1 when the
    /// first tab is scrolled past the left edge, otherwise image 3. The right arrow uses image 0
    /// when the last tab reaches past the area left of the scroller, otherwise image 2.
    /// </summary>
    internal void DrawIcons(Graphics g)
    {
      // Exactly four images are needed, because indexes 0 to 3 are used below.
      if (this.leftRightImages == null || this.leftRightImages.Images.Count != 4)
        return;
      Rectangle clientRectangle = this.ClientRectangle;
      Rectangle lpRect = new Rectangle();
      Win32.GetClientRect(this.scUpDown.Handle, ref lpRect);
      Brush brush = new SolidBrush(SystemColors.Control);
      g.FillRectangle(brush, lpRect);
      brush.Dispose();
      Pen pen = new Pen(SystemColors.ControlDark);
      Rectangle rect = lpRect;
      rect.Inflate(-1, -1);
      g.DrawRectangle(pen, rect);
      pen.Dispose();
      // 16x16 arrows centred within each half. Example: a 40x20 scroller gives half 20, top 2,
      // left 2, so the arrows sit at (2,2) and (22,2).
      int halfWidth = lpRect.Width / 2;
      int arrowTop = (lpRect.Height - 16) / 2;
      int arrowLeft = (halfWidth - 16) / 2;
      Rectangle leftArrowRect = new Rectangle(arrowLeft, arrowTop, 16, 16);
      Rectangle rightArrowRect = new Rectangle(halfWidth + arrowLeft, arrowTop, 16, 16);
      Image image = this.leftRightImages.Images[1];
      if (image != null && this.TabCount > 0)
      {
        Rectangle tabRect = this.GetTabRect(0);
        if (tabRect.Left < clientRectangle.Left)
        {
          g.DrawImage(image, leftArrowRect);
        }
        else
        {
          image = this.leftRightImages.Images[3];
          if (image != null)
            g.DrawImage(image, leftArrowRect);
        }
      }
      Image image1 = this.leftRightImages.Images[0];
      if (image1 == null || this.TabCount <= 0)
        return;
      if (this.GetTabRect(this.TabCount - 1).Right > clientRectangle.Width - lpRect.Width)
      {
        g.DrawImage(image1, rightArrowRect);
      }
      else
      {
        Image image2 = this.leftRightImages.Images[2];
        if (image2 == null)
          return;
        g.DrawImage(image2, rightArrowRect);
      }
    }

    /// <summary>
    /// Adding or removing pages can create or hide the native scroller, so it is looked up again
    /// and its arrows are repainted.
    /// </summary>
    private void FlatTabControl_ControlAdded(object sender, ControlEventArgs e)
    {
      this.FindUpDown();
      this.UpdateUpDown();
    }

    private void FlatTabControl_ControlRemoved(object sender, ControlEventArgs e)
    {
      this.FindUpDown();
      this.UpdateUpDown();
    }

    /// <summary>
    /// A selection change can scroll the tabs, so the arrows are repainted, and the baselines need
    /// a full repaint.
    /// </summary>
    private void FlatTabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.UpdateUpDown();
      this.Invalidate();
    }

    /// <summary>
    /// Finds the "msctls_updown32" child window and subclasses it once. If none is found now,
    /// bUpDown is cleared while scUpDown keeps its last value.
    /// </summary>
    private void FindUpDown()
    {
      // Before the handle exists, the search is deferred to HandleCreated.
      if (!this.IsHandleCreated)
      {
        this.HandleCreated += (EventHandler) ((s, e) => this.FindUpDown());
      }
      else
      {
        bool upDownFound = false;
        // Outside Windows (Mono) there is no native up-down child to look for.
        if (this.Handle == IntPtr.Zero || Environment.OSVersion.Platform != PlatformID.Win32NT)
          return;
        IntPtr childWindow = Win32.GetWindow(this.Handle, 5);
        while (childWindow != IntPtr.Zero)
        {
          // GetClassName is allowed 32 characters into a 33-character buffer, and its return value
          // is the length used to build the string.
          char[] lpClassName = new char[33];
          string className = new string(lpClassName, 0, Win32.GetClassName(childWindow, lpClassName, 32));
          if (className == "msctls_updown32")
          {
            upDownFound = true;
            // An already-attached subclass is kept, so the same window is never subclassed twice.
            if (this.bUpDown)
              break;
            this.scUpDown = new SubClass(childWindow, true);
            this.scUpDown.SubClassedWndProc += new SubClass.SubClassWndProcEventHandler(this.scUpDown_SubClassedWndProc);
            this.bUpDown = true;
            break;
          }
          childWindow = Win32.GetWindow(childWindow, 2);
        }
        if (upDownFound || !this.bUpDown)
          return;
        this.bUpDown = false;
      }
    }

    /// <summary>
    /// Invalidates the scroller's whole client area with erase, so its subclassed handler paints
    /// the arrows again.
    /// </summary>
    private void UpdateUpDown()
    {
      if (!this.bUpDown || !Win32.IsWindowVisible(this.scUpDown.Handle))
        return;
      Rectangle lpRect = new Rectangle();
      Win32.GetClientRect(this.scUpDown.Handle, ref lpRect);
      Win32.InvalidateRect(this.scUpDown.Handle, ref lpRect, true);
    }

    /// <summary>
    /// Base processing runs first, so the results set below replace what the native control
    /// returned.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      base.WndProc(ref m);
      // Outside the designer, message 4904 is answered with 1.
      if (m.Msg == 4904 && !this.DesignMode)
      {
        m.Result = new IntPtr(1);
      }
      else
      {
        // After message 276 the whole client area is invalidated, so DrawControl repaints the
        // headers.
        if (m.Msg != 276)
          return;
        Rectangle rectangle = this.ClientRectangle;
        Win32.InvalidateRect(this.Handle, ref rectangle, true);
      }
    }

    /// <summary>
    /// Takes over only message 15 of the scroller and returns 0 for every other message, leaving
    /// those to the native window.
    /// </summary>
    private int scUpDown_SubClassedWndProc(ref Message m)
    {
      int msg = m.Msg;
      // Message 15: the arrows are drawn through DrawIcons into the window DC, and the DC is
      // released afterwards.
      if (msg != 15)
        return 0;
      IntPtr windowDc = Win32.GetWindowDC(this.scUpDown.Handle);
      Graphics g = Graphics.FromHdc(windowDc);
      this.DrawIcons(g);
      g.Dispose();
      Win32.ReleaseDC(this.scUpDown.Handle, windowDc);
      m.Result = IntPtr.Zero;
      // Validating the client area after drawing keeps the same area from being requested again
      // straight away.
      Rectangle lpRect = new Rectangle();
      Win32.GetClientRect(this.scUpDown.Handle, ref lpRect);
      Win32.ValidateRect(this.scUpDown.Handle, ref lpRect);
      return 1;
    }

    /// <summary>
    /// When false, the base paint and Paint event, the page border and the empty-state animation
    /// are skipped; the backgrounds and headers are still drawn.
    /// </summary>
    public bool PaintPages = true;

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    /// <summary>
    /// Hides the base property only to attach an editor that creates plain TabPage items in the
    /// designer.
    /// </summary>
    [Editor(typeof (FlatTabControl.TabpageExCollectionEditor), typeof (UITypeEditor))]
    public new System.Windows.Forms.TabControl.TabPageCollection TabPages
    {
      get
      {
        return base.TabPages;
      }
    }

    /// <summary>
    /// Only Top and Bottom are kept; Left and Right are turned into Top.
    /// </summary>
    public new TabAlignment Alignment
    {
      get
      {
        return base.Alignment;
      }
      set
      {
        if (value != TabAlignment.Top && value != TabAlignment.Bottom)
          value = TabAlignment.Top;
        base.Alignment = value;
      }
    }

    /// <summary>
    /// Hidden from the property grid, and always stored as false whatever is assigned.
    /// </summary>
    [Browsable(false)]
    public new bool Multiline
    {
      get
      {
        return base.Multiline;
      }
      set
      {
        base.Multiline = false;
      }
    }

    /// <summary>
    /// Return null to keep the built-in tools. DrawTab disposes whatever is returned after painting
    /// one tab.
    /// </summary>
    internal delegate FlatTabControl.PaintTools GetPaintToolsDelegate(System.Windows.Forms.TabPage tabpage, bool tabSelected, bool tabInEditMode, bool mouseDown, bool isMouseHover);

    /// <summary>
    /// Designer collection editor whose new items are plain TabPage objects.
    /// </summary>
    internal class TabpageExCollectionEditor : CollectionEditor
    {
      public TabpageExCollectionEditor(Type type)
        : base(type)
      {
      }

      protected override Type CreateCollectionItemType()
      {
        return typeof (System.Windows.Forms.TabPage);
      }
    }

    /// <summary>
    /// Cycles animation frames on a System.Timers.Timer, so OnTimeout runs on a pool thread while
    /// CurrentImage is read on the UI thread.
    /// </summary>
    internal class ImageSwitcher : IDisposable
    {
      private Image[] m_grearIcons;
      public System.Timers.Timer Timer = new System.Timers.Timer();
      /// <summary>
      /// 30 frames per second gives an interval of 1000 / 30 ≈ 33.3 ms.
      /// </summary>
      private const double m_fps = 30.0;
      private int m_currentIndex;

      /// <summary>
      /// A null slot (a frame index at which a square had no data) sends the index back to 0. With
      /// the scripts in GetSquares the last slot is null, so playback restarts there.
      /// </summary>
      public Image CurrentImage
      {
        get
        {
          if (this.m_grearIcons[this.m_currentIndex] == null)
            this.m_currentIndex = 0;
          return this.m_grearIcons[this.m_currentIndex];
        }
      }

      /// <summary>
      /// The frames come from the shared per-colour cache, and the timer starts immediately, before
      /// any control paints.
      /// </summary>
      public ImageSwitcher(Color bgcolor)
      {
        this.m_grearIcons = FlatTabControl.IxdalinActivity.Bitmaps(bgcolor);
        this.Timer.Interval = 1000.0 / m_fps;
        this.Timer.Elapsed += new ElapsedEventHandler(this.OnTimeout);
        this.Timer.Start();
      }

      /// <summary>
      /// Advances by one frame and wraps to 0 after the last slot.
      /// </summary>
      private void OnTimeout(object sender, ElapsedEventArgs e)
      {
        if (this.m_currentIndex < this.m_grearIcons.Length - 1)
          ++this.m_currentIndex;
        else
          this.m_currentIndex = 0;
      }

      /// <summary>
      /// Only the timer is stopped; the bitmaps stay in the cache for other users of the same
      /// colour.
      /// </summary>
      public void Dispose()
      {
        this.Timer.Stop();
      }
    }

    /// <summary>
    /// Builds the empty-state animation from two scripted squares on a 3x3 grid and caches the
    /// rendered frames per background colour.
    /// </summary>
    public class IxdalinActivity
    {
      public static int Unit = WinUtil.REM_1_5;
      public static int Spacing = WinUtil.REM_0_75;
      /// <summary>
      /// Grid positions in row-major order: index i is column i % 3 and row i / 3, each at Spacing
      /// + n * Unit, so index 4 is the centre, 1 above it, 3 left, 5 right and 7 below. With
      /// squares Unit wide, the right edge reaches Spacing + 3 * Unit, which leaves a margin of
      /// Spacing inside a bitmap of Unit * 3 + Spacing * 2.
      /// </summary>
      private static Point[] Coord = new Point[9]
      {
        new Point(FlatTabControl.IxdalinActivity.Spacing + 0 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 0 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 1 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 0 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 2 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 0 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 0 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 1 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 1 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 1 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 2 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 1 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 0 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 2 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 1 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 2 * FlatTabControl.IxdalinActivity.Unit),
        new Point(FlatTabControl.IxdalinActivity.Spacing + 2 * FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Spacing + 2 * FlatTabControl.IxdalinActivity.Unit)
      };
      /// <summary>
      /// Keyed by background colour. Two callers building the same colour at once each get their
      /// own array, and the last AddOrUpdate is the one stored.
      /// </summary>
      private static ConcurrentDictionary<Color, Image[]> bitmspsMap = new ConcurrentDictionary<Color, Image[]>();

      /// <summary>
      /// The first square fades in at the centre and shuttles below and left, changing colour each
      /// time it returns. The second stays transparent for 19 frames, appears, and shuttles above
      /// and right. The first ends up with 194 frames and the second with 195.
      /// </summary>
      private static FlatTabControl.Square[] GetSquares()
      {
        return new FlatTabControl.Square[2]
        {
          new FlatTabControl.Square(Color.Transparent, FlatTabControl.IxdalinActivity.Coord[4]).SetColor(IxdalinColors2.IxdalinViolet, 19).MoveTo(FlatTabControl.IxdalinActivity.Coord[7], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinRed, IxdalinColors2.IxdalinRed, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[3], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinDarkGreen, IxdalinColors2.IxdalinDarkGreen, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[7], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinLightGreen, IxdalinColors2.IxdalinLightGreen, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[3], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinTurquoise, IxdalinColors2.IxdalinTurquoise, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[7], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinLightBlue, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[3], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinDarkBlue, IxdalinColors2.IxdalinDarkBlue, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[7], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], IxdalinColors2.IxdalinFuchsia, IxdalinColors2.IxdalinFuchsia, 8).SetColor(Color.Transparent, 19),
          new FlatTabControl.Square(Color.Transparent, FlatTabControl.IxdalinActivity.Coord[4]).SetColor(Color.Transparent, 18).SetColor(IxdalinColors2.IxdalinFuchsia, 1).MoveTo(FlatTabControl.IxdalinActivity.Coord[1], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, IxdalinColors2.IxdalinViolet, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[5], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, IxdalinColors2.IxdalinRed, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[1], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, IxdalinColors2.IxdalinDarkGreen, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[5], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, IxdalinColors2.IxdalinLightGreen, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[1], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, IxdalinColors2.IxdalinTurquoise, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[5], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, IxdalinColors2.IxdalinLightBlue, 8).MoveTo(FlatTabControl.IxdalinActivity.Coord[1], 8).Keep(4U).MoveTo(FlatTabControl.IxdalinActivity.Coord[4], Color.Transparent, Color.Transparent, 8).SetColor(Color.Transparent, 19)
        };
      }

      /// <summary>
      /// For each frame index, a bitmap is cleared to the background, both squares are painted, and
      /// their overlap is filled with the overlap colour, where the second square's colour wins
      /// when it is not transparent.
      /// </summary>
      public static Image[] Bitmaps(Color bgColor)
      {
        Image[] imageArray;
        if (!FlatTabControl.IxdalinActivity.bitmspsMap.TryGetValue(bgColor, out imageArray))
        {
          FlatTabControl.Square[] squares = FlatTabControl.IxdalinActivity.GetSquares();
          // The array is sized to the longer script (195 slots). Indexes that only one square
          // reaches stay null.
          imageArray = new Image[squares.Max<FlatTabControl.Square>((Func<FlatTabControl.Square, int>) (x => x.Frames.Count))];
          for (int index = 0; index < imageArray.Length; ++index)
          {
            bool hasFrame = false;
            Bitmap bitmap = new Bitmap(FlatTabControl.IxdalinActivity.Unit * 3 + FlatTabControl.IxdalinActivity.Spacing * 2, FlatTabControl.IxdalinActivity.Unit * 3 + FlatTabControl.IxdalinActivity.Spacing * 2);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
              hasFrame = false;
              graphics.Clear(bgColor);
              graphics.SmoothingMode = SmoothingMode.None;
              FlatTabControl.Square square1 = squares[0];
              FlatTabControl.Square square2 = squares[1];
              if (index < square1.Frames.Count && index < square2.Frames.Count)
              {
                hasFrame = true;
                FlatTabControl.SquereData frame1 = square1.Frames[index];
                FlatTabControl.SquereData frame2 = square2.Frames[index];
                // The overlap fill runs only when a non-transparent overlap colour exists and the
                // two rectangles intersect.
                Color overlapColor = frame1.OverlapColor;
                if (frame2.OverlapColor != Color.Transparent)
                  overlapColor = frame2.OverlapColor;
                if (frame1.Color != Color.Transparent)
                {
                  using (SolidBrush solidBrush = new SolidBrush(frame1.Color))
                    graphics.FillRectangle(solidBrush, frame1.Rect);
                }
                if (frame2.Color != Color.Transparent)
                {
                  using (SolidBrush solidBrush = new SolidBrush(frame2.Color))
                    graphics.FillRectangle(solidBrush, frame2.Rect);
                }
                if (overlapColor != Color.Transparent && frame1.Rect.IntersectsWith(frame2.Rect))
                {
                  Rectangle rect = frame1.Rect;
                  rect.Intersect(frame2.Rect);
                  using (SolidBrush solidBrush = new SolidBrush(overlapColor))
                    graphics.FillRectangle(solidBrush, rect);
                }
              }
            }
            // A frame is stored only when both squares had data for that index.
            if (hasFrame)
              imageArray[index] = bitmap;
          }
          // The update delegate also returns the array built here, so this call always stores it.
          FlatTabControl.IxdalinActivity.bitmspsMap.AddOrUpdate(bgColor, imageArray, (Func<Color, Image[], Image[]>) ((b, v) => imageArray));
        }
        return imageArray;
      }
    }

    /// <summary>
    /// State of one square in one frame. Rect combines Position and Size.
    /// </summary>
    public class SquereData
    {
      public Color Color = Color.Transparent;
      public Color OverlapColor = Color.Transparent;
      public Point Position = Point.Empty;
      public Size Size = Size.Empty;

      public Rectangle Rect
      {
        get
        {
          return new Rectangle(this.Position, this.Size);
        }
      }

      /// <summary>
      /// Sets all four values directly, including the overlap colour.
      /// </summary>
      public SquereData(Size size, Point pos, Color color, Color overlap)
      {
        this.Color = color;
        this.OverlapColor = overlap;
        this.Position = pos;
        this.Size = size;
      }

      /// <summary>
      /// Copy used to snapshot the current state into a frame list.
      /// </summary>
      public SquereData(FlatTabControl.SquereData data)
      {
        this.Color = data.Color;
        this.OverlapColor = data.OverlapColor;
        this.Position = data.Position;
        this.Size = data.Size;
      }
    }

    /// <summary>
    /// Chainable script builder: Data holds the current state, and each call appends frames to
    /// Frames and returns this instance.
    /// </summary>
    public class Square
    {
      private FlatTabControl.SquereData Data;
      public Size Size = new Size(FlatTabControl.IxdalinActivity.Unit, FlatTabControl.IxdalinActivity.Unit);
      public List<FlatTabControl.SquereData> Frames = new List<FlatTabControl.SquereData>();

      /// <summary>
      /// No frame is added for the starting state; the first frame comes from the first script
      /// call.
      /// </summary>
      public Square(Color color, Point pos)
      {
        this.Data = new FlatTabControl.SquereData(this.Size, pos, color, Color.Transparent);
      }

      /// <summary>
      /// Repeats the current state; Keep(4) adds 4 identical frames.
      /// </summary>
      public FlatTabControl.Square Keep(uint frames = 1)
      {
        while (frames-- > 0U)
          this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        return this;
      }

      /// <summary>
      /// Adds frames + 1 frames. The integer steps approach the target, and the last frame sets the
      /// exact colour. Example: alpha 0 to 255 over 19 frames steps by 13 to reach 247, then ends
      /// at 255. frames must be at least 1, since 0 divides by zero.
      /// </summary>
      public FlatTabControl.Square SetColor(Color color, int frames)
      {
        // Channels are stepped independently with integer division, so each intermediate value
        // stays within 0 to 255.
        int stepA = ((int) color.A - (int) this.Data.Color.A) / frames;
        int stepR = ((int) color.R - (int) this.Data.Color.R) / frames;
        int stepG = ((int) color.G - (int) this.Data.Color.G) / frames;
        int stepB = ((int) color.B - (int) this.Data.Color.B) / frames;
        while (frames-- > 0)
        {
          this.Data = new FlatTabControl.SquereData(this.Size, this.Data.Position, Color.FromArgb(this.Data.Color.A + stepA, this.Data.Color.R + stepR, this.Data.Color.G + stepG, this.Data.Color.B + stepB), this.Data.OverlapColor);
          this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        }
        // The exact target colour is applied on this extra last frame.
        this.Data = new FlatTabControl.SquereData(this.Size, this.Data.Position, color, this.Data.OverlapColor);
        this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        return this;
      }

      /// <summary>
      /// Adds frames + 1 frames in integer steps. The last frame repeats the position actually
      /// reached, so a distance of 20 over 8 frames moves 2 per frame and ends 16 away rather than
      /// 20.
      /// </summary>
      public FlatTabControl.Square MoveTo(Point pos, int frames)
      {
        // Division truncates toward zero in both directions. A return move over the same number of
        // frames covers the same distance, so the square gets back to its start.
        int stepX = (pos.X - this.Data.Position.X) / frames;
        int stepY = (pos.Y - this.Data.Position.Y) / frames;
        while (frames-- > 0)
        {
          this.Data = new FlatTabControl.SquereData(this.Size, new Point(this.Data.Position.X + stepX, this.Data.Position.Y + stepY), this.Data.Color, this.Data.OverlapColor);
          this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        }
        // The position is not set to pos here; only the stepped position is kept.
        this.Data = new FlatTabControl.SquereData(this.Size, this.Data.Position, this.Data.Color, this.Data.OverlapColor);
        this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        return this;
      }

      /// <summary>
      /// Like MoveTo, but the overlap colour applies to every frame of the move and finalColor only
      /// to the last frame, so the colour changes in one step at the end.
      /// </summary>
      public FlatTabControl.Square MoveTo(Point pos, Color overlapcolor, Color finalColor, int frames)
      {
        int stepX = (pos.X - this.Data.Position.X) / frames;
        int stepY = (pos.Y - this.Data.Position.Y) / frames;
        while (frames-- > 0)
        {
          this.Data = new FlatTabControl.SquereData(this.Size, new Point(this.Data.Position.X + stepX, this.Data.Position.Y + stepY), this.Data.Color, overlapcolor);
          this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        }
        // finalColor becomes the square's colour for all later script calls.
        this.Data = new FlatTabControl.SquereData(this.Size, this.Data.Position, finalColor, overlapcolor);
        this.Frames.Add(new FlatTabControl.SquereData(this.Data));
        return this;
      }
    }

    /// <summary>
    /// Returned by CustomPaintTools; DrawTab disposes each member after drawing one tab.
    /// </summary>
    public class PaintTools
    {
      public Brush background;
      public Pen border;
      public Brush text;
    }
  }
}
