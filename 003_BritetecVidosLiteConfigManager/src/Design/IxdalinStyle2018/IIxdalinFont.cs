/*
 * Exposes four font variants, regular, light, bold and italic, each as a lookup from an integer
 * key to font information.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public interface IIxdalinFont
    {
        Dictionary<int, FontInfo> Regular { get; }
        Dictionary<int, FontInfo> Light { get; }
        Dictionary<int, FontInfo> Bold { get; }
        Dictionary<int, FontInfo> Italic { get; }
    }
}
