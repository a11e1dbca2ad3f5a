/*
 * Checks a text value against a set of allowed content kinds. It returns null when the value
 * passes and a message string when it fails. The text box base calls Check with its ContentType
 * flags, an optional character pattern and optional integer ranges, and shows the result as the
 * control's error. The flags are alternatives: the value is accepted as soon as any one selected
 * kind matches. With no flags, only the optional pattern applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class ContentCheck
    {
        /// <summary>
        /// Shared patterns, reused on every call. User names and passwords are rejected if they
        /// contain any of &amp; &lt; &gt; + : or @.
        /// </summary>
        private static Regex m_userpwd = new Regex("^[^&<>+:@]*$");
        /// <summary>
        /// With Multiline, ^ and $ also match at line breaks, which is why the caller compares the
        /// match length with the whole text.
        /// </summary>
        private static Regex m_wildcard = new Regex("^[a-zA-Z0-9\\.\\:\\*;,(\\r\\n|)]*$", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Returns null for a valid value, otherwise InvalidIP or InvelidEntry. allowOnlyChars
        /// replaces the digits-only pattern for numeric content, and with no flags it is the only
        /// check; rangeInt is read only for numberrange.
        /// </summary>
        public static string Check(ContentType m_allowedContent, string curText, Regex allowOnlyChars = null, List<RangeInt> rangeInt = null)
        {
            if (m_allowedContent != 0)
            {
                // Every enum value is visited and the ones not set in the mask are skipped, so
                // checks run in enum declaration order and the first passing kind ends the call.
                foreach (ContentType contentType in Enum.GetValues(typeof(ContentType)))
                {
                    if (!m_allowedContent.HasFlag(contentType))
                    {
                        continue;
                    }

                    switch (contentType)
                    {
                        case ContentType.empty:
                            // Null or empty text passes here, so an optional field is accepted
                            // while the other kinds still constrain non-empty input.
                            if (string.IsNullOrEmpty(curText))
                            {
                                return null;
                            }
                            break;
                        case ContentType.ipv6:
                            if (NetUtil.IsValidIpAddressV6(curText))
                            {
                                return null;
                            }
                            break;
                        case ContentType.email:
                            {
                                var regex = new Regex("^(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)*)(?<!\\.)@[a-z0-9][\\w\\.-]*[a-z0-9]\\.[a-z][a-z\\.]*[a-z]$", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.host:
                            {
                                // Dot-separated labels of 1 to 63 letters, digits or inner
                                // hyphens, each starting and ending with a letter or digit:
                                // "cam-01.site" passes, "-cam.site" and "cam..site" fail.
                                var regex = new Regex("^([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9])(\\.([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9]))*$", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.ipv4:
                            {
                                var regex = new Regex("^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.wildcarditems:
                            {
                                var match = m_wildcard.Match(curText);
                                // A match that stops at an inner line break covers only part of
                                // the text, so the value is accepted only when the match length
                                // equals the input length.
                                if (match.Success && match.Value.Length == curText.Length)
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.rgb:
                            {
                                // A '#' followed by six or three hex digits: "#FFA000" and "#fa0"
                                // pass, "#FFA0" fails.
                                var regex = new Regex("^#(([0-9a-fA-F]{2}){3}|([0-9a-fA-F]){3})$", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.cert:
                            {
                                var regex = new Regex("^[a-z0-9\\- _\\(\\)\\+-./:]*$", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.xml:
                            if (XmlStringValueController.StringPassed(curText))
                            {
                                return null;
                            }
                            break;
                        case ContentType.userpwd:
                            if (m_userpwd.IsMatch(curText))
                            {
                                return null;
                            }
                            break;
                        case ContentType.numeric:
                            // A caller-supplied pattern takes precedence. The fallback needs one
                            // or more digits, so empty text fails; .NET \d also matches non-ASCII
                            // decimal digits.
                            if (allowOnlyChars == null)
                            {
                                allowOnlyChars = new Regex("^\\d+$");
                            }
                            if (allowOnlyChars.IsMatch(curText))
                            {
                                return null;
                            }
                            break;
                        case ContentType.countrycode:
                            {
                                bool isCountry = false;
                                // RegionInfo throws for a name it does not recognise, and the
                                // empty catch turns that into a failed check rather than an
                                // exception. A code such as "DE" passes.
                                try
                                {
                                    var region = new RegionInfo(curText);
                                    isCountry = region != null;
                                }
                                catch
                                {
                                }
                                if (isCountry)
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.topicprefix:
                            {
                                // Passes when neither '#' nor '+' appears anywhere: "site/cam1"
                                // passes, "site/#" fails.
                                var regex = new Regex("[#+]", RegexOptions.IgnoreCase);
                                if (!regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                        case ContentType.numberrange:
                            // Needs ranges and non-empty text. The number passes if it lies in any
                            // range, bounds inclusive: ranges 1_10 and 20_30 accept "25" and
                            // reject "15" or "abc".
                            if (rangeInt != null && !string.IsNullOrEmpty(curText))
                            {
                                bool converted;
                                int number = GuardedConvert.ToInt32(curText, out converted);
                                if (converted)
                                {
                                    foreach (RangeInt range in rangeInt)
                                    {
                                        if (number >= range.Min && number <= range.Max)
                                        {
                                            return null;
                                        }
                                    }
                                }
                            }
                            break;
                        case ContentType.oid:
                            {
                                var regex = new Regex("^([0-2])(\\.(0|[1-9][0-9]*)){1,}$");
                                if (regex.IsMatch(curText))
                                {
                                    return null;
                                }
                                break;
                            }
                    }
                }

                // If either IP kind was allowed, the IP message is returned even when other kinds
                // were allowed too.
                if ((m_allowedContent & (ContentType.ipv4 | ContentType.ipv6)) != 0)
                {
                    return DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
                }

                return DynTextBoxBase<WebDynTextBoxControl>.InvelidEntry;
            }

            // With no flags, the first match must equal the entire text: for "[0-9]+" and "12a"
            // the match is "12", so the entry is rejected.
            if (allowOnlyChars != null)
            {
                var match = allowOnlyChars.Match(curText);
                if (!match.Success || match.Value != curText)
                {
                    return DynTextBoxBase<WebDynTextBoxControl>.InvelidEntry;
                }
            }

            return null;
        }
    }
}
