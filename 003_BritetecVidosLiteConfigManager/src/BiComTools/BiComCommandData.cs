/*
 * Pairs a BiComLoadData helper with a command string; the constructor stores both, as given, in
 * public writable fields.
 */
namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    /// <summary>
    /// LoadHelper and command
    /// </summary>
    public class BiComCommandData
    {
        public BiComLoadData LoadHelper;
        public string Command;

        public BiComCommandData(
                    BiComLoadData helper,
                    string command)
        {
            LoadHelper = helper;
            Command = command;
        }
    }
}
