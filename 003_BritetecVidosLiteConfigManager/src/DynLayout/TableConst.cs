/*
 * Holds string constants: Name, plus ValueMap and ColumnMap, which the static FactoryAttributes
 * array lists in that order.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class TableConst
    {
        public const string Name = "tablelayoutpanel";
        public const string ValueMap = "valuemap";
        public const string ColumnMap = "columnmap";
        public static string[] FactoryAttributes = 
        {
            ValueMap, 
            ColumnMap
        };
    }

}
