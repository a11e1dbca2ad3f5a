namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    /// <summary>
    /// Holds a line's name and permission string together with an integer dictionary key and the
    /// DAInput it refers to. The constructor only copies its arguments.
    /// </summary>
    public class DALineData
    {
        public string Permission;
        public string Name;
        public int DictionaryKey;
        public DAInput Input;

        public DALineData(string name, string permission, int dictionaryKey, DAInput input)
        {
            Name = name;
            Permission = permission;
            Input = input;
            DictionaryKey = dictionaryKey;
        }
    }
}
