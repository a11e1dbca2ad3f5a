/*
 * None is 0, then 1 and 2; ListView aliases ListViewItem (2).
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls
{
    public enum ControlType
    {
        None = 0x00,
        DataGridViewRow,
        ListViewItem,
        ListView = ListViewItem
    }
}
