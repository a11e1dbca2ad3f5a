/*
 * Holds a display string, an integer ID and one object payload for a list entry. ToString exposes
 * only the text, so a list that renders items through ToString shows the text while ID and Tag
 * stay hidden.
 */
namespace Britetec.Controls
{
    public class ListBoxItem
    {
        public string Text
        {
            get { return this.m_text; }
            set { this.m_text = value; }
        }
        private string m_text = "";

        public int ID
        {
            get { return this.m_id; }
            set { this.m_id = value; }
        }
        private int m_id;

        public object Tag
        {
            get { return this.m_tag; }
            set { this.m_tag = value; }
        }
        private object m_tag;

        /// <summary>
        /// Only the text is set here: ID stays 0 and Tag stays null.
        /// </summary>
        public ListBoxItem(string text)
        {
            this.m_text = text;
        }

        public ListBoxItem(string text, int id)
        {
            this.m_text = text;
            this.m_id = id;
        }

        public ListBoxItem(string text, object tag)
        {
            this.m_text = text;
            this.m_tag = tag;
        }

        public ListBoxItem(string text, int id, object tag)
        {
            this.m_text = text;
            this.m_id = id;
            this.m_tag = tag;
        }

        /// <summary>
        /// A null text passed to a constructor replaces the empty default, so this returns null in
        /// that case.
        /// </summary>
        public override string ToString()
        {
            return this.m_text;
        }
    }
}
