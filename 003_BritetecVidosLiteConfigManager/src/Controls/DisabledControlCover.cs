/*
 * Puts a status cover over a dynamic-layout control to show that it is locked, in error or
 * carrying information. In IconOnlyRight mode the wrapped control becomes a disabled child of the
 * cover, with an icon at the right. In Overlay mode the control is taken out of its parent and the
 * cover paints a tinted background with wrapped status text. Group boxes are swapped in or out at
 * once by Replace and Undo. Other controls go through a static queue that a shared 500 ms timer
 * drains in one batch, with the affected tables' layout suspended around it. m_visible holds the
 * requested state, while Visible follows only when a swap actually runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Button = System.Windows.Forms.Button;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

using IDynControl = Britetec.VidosLite.ConfigManager.DynLayout.IDynControl;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class DisabledControlCover : System.Windows.Forms.UserControl, ICover, ICoverInfo
	{
		/// <summary>
		/// Shared by every instance and used only for the DrawString call in OnPaint.
		/// </summary>
		private static StringFormat s_stringFormat = new StringFormat();
		/// <summary>
		/// Pending show and hide jobs from all covers, enqueued by AddCoverJob and drained all at
		/// once by s_timer_Elapsed; a ConcurrentQueue allows enqueueing from any thread.
		/// </summary>
		private static ConcurrentQueue<CoverTask> s_actions = new ConcurrentQueue<CoverTask>();
		/// <summary>
		/// Created lazily by the first constructor and shared by every cover; AddCoverJob enables
		/// it and the Elapsed handler disables it once the queue is drained.
		/// </summary>
		private static System.Timers.Timer s_timer = null;
		private static FontInfo FontInfo = IxdalinStyle.GetFontInfo(FontStyle.Regular, IxdalinStyle.s_fontSize[IxdalinStyle.Size.Standard]);

		/// <summary>
		/// The icon box is always this wide, and also this tall unless the wrapped control is
		/// shorter; GetWidth subtracts it from the cover width.
		/// </summary>
		private static int s_imgHeight = WinUtil.REM_3_0;

		private ToolTip m_toolTip;
		private IconEnum m_icon;
		private IDynControl m_dynControl;
		private ContextMenuStrip m_contextMenu;
		private ToolStripMenuItem m_menuControlInfo;
		private ToolStripMenuItem m_menuObjectBrowser;
		/// <summary>
		/// Set at once by Show and HideCover, so it can be ahead of Visible until the timer batch
		/// runs CoverAction for non-group covers.
		/// </summary>
		private bool m_visible;
		private Container components;

		[DllImport("user32", EntryPoint = "GetWindowDC")]
		private static extern IntPtr GetWindowDC(IntPtr hwnd);

		[DllImport("user32", EntryPoint = "ReleaseDC")]
		private static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr hdc);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

		/// <summary>
		/// One queued request pairing a cover with the action to apply to it in the next timer
		/// batch.
		/// </summary>
		private class CoverTask
		{
			public ActionType ActionType;
			public DisabledControlCover Cover;
			public CoverTask(DisabledControlCover cover, ActionType actionType)
			{
				ActionType = actionType;
				Cover = cover;
			}
		}

		private enum ActionType
		{
			Show,
			Hide,
		}

		public event System.Action unlockRequested;

		#region Properties

		/// <summary>
		/// Picks the glyph and colors for the icon. When m_progress is 0 or more, the block after
		/// the switch replaces that choice with a progress glyph on a transparent background,
		/// whatever the icon. IconEnum.None leaves the cover's own BackColor as it was.
		/// </summary>
		protected IconEnum LockIcon
		{
			set
			{
				m_icon = value;

				switch (m_icon)
				{
					case IconEnum.Error:
						m_pictureBox.Image = "\uEB08";

						m_pictureBox.ForeColor = Design.IxdalinColors2.IxdalinRed;
						m_pictureBox.BackColor = Color.Transparent;
						this.BackColor = Design.IxdalinColors2.IxdalinRedW75;
						break;
					case IconEnum.Info:
						m_pictureBox.Image = "\uE8AB";
						m_pictureBox.ForeColor = Design.IxdalinColors2.IxdalinDarkBlue;
						m_pictureBox.BackColor = Color.Transparent;
						this.BackColor = Design.IxdalinColors2.IxdalinLightBlueW75;
						break;
					case IconEnum.Locked:
						m_pictureBox.Image = "\uE1C8";
						m_pictureBox.BackColor = LayoutManagement.ColorScheme.ButtonColors[2][0][0];
						m_pictureBox.ForeColor = LayoutManagement.ColorScheme.ButtonColors[2][0][1];
						this.BackColor = m_pictureBox.BackColor;
						break;
					case IconEnum.None:
						m_pictureBox.Image = null;
						m_pictureBox.ForeColor = Design.IxdalinColors2.IxdalinBlack;
						m_pictureBox.BackColor = Color.Transparent;
						break;
				}

				if (m_progress >= 0)
				{
					m_pictureBox.Image = "\uE0EF";
					m_pictureBox.ForeColor = Design.IxdalinColors2.IxdalinBlack;
					m_pictureBox.BackColor = Color.Transparent;
					this.BackColor = Color.Transparent;
				}
			}
		}

		public IconEnum CoverIcon
		{
			get { return this.m_icon; }
		}

		/// <summary>
		/// The tooltip is attached to the icon box, not the cover, so it only appears while
		/// hovering the icon.
		/// </summary>
		public string ToolTipText
		{
			get { return m_toolTip.GetToolTip(m_pictureBox); }
			set { m_toolTip.SetToolTip(m_pictureBox, value); }
		}

		public DisabledControlCoverMode Mode { get { return m_mode; } }

		public IDynControl DynControl { get { return m_dynControl; } }
		public bool CoverVisible { get { return m_visible; } }

		#endregion

		private DisabledControlCoverMode m_mode = DisabledControlCoverMode.IconOnlyRight;
		/// <summary>
		/// -1 means no progress; any value of 0 or more switches the icon and overlay color the
		/// next time LockIcon or SetBackColor runs.
		/// </summary>
		private int m_progress = -1;
		private IconBox m_pictureBox = new IconBox();
		/// <summary>
		/// Controls currently swapped out by Replace and not yet restored by Undo; Show and
		/// Replace(table, control) check it so a control is not wrapped twice.
		/// </summary>
		private List<Control> Wrappedcontrols = new List<Control>();

		#region Constructors

		/// <summary>
		/// Throws on a null parent. SetIconToRight runs before InitializeComponent resizes the
		/// cover, and the icon's Top|Right anchor keeps it at the right edge through that resize
		/// and through later ones made by Replace.
		/// </summary>
		public DisabledControlCover(IDynControl parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException();
			}

			// The 500 ms interval gathers requests into one batch; with SynchronizingObject set,
			// Elapsed is invoked through that object, so the handler can touch controls.
			if (s_timer == null)
			{
				s_timer = new System.Timers.Timer();
				s_timer.Interval = 500;
				s_timer.SynchronizingObject = DeviceManager.SynchronizingObject;
				s_timer.Elapsed += new System.Timers.ElapsedEventHandler(s_timer_Elapsed);
			}

			m_dynControl = parent;

			SetIconToRight();

			m_pictureBox.BackColor = Color.Transparent;
			m_pictureBox.Click += new System.EventHandler(DisabledControlCover_Click);
			m_pictureBox.MouseDown += new MouseEventHandler(DisabledControlCover_MouseDown);
			m_pictureBox.DoubleClick += new EventHandler(DisabledControlCover_DoubleClick);

			this.Visible = false;
			this.Controls.Add(m_pictureBox);

			this.InitializeComponent();

			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			this.SetBackColor();

			// The cover only subscribes to changes and asks to be shown when the wrapped control
			// is already placed in a parent; Show then either swaps at once for groups or queues a
			// job.
			if (m_dynControl.Control != null && m_dynControl.Control.Parent != null)
			{
				var parentControl = m_dynControl.Control.Parent;
				if (parentControl != null)
				{
					if (m_dynControl != null && m_dynControl.Control != null)
					{
						if (m_dynControl.Control.Parent != null)
						{
							m_dynControl.changed += new DynLayoutDefs.ChangedDelegate(m_parent_valueChanged);
							this.Show();
						}
					}
				}
			}

			m_toolTip = new ToolTip();

			m_toolTip.ShowAlways = true;
			m_toolTip.InitialDelay = 500;
			m_toolTip.AutoPopDelay = 10000;
			m_toolTip.ReshowDelay = 500;

			// The context menu exists only in expert mode, which is why the MouseDown handler
			// checks m_contextMenu for null.
			if (Settings.Settings.ExpertMode)
			{
				m_contextMenu = new ContextMenuStrip();

				m_menuControlInfo = new ToolStripMenuItem();
				m_menuControlInfo.Text = "Control info";
				m_menuControlInfo.Click += new System.EventHandler(this.m_menuControlInfo_Click);
				m_contextMenu.Items.Add(m_menuControlInfo);

				m_menuObjectBrowser = new ToolStripMenuItem();
				m_menuObjectBrowser.Text = "Object browser";
				m_menuObjectBrowser.Click += new System.EventHandler(m_menuObjectBrowser_Click);
				m_contextMenu.Items.Add(m_menuObjectBrowser);
			}

			this.Font = FontInfo.Font;
		}

		/// <summary>
		/// Drains the whole queue, then collects each distinct table and the tab control of a cover
		/// on a FormsDynTabPage (the last one found wins). Suspending every table's layout and
		/// locking the tab control's window updates lets all swaps settle in one layout pass on
		/// resume.
		/// </summary>
		static void s_timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			List<TableLayoutPanel> tables = new List<TableLayoutPanel>();

			bool coverFound = false;
			TableLayoutPanelCellPosition pos = new TableLayoutPanelCellPosition(-1, -1);
			List<CoverTask> tasks = new List<CoverTask>();
			CoverTask task = null;

			while (s_actions.TryDequeue(out task))
			{
				tasks.Add(task);
			}

			// Turned off only after draining; a job enqueued later re-enables the timer through
			// AddCoverJob.
			s_timer.Enabled = false;

			IDynTabControl tabControl = null;

			if (tasks.Count == 0)
			{
				return;
			}

			foreach (CoverTask t in tasks)
			{
				if (t.Cover != null && t.Cover.m_dynControl != null)
				{
					var tabPage = t.Cover.m_dynControl.Info.IDynParentControl as FormsDynTabPage;
					if (tabPage != null)
					{
						tabControl = tabPage.DynTabControl;
					}
				}

				TableLayoutPanel table = GetTable(t.Cover, out pos, out coverFound);

				if (table != null && !tables.Contains(table))
				{
					tables.Add(table);
				}
			}

			if (tabControl != null)
			{
				tabControl.LockWindowUpdate();
			}

			tables.ForEach(table =>
			{
				table.SuspendLayout();
			});

			// Holds the last state applied to each cover in this batch, so repeated requests are
			// collapsed. Example: Show A, Show A, Hide A, Hide A runs only the first Show and the
			// first Hide. Hide A then Show A runs both, because a Hide on a cover not yet seen is
			// applied.
			var map = new Dictionary<DisabledControlCover, bool>();
			for (int i = 0; i < tasks.Count; i++)
			{
				if (tasks[i].ActionType == ActionType.Show)
				{
					if (map.ContainsKey(tasks[i].Cover) && map[tasks[i].Cover])
					{
						continue;
					}

					tasks[i].Cover.CoverAction(tasks[i].ActionType);

					if (!map.ContainsKey(tasks[i].Cover))
					{
						map.Add(tasks[i].Cover, true);
					}

					map[tasks[i].Cover] = true;
				}

				if (tasks[i].ActionType == ActionType.Hide)
				{
					if (!map.ContainsKey(tasks[i].Cover) || map[tasks[i].Cover])
					{
						tasks[i].Cover.CoverAction(tasks[i].ActionType);

						if (!map.ContainsKey(tasks[i].Cover))
						{
							map.Add(tasks[i].Cover, false);
						}

						map[tasks[i].Cover] = false;
					}
				}
			}

			tables.ForEach(table =>
			{
				table.ResumeLayout();
			});

			if (tabControl != null)
			{
				tabControl.UnLockWindowUpdate();
			}
		}

		/// <summary>
		/// Only an icon-at-right cover that is showing needs a repaint when the wrapped control
		/// changes; Overlay covers repaint through their own mode changes.
		/// </summary>
		private void m_parent_valueChanged(IDynControl idc, ControlState old)
		{
			if (m_mode == DisabledControlCoverMode.IconOnlyRight && CoverVisible)
			{
				this.Invalidate();
			}
		}

		#endregion

		/// <summary>
		/// Grows the cover to fit the wrapped text, less fixed margins, and never shrinks it;
		/// Overlay mode is skipped because OnPaint drops any text that does not fit.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);

			if (m_mode == DisabledControlCoverMode.Overlay)
			{
				return;
			}

			Graphics gr = this.CreateGraphics();
			string text = StringTools.WordWrap(Text, this.Width - 23 - 5, gr, Font);
			int height = TextRenderer.MeasureText(text, Font).Height;

			if (this.Height < height)
			{
				this.Height = height;
			}
		}

		/// <summary>
		/// Clicking the icon raises the same event as RequestUnlock.
		/// </summary>
		private void DisabledControlCover_Click(object sender, EventArgs e)
		{
			if (this.unlockRequested != null)
			{
				this.unlockRequested();
			}
		}

		/// <summary>
		/// m_visible is read before HideCover clears it. For non-group covers HideCover only queues
		/// a job, so CoverAction(Hide) runs at once to put the control back before Detach clears
		/// m_dynControl. Handlers can be removed with new delegate instances because delegate
		/// equality compares target and method.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				bool wasVisible = m_visible;
				HideCover();

				FormsDynGroupBoxControl group;
				if (wasVisible && !IsGroup(out group))
				{
					CoverAction(ActionType.Hide);
				}

				Detach();

				if (m_toolTip != null)
				{
					m_toolTip.Dispose();
					m_toolTip = null;
				}

				if (components != null)
				{
					components.Dispose();
				}

				m_pictureBox.Click -= new System.EventHandler(DisabledControlCover_Click);
				m_pictureBox.MouseDown -= new MouseEventHandler(DisabledControlCover_MouseDown);
				m_pictureBox.DoubleClick -= new EventHandler(DisabledControlCover_DoubleClick);

				if (m_menuControlInfo != null)
				{
					m_menuControlInfo.Click -= new System.EventHandler(this.m_menuControlInfo_Click);
				}

				if (m_menuObjectBrowser != null)
				{
					m_menuObjectBrowser.Click -= new System.EventHandler(this.m_menuObjectBrowser_Click);
				}

				this.Controls.Clear();
				m_pictureBox.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Removes the cover from the group box control: either the cover's parent or, when a group
		/// is wrapped, that group's DControl. It also unsubscribes; m_dynControl is cleared only
		/// when its Control is still set.
		/// </summary>
		private void Detach()
		{
			if (m_dynControl != null)
			{
				if (m_dynControl.Control != null)
				{
					FormsDynGroupBoxControl fdgbc = this.Parent as FormsDynGroupBoxControl;

					if (m_dynControl is FormsDynGroupBox)
					{
						fdgbc = ((FormsDynGroupBox)m_dynControl).DControl;
					}

					if (fdgbc != null)
					{
						fdgbc.Controls.Remove(this);
					}

					m_dynControl.changed -= new DynLayoutDefs.ChangedDelegate(m_parent_valueChanged);
					m_dynControl = null;
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "DisabledControlCover";
			this.Size = new System.Drawing.Size(128, 40);
		}
		#endregion

		public IDynControl GetControl()
		{
			return m_dynControl;
		}

		/// <summary>
		/// Precedence is Error, then Multiple, then Locked. For example, Error|Locked gives Error
		/// and Multiple|Locked gives Info.
		/// </summary>
		public static IconEnum GetIcon(ControlStatus cat)
		{
			if (cat.HasFlag(ControlStatus.Error))
			{
				return IconEnum.Error;
			}
			if (cat.HasFlag(ControlStatus.Multiple))
			{
				return IconEnum.Info;
			}
			if (cat.HasFlag(ControlStatus.Locked))
			{
				return IconEnum.Locked;
			}
			return IconEnum.None;
		}

		public void RequestUnlock()
		{
			if (this.unlockRequested != null)
			{
				this.unlockRequested();
			}
		}

		/// <summary>
		/// Does nothing if already hidden; otherwise resets icon, text and tooltip. A group cover
		/// is undone at once on its current parent, and if it has none it stays on screen with
		/// m_visible already false. Any other cover queues a Hide job.
		/// </summary>
		public void HideCover()
		{
			if (!m_visible)
			{
				return;
			}

			m_visible = false;

			LockIcon = IconEnum.None;
			Text = string.Empty;
			ToolTipText = string.Empty;

			FormsDynGroupBoxControl group;

			if (IsGroup(out group))
			{
				if (this.Parent == null)
				{
					return;
				}
				Undo(this.Parent, group, true);

				this.Visible = false;
				group.Invalidate();
				group.BringToFront();
			}
			else
			{
				AddCoverJob(ActionType.Hide);
			}
		}

		/// <summary>
		/// Enqueues the job and starts the shared timer if it is idle, so requests made within one
		/// interval are handled together.
		/// </summary>
		private void AddCoverJob(ActionType action)
		{
			s_actions.Enqueue(new CoverTask(this, action));

			if (!s_timer.Enabled)
			{
				s_timer.Enabled = true;
			}
		}

		/// <summary>
		/// GetTable reports a group only for a FormsDynGroupBox, and the result also needs the
		/// returned table to be a FormsDynGroupBoxControl. That table can be the one holding the
		/// cover or the control instead of the group's DControl.
		/// </summary>
		private bool IsGroup(out FormsDynGroupBoxControl group)
		{
			TableLayoutPanelCellPosition pos;
			bool isGroup;
			var table = GetTable(this, out pos, out isGroup);

			group = table as FormsDynGroupBoxControl;

			return isGroup && group != null;
		}

		/// <summary>
		/// UpdateLayoutMode runs even when the method returns early. m_visible becomes true before
		/// the group checks, so a group without a parent is marked visible without being swapped.
		/// </summary>
		public void Show()
		{
			UpdateLayoutMode();

			if (m_dynControl == null || m_dynControl.Control == null || m_visible)
			{
				return;
			}

			m_visible = true;

			FormsDynGroupBoxControl group;

			if (IsGroup(out group))
			{
				if (group.Parent == null)
				{
					return;
				}

				if (Wrappedcontrols.Contains(group))
				{
					return;
				}

				// Group covers always use Overlay; passing isError true stops SetMode from forcing
				// IconOnlyRight back.
				if (m_mode == DisabledControlCoverMode.IconOnlyRight)
				{
					SetMode(true, DisabledControlCoverMode.Overlay);
				}

				Replace(group.Parent, group, true);

				this.Visible = true;
				this.Invalidate();
				this.BringToFront();
			}
			else
			{
				AddCoverJob(ActionType.Show);
			}
		}

		/// <summary>
		/// Actions may involve complex moving of controls and blocking the UI, so that animation is not feasible.
		/// </summary>
		private void CoverAction(ActionType action)
		{
			TableLayoutPanelCellPosition pos = new TableLayoutPanelCellPosition(-1, -1);

			bool dummy;

			// With no table found nothing changes, Visible included, so the cover keeps its
			// previous state.
			var table = GetTable(this, out pos, out dummy);
			if (table == null)
			{
				return;
			}

			if (m_dynControl != null && m_dynControl.Control != null)
			{
				if (action == ActionType.Show)
				{
					Replace(table, m_dynControl.Control);
				}
				else if (action == ActionType.Hide)
				{
					Undo(table, m_dynControl.Control);
				}
			}

			// Visible follows the action even when the swap was skipped because m_dynControl or
			// its Control is null.
			this.Visible = (action == ActionType.Show);
			if (action == ActionType.Hide)
			{
				this.Hide();
			}
		}

		/// <summary>
		/// Starts from the group's DControl when a group is wrapped, then checks the cover and the
		/// wrapped control in turn. A TableLayoutPanel parent replaces the candidate, and the first
		/// control with a valid cell returns that table; exceptions from GetPositionFromControl are
		/// ignored. Example: the cover has no parent and the control sits at (1,2) in table T, so T
		/// is returned on the second check.
		/// </summary>
		private static TableLayoutPanel GetTable(DisabledControlCover controlCover, out TableLayoutPanelCellPosition pos, out bool cover)
		{
			cover = false;

			pos = new TableLayoutPanelCellPosition(-1, -1);
			TableLayoutPanel tbl = null;

			if (controlCover.m_dynControl is FormsDynGroupBox)
			{
				tbl = ((FormsDynGroupBox)controlCover.m_dynControl).DControl;
				cover = true;
			}

			List<Control> checkControls = new List<Control>();

			checkControls.Add(controlCover);

			if (controlCover.m_dynControl != null && controlCover.m_dynControl.Control != null)
			{
				// in case DynControl.Control does not exist anymore, it is ok to not check
				// this control
				checkControls.Add(controlCover.m_dynControl.Control);
			}

			foreach (Control ctrl in checkControls)
			{
				if (ctrl.Parent is TableLayoutPanel)
				{
					tbl = ctrl.Parent as TableLayoutPanel;
				}

				if (tbl != null)
				{
					try
					{
						pos = tbl.GetPositionFromControl(ctrl);
						if (pos.Column != -1 && pos.Row != -1)
						{
							return tbl;
						}
					}
					catch (Exception)
					{
					}
				}
			}

			return tbl;
		}

		/// <summary>
		/// Puts the control back into the cell the cover occupied, keeping spans other than 1.
		/// Nothing changes when the cover is not in the table. The cover's cell is the one it was
		/// added to: a cover shown in the same batch (layout suspended) has no laid-out position yet under Mono.
		/// </summary>
		private void Undo(TableLayoutPanel table, Control control)
		{
			TableLayoutPanelCellPosition posControl = table.GetPositionFromControl(control);
			// GetCellPosition gives the cell the cover was added to, which is available before any
			// layout pass; the Contains check returns -1,-1 for a cover that is not in this table.
			TableLayoutPanelCellPosition posThis = table.Controls.Contains(this) ? table.GetCellPosition(this) : new TableLayoutPanelCellPosition(-1, -1);

			if (posThis.Column != -1 && posThis.Row != -1)
			{
				// Spans are read before the cover is removed, because removal loses them.
				int colSpan = table.GetColumnSpan(this);
				int rowSpan = table.GetRowSpan(this);

				Undo(table, control, false);

				table.Controls.Add(control, posThis.Column, posThis.Row);

				if (colSpan != 1)
				{
					table.SetColumnSpan(control, colSpan);
				}

				if (rowSpan != 1)
				{
					table.SetRowSpan(control, rowSpan);
				}
			}
		}

		/// <summary>
		/// Copies the cover's layout properties back onto the control. The cover's index is read
		/// before it is removed, so the control takes its z-order slot. The control is re-enabled
		/// unless AlwaysDisabled, and only if it was a child of the cover, which happens in
		/// IconOnlyRight mode.
		/// </summary>
		private void Undo(Control parent, Control control, bool add)
		{
			control.Anchor = this.Anchor;
			control.Dock = this.Dock;
			control.Location = this.Location;
			control.Margin = this.Margin;
			control.Size = this.Size;

			int idx = parent.Controls.IndexOf(this);
			if (parent.Controls.Contains(this))
			{
				parent.Controls.Remove(this);
			}

			if (this.Controls.Contains(control))
			{
				this.Controls.Remove(control);
				control.Enabled = !m_dynControl.AlwaysDisabled;
			}

			if (Wrappedcontrols.Contains(control))
			{
				Wrappedcontrols.Remove(control);
			}

			// parent != control stops a control from being added to itself.
			if (add && parent != control)
			{
				parent.Controls.Add(control);
				if (idx != -1)
				{
					parent.Controls.SetChildIndex(control, idx);
				}
			}
		}

		/// <summary>
		/// The cover takes over the control's location, size, margin, anchor and dock, and the
		/// control leaves its parent. In IconOnlyRight mode the control becomes a disabled child
		/// filling the cover; in Overlay mode it is not added anywhere and only the cover stays in
		/// its place.
		/// </summary>
		private void Replace(Control parent, Control control, bool add)
		{
			this.Location = control.Location;
			this.Size = control.Size;
			this.Margin = control.Margin;
			this.Anchor = control.Anchor;
			this.Dock = control.Dock;

			parent.Controls.Remove(control);

			// the control shown within this cover only when icon/text shown at right
			if (m_mode == DisabledControlCoverMode.IconOnlyRight && !this.Controls.Contains(control))
			{
				this.Controls.Add(control);
				control.Enabled = false;
			}

			if (!Wrappedcontrols.Contains(control))
			{
				Wrappedcontrols.Add(control);
			}

			// Keeps the icon drawn above the wrapped control, which was added after it.
			m_pictureBox.BringToFront();

			control.Anchor = AnchorStyles.None;
			control.Dock = DockStyle.Fill;
			control.Margin = new Padding(0);
			control.Padding = new Padding(0);
			control.Location = new Point(0, 0);

			if (add)
			{
				parent.Controls.Add(this);
			}
		}

		/// <summary>
		/// Acts only when the control has a cell, and re-wraps only when the cover is not in the
		/// table or the control is not yet wrapped. Example: a control at column 0, row 3 spanning
		/// two columns yields the cover at (0,3) with column span 2.
		/// </summary>
		private void Replace(TableLayoutPanel table, Control control)
		{
			TableLayoutPanelCellPosition posControl = table.GetPositionFromControl(control);
			TableLayoutPanelCellPosition posThis = table.GetPositionFromControl(this);

			if (posControl.Column != -1 && posControl.Row != -1)
			{
				if ((posThis.Column == -1 && posThis.Row == -1) || !Wrappedcontrols.Contains(control))
				{
					int colSpan = table.GetColumnSpan(control);
					int rowSpan = table.GetRowSpan(control);

					Replace(table, control, false);

					table.Controls.Add(this, posControl.Column, posControl.Row);

					if (colSpan != 1)
					{
						table.SetColumnSpan(this, colSpan);
					}

					if (rowSpan != 1)
					{
						table.SetRowSpan(this, rowSpan);
					}

					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// A non-group control always gets IconOnlyRight unless isError; for example SetMode(false,
		/// Overlay) on a plain control gives IconOnlyRight. Layout and colors are refreshed only
		/// when the mode actually changes.
		/// </summary>
		public void SetMode(bool isError, DisabledControlCoverMode mode)
		{
			if (!((m_dynControl is IDynControlGroup)) && !isError)
			{
				mode = DisabledControlCoverMode.IconOnlyRight;
			}

			if (m_mode != mode)
			{
				m_mode = mode;
				this.UpdateLayoutMode();
				this.SetBackColor();
			}
		}

		/// <summary>
		/// m_mode is set directly first so the label prefix depends on the Locked flag. Only
		/// Overlay text gets the label: label "Port" with message "busy" gives "Port: busy". Null
		/// details keep the previous tooltip.
		/// </summary>
		public void Show(StatusInfo status)
		{
			m_mode = status.Category.HasFlag(ControlStatus.Locked) ? DisabledControlCoverMode.IconOnlyRight : DisabledControlCoverMode.Overlay;
			LockIcon = status.Icon;

			var ctrlLabel = m_dynControl.Info.Label;
			var statusMessage = status.Message;
			var statusDetails = status.Details;

			if (this.Mode != DisabledControlCoverMode.IconOnlyRight)
			{
				if (!string.IsNullOrEmpty(ctrlLabel))
				{
					if (!string.IsNullOrEmpty(statusMessage))
					{
						statusMessage = ctrlLabel + ": " + statusMessage;
					}
					if (!string.IsNullOrEmpty(statusDetails))
					{
						statusDetails = ctrlLabel + ":\r\n" + statusDetails;
					}
				}
			}

			this.Text = statusMessage;
			if (statusDetails != null)
			{
				this.ToolTipText = statusDetails;
			}

			var isError = status.Icon == IconEnum.Error;
			// Groups get Overlay, non-error controls get IconOnlyRight, and error controls keep
			// the Locked-based mode. When SetMode sees no change it skips the refresh, but Show
			// still calls UpdateLayoutMode, which ends in SetBackColor.
			DisabledControlCoverMode mode = m_mode;

			if (m_dynControl is IDynControlGroup)
			{
				mode = DisabledControlCoverMode.Overlay;
			}
			else if (!isError)
			{
				mode = DisabledControlCoverMode.IconOnlyRight;
			}

			this.SetMode(status.Icon == IconEnum.Error, mode);

			this.Show();
		}

		/// <summary>
		/// Only stores the value and repaints; the icon and overlay color take it into account the
		/// next time LockIcon or SetBackColor runs.
		/// </summary>
		public void SetProgress(int value)
		{
			m_progress = value;

			this.Invalidate();
		}

		/// <summary>
		/// In IconOnlyRight mode the cover is transparent so the disabled control stays visible
		/// under the icon; in Overlay mode the color follows the icon, and progress overrides it.
		/// </summary>
		private void SetBackColor()
		{
			switch (m_mode)
			{
			case DisabledControlCoverMode.Overlay:

				switch (m_icon)
				{
				case IconEnum.Error:
					this.BackColor = Design.IxdalinColors2.IxdalinRedW75;
					break;
				case IconEnum.Info:
					this.BackColor = Design.IxdalinColors2.IxdalinLightBlueW75;
					break;
				case IconEnum.Locked:
					this.BackColor = LayoutManagement.ColorScheme.ButtonColors[2][0][0];
					break;
				case IconEnum.None:
					this.BackColor = Design.IxdalinColors.IxdalinGray10;
					break;
				}

				if (m_progress >= 0)
				{
					this.BackColor = Design.IxdalinColors2.IxdalinDarkBlue;
				}
				break;
			case DisabledControlCoverMode.IconOnlyRight:
				this.BackColor = Color.Transparent;
				break;
			}
		}

		/// <summary>
		/// A group cover is sized to its DControl and placed at 0,0. In Overlay mode the icon is
		/// docked left and its auto flag is cleared; in other modes it is moved back to the right
		/// if its anchor differs. The icon is hidden for a DynButton.
		/// </summary>
		private void UpdateLayoutMode()
		{
			if (m_dynControl == null || m_dynControl.Control == null)
			{
				return;
			}

			var group = m_dynControl as FormsDynGroupBox;
			if (group != null)
			{
				this.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				this.Width = group.DControl.Width;
				this.Height = group.DControl.Height;
				this.Margin = new Padding(0);
				this.Padding = new Padding(0);
				this.Left = this.Top = 0;
			}

			if (m_mode == DisabledControlCoverMode.Overlay)
			{
				if (m_pictureBox.Dock != DockStyle.Fill)
				{
					m_pictureBox.auto = false;
					m_pictureBox.Dock = DockStyle.Left;
					m_pictureBox.Visible = !(m_dynControl is DynButton);
				}
			}

			if (m_mode != DisabledControlCoverMode.Overlay)
			{
				if (m_pictureBox.Anchor != (AnchorStyles.Top | AnchorStyles.Right))
				{
					SetIconToRight();
				}
			}

			SetBackColor();
		}

		/// <summary>
		/// The icon is always s_imgHeight wide. Its height is clamped to the control's height when
		/// the control is shorter, less LU_1 with a top offset of LU_1 for a Button. A scheme with
		/// BorderRadius 0 takes two more LU_1 off the height.
		/// </summary>
		private void SetIconToRight()
		{
			int height = s_imgHeight;
			int top = 0;

			if (m_dynControl.Control != null && s_imgHeight > m_dynControl.Control.Height)
			{
				height = m_dynControl.Control.Height;
				if (m_dynControl.Control is Button)
				{
						height -= WinUtil.LU_1;
						top = WinUtil.LU_1;
				}
			}

			if (LayoutManagement.ColorScheme.BorderRadius == 0)
			{
				height -= WinUtil.LU_1 * 2;
			}

			m_pictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_pictureBox.Size = new System.Drawing.Size(s_imgHeight, height);
			int left = this.Width - m_pictureBox.Width;

			if (m_dynControl.Control != null && m_dynControl.Control is Button)
			{
				left = left - WinUtil.LU_1;
			}
			m_pictureBox.Location = new Point(left, top);
			m_pictureBox.auto = true;
			m_pictureBox.Visible = !(m_dynControl is DynButton);
		}

		private int GetWidth()
		{
			return this.Width - s_imgHeight;
		}

		/// <summary>
		/// Non-Overlay modes use base painting. Overlay paints only when BackColor is not
		/// transparent.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_mode != DisabledControlCoverMode.Overlay)
			{
				base.OnPaint(e);
				return;
			}

			Graphics g = e.Graphics;

			if (this.BackColor != Color.Transparent)
			{
				int bottom = this.Height;

				// show warning area (error/warning) in custom (control's) background color if available
				IIxdalinControl bc = m_dynControl.Control as IIxdalinControl;
				// For Ixdalin controls with a status area, the bottom strip keeps the control's own
				// background and the overlay color stops above it.
				if (bc != null && bc.HasStatusArea && bc.Style.Height < bottom)
				{
					bottom -= IxdalinStyle.PaddingBottomWarningRect;
					using (SolidBrush brush = new SolidBrush(m_dynControl.Control.BackColor))
					{
						g.FillRectangle(brush, new Rectangle(0, bottom, this.Width, this.Height - bottom));
					}
				}

				using (SolidBrush brush = new SolidBrush(this.BackColor))
				{
					if (bottom > 0)
					{
						g.FillRectangle(brush, new Rectangle(0, 0, this.Width, bottom));
					}

					// Text is drawn only on covers wider than 80, and only if it fits completely;
					// otherwise none is drawn rather than clipped. The width limit subtracts both
					// s_imgHeight and the icon's right edge.
					if (this.Width > 80)
					{
						StringBuilder text = new StringBuilder(this.Text);
						if (m_dynControl != null && m_dynControl.Status != null && !string.IsNullOrEmpty(m_dynControl.Status.Details))
						{
							if (text.Length > 0)
							{
								text.Append(" ");
							}
							text.Append(m_dynControl.Status.Details);
						}
						string wrappedText = StringTools.WordWrap(text.ToString(), this.GetWidth() - m_pictureBox.Right, g, Font);
						SizeF size = g.MeasureString(wrappedText, Font);

						// Vertically centers the text's letters on the icon. For example,
						// IconMargin 4, IconHeight 24, LetterHeight 12 and LetterOffsetTop 2 give
						// a top of 4 + 6 - 2 = 8.
						float logicalHeight = IconBox.IconMargin;
						float distance = (IconBox.IconHeight - FontInfo.LetterHeight) / 2f;
						logicalHeight += distance;
						logicalHeight -= FontInfo.LetterOffsetTop;
						size.Height += logicalHeight;

						if ((size.Height <= this.Height) && (size.Width <= (this.GetWidth() - m_pictureBox.Right)))
						{
							using (SolidBrush bdrush = new SolidBrush(m_pictureBox.ForeColor))
							{
								g.DrawString(wrappedText, FontInfo.Font, bdrush, m_pictureBox.Right, (int)Math.Floor(logicalHeight), s_stringFormat);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Double-clicking shows the control info even outside expert mode, where no context menu
		/// exists.
		/// </summary>
		private void DisabledControlCover_DoubleClick(object sender, EventArgs e)
		{
			this.m_menuControlInfo_Click(null, null);
		}

		private void DisabledControlCover_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}

			if (m_contextMenu != null)
			{
				m_contextMenu.Show(this, new Point(e.X, e.Y));
			}
		}

		private void m_menuControlInfo_Click(object sender, System.EventArgs e)
		{
			if (m_dynControl != null)
			{
				DynUtil.ShowControlInfo(m_dynControl);
			}
		}

		private void m_menuObjectBrowser_Click(object sender, EventArgs e)
		{
			if (m_dynControl != null)
			{
				ObjectBrowserDialogLoader.Load(m_dynControl);
			}
		}
	}
}
