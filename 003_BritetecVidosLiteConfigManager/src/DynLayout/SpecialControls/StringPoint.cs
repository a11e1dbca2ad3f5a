namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>A point whose coordinates are kept as the device sends them (text).</summary>
    public class StringPoint
    {
        public string X = "";
        public string Y = "";

        public StringPoint()
        {
        }

        public StringPoint(string x, string y)
        {
            X = x;
            Y = y;
        }
    }
}
