/*
 * Gives ASN.1 identifier bytes: the class sits in the top two bits, and type codes fill the rest.
 */
namespace Britetec.VidosLite.ConfigManager.Certificates;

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
    OID = 0x06,
    UTCTime = 0x17,
    Integer = 0x02,
    BitStream = 0x03,
    OctetString = 0x04,
    Null = 0x05,
    Sequence = 0x30,
    Set = 0x31,
    /// <summary>
    /// Sequence 0x30 and Set 0x31 already carry the constructed bit 0x20, and Version 0xA0 is 0x80
    /// | 0x20, a context-specific constructed tag.
    /// </summary>
    Version = 0xA0,
    Constructed = 0x20,
    UTF8STRING = 0x0C,
    NUMERICSTRING = 0x12,
    PRINTABLESTRING = 0x13,
    TELETEXSTRING = 0x14,
    VIDEOTEXSTRING = 0x15,
    IA5STRING = 0x16,
    GRAPHICSTRING = 0x19,
    VISIBLESTRING = 0x1A,
    GENERALSTRING = 0x1B,
    UNIVERSALSTRING = 0x1C,
    BMPSTRING = 0x1E
}
