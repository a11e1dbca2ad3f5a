/*
 * Stores one property and value pair, and KnownProperties reads typed settings from a sequence of
 * such pairs. Each getter takes the first pair with its key. A missing key gives null for the text
 * values and Salt, and 0 for Version and Iterations. Set swaps in a new value for a key, and the
 * int constructor starts a sequence holding only a version entry. Permissions is a plain property
 * kept outside the pairs.
 */
#region
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Britetec.VidosLite.ConfigManager.SystemConfig;
#endregion
namespace Britetec.SystemData.SQL.DAO
{
    public class Metadata
    {
        public string property { get; set; }
        public string value { get; set; }

        public Metadata() {}
        public Metadata(string key, string value)
        {
            this.property = key;
            this.value = value;
        }

        public class KnownProperties
        {
            /// <summary>
            /// Private, unlike the other keys, so outside code reads the version only through
            /// Version.
            /// </summary>
            private const string version = "version";
            public const string clientapp   = "clientapp";
            public const string crypto_cipher = "crypto_cipher";
            public const string crypto_kdf = "crypto_kdf";
            public const string crypto_salt = "crypto_salt";
            public const string crypto_iterations = "crypto_iterations";
            private IEnumerable<Metadata> m_items;

            public SCDBPermissions Permissions { get; set; }
            public int Version
            {
                get
                {
                    var item = m_items.FirstOrDefault(i => i.property == KnownProperties.version);
                    if (item == null)
                    {
                        return 0;
                    }

                    // Parsing is hexadecimal. For example, "0x0012" loses its prefix and then its
                    // leading zeros, leaving "12", which parses to 18.
                    if (item.value.StartsWith("0x"))
                    {
                        // These writes go back to the stored item, so after one read its value is
                        // "12" rather than "0x0012".
                        item.value = item.value.Substring(2);
                    }
                        
                    while (item.value.StartsWith("0") && item.value.Length > 0)
                    {
                        item.value = item.value.Substring(1);
                    }

                    // A value made only of zeros, such as "0x0000", ends up empty and counts as
                    // version 0.
                    if (item.value.Length == 0)
                    {
                        return 0;
                    }
                    if (!int.TryParse(item.value, NumberStyles.HexNumber, null, out int result))
                    {
                        // -1 marks an unreadable version, kept apart from a missing one, which
                        // gives 0.
                        return -1;
                    }
                    return result;
                }
            }

            public string ClientApp
            {
                get
                {
                    var item = m_items.FirstOrDefault(i => i.property == KnownProperties.clientapp);
                    if (item == null)
                    {
                        return null;
                    }
                    return item.value;
                }
            }

            public string Cipher
            {
                get
                {
                    var item = m_items.FirstOrDefault(i => i.property == KnownProperties.crypto_cipher);
                    if (item == null)
                    {
                        return null;
                    }
                    return item.value;
                }
            }

            public string KDF
            {
                get
                {
                    var item = m_items.FirstOrDefault(i => i.property == KnownProperties.crypto_kdf);
                    if (item == null)
                    {
                        return null;
                    }
                    return item.value;
                }
            }

            public byte[] Salt
            {
                get
                {
                    var item = m_items.FirstOrDefault(i => i.property == KnownProperties.crypto_salt);
                    if (item == null)
                    {
                        return null;
                    }
                    // Stored as Base64 text; a value that is not valid Base64 makes
                    // Convert.FromBase64String throw FormatException.
                    return System.Convert.FromBase64String(item.value);
                }
                
            }

            public void Set(Metadata property)
            {
               // Removes every pair with the same key, then adds the new pair at the end. m_items
               // becomes a new sequence, and the collection given to the constructor is left as it
               // was.
               m_items = m_items.Where(i => i.property != property.property).ToList().Append(property);
            }

            public int Iterations
            {
                get
                {
                    var item = m_items.FirstOrDefault(i => i.property == KnownProperties.crypto_iterations);
                    if (item == null)
                    {
                        return 0;
                    }
                    // Iterations is decimal, not hex; unreadable text gives -1.
                    if (!int.TryParse(item.value, out int result))
                    {
                        return -1;
                    }
                    return result;
                }
            }

            public KnownProperties(IEnumerable<Metadata> items)
            {
                m_items = items;
            }

            public KnownProperties(int ver)
            {
                // Writes the version as 0x plus four hex digits, e.g. 18 becomes "0x0012", the
                // form Version reads back.
                m_items = new List<Metadata>
                {
                    new Metadata(KnownProperties.version, $"0x{ver:X4}")
                };
            }
        }
    }
}
