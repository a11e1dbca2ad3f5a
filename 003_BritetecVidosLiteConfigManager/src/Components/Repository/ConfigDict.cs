using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Dictionary that serializes itself to XML as a flat list of Entry elements, each holding a
    /// Key element and a Value element, each written by XmlSerializer for its own type.
    /// </summary>
    public class ConfigDict<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable, IReflectionAware
    {
        #region IXmlSerializable Implementation

        /// <summary>
        /// Element names shared by ReadXml and WriteXml; changing one breaks reading of files
        /// written with the other.
        /// </summary>
        private const string NodeName = "Entry";
        private const string Key = "Key";
        private const string Value = "Value";

        /// <summary>
        /// Required constructor - initializes the dictionary
        /// </summary>
        public ConfigDict()
            : base()
        {
        }

        /// <summary>
        /// Initializes the dictionary with the starting values
        /// </summary>
        /// <param name="dictionary">Seed data</param>
        public ConfigDict(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Initializes the dictionary with the starting values and comparison strategy
        /// </summary>
        /// <param name="dictionary">Seed data</param>
        /// <param name="comparer">Comparison strategy</param>
        public ConfigDict(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
            : base(dictionary, comparer)
        {
        }

        /// <summary>
        /// Initializes the dictionary with a comparison strategy
        /// </summary>
        /// <param name="comparer">Comparison strategy</param>
        public ConfigDict(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// Initializes the dictionary with a starting size
        /// </summary>
        /// <param name="capacity">Starting size</param>
        public ConfigDict(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Initializes the dictionary with the starting size and a comparison strategy
        /// </summary>
        /// <param name="capacity">Starting size</param>
        /// <param name="comparer">Comparison strategy</param>
        public ConfigDict(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer)
        {
        }

        /// <summary>
        ///  This method will need to be implemented in order to support 
        /// XML serialization, but can be left alone if it won't be needed.
        /// </summary>
        /// <returns>A schema, if one was included with the class</returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied; XmlSerializer accepts null here for IXmlSerializable types.
            return null;
        }

        /// <summary>
        /// Reads an xml document and turns it into a Dictionary
        /// </summary>
        /// <param name="reader">The reader</param>
        public void ReadXml(XmlReader reader)
        {
            // Serializers are built per call for the generic argument types.
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // The flag must be captured before Read, because after Read the reader sits on the
            // next node and an empty wrapper has no end element to consume.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            // Loops until the wrapper's end element; the final ReadEndElement below consumes it.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Any failure inside an entry is swallowed so one malformed entry does not abort
                // the whole dictionary.
                try
                {
                    reader.ReadStartElement(NodeName);

                    // Start from defaults so a key or value that fails to deserialize stays null
                    // and the entry is dropped below.
                    TKey key = default;
                    TValue value = default;

                    try
                    {
                        reader.ReadStartElement(Key);
                        key = (TKey)keySerializer.Deserialize(reader);
                    }
                    catch { }
                    finally
                    {
                        // The end tag is consumed even after a failure so the reader stays aligned
                        // with the next element.
                        reader.ReadEndElement();
                    }

                    try
                    {
                        reader.ReadStartElement(Value);
                        value = (TValue)valueSerializer.Deserialize(reader);
                    }
                    catch { }
                    finally
                    {
                        reader.ReadEndElement();

                        // Entries with a null key or value are skipped; a duplicate key overwrites
                        // the earlier value, so the last occurrence in the file wins.
                        if (key != null && value != null)
                        {
                            if (!ContainsKey(key))
                                Add(key, value);
                            else
                                base[key] = value;
                        }
                    }
                }
                catch{}
                finally
                {
                    // Consumes the Entry end tag and skips whitespace so the loop condition sees
                    // the next element or the wrapper end.
                    reader.ReadEndElement();
                    reader.MoveToContent();
                }
            }

            // Consumes the wrapper end element, leaving the reader after this dictionary as
            // IXmlSerializable requires.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Takes a dictionary and turns it into an XML representation
        /// </summary>
        /// <param name="writer">The writer</param>
        public void WriteXml(XmlWriter writer)
        {
            // The wrapper element is written by the caller; only the entries are written here.
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            //Serialize the dictionary
            foreach (var kvp in this)
            {
                writer.WriteStartElement(NodeName);

                Write(writer, Key, keySerializer, kvp.Key);

                Write(writer, Value, valueSerializer, kvp.Value);

                writer.WriteEndElement();
            }
        }
        
        /// <summary>
        /// Wraps one serialized object in a named element so ReadXml can find it with
        /// ReadStartElement.
        /// </summary>
        private void Write(XmlWriter writer, string nodeName, XmlSerializer serialzer, object val)
        {
            writer.WriteStartElement(nodeName);
            serialzer.Serialize(writer, val);

            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Attemts to read XML seriailized Dictionary<TKey, TValue> from file
        /// </summary>
        /// <param name="fileName">File containing seriailized Dictionary<TKey, TValue></param>
        /// <param name="dict">Deserialized Dictionary<TKey, TValue></param>
        /// <returns>True if code successfully executed. False if code failed.</returns>
        public static bool TryRead(string fileName, out ConfigDict<TKey, TValue> dict)
        {
            // Returns false when MetaData cannot read the file; dict then holds whatever MetaData
            // assigned.
            if (MetaData.TryReadFromXml(fileName, out dict))
                return true;
            
            return false;
        }
    }
}
