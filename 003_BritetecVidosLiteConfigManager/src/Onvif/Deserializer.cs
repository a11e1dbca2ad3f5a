/*
 * Reads values out of an XML element's children in document order, using a single forward cursor.
 * Each Read overload looks only at the child under the cursor and moves past it when the name
 * matches. Callers must therefore ask for elements in the order they appear. An optional element
 * that is absent is skipped without moving the cursor. A nested element is handed to a new
 * Deserializer over that child, whose own cursor starts at zero.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class Deserializer
    {
        private XmlNode node;
        /// <summary>
        /// Position of the next unread child in node.ChildNodes; only a successful name match in
        /// HasNode moves it forward.
        /// </summary>
        private int index;

        public Deserializer(XmlNode n)
        {
            this.node = n;
        }

        public string Read(string localName)
        {
            if (this.HasNode(localName))
            {
                return this.node.ChildNodes[this.index++].InnerText;
            }
            throw new DeserializerException("Mandatory Element " + localName + " missing");
        }

        public string Read(string localName, string defaultValue)
        {
            if (this.HasNode(localName))
            {
                return this.node.ChildNodes[this.index++].InnerText;
            }

            return defaultValue;
        }

        public int Read(string localName, int defaultValue)
        {
            // "###" is what the defaulting string overload returns when the element is absent, so
            // a missing element yields defaultValue while a present one must parse.
            string s = this.Read(localName, "###");
            if (s == "###")
                return defaultValue;

            int val;
            // int.TryParse uses the current culture: "42" gives 42, while "4.2" or an empty
            // element throws a DeserializerException instead of falling back to the default.
            if (int.TryParse(s, out val))
                return val;
            throw new DeserializerException("Error parsing " + s + " of element " + localName);
        }

        public bool Read(string localName, bool defaultValue)
        {
            string s = this.Read(localName, "###");
            if (s == "###")
                return defaultValue;

            bool val;
            // bool.TryParse accepts true or false in any letter case; the texts 1 and 0 fail here
            // and throw.
            if (bool.TryParse(s, out val))
                return val;
            throw new DeserializerException("Error parsing " + s + " of element " + localName);
        }

        public TimeSpan ReadDuration(string localName)
        {
            // The element is mandatory here; XmlConvert reads xs:duration text, so "PT60S" becomes
            // 60 seconds.
            string s = this.Read(localName);
            try
            {
                return System.Xml.XmlConvert.ToTimeSpan(s);
            }
            catch (FormatException)
            {
                throw new DeserializerException("Error parsing duration " + s + " of element " + localName);
            }
        }

        public string Text
        {
            // Whole text of the wrapped element, read regardless of where the cursor stands.
            get { return this.node.InnerText; }
        }

        public T Read<T>(string localName) where T : IDeserializedCollection, new()
        {
            if (HasNode(localName))
            {
                // The new item reads its own fields through a child Deserializer over the matched
                // element.
                T val = new T();
                val.Deserialize(new Deserializer(node.ChildNodes[index++]));
                return val;
            }
            throw new DeserializerException("Mandatory Element " + localName + " missing");
        }

        public Dictionary<string, T> ReadCollection<T>(string localName) where T : IDeserializedCollection, new()
        {
            Dictionary<string, T> result = new Dictionary<string, T>();

            // Consumes the run of consecutive siblings named localName and stops at the first
            // child with another name; no match gives an empty dictionary.
            while (HasNode(localName))
            {
                T val = new T();
                val.Deserialize(new Deserializer(node.ChildNodes[index++]));
                var key = val.Key;
                // On a repeated key the error is logged and the later element replaces the earlier
                // one.
                if (result.ContainsKey(key))
                {
                    CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, $"Duplicate Element {localName} with same key {key}");
                    result[key] = val;
                }
                else
                {
                    result.Add(key, val);
                }
            }
                
            return result;
        }

        private bool HasNode(string localName)
        {
            // With no node every lookup misses, so mandatory reads throw and defaulting reads
            // return their defaults.
            if (this.node == null || this.node.ChildNodes == null)
                return false;

            return this.index < this.node.ChildNodes.Count && this.node.ChildNodes[this.index].LocalName == localName;
        }

    }

    public class DeserializerException : Exception
    {
        public DeserializerException(string info)
            : base(info)
        {
        }
    }
}
