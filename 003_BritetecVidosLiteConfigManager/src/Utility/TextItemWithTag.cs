namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// A custom text item which contains a tag and an identifier
    /// </summary>
    public class TextItemWithTag
    {
        /// <summary>
        /// ID defaults to 0 and Tag to null when a constructor does not set them.
        /// </summary>
        private int m_id;
        private object m_tag;

        public string Text { get { return m_text; } set { m_text = value; } }

        public int ID { get { return m_id; } set { m_id = value; } }

        public object Tag { get { return m_tag; } set { m_tag = value; } }

        private string m_text = "";

        /// <summary>
        /// Create a new instance with given text
        /// </summary>
        /// <param name="text">text to display</param>
        public TextItemWithTag(string text)
        {
            m_text = text;
        }

        /// <summary>
        /// Create a new instance with given text and identifer
        /// </summary>
        /// <param name="text">text to display</param>
        /// <param name="id">identifier</param>
        public TextItemWithTag(string text, int id)
        {
            m_text = text;
            m_id = id;
        }

        /// <summary>
        /// Create a new instance with given text and tag object
        /// </summary>
        /// <param name="text">text to display</param>
        /// <param name="tag">tag object</param>
        public TextItemWithTag(string text, object tag)
        {
            m_text = text;
            m_tag = tag;
        }

        /// <summary>
        /// Create a new instance with given text, identifier and tag object
        /// </summary>
        /// <param name="text">text to display</param>
        /// <param name="id">identifier</param>
        /// <param name="tag">tag object</param>
        public TextItemWithTag(string text, int id, object tag)
        {
            m_text = text;
            m_id = id;
            m_tag = tag;
        }

        /// <summary>
        /// Return displayed text of this object
        /// </summary>
        /// <returns>displayed text of this object</returns>
        public override string ToString()
        {
            // List controls show ToString, so items display their text.
            return m_text;
        }
    }
}
