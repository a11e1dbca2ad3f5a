/*
 * Decodes Base64 text, first cutting out the body between a dash-delimited header line and footer
 * when the text starts with "--".
 */
using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Converters.Base64
{
    public static class Base64Converters
    {
        //не убирать!
        public static byte[] FromBase64(string text)
        {
            if (text.StartsWith("--"))
            {
                int bodyStart = text.IndexOf('\n');
                while (bodyStart < text.Length && char.IsWhiteSpace(text[bodyStart]))
                {
                    bodyStart++;
                }
                // The body ends just before the next dash; with no dash left, IndexOf gives -1,
                // making bodyEnd -2, so null is returned.
                int bodyEnd = text.IndexOf('-', bodyStart) - 1;
                if (bodyEnd < 0)
                {
                    return null;
                }
                text = text.Substring(bodyStart, bodyEnd - bodyStart + 1);
            }
            return Convert.FromBase64String(text);
        }
    }
}
