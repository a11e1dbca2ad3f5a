/*
 * Two reload targets; Me is 0 and so is the default.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum ReloadObjectEn
    {
        Me = 0,
        Page = 1
    }
}
