/*
 * Remembers the last selection either as an index or as a name. Item records which Set call came
 * last, and the other field keeps its earlier value.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class LastSelectedItem
    {
        public enum ItemEn
        {
            Index,
            Name,
        }

        public int Index;
        public string Name = "";
        public ItemEn Item;

        public void Set(int index)
        {
            Index = index;
            Item = ItemEn.Index;
        }

        public void Set(string name)
        {
            Name = name;
            Item = ItemEn.Name;
        }
    }
}
