/*
 * Describes elliptic curves by name, size and OID, and holds a fixed table of known curves for
 * selection or lookup. Each table entry is built through the constructor, which sets all three
 * fields.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Models
{
    using System.Collections.Generic;

    public class EllipticCurve
    {
        /// <summary>
        /// Several names share one OID. x962P256v1, secP256r1 and nistP256 all carry
        /// 1.2.840.10045.3.1.7, and wtls12, secP224r1 and nistP224 all carry 1.3.132.0.33. A
        /// first-match search by OID therefore returns the earliest listed alias, x962P256v1 in the
        /// first case. Entries are grouped by naming family, not ordered by size, so sort before
        /// picking the largest or smallest curve. The field is public and writable, so any change
        /// to the list is seen by every later reader.
        /// </summary>
        public static List<EllipticCurve> EccCurves = new List<EllipticCurve>
        {
            new EllipticCurve("x962P256v1", 256, "1.2.840.10045.3.1.7"),
            new EllipticCurve("x962P239v3", 239, "1.2.840.10045.3.1.6"),
            new EllipticCurve("x962P239v2", 239, "1.2.840.10045.3.1.5"),
            new EllipticCurve("x962P239v1", 239, "1.2.840.10045.3.1.4"),
            new EllipticCurve("x962P192v3", 192, "1.2.840.10045.3.1.3"),
            new EllipticCurve("x962P192v2", 192, "1.2.840.10045.3.1.2"),
            new EllipticCurve("x962P192v1", 192, "1.2.840.10045.3.1.1"),
            new EllipticCurve("wtls9", 160, "2.23.43.1.4.9"),
            new EllipticCurve("wtls7", 160, "1.3.132.0.30"),
            new EllipticCurve("wtls12", 224, "1.3.132.0.33"),
            new EllipticCurve("secP521r1", 521, "1.3.132.0.35"),
            new EllipticCurve("secP384r1", 384, "1.3.132.0.34"),
            new EllipticCurve("secP256r1", 256, "1.2.840.10045.3.1.7"),
            new EllipticCurve("secP256k1", 256, "1.3.132.0.10"),
            new EllipticCurve("secP224r1", 224, "1.3.132.0.33"),
            new EllipticCurve("secP224k1", 224, "1.3.132.0.32"),
            new EllipticCurve("secP192r1", 192, "1.2.840.10045.3.1.1"),
            new EllipticCurve("secP192k1", 192, "1.3.132.0.31"),
            new EllipticCurve("secP160r1", 160, "1.3.132.0.8"),
            new EllipticCurve("secP160k1", 160, "1.3.132.0.9"),
            new EllipticCurve("nistP521", 521, "1.3.132.0.35"),
            new EllipticCurve("nistP256", 256, "1.2.840.10045.3.1.7"),
            new EllipticCurve("nistP224", 224, "1.3.132.0.33"),
            new EllipticCurve("nistP192", 192, "1.2.840.10045.3.1.1"),
            new EllipticCurve("ec192wapi", 192, "1.2.156.11235.1.1.2.1"),
            new EllipticCurve("brainpoolP512t1", 512, "1.3.36.3.3.2.8.1.1.14"),
            new EllipticCurve("brainpoolP512r1", 512, "1.3.36.3.3.2.8.1.1.13"),
            new EllipticCurve("brainpoolP384t1", 384, "1.3.36.3.3.2.8.1.1.12"),
            new EllipticCurve("brainpoolP384r1", 384, "1.3.36.3.3.2.8.1.1.11"),
            new EllipticCurve("brainpoolP320t1", 320, "1.3.36.3.3.2.8.1.1.10"),
            new EllipticCurve("brainpoolP256t1", 256, "1.3.36.3.3.2.8.1.1.8"),
            new EllipticCurve("brainpoolP256r1", 256, "1.3.36.3.3.2.8.1.1.7"),
            new EllipticCurve("brainpoolP224t1", 224, "1.3.36.3.3.2.8.1.1.6"),
            new EllipticCurve("brainpoolP224r1", 224, "1.3.36.3.3.2.8.1.1.5"),
            new EllipticCurve("brainpoolP192t1", 192, "1.3.36.3.3.2.8.1.1.4"),
            new EllipticCurve("brainpoolP192r1", 192, "1.3.36.3.3.2.8.1.1.3"),
            new EllipticCurve("brainpoolP160t1", 160, "1.3.36.3.3.2.8.1.1.2"),
            new EllipticCurve("brainpoolP160r1", 160, "1.3.36.3.3.2.8.1.1.1")
        };

        /// <summary>
        /// Curve size in bits as listed in the table, for example 521 for secP521r1 and 239 for the
        /// x962P239 curves.
        /// </summary>
        public uint KeySize;

        public string Name = string.Empty;

        /// <summary>
        /// Dotted-decimal curve OID; it is not unique across entries.
        /// </summary>
        public string OID = string.Empty;

        /// <summary>
        /// The constructor overwrites the string.Empty defaults, so a null name or oid passed in
        /// stays null. No argument is checked.
        /// </summary>
        public EllipticCurve(string name, uint size, string oid)
        {
            Name = name;
            KeySize = size;
            OID = oid;
        }
    }
}
