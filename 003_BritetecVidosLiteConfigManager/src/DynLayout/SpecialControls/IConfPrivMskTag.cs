/*
 * A contract for a tag that turns itself into bytes and reports a 16-bit length.
 */
using System;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{    
    public interface IConfPrivMskTag
    {
        UInt16 Length { get; }

        byte[] GetByteArray();
    }
}
