using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Value options of an intermediate progress report: the control shows it without counting it
    /// as the answer of a request.
    /// </summary>
    public class ValueProgress : ValueOptions
    {
    }
}
