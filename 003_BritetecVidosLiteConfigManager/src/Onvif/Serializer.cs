/*
 * Writes ONVIF request bodies as XML text into a StringBuilder. A subclass supplies the element
 * content through Serialize and any attributes through SerializeAttributes. Encode(sb, name) wraps
 * both in the named element, while the static Encode overloads write single leaf elements.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// Builds request XML by plain string appending; element values are escaped, attributes are written
    /// as given, without escaping.
    /// </summary>
    public abstract class Serializer : Resources.Devices.DeviceValueRequest.IAttachment
    {
        protected abstract void Serialize(StringBuilder sb);

        public void Encode(StringBuilder sb, string name)
        {
            sb.Append('<');
            sb.Append(name);
            // Attributes come right after the name, before the closing '>' of the start tag.
            SerializeAttributes(sb);

            sb.Append('>');
            Serialize(sb);
            sb.Append("</");
            sb.Append(name);
            sb.Append('>');
        }

        public static void Encode<T>(StringBuilder sb, string name, T value)
        {
            sb.Append('<');
            sb.Append(name);
            sb.Append('>');
            // SecurityElement.Escape replaces <, >, &, " and ' with entities, so "a<b" becomes
            // "a&lt;b"; a null value gives an empty element.
            sb.Append(System.Security.SecurityElement.Escape(value == null ? null : value.ToString()));
            sb.Append("</");
            sb.Append(name);
            sb.Append('>');
        }

        public static void Encode(StringBuilder sb, string name, bool value)
        {
            // Writes lowercase true/false, the xs:boolean form, instead of bool.ToString's
            // "True"/"False".
            Encode(sb, name, value ? "true" : "false");
        }

        public static void Encode(StringBuilder sb, string name, byte[] value)
        {
            Encode(sb, name, Convert.ToBase64String(value));
        }

        /// <summary>
        /// Converted to UTC first, and "o" gives the round-trip ISO 8601 form ending in Z; a value
        /// of Unspecified kind is treated as local time.
        /// </summary>
        public static void Encode(StringBuilder sb, string name, DateTime value)
        {
            Encode(sb, name, value.ToUniversalTime().ToString("o"));
        }

        public static void EncodeAttr<T>(StringBuilder sb, string name, T value)
        {
            sb.Append(' ');
            // The leading space separates the attribute from the element name or the previous
            // attribute.
            sb.Append(name);
            sb.Append("=\"");
            sb.Append(value);
            sb.Append('"');
        }

        protected virtual void SerializeAttributes(StringBuilder sb)
        {
        }

    }

    public class SingleElementTokenRequest : Serializer
    {
        public SingleElementTokenRequest(string qname, string value)
        {
            this.QName = qname;
            this.Value = value;
        }

        private string QName;
        private string Value;

        protected override void Serialize(StringBuilder sb)
        {
            // Example: QName "tt:Token" with Value "p1" writes "<tt:Token>p1</tt:Token>" inside
            // the element named in Encode.
            Encode(sb, QName, Value);
        }
    }

    public class GenericStringRequest : Serializer
    {
        public GenericStringRequest(System.Collections.Generic.List<string[]> pairs)
        {
            this.Pairs = pairs;
        }

        private System.Collections.Generic.List<string[]> Pairs;

        protected override void Serialize(StringBuilder sb)
        {
            foreach (var p in Pairs)
            {
                // Each array needs at least two entries, name then value, and any further entries
                // are ignored; pairs are written in list order.
                Encode(sb, p[0], p[1]);
            }
        }
    }
}
