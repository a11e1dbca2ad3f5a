namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Contains all needed unicode texts
    /// </summary>
  public class UnicodeStrings
  {
    /// <summary>
    /// The leading space separates the arrow from column header text.
    /// </summary>
    public static string ArrowDown = " ▼";
    public static string ArrowUp = " ▲";
  }
}
