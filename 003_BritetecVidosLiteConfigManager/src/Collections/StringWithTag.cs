/*
 * Pairs a display text with an optional key, integer ID and arbitrary tag object; ToString returns
 * only the text.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class StringWithTag
    {
        #region Variables and Properties

        private string m_text = "";
        public string Text { get { return m_text; } set { m_text = value; } }

        private string m_key = "";
        public string Key { get { return m_key; } set { m_key = value; } }

        private int m_id;
        public int ID { get { return m_id; } set { m_id = value; } }

        private object m_tag;
        public object Tag { get { return m_tag; } set { m_tag = value; } }

        #endregion Variables and Properties

        /// <summary>
        /// Fields not set by a constructor keep their defaults: empty Key, ID 0, null Tag.
        /// </summary>
        public StringWithTag(string text) { m_text = text; }
        public StringWithTag(string text, int id) { m_text = text; m_id = id; }
        /// <summary>
        /// A second argument of static type string binds here and becomes the key, not the tag; an
        /// int binds to the ID overload.
        /// </summary>
        public StringWithTag(string text, string key) { m_text = text; m_key = key; }
        public StringWithTag(string text, object tag) { m_text = text; m_tag = tag; }
        public StringWithTag(string text, int id, object tag) { m_text = text; m_id = id; m_tag = tag; }

        /// <summary>
        /// Returns the text as stored, so null is returned if Text was set to null.
        /// </summary>
        public override String ToString()
        {
            return m_text;
        }
    }
}
