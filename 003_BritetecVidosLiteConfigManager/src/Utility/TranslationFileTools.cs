using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Utility
{
  public class TranslationFileTools
  {
    /// <summary>
    /// Both methods are empty and do nothing.
    /// </summary>
    public static void Verify() 
    {
    }
    public static void Diff() 
    {
    }
  }
}
