/*
 * Enums for info message icons, with None at zero, and for a choice between the Old and New
 * message styles.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public enum InfoMessageIcon
    {
        None,
        Asterix,
        Error,
        Exclamation,
        Information,
        Question,
        Stop,
        Warning,
        Help,
        Wrench,
        SecureConnection
    }

    public enum InfoMessageStyle
    {
        Old,
        New
    }
}
