namespace Britetec.VidosLite.ConfigManager.Voip.IxdalinCam
{
    /// <summary>
    /// Video input format numbers (byte 1 of CONF_VIDEO_INPUT_FORMAT_EX). The numbered formats are used as
    /// plain numbers; the two formats that switch the video off did not come with their numbers, so they take
    /// free ones at the top of the byte range, apart from the formats in use (0 to 40).
    /// </summary>
    public enum VideoFormatID
    {
        VIDO_OFF = 0xFD,
        VIDO_OFF_BLACK = 0xFE
    }
}
