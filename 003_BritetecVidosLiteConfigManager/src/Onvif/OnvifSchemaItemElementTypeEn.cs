/*
 * Element value types for ONVIF schema items; Unknown is zero, and Integer and Int are separate
 * members.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Onvif
{ 
    public enum OnvifSchemaItemElementTypeEn
    {
        Unknown,
        String,
        StringList,
        Boolean,
        Integer,
        Int,
        UnsignedInt,
        Long,
        UnsignedLong,
        Short,
        UnsignedShort,
        Float,
        Double,
        Decimal,
        Duration,
        Enum
    }
}
