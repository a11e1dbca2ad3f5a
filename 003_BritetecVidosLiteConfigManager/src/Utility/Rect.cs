/*
 * A mutable integer rectangle stored as a position plus a size; Top/Y and Left/X are two names for
 * the same fields, and Right/Bottom are computed edges.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class Rect
    {

        int m_x; 

        int m_y; 

        int m_width;

        int m_height;

        /// <summary>
        /// Leaves all four values at 0.
        /// </summary>
        public Rect()
        {

        }

        public Rect(int x, int y, int width, int height)
        {
            m_x = x;
            m_y = y; 
            m_width = width; 
            m_height = height;
        }

        public int Top
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public int Y
        {
            get { return m_y; }
            set { m_y = value; }
        }


        public int Left
        {
            get { return m_x; }
            set { m_x = value; }
        }


        public int X
        {
            get { return m_x; }
            set { m_x = value; }
        }


        /// <summary>
        /// Setting Right keeps X and changes Width: with X 10, setting Right to 50 gives Width 40.
        /// A value below X gives a negative width, and changing X later moves Right as well.
        /// </summary>
        public int Right
        {
            get { return m_x + m_width; }
            set { m_width = value - m_x; }
        }


        /// <summary>
        /// Bottom works the same way on Y and Height.
        /// </summary>
        public int Bottom
        {
            get { return m_y + m_height; }
            set { m_height = value - m_y; }
        }

        
        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }


        public int Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
    }
}
