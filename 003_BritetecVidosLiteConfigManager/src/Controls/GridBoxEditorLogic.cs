/*
 * Maps a pixel rectangle onto a grid of cols by rows cells and converts between pixel positions
 * and 1-based grid line indices. SetSettings, or UpdateSize with the current counts, fixes the
 * rectangle and stores the pixel position of every grid line in two maps. Until one of them runs,
 * the maps are null and the map lookups return 0. GetCol and GetRow go from pixels to indices by
 * arithmetic, while GetCellX, GetCellY, GetWidth and GetHeight go back through the maps. Each
 * setter and SetSettings raises gridChanged after storing the new state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class GridBoxEditorLogic
    {
        /// <summary>
        /// Pixel x of each vertical grid line, entry 0 being the left edge; holds cols + 1 entries
        /// once built, and is null before SetSettings or when cols is 0.
        /// </summary>
        private int[] m_colToPixelMap;

        private int[] m_rowToPixelMap;

        private int m_curArea;

        private Area[] m_area;

        /// <summary>
        /// Defaults until SetSettings runs: a column is (340 - 20) / 32 = 10 pixels wide and a row
        /// (273 - 12) / 26 ≈ 10.04 pixels high.
        /// </summary>
        private int m_gridX1 = 20;

        private int m_gridX2 = 340;

        private int m_gridY1 = 12;

        private int m_gridY2 = 273;

        private int m_cols = 32;

        private int m_rows = 26;

        private bool m_showGrid;

        private Color m_areaTextColor = Color.White;

        public int Cols
        {
            get { return m_cols; }
        }

        public int Rows
        {
            get { return m_rows; }
        }

        public int GridX1
        {
            get { return m_gridX1; }
        }

        public int GridX2
        {
            get { return m_gridX2; }
        }

        public int GridY1
        {
            get { return m_gridY1; }
        }

        public int GridY2
        {
            get { return m_gridY2; }
        }

        public int[] ColToPixelMap
        {
            get { return m_colToPixelMap; }
        }

        public int[] RowToPixelMap
        {
            get { return m_rowToPixelMap; }
        }

        public Area[] Area
        {
            get
            {
                return m_area;
            }

            // Listeners get beforeAreasAdded while the old array is still stored, then areasAdded
            // with the new one, then gridChanged.
            set
            {
                if (beforeAreasAdded != null)
                {
                    beforeAreasAdded();
                }
                m_area = value;
                if (areasAdded != null)
                {
                    areasAdded(value);
                }
                if (gridChanged != null)
                {
                    gridChanged();
                }
            }
        }

        /// <summary>
        /// Stored without a range check against m_area.
        /// </summary>
        public int CurArea
        {
            get
            {
                return m_curArea;
            }
            set
            {
                m_curArea = value;
                if (gridChanged != null)
                {
                    gridChanged();
                }
            }
        }
        public bool ShowGrid
        {
            get
            {
                return m_showGrid;
            }
            set
            {
                m_showGrid = value;
                if (gridChanged != null)
                {
                    gridChanged();
                }
            }
        }
        public Color AreaTextColor
        {
            get
            {
                return m_areaTextColor;
            }

            set
            {
                this.m_areaTextColor = value;
                if (gridChanged != null)
                {
                    gridChanged();
                }
            }
        }

        internal event GridChangedByLogic gridChanged;

        internal event AreasAdded areasAdded;

        internal event BeforeAreasAdded beforeAreasAdded;

        /// <summary>
        /// Returns the 1-based index of the nearest grid line, clamped to 1..cols. With colSize 10,
        /// x = 25 gives 0.5 + 1 = 1.5, rounded to 2; x = 55 gives 4.5, which Math.Round takes to
        /// even, 4; x = 500 gives 49, clamped to 32.
        /// </summary>
        public int GetCol(int x)
        {
            double colSize = (double)(m_gridX2 - m_gridX1) / (double)m_cols;
            int col = (int)Math.Round(((x - m_gridX1) / colSize) + 1);
            if (col > m_cols)
            {
                col = m_cols;
            }
            if (col <= 0)
            {
                col = 1;
            }
            return col;
        }

        public int GetRow(int y)
        {
            double rowSize = (double)(m_gridY2 - m_gridY1) / (double)m_rows;
            int row = (int)Math.Round(((y - m_gridY1) / rowSize) + 1);
            if (row > m_rows)
            {
                row = m_rows;
            }
            if (row <= 0)
            {
                row = 1;
            }
            return row;
        }

        /// <summary>
        /// An index below 1 reads entry 0. An index whose slot lies past the end is set to Length -
        /// 1, which reads entry Length - 2.
        /// </summary>
        public int GetCellX(int x)
        {
            if (m_colToPixelMap == null)
            {
                return 0;
            }
            if ((x - 1) < 0)
            {
                x = 1;
            }
            if ((x - 1) >= m_colToPixelMap.Length)
            {
                x = m_colToPixelMap.Length - 1;
            }
            return m_colToPixelMap[(x - 1)];
        }

        public int GetCellY(int y)
        {
            if (m_rowToPixelMap == null)
            {
                return 0;
            }
            if ((y - 1) < 0)
            {
                y = 1;
            }
            if ((y - 1) >= m_rowToPixelMap.Length)
            {
                y = m_rowToPixelMap.Length - 1;
            }
            return m_rowToPixelMap[(y - 1)];
        }

        /// <summary>
        /// Pixel distance between lines x1 and x2, each clamped as in GetCellX; negative when x2 is
        /// left of x1. With the default rectangle passed to SetSettings, GetWidth(1, 4) is 50 - 20
        /// = 30.
        /// </summary>
        public int GetWidth(int x1, int x2)
        {
            if (m_colToPixelMap == null)
            {
                return 0;
            }
            if ((x1 - 1) < 0)
            {
                x1 = 1;
            }
            if ((x1 - 1) >= m_colToPixelMap.Length)
            {
                x1 = m_colToPixelMap.Length - 1;
            }
            if ((x2 - 1) < 0)
            {
                x2 = 1;
            }
            if ((x2 - 1) >= m_colToPixelMap.Length)
            {
                x2 = m_colToPixelMap.Length - 1;
            }
            return m_colToPixelMap[(x2 - 1)] - m_colToPixelMap[(x1 - 1)];
        }

        public int GetHeight(int y1, int y2)
        {
            if (m_rowToPixelMap == null)
            {
                return 0;
            }
            if ((y1 - 1) < 0)
            {
                y1 = 1;
            }
            if ((y1 - 1) >= m_rowToPixelMap.Length)
            {
                y1 = m_rowToPixelMap.Length - 1;
            }
            if ((y2 - 1) < 0)
            {
                y2 = 1;
            }
            if ((y2 - 1) >= m_rowToPixelMap.Length)
            {
                y2 = m_rowToPixelMap.Length - 1;
            }
            return m_rowToPixelMap[(y2 - 1)] - m_rowToPixelMap[(y1 - 1)];
        }

        /// <summary>
        /// Keeps the column and row counts and rebuilds both maps for the new rectangle.
        /// </summary>
        public void UpdateSize(int gridX1, int gridY1, int gridX2, int gridY2)
        {
            SetSettings(gridX1, gridY1, gridX2, gridY2, m_cols, m_rows);
        }

        public void SetSettings(int gridX1, int gridY1, int gridX2, int gridY2, int cols, int rows)
        {

            m_gridX1 = gridX1;

            m_gridX2 = gridX2;

            m_gridY1 = gridY1;

            m_gridY2 = gridY2;

            m_cols = cols;

            m_rows = rows;

            m_colToPixelMap = null;

            m_rowToPixelMap = null;

            // A count of 0 leaves that map null and skips the division; lookups on that axis then
            // return 0.
            if (m_cols != 0)
            {

                m_colToPixelMap = new int[cols + 1];

                // Each line is rounded from colSize * i on its own, so rounding does not add up
                // across columns. For 0..100 with 3 columns the map is 0, 33, 67, 100.
                double colSize = (double)(gridX2 - gridX1) / (double)m_cols;

                for (int i = 0; i <= cols; i++)
                {
                    m_colToPixelMap[i] = (int)Math.Round(colSize * i) + m_gridX1;
                }
                // The right edge is set to the last computed line, so GridX2 equals the final map
                // entry.
                m_gridX2 = m_colToPixelMap[m_colToPixelMap.Length - 1];

            }

            if (m_rows != 0)
            {

                m_rowToPixelMap = new int[rows + 1];

                double rowSize = (double)(gridY2 - gridY1) / (double)m_rows;

                for (int i = 0; i <= rows; i++)
                {
                    m_rowToPixelMap[i] = (int)Math.Round(rowSize * i) + m_gridY1;
                }
                m_gridY2 = m_rowToPixelMap[m_rowToPixelMap.Length - 1];
            }

            // Raised once, after both maps are rebuilt.
            if (gridChanged != null)
            {
                gridChanged();
            }
        }
    }
}
