using System;

namespace Britetec
{
    /// <summary>
    /// Summary description for IpParser.
    /// </summary>
    public class IpParser
    {
        public static string getIP(string url_)
        {
            string url = url_;
            if (url == null) url = "";

            if (url.StartsWith("blockformat://"))
            {
                return url_;
            }

            int report = url.LastIndexOf("@");
            string rep = url;

            if (report > -1)
            {
                rep = rep.Substring(report + 1);
            }

            int dp = rep.IndexOf(":");
            int slash = rep.IndexOf("/");
            // A prefix counts as a scheme only when the first ':' is directly followed by '/'. The
            // cut then skips three characters, taking "://" as given.
            if ((dp > -1) && (slash > -1) && ((dp + 1) == slash))
            {
                rep = rep.Substring(dp + 3);
            }
            dp = rep.LastIndexOf(":");

            if (dp > -1)
            {
                rep = rep.Substring(0, dp);
            }

            return rep;
        }

        public static string getID(string url_)
        {
            string url = url_;
            if (url == null) url = "";

            if (url.StartsWith("blockformat://"))
            {
                return url_;
            }

            int report = url.LastIndexOf("@");
            string rep = url;

            if (report > -1)
            {
                rep = rep.Substring(report + 1);
            }

            int dp = rep.IndexOf(":");
            int slash = rep.IndexOf("/");
            if ((dp > -1) && (slash > -1) && ((dp + 1) == slash))
            {
                rep = rep.Substring(dp + 3);
            }

            return rep;
        }
    }
}
