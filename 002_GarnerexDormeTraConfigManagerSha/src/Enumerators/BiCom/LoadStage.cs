/*
 * Off is -1, so a default-initialized value is ImagePipeFeatures (alias Begin), not Off or
 * Created.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum LoadStage
    {
        Off = -1,
        ImagePipeFeatures = 0,
        ValuesRange = 1,
        TargetValue = 2,
        Finished = 3,
        Created = Off,
        Begin = ImagePipeFeatures,
        AllowedValues = ValuesRange,
        CurrentValue = TargetValue,
    }
}
