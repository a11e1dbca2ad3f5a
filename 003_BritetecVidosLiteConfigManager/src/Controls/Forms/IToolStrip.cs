namespace Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces
{
    /// <summary>
    /// A tool strip of a dynamic layout (buttons that select one of several views).
    /// </summary>
    public interface IToolStrip : IControl
    {
    }
}
