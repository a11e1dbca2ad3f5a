/*
 * DataGridView row that keeps the Line object given at construction.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{

    public class GridRow : DataGridViewRow
    {
        /// <summary>
        /// Public and writable, so callers can replace it after construction.
        /// </summary>
        public Line Line;

        public GridRow(Line line)
        {
            Line = line;
        }
    }
}
