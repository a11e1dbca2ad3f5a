/*
 * Provides a grid backing with no visual output for WebTableLayoutPanel. It only tracks row and
 * column counts, taken from placements and from the "controlrows" and "controlcols" attributes,
 * while its visibility and layout calls do nothing and it reports no header.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using System.Windows.Forms;

    public class WebTable : ITableControl
    {
        private int m_rowCount = 0;
        private int m_columnCount = 0;

        public int RowCount { get { return m_rowCount; } set { m_rowCount = value; } }
        public int ColumnCount { get { return m_columnCount; } set { m_columnCount = value; } }

        public bool Header
        {
            get
            {
                return false;
            }
        }

        public bool HeaderVisible
        {
            set
            {
            }
        }

        /// <summary>
        /// Always empty, so TableLayoutPanel.Header is false here and rows are never shifted for a
        /// header.
        /// </summary>
        public string HeaderVM
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Set by the WebTableLayoutPanel constructor to the panel that owns this table.
        /// </summary>
        internal WebTableLayoutPanel Parent;

        /// <summary>
        /// Only grows the counts to cover the placed cell, and spans are ignored; for example, a
        /// control at column 2, row 4 makes the table at least 3 columns by 5 rows.
        /// </summary>
        public void AddControl(int col, int row, IDynControl iDynControl, int columnSpan = 1, int rowSpan = 1)
        {
            if (col + 1 > m_columnCount)
            {
                m_columnCount = col + 1;
            }
            if (row + 1 > m_rowCount)
            {
                m_rowCount = row + 1;
            }
        }
        public void RemoveControl(System.Windows.Forms.Control c)
        {

        }
        public void SetRowVisible(bool visible, int row)
        {
        }

        public void SetColumnVisible(bool visible, int column)
        {
        }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout()
        {
        }

        /// <summary>
        /// Values that Convert.ToInt32 cannot parse leave the count unchanged, and all other keys
        /// are ignored.
        /// </summary>
        public void SetAttribute(string key, string val)
        {
            // eg <tablelayoutpanel id="myTable5" valuemap="0=r1;1=r2:value=3;2=r3;3=r4" columnmap="0=c1;1=c2:value=3;2=c3;3=c4" xpos="8rem" ypos="1rem" width="150" height="150">
            switch (key)
            {
                case "controlrows":
                    {
                        try
                        {
                            m_rowCount = System.Convert.ToInt32(val);
                        }
                        catch
                        {

                        }
                        break;
                    }
                case "controlcols":
                    {
                        try
                        {
                            m_columnCount = System.Convert.ToInt32(val);
                        }
                        catch
                        {

                        }
                        break;
                    }
            }
        }

        public string GetHeaderText(IDynControl control)
        {
            return null;
        }
    }

    /// <summary>
    /// Web variant built by the web factory in GetClassInfo; its constructor links the backing
    /// table back to this panel.
    /// </summary>
    public class WebTableLayoutPanel : TableLayoutPanel<WebTable>
    {
        public WebTableLayoutPanel()
            : base(null)
        {
            DControl.Parent = this;
        }
    }
}
