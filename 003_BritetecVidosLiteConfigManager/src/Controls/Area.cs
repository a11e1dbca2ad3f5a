/*
 * Holds one rectangular area in grid cell coordinates, with a fill colour, frame colour, text and
 * an editable flag, and reports changes to subscribers through valueChanged. Colour, frame colour,
 * text and Editable changes pass true as the event's flag, and coordinate changes pass false.
 * Coordinate setters also set CoordinatesChanged, so the editor recomputes the eight pixel border
 * fields (X1L through Y2B) only when needed. The grid box assigned through GridBox supplies the
 * cell-to-pixel conversions that the private position properties use.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{

	/// <summary>
	/// The privacy mask area
	/// </summary>
	public class Area
	{
		//vars
		private string			m_id = "";
		private string			m_text = "";

		//properties
        private int X1pos
        {
            // Reads the left edge through the grid box's logic, so GridBox must be assigned before
            // any of these private properties is read, or m_gridBox is null and the call throws
            // NullReferenceException.
            get { return m_gridBox.Logic.GetCellX(m_x1); }
        }

        private int Y1pos
        {
            get { return m_gridBox.Logic.GetCellY(m_y1); }
        }

        private int Height
        {
            // Height and Width span the whole cell range, Y1 to Y2 and X1 to X2, as the logic
            // computes it, so they match the rectangle the editor fills when painting.
            get { return m_gridBox.Logic.GetHeight(m_y1, m_y2); }
        }

        private int Width
        {
            get { return m_gridBox.Logic.GetWidth(m_x1, m_x2); }
        }

        public string Text
        {
            get { return m_text; }
            // Text counts as an appearance change, so it raises the event with true, the same flag
            // as the colour setters.
            set { m_text = value; SendEventValueCahnged(true); }
        }

		//vars
		private System.Drawing.Color	m_color = Color.Black;
        private System.Drawing.Color m_frameColor = Color.Yellow;
        private bool m_editable = true;
		private int	m_x1;
		private	int	m_x2;
		private	int	m_y1;
		private	int	m_y2;
		/// <summary>
		/// Starts true so that the first CalcAreaBorders call in the editor computes the border
		/// bands for a new area.
		/// </summary>
		private	bool m_coordinatesChanged = true;

        private IGridBox m_gridBox;
		/// <summary>
		/// These eight fields are pixel bands written by the editor's CalcAreaBorders: each spans 4
		/// pixels either side of an edge, with L/R for left and right of an x edge and T/B for top
		/// and bottom of a y edge, and the hit test reads them.
		/// </summary>
		private	int m_X1L;
		private	int m_X1R;
		private	int m_X2L;
		private	int m_X2R;
		private	int m_Y1T;
		private	int	m_Y1B;
		private	int	m_Y2T;
		private	int	m_Y2B;

		//events
		public event PrivacyMaskValChanged valueChanged;
		/// <summary>
		/// While true, SendEventValueCahnged raises nothing.
		/// </summary>
		private bool m_sendEventBlocked;
        public System.Drawing.Color Color
		{
            get { return m_color; }
            set { m_color = value; SendEventValueCahnged(true); }
		}
        public System.Drawing.Color FrameColor
        {
            get { return m_frameColor; }
            set { m_frameColor = value; SendEventValueCahnged(true); }
        }

        public bool Editable
        {
            get { return m_editable; }
            set { m_editable = value; SendEventValueCahnged(true); }
        }


		public int X1L
		{
			get{return m_X1L;}
			set{m_X1L = value;}
		}
		public int X1R
		{
			get{return m_X1R;}
			set{m_X1R = value;}
		}
		public int X2L
		{
			get{return m_X2L;}
			set{m_X2L = value;}
		}
		public int X2R
		{
			get{return m_X2R;}
			set{m_X2R = value;}
		}
		public int Y1T
		{
			get{return m_Y1T;}
			set{m_Y1T = value;}
		}
		public int Y1B
		{
			get{return m_Y1B;}
			set{m_Y1B = value;}
		}
		public int Y2T
		{
			get{return m_Y2T;}
			set{m_Y2T = value;}
		}
		public int Y2B
		{
			get{return m_Y2B;}
			set{m_Y2B = value;}
		}

		/// <summary>
		/// Write-only; editors assign themselves here when their logic adds areas, which gives the
		/// position properties their logic.
		/// </summary>
		public IGridBox GridBox
		{
			set{m_gridBox = value;}
		}
        public string ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public int X1
        {
            get { return m_x1; }
            // Every coordinate setter marks the borders stale and raises the event with false,
            // because position changes are not colour changes.
            set { m_x1 = value; m_coordinatesChanged = true; SendEventValueCahnged(); }
        }
        public int X2
        {
            get { return m_x2; }
            set { m_x2 = value; m_coordinatesChanged = true; SendEventValueCahnged(); }
        }
        public int Y1
        {
            get { return m_y1; }
            set { m_y1 = value; m_coordinatesChanged = true; SendEventValueCahnged(); }
        }
        public int Y2
        {
            get { return m_y2; }
            set { m_y2 = value; m_coordinatesChanged = true; SendEventValueCahnged(); }
        }
        public bool CoordinatesChanged
        {
            get { return m_coordinatesChanged; }
            // The editor clears this after recomputing the border bands, so the next hit test
            // skips areas that have not moved.
            set { m_coordinatesChanged = value; }
        }

        /// <summary>
        /// Contructor
        /// </summary>
        public Area()
        {
        }

		/// <summary>
		/// Contructor
		/// </summary>
		public Area(int x1, int x2, int y1, int y2)
		{
			// Writes the fields directly rather than through the setters, so construction raises
			// no event; CoordinatesChanged stays at its initial true.
			m_x1 = x1;
			m_x2 = x2;
			m_y1 = y1;
			m_y2 = y2;
		}

		/// <summary>
		/// Send the user event that a value changed
		/// </summary>
		/// <param name="color"></param>
		void SendEventValueCahnged(bool color = false)
		{
			// The null check skips the call when no handler is attached; color is true for
			// appearance, text and Editable changes and false for coordinate changes.
			if(!m_sendEventBlocked && valueChanged != null)
				valueChanged(this, color);
		}
	}
}
