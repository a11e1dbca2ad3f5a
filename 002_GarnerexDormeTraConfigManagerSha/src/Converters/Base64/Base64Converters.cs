using System;

namespace Garnerex.DormeTra.ConfigManager.Shared.Converters.Base64
{
    public static class Base64Converters
    {
        //не убирать!
        public static byte[] FromBase64(string text)
        {
            // Text that starts with "--" is taken as an armored block. The Base64 body begins
            // after the first newline and any whitespace that follows it, and it ends just before
            // the next '-'.
            if (text.StartsWith("--"))
            {
                int num = text.IndexOf('\n');
                while (num < text.Length && char.IsWhiteSpace(text[num]))
                {
                    num++;
                }
                int num2 = text.IndexOf('-', num) - 1;
                // With no closing '-' the result is null rather than an exception.
                if (num2 < 0)
                {
                    return null;
                }
                text = text.Substring(num, num2 - num + 1);
            }
            return Convert.FromBase64String(text);
        }
    }
}
