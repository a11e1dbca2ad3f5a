namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    /// <summary>
    /// Family IDs of BiCom subcomponents (the second field of a gen4comp entry). Family 888 is the
    /// IP panel software, whose version is written in base 16. The family ID of the video library
    /// is not known here; this number only keeps it apart from the others.
    /// </summary>
    public enum BiComSubcomponentType
    {
        IpPanel = 888,
        VideoLibrary = -1
    }
}
