/*
 * Illuminator setups numbered 0 through 8. Unknown is 0, so a default value reads as Unknown, and
 * Ild0300 aliases ILx300lluminator.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum IlluminatorSetupEn
    {
        Unknown = 0,
        IRNotAvailable = 1,
        IRAvailable = 2,
        VisibleWhiteLightAvailable = 3,
        IRandVisibleWhiteLightAvailable = 4,
        ILx300lluminator = 5,
        Illuminator850 = 6,
        FixedIlluminator300 = 7,
        VariableIlluminator300 = 8,
        Ild0300 = ILx300lluminator,
    }
}
