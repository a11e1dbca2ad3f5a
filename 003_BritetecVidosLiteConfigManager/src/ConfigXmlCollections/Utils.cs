/*
 * Extension helpers that convert between an absolute CID string and its parts. GetServiceNames
 * splits on '/' and drops empty parts and parts starting with '.', e.g. /a/.x/b gives a and b.
 * CreateCID joins parts with '/' and adds a leading slash unless the first part is empty, e.g.
 * {"a","b"} gives /a/b and {"","a"} gives /a. An empty array throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public static class Utils
    {
        public static IEnumerable<string> GetServiceNames(this string absoluteCID)
        {
            return absoluteCID.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Where((string part, int result) =>!string.IsNullOrEmpty(part) && part[0] != '.')
                              .ToArray();
        }

        public static string CreateCID(this string[] parts)
        {
            if (parts.Length < 1)
            {
                throw new ArgumentException(nameof(parts));
            }
            StringBuilder stb = new StringBuilder();
            if (!string.IsNullOrEmpty(parts[0]))
            {
                stb.Append('/');
            }
            stb.Append(string.Join("/", parts));
            return stb.ToString();
        }

        public static string CreateCID(this List<string> parts)
        {
            return CreateCID(parts.ToArray());
        }
    }
}
