namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>Capability bits of an audio coder in the coder list.</summary>
    public enum AudioCodingCapabilitiesEn
    {
        CodingG711 = 0x01,
        CodingG711A = 0x02,
        CodingL16BigEndian = 0x04,
        CodingL16LittleEndian = 0x08,
        CodingAAC = 0x10
    }

    /// <summary>Capability bits of a coder in the extended coder list.</summary>
    public enum CodingCapabilitiesEn
    {
        CodingMetaData = 0x00010000
    }

    /// <summary>Capability bits of the first extended capability word.</summary>
    public enum CodingCapabilitiesEx0Enum
    {
        CodingVideo = 0x01
    }
}
