/*
 * Holds the "bicom:" prefix, colon included, as a single constant.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Constants
{
    public static class ProtocolId
    {
        public const string BiCom = "bicom:";
    }
}
