/*
 * A WinForms control that paints a stretched background image, an optional grid and the areas held
 * by a GridBoxEditorLogic, and lets the user move and resize those areas with the left mouse
 * button. Mouse down records the starting cell, then picks the area and edit mode by testing the
 * pointer against 4-pixel bands around each area's edges. Mouse move turns the cell offset since
 * the previous event into coordinate changes, applies only steps that keep coordinates between 1
 * and Cols or Rows with X1 ≤ X2 and Y1 ≤ Y2, and then repaints. Mouse up ends the drag, and the
 * right button opens a menu that toggles the grid. curPosChanged reports the pointer's cell, and
 * areaChanged reports the index of each modified area.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// GridBoxEditor User control
	/// </summary>
	public class GridBoxEditor : System.Windows.Forms.UserControl,	IGridBox
	{
		#region Source
		//types
		public delegate void CurPosChangedEvent(int x, int y);
		/// <summary>
		/// The index passed is a position in Logic.Area.
		/// </summary>
		public delegate void AreaChanged(int index);

		//vars
		private int				m_mouseStartX;
		/// <summary>
		/// m_mouseStartX and m_mouseStartY hold the column and row, not pixels, of the previous
		/// mouse event during a drag; they are reset on every move, so each offset is measured from
		/// the previous move only.
		/// </summary>
		private int				m_mouseStartY;
		/// <summary>
		/// Chosen at mouse down and kept until mouse up; while it is not None, mouse moves no
		/// longer change which area is current.
		/// </summary>
		private EditEn			m_edit = EditEn.None;
		private MouseButtons	m_curMouseButton;
		private Image			m_image;
		private ContextMenuStrip m_menu;
		private ToolStripMenuItem m_menuShowGrid;
		/// <summary>
		/// Holds the areas, grid size, pixel maps and cell conversions that painting, hit testing
		/// and dragging all read.
		/// </summary>
		private GridBoxEditorLogic m_logic;
		
		//events
		public event CurPosChangedEvent curPosChanged;
		public event AreaChanged areaChanged;

		//properties
        public Image Image
        {
            get { return m_image; }
            set { m_image = value; }
        }

        //methods
        public GridBoxEditorLogic Logic
        {
            get { return m_logic; }
        }

        /// <summary>
        /// Assigns this control as grid box of every area in the logic's current array (the areas
        /// parameter is not read), so each area's position properties can convert cells to pixels.
        /// </summary>
        void OnGridAreasAdded(Area[] areas)
        {
            foreach (Area area in m_logic.Area)
            {
                area.GridBox = this;
            }
        }

		//type
        public enum EditEn
        {
            /// <summary>
            /// Move drags the whole area; the compass values name the dragged edge or corner, with
            /// N for Y1, S for Y2, W for X1 and E for X2.
            /// </summary>
            None = 0,
            Move = 1,
            NW = 2,
            N = 3,
            NE = 4,
            E = 5,
            SE = 6,
            S = 7,
            SW = 8,
            W = 9
        }
		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The Constructor
		/// </summary>
		public GridBoxEditor()
		{
			InitializeComponent();
			// The logic is created after InitializeComponent, so a size change raised while that
			// method runs finds Logic null; OnSizeChanged guards against this.
			m_logic = new GridBoxEditorLogic();
			// Subscribed before any areas can be added, so every area added later receives this
			// control as its grid box.
			m_logic.areasAdded += new AreasAdded(OnGridAreasAdded);
			//double buffering
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			//init events
			this.MouseUp += new MouseEventHandler(OnMouseUp);
			this.MouseMove += new MouseEventHandler(OnMouseMove);
			this.MouseDown += new MouseEventHandler(OnMouseDown);
			//Context menu with grid option
			m_menu = new ContextMenuStrip();
			m_menuShowGrid = new ToolStripMenuItem("Show grid");
			// The check mark starts from the logic's ShowGrid value; OnShowGrid keeps the two in
			// step after that.
			m_menuShowGrid.Checked = m_logic.ShowGrid;
			m_menuShowGrid.Click += new EventHandler(OnShowGrid);
			m_menu.Items.Add(m_menuShowGrid);
			// Outside expert mode the item is hidden, although a right click still opens the menu.
			if (!Settings.Settings.ExpertMode)
				m_menuShowGrid.Visible = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Name = "GridBoxEditor";
            this.Size = new System.Drawing.Size(352, 388);

        }
		#endregion

        #region User Control Methods
		/// <summary>
		/// Paint event of the control
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The image is stretched to the full control size; an exception while drawing it is
			// swallowed, so the areas are still painted.
			Graphics g = e.Graphics;
			//paint the image
			try
			{
				if(m_image != null)
					g.DrawImage(m_image, 0, 0, this.Width, this.Height);
			}
			catch{} //Dispose exception

			// Nothing beyond the image is drawn until the logic has areas and both pixel maps.
			if(m_logic.Area == null)
				return;

			if (m_logic.ColToPixelMap == null || m_logic.RowToPixelMap == null)
				return;
			if (m_logic.ShowGrid)
			{
				using(Pen pen = new Pen(Color.LightCyan))
				{
					//draw the columns
					for(int i=0; i<m_logic.ColToPixelMap.Length; i++)
					{
						// Each ColToPixelMap entry is the x pixel of a vertical line running from
						// GridY1 to GridY2; rows are drawn the same way, from GridX1 to GridX2.
						g.DrawLine(pen, m_logic.ColToPixelMap[i], m_logic.GridY1, m_logic.ColToPixelMap[i], m_logic.GridY2);
					}
					//draw the rows
					for(int i=0; i<m_logic.RowToPixelMap.Length; i++)
					{
						g.DrawLine(pen, m_logic.GridX1, m_logic.RowToPixelMap[i], m_logic.GridX2, m_logic.RowToPixelMap[i]);
					}
				}
			}
			//draw each area
			using(SolidBrush textBrush = new SolidBrush(m_logic.AreaTextColor))
			{
				// One brush and format serve every area's text, so the text colour is the logic's
				// AreaTextColor, not a per-area value.
				StringFormat sf = new StringFormat();
				for(int i=0; i<m_logic.Area.Length; i++)
				{
					// An area whose four coordinates are all zero counts as unset and is not
					// drawn.
					if(m_logic.Area[i].X1 != 0 || m_logic.Area[i].X2 != 0 || 
						m_logic.Area[i].Y1 != 0 || m_logic.Area[i].Y2 != 0)
					{
						using(Pen pen = new Pen(m_logic.Area[i].FrameColor))
						{
							// Alpha 95 of 255 makes the fill translucent so the image shows
							// through, while the frame uses the opaque FrameColor; for example, an
							// area with X1 = 2 is filled from GetCellX(2) across GetWidth(2, X2)
							// pixels.
							using(SolidBrush brush = new SolidBrush(Color.FromArgb(95, m_logic.Area[i].Color)))
							{
								//draw a rectangle
								g.FillRectangle(brush,m_logic.GetCellX(m_logic.Area[i].X1),m_logic.GetCellY(m_logic.Area[i].Y1),
									m_logic.GetWidth(m_logic.Area[i].X1, m_logic.Area[i].X2),
									m_logic.GetHeight(m_logic.Area[i].Y1, m_logic.Area[i].Y2));
								g.DrawRectangle(pen,m_logic.GetCellX(m_logic.Area[i].X1),m_logic.GetCellY(m_logic.Area[i].Y1),
									m_logic.GetWidth(m_logic.Area[i].X1, m_logic.Area[i].X2),
									m_logic.GetHeight(m_logic.Area[i].Y1, m_logic.Area[i].Y2));
								// The text starts 1 pixel right of the area's left edge, at its
								// top edge, in a 14-pixel font.
								using(Font f = new Font("Arial", 14, FontStyle.Regular, GraphicsUnit.Pixel))
								{
									//text
									g.DrawString(m_logic.Area[i].Text, f, textBrush, m_logic.GetCellX(m_logic.Area[i].X1) + 1, 
										m_logic.GetCellY(m_logic.Area[i].Y1), sf);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Get's the area at programm position
		/// </summary>
		void GetArea(int x, int y, ref int area, ref System.Windows.Forms.Cursor cursor, ref EditEn edit)
		{
			//calulate borders
			CalcAreaBorders();
			// Finds which area the pixel (x, y) hits and what a drag there would do.
			// CalcAreaBorders runs first so the bands of moved areas are current. When nothing is
			// hit, area stays -1 and edit keeps the caller's value.
			area = -1;
			cursor = Cursors.Default;
			//no area
			for(int i=0; i<m_logic.Area.Length; i++)
			{
				// The first area whose outer box, including the bands, contains the point wins, so
				// an earlier area takes precedence over a later one that overlaps it.
				if(x >= m_logic.Area[i].X1L && x <= m_logic.Area[i].X2R && 
					y >= m_logic.Area[i].Y1T && y <= m_logic.Area[i].Y2B)
				{
					area = i;
					break;
				}
			}
			// Example: if the edges lie at x pixels 100 and 200 and y pixels 50 and 120, the bands
			// are 96–104 and 196–204 across and 46–54 and 116–124 down; (150, 80) gives Move, (98,
			// 52) gives NW and (98, 80) gives W.
			if(area < 0)
				return;
			//get cursor and resizing param
			if(x > m_logic.Area[area].X1R && x < m_logic.Area[area].X2L && 
				y > m_logic.Area[area].Y1B && y < m_logic.Area[area].Y2T)
			{
				// Strict inequalities put the interior beyond all four bands, so an area narrower
				// than its bands has no Move zone.
				cursor = Cursors.SizeAll;
				edit = EditEn.Move;
			}
			else if(x >= m_logic.Area[area].X1L && x <= m_logic.Area[area].X1R && 
				y >= m_logic.Area[area].Y1T && y <= m_logic.Area[area].Y1B)
			{
				// Corners are tested before sides, so a point inside both an x band and a y band
				// selects the corner.
				cursor = Cursors.SizeNWSE;
				edit = EditEn.NW;

			}
			else if(x >= m_logic.Area[area].X2L && x <= m_logic.Area[area].X2R && 
				y >= m_logic.Area[area].Y2T && y <= m_logic.Area[area].Y2B)
			{
				cursor = Cursors.SizeNWSE;
				edit = EditEn.SE;
			}
			else if(x >= m_logic.Area[area].X1L && x <= m_logic.Area[area].X1R && 
				y >= m_logic.Area[area].Y2T && y <= m_logic.Area[area].Y2B)
			{
				cursor = Cursors.SizeNESW;
				edit = EditEn.SW;
			}
			else if(x >= m_logic.Area[area].X2L && x <= m_logic.Area[area].X2R && 
				y >= m_logic.Area[area].Y1T && y <= m_logic.Area[area].Y1B)
			{
				cursor = Cursors.SizeNESW;
				edit = EditEn.NE;
			}
			else if(x >= m_logic.Area[area].X1L && x <= m_logic.Area[area].X1R)
			{
				// Sides are tested only on one axis here, because the corner tests above have
				// already taken the points that lie in both bands.
				cursor = Cursors.SizeWE;
				edit = EditEn.W;
			}
			else if(x >= m_logic.Area[area].X2L && x <= m_logic.Area[area].X2R)
			{
				cursor = Cursors.SizeWE;
				edit = EditEn.E;
			}
			else if(y >= m_logic.Area[area].Y1T && y <= m_logic.Area[area].Y1B)
			{
				cursor = Cursors.SizeNS;
				edit = EditEn.N;
			}
			else if(y >= m_logic.Area[area].Y2T && y <= m_logic.Area[area].Y2B)
			{
				cursor = Cursors.SizeNS;
				edit = EditEn.S;
			}
			else
				cursor = Cursors.Default;
		}

		/// <summary>
		/// Calculate the areas
		/// </summary>
		void CalcAreaBorders()
		{
			// Only areas flagged by a coordinate setter are recomputed; the flag is cleared before
			// the bands are written.
			for(int i=0; i<m_logic.Area.Length; i++)
			{
				if(m_logic.Area[i].CoordinatesChanged)
				{
					m_logic.Area[i].CoordinatesChanged = false;
					// Each band is 4 pixels either side of the edge's pixel position; for example,
					// GetCellX(X1) = 100 gives X1L = 96 and X1R = 104.
					m_logic.Area[i].X1L = m_logic.GetCellX(m_logic.Area[i].X1) - 4;
					m_logic.Area[i].X1R = m_logic.GetCellX(m_logic.Area[i].X1) + 4;
					m_logic.Area[i].X2L = m_logic.GetCellX(m_logic.Area[i].X2) - 4;
					m_logic.Area[i].X2R = m_logic.GetCellX(m_logic.Area[i].X2) + 4;
					m_logic.Area[i].Y1T = m_logic.GetCellY(m_logic.Area[i].Y1) - 4;
					m_logic.Area[i].Y1B = m_logic.GetCellY(m_logic.Area[i].Y1) + 4;
					m_logic.Area[i].Y2T = m_logic.GetCellY(m_logic.Area[i].Y2) - 4;
					m_logic.Area[i].Y2B = m_logic.GetCellY(m_logic.Area[i].Y2) + 4;
				}
			}
		}

		/// <summary>
		/// When the size changed recalc
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			// Setting Size inside InitializeComponent runs this before m_logic exists, hence the
			// null check; afterwards the logic is told the full client area.
			if(Logic != null)
				Logic.UpdateSize(0, 0, Width, Height);
		}

		/// <summary>
		/// Check or uncheck the show grid menu item
		/// </summary>
		void OnShowGrid(object sender, EventArgs e)
		{
			// Toggles the check mark and copies it into the logic, so the two cannot diverge.
			m_menuShowGrid.Checked = !m_menuShowGrid.Checked;
			m_logic.ShowGrid = m_menuShowGrid.Checked;

			// Repaints at once so the grid appears or disappears immediately.
			this.Refresh();
        }

		/// <summary>
		/// The mouse down event of the grid control
		/// </summary>
		void OnMouseDown(object sender, MouseEventArgs e)
		{
			// Without areas, a click does nothing and reports no position.
			if(m_logic.Area == null)
				return;

			// The button is kept so later mouse moves know whether a left drag is in progress; the
			// pixel point is then converted to a column and row.
			m_curMouseButton = e.Button;

			//get the current position
			int curX = m_logic.GetCol(e.X);
			int curY = m_logic.GetRow(e.Y);

			if(m_curMouseButton == MouseButtons.Left)
			{
				// The drag starts from the clicked cell, and the edit mode and current area are
				// reset before the hit test.
				m_mouseStartX = curX;
				m_mouseStartY = curY;
				m_edit = EditEn.None;
				m_logic.CurArea = -1;
				//activated area and edit params by the mouse down
				System.Windows.Forms.Cursor c = Cursors.Default;
				int area = -1;
				// The hit test writes the edit mode straight into m_edit; a click outside every
				// area leaves it None and CurArea at -1.
				GetArea(e.X, e.Y, ref area, ref c, ref m_edit);
				m_logic.CurArea = area;
			}
			//inform other controls of the changed position
			if(curPosChanged != null)
				curPosChanged(curX, curY);
		}

		/// <summary>
		/// The mouse up event of the grid control
		/// </summary>
		void OnMouseUp(object sender, MouseEventArgs e)
		{
			// Releasing any button ends the drag and the edit mode.
			m_curMouseButton = MouseButtons.None;
			m_edit = EditEn.None;

			// Only a right-button release opens the menu, at the pointer.
			if(e.Button == MouseButtons.Right)
			{
				m_menu.Show(this, new Point(e.X, e.Y));
			}
		}

		/// <summary>
		/// The mouse move event of the grid control
		/// </summary>
		void OnMouseMove(object sender, MouseEventArgs e)
		{
			if(m_logic.Area == null)
				return;

			//check area
			int curArea = -1;
			System.Windows.Forms.Cursor cursor = Cursors.Default;
			EditEn edit = EditEn.None;
			// The hit test runs on every move so the cursor can show what a drag would do.
			GetArea(e.X, e.Y, ref curArea, ref cursor, ref edit);
			// During a drag the current area stays fixed, even if the pointer leaves its box.
			if(m_edit == EditEn.None)
				m_logic.CurArea = curArea;
			// Over a non-editable area the method returns before changing the cursor or reporting
			// the position.
			if(m_logic.CurArea >= 0 && !m_logic.Area[m_logic.CurArea].Editable)
				return;

			//get the current position
			int curX = m_logic.GetCol(e.X);
			int curY = m_logic.GetRow(e.Y);

			// Outside every area the cursor resets to the default and no position is reported.
			this.Cursor = cursor;

			if(m_logic.CurArea < 0)
				return;

			//check mouse events
			if(m_curMouseButton == MouseButtons.Left)
			{
				// Whichever branch runs, mvX ends as curX − m_mouseStartX and is zero when they
				// are equal; for example, a start column of 5 and a current column of 7 give 2.
				int mvX = 0;
				int mvY = 0;
				//set the new mouse position
				if(curX > m_mouseStartX)
				{
					mvX = curX - m_mouseStartX;
				}
				else if(curX < m_mouseStartX)
				{
					mvX = curX - m_mouseStartX;
				}
				if(curY > m_mouseStartY)
				{
					mvY = curY - m_mouseStartY;
				}
				else if(curY < m_mouseStartY)
				{
					mvY = curY - m_mouseStartY;
				}
				//change the pos;
				switch(m_edit)
				{
					case EditEn.Move:
						// The whole area moves only if all four coordinates stay in range;
						// otherwise it stays put. For example, X1 = 1 with mvX = -1 gives 0, so
						// the step is rejected.
						if(m_logic.Area[m_logic.CurArea].X1 + mvX  >= 1 && m_logic.Area[m_logic.CurArea].X2 + mvX <= m_logic.Cols &&
							m_logic.Area[m_logic.CurArea].Y1 + mvY  >= 1 && m_logic.Area[m_logic.CurArea].Y2 + mvY <= m_logic.Rows)
						{
							m_logic.Area[m_logic.CurArea].X1 += mvX;
							m_logic.Area[m_logic.CurArea].X2 += mvX;
							m_logic.Area[m_logic.CurArea].Y1 += mvY;
							m_logic.Area[m_logic.CurArea].Y2 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.E:
						// Single edges may shrink to one column or row (X2 = X1) but never cross
						// the opposite edge or leave the grid.
						if(m_logic.Area[m_logic.CurArea].X2 + mvX >= m_logic.Area[m_logic.CurArea].X1 &&
							m_logic.Area[m_logic.CurArea].X2 + mvX <= m_logic.Cols)
						{
							m_logic.Area[m_logic.CurArea].X2 += mvX;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.W:
						if(m_logic.Area[m_logic.CurArea].X1 + mvX <= m_logic.Area[m_logic.CurArea].X2 &&
							m_logic.Area[m_logic.CurArea].X1 + mvX >= 1)
						{
							m_logic.Area[m_logic.CurArea].X1 += mvX;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.N:
						if(m_logic.Area[m_logic.CurArea].Y1 + mvY <= m_logic.Area[m_logic.CurArea].Y2 &&
							m_logic.Area[m_logic.CurArea].Y1 + mvY >= 1)
						{
							m_logic.Area[m_logic.CurArea].Y1 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.S:
						if(m_logic.Area[m_logic.CurArea].Y2 + mvY >= m_logic.Area[m_logic.CurArea].Y1 &&
							m_logic.Area[m_logic.CurArea].Y2 + mvY <= m_logic.Rows)
						{
							m_logic.Area[m_logic.CurArea].Y2 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.NW:
						// Corners test the vertical and horizontal steps separately, so one axis
						// can move while the other is blocked, and areaChanged may fire twice in
						// one move.
						if(m_logic.Area[m_logic.CurArea].Y1 + mvY <= m_logic.Area[m_logic.CurArea].Y2 &&
							m_logic.Area[m_logic.CurArea].Y1 + mvY >= 1)
						{
							m_logic.Area[m_logic.CurArea].Y1 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						if(m_logic.Area[m_logic.CurArea].X1 + mvX <= m_logic.Area[m_logic.CurArea].X2 &&
							m_logic.Area[m_logic.CurArea].X1 + mvX >= 1)
						{
							m_logic.Area[m_logic.CurArea].X1 += mvX;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.NE:
						if(m_logic.Area[m_logic.CurArea].Y1 + mvY <= m_logic.Area[m_logic.CurArea].Y2 &&
							m_logic.Area[m_logic.CurArea].Y1 + mvY >= 1)
						{
							m_logic.Area[m_logic.CurArea].Y1 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						if(m_logic.Area[m_logic.CurArea].X2 + mvX >= m_logic.Area[m_logic.CurArea].X1 &&
							m_logic.Area[m_logic.CurArea].X2 + mvX <= m_logic.Cols)
						{
							m_logic.Area[m_logic.CurArea].X2 += mvX;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.SE:
						if(m_logic.Area[m_logic.CurArea].Y2 + mvY >= m_logic.Area[m_logic.CurArea].Y1 &&
							m_logic.Area[m_logic.CurArea].Y2 + mvY <= m_logic.Rows)
						{
							m_logic.Area[m_logic.CurArea].Y2 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						if(m_logic.Area[m_logic.CurArea].X2 + mvX >= m_logic.Area[m_logic.CurArea].X1 &&
							m_logic.Area[m_logic.CurArea].X2 + mvX <= m_logic.Cols)
						{
							m_logic.Area[m_logic.CurArea].X2 += mvX;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
					case EditEn.SW:
						if(m_logic.Area[m_logic.CurArea].Y2 + mvY >= m_logic.Area[m_logic.CurArea].Y1 &&
							m_logic.Area[m_logic.CurArea].Y2 + mvY <= m_logic.Rows)
						{
							m_logic.Area[m_logic.CurArea].Y2 += mvY;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						if(m_logic.Area[m_logic.CurArea].X1 + mvX <= m_logic.Area[m_logic.CurArea].X2 &&
							m_logic.Area[m_logic.CurArea].X1 + mvX >= 1)
						{
							m_logic.Area[m_logic.CurArea].X1 += mvX;
							if(areaChanged != null)
								areaChanged(m_logic.CurArea);
						}
						break;
				}

				//set the new mouse position
				m_mouseStartX = curX;
				m_mouseStartY = curY;

				//paint the changed area
				this.Refresh();
			}
			//inform other controls of the changed position
			if(curPosChanged != null)
				curPosChanged(curX, curY);
		}


        /// <summary>
        /// IGridBox size maps to the control's own size; setting it resizes the control, which runs
        /// OnSizeChanged and updates the logic.
        /// </summary>
        int IGridBox.Width
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        int IGridBox.Height
        {
            get { return this.Height; }
            set { this.Height = value; }
        }
        #endregion

		#endregion
	}
}
