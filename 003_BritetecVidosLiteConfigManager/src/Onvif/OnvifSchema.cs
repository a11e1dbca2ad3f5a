/*
 * Plain data types for ONVIF schema entries and colors. OnvifSchemaColor turns its three
 * components into a fingerprint text, and ParseFingerprint splits such text back into three
 * component strings.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifSchemaItem
    {
        public OnvifSchemaItemTypeEn Type;
        public OnvifSchemaItemElementTypeEn ElementType = OnvifSchemaItemElementTypeEn.String;
        public string Name = "";
        public List<string> Values = new List<string>();
        public string DefaultValue = "";
        public string ReplaceDefaultDynControl = null;

        public OnvifSchemaItem(OnvifSchemaItemTypeEn type, OnvifSchemaItemElementTypeEn elementType, string name)
        {
            Type = type;
            ElementType = elementType;
            Name = name;
        }
    }

    public class OnvifSchemaColor
    {
        public decimal X;
        public decimal Y;
        public decimal Z;

        public string Fingerprint
        {
            // Example: X=1.5, Y=0, Z=2 gives "X:1.5 Y:0 Z:2". Colorspace is not part of it, and
            // the decimals are formatted with the current culture.
            get { return String.Format("X:{0} Y:{1} Z:{2}", X, Y, Z); }
        }
        public string Colorspace = "";

        public OnvifSchemaColor(decimal x, decimal y, decimal z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public OnvifSchemaColor(decimal x, decimal y, decimal z, string colorspace)
        {
            X = x;
            Y = y;
            Z = z;
            Colorspace = colorspace;
        }

        /// <summary>
        /// X, Y and Z stay 0.
        /// </summary>
        public OnvifSchemaColor(string colorspace)
        {
            Colorspace = colorspace;
        }

        public static bool ParseFingerprint(string val, ref string x, ref string y, ref string z)
        {
            if (String.IsNullOrEmpty(val))
                return false;

            // Needs exactly three space-separated parts, otherwise it returns false and leaves the
            // ref arguments unchanged. Substring(2) drops each two-character label such as "X:",
            // so "X:1.5" yields "1.5".
            string[] parts = val.Split(" ".ToCharArray());
            if (parts == null || parts.Length != 3)
                return false;

            x = parts[0].Substring(2);
            y = parts[1].Substring(2);
            z = parts[2].Substring(2);

            return true;
        }
    }
}
