namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>
	/// Holds the ID and name of one video input.
	/// </summary>
	public class VideoInput
    {
        private int m_id = 0;
        private string m_name;

        /// <summary>
        /// Property ID
        /// </summary>
        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }
        /// <summary>
        /// Property Name
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public VideoInput()
        {
        }
        /// <summary>
        /// Create Video input object with defined id and name.
        /// </summary>
        /// <param name="id">Current input ID.</param>
        /// <param name="name">Input Name.</param>
        public VideoInput(int id, string name)
        {
            m_id = id;
            m_name = name;
        }
    }
}
