/*
 * Asn1Class values are the top two bits of a tag byte, while Asn1Types holds whole one-byte tags.
 * So Sequence 0x30 and Set 0x31 include the constructed bit 0x20, and Version 0xA0 is class
 * ContextSpecific plus the constructed bit with tag number 0.
 */
using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Asn1
{
    public enum Asn1Class
    {
        Universal = 0x00,
        Application = 0x40,
        ContextSpecific = 0x80,
        Private = 0xC0
    }

    public enum Asn1Types
    {
        Bool = 0x01,
        Oid = 0x06,
        UtcTime = 0x17,

        Integer = 0x02,
        BitStream = 0x03,
        OctetString = 0x04,
        Sequence = 0x30,
        Set = 0x31,
        Version = 0xA0,
        Constructed = 0x20,

        Utf8String = 0x0C,
        NumericString = 0x12,
        PrintableString = 0x13,
        TeletexString = 0x14,
        VideotexString = 0x15,
        Ia5String = 0x16,
        GraphicString = 0x19,
        VisibleString = 0x1A,
        GeneralString = 0x1B,
        UniversalString = 0x1C,
        BmpString = 0x1E
    }
}
