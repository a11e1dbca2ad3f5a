/*
 * Row and column counts, which DynTableLayoutPanelControl forwards to TableLayoutPanel.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface ITable
    {
        int RowCount { get; set; }
        int ColumnCount { get; set; }
    }

}
