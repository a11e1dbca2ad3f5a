/*
 * Pairs a display string with an integer ID and up to two object payloads so they can travel
 * together as one entry in a list control. ToString returns only the text, so any control that
 * shows items through ToString displays the text and nothing else.
 */
namespace Britetec.Controls
{
    public class ComboBoxItem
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

        public object Tag1
        {
            get { return this.m_tag1; }
            set { this.m_tag1 = value; }
        }
        private object m_tag1;


        /// <summary>
        /// A constructor that takes no id leaves ID at 0, and any tag it does not take stays null.
        /// </summary>
        public ComboBoxItem(string text)
        {
            this.m_text = text;
        }

        public ComboBoxItem(string text, int id)
        {
            this.m_text = text;
            this.m_id = id;
        }

        public ComboBoxItem(string text, object tag)
        {
            this.m_text = text;
            this.m_tag = tag;
        }

        public ComboBoxItem(string text, object tag, object tag1)
        {
            this.m_text = text;
            this.m_tag = tag;
            this.m_tag1 = tag1;
        }

        public ComboBoxItem(string text, int id, object tag)
        {
            this.m_text = text;
            this.m_id = id;
            this.m_tag = tag;
        }

        /// <summary>
        /// Returns the stored text as is. An item built with a null text therefore yields null
        /// here, because every constructor overwrites the empty default.
        /// </summary>
        public override string ToString()
        {
            return this.m_text;
        }
    }
}
