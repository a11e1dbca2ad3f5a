/*
 * Finds the extension identified by CryptoConstants.Asn1ExtensionOid inside ASN.1-encoded bytes
 * and splits its octet-string payload into 32-bit Usage values. It can also encode Usage back as
 * an OID, a boolean and an octet string. The parsing constructor drives the recursive
 * FindExtension search, while GetAsn1StreamArray builds its payload through GetExtensionContent,
 * so Usage is the state both directions share.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Array;
using Garnerex.DormeTra.ConfigManager.Shared.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garnerex.DormeTra.ConfigManager.Shared.Certificates.Asn1
{
    public class Asn1Extension
    {
        public IEnumerable<UInt32> Usage { get; set; } = new List<UInt32>();
        
        /// <summary>
        /// Requires both the context-specific class bit 0x80 and the constructed bit 0x20, so tag
        /// 0xA3 matches and 0x23 does not.
        /// </summary>
        private int constructedID = (0xa0);

        // public constructor
        public Asn1Extension(IEnumerable<UInt32> usage)
        {
            Usage = usage;
        }

        /// <summary>
        /// find byte[] extension by recursive functions call
        /// </summary>
        private byte[] FindExtension(Asn1Stream stream)
        {
            // Depth-first: the first payload found in any nested structure is returned at once,
            // and a nested null lets the scan go on with the next sibling.
            while (!stream.Empty && !stream.IsEof)
            {
                int tag = stream.ReadTag();

                // Universal tags used here: 48 SEQUENCE, 49 SET, 6 OBJECT IDENTIFIER, 1 BOOLEAN, 4
                // OCTET STRING.
                if (tag == 48)
                {   // found the sequence
                    byte[] body = FindExtension(stream.ReadSequence());
                    if (body != null) return body;
                }
                else if (tag == 49)
                {
                    byte[] data = stream.ReadTagRaw(49, 0);
                    // An unreadable body ends the whole search with null, not only this branch.
                    if (data == null) return null;
                    byte[] body = FindExtension(new Asn1Stream(data, 0, -1));
                    if (body != null) return body;
                }
                else if ((tag & constructedID) == constructedID)
                {   // constructed bit is set
                    // The 0x80 bit is cleared before the call, so tag 0xA3 is passed as 0x23.
                    byte[] data = stream.ReadTagRaw(tag & ~0x80, 128);
                    if (data == null) return null;
                    byte[] body = FindExtension(new Asn1Stream(data, 0, -1));
                    if (body != null) return body;
                }
                else if (tag == 6)
                {
                    if (CryptoConstants.Asn1ExtensionOid == stream.ReadOID())
                    {                       
                        if (stream.ReadTag() == 1)
                            // skip boolean optional if any
                            stream.SkipAny();
                        
                        // at the end we expect octet string 
                        if (stream.ReadTag() == 4)
                            // read raw string until asn1 data end
                            return stream.ReadTagRaw(4, 0);
                    }
                }
                else
                {
                    stream.SkipAny();
                }
            }

            return null;
        }

        /// <summary>
        /// constructor with parse asn1 structure
        /// </summary>
        public Asn1Extension(byte[] data, out bool result)
        {
            result = false;

            // extract asn.1 extension
            byte[] extensionRawStream = this.FindExtension(new Asn1Stream(data, 0, -1));
            if (extensionRawStream == null || extensionRawStream.Length == 0)
                return;

            // Trailing bytes past a multiple of four are dropped: 10 bytes give count 2, and 1 to
            // 3 bytes leave Usage empty yet still set result to true.
            int count = extensionRawStream.Length / 4;
            if (count > 0)
            {
                List<UInt32> usageList = Usage.ToList();

                for (int j = 0; j < count; j++)
                {
                    usageList.Add(ArrayConverters.ToUInt32(extensionRawStream, j * 4));
                }
                Usage = usageList;
            }
            result = true;
        }

        /// <summary>
        /// returns ASN1 extension as byte Array
        /// </summary>
        public byte[] GetAsn1StreamArray()
        {
            // update extension
            Asn1Stream astream = new Asn1Stream();

            astream.WriteOid(CryptoConstants.Asn1ExtensionOid, false, false);
            astream.WriteBool(false);
            astream.WriteOctetString(GetExtensionContent());

            return astream.ToArray();
        }

        /// <summary>
        /// Get content of internall extension formular array
        /// </summary>
        private byte[] GetExtensionContent()
        {
            // Value k lands at offset 4k, the same slots the parsing constructor reads, and an
            // empty Usage gives an empty array.
            byte[] extension = new byte[Usage.Count() * 4]; int i = 0;
            foreach (UInt32 eu in Usage)
            {                
                ArrayConverters.FromUInt32(ref extension,i, eu);
                i += 4;
            }
            return extension;
        }

    }
}
