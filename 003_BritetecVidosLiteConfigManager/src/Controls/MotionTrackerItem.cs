/*
 * Holds one tracked object's eight integer readings, which are read-only through properties after
 * the constructor or set fills them. MotionTracker.AppendItem creates one per 16-byte record, and
 * its OnPaint draws each item from IPosX, IPosY, IVelX and IVelY.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  /// <summary>
  /// Datencontainer für ein Motion Tracker Objekt
  /// </summary>
  public class MotionTrackerItem
  {
    #region Datenfelder
    /// <summary>
    /// When built by AppendItem, each field holds a sign-extended big-endian 16-bit value from
    /// -32768 to 32767.
    /// </summary>
    int m_inumber;
    int m_isize;
    int m_itemp1;
    int m_itemp2;
    int m_iVelX;
    int m_iVelY;
    int m_iPosX;
    int m_iPosY;
    #endregion Datenfelder
    
    #region Eigenschaften
    /// <summary>
    /// Item Index
    /// </summary>
    public int Inumber
    {
      get{return m_inumber;}
    }

    public int Isize
    {
      get{return m_isize;}
    }

    public int Itemp1
    {
      get{return m_itemp1;}
    }
    
    public int Itemp2
    {
      get{return m_itemp2;}
    }

    public int IVelX
    {
      get{return m_iVelX;}
    }

    public int IVelY
    {
      get{return m_iVelY;}
    }

    /// <summary>
    /// OnPaint scales this by control width / 22, so at width 220 an IPosX of 5 is drawn at x = 50.
    /// </summary>
    public int IPosX
    {
      get{return m_iPosX;}
    }

    public int IPosY
    {
      get{return m_iPosY;}
    }

    #endregion Eigenschaften

    #region Methoden
    /// <summary>
    /// Konstruktor mit nachfolgender Zuweisungsmethode
    /// </summary>
    public MotionTrackerItem()
    {
    }

    /// <summary>
    /// Konstruktor
    /// </summary>
    public MotionTrackerItem(int inumber,int isize,int itemp1, int itemp2, int iVelX, int iVelY, int iPosX, int iPosY)
    {
      m_inumber = inumber;
      m_isize = isize;
      m_itemp1 = itemp1;
      m_itemp2 = itemp2;
      m_iVelX = iVelX;
      m_iVelY = iVelY;
      m_iPosX = iPosX;
      m_iPosY = iPosY;
    } // MotionTrackerItem
    
    /// <summary>
    /// Setzt temporäre Werte eines Iteminhaltes
    /// </summary>
    public void set(int inumber,int isize,int itemp1, int itemp2, int iVelX, int iVelY, int iPosX, int iPosY)
    {
      // Overwrites all eight fields with no checks, so an existing item can be refilled instead of
      // replaced.
      m_inumber = inumber;
      m_isize = isize;
      m_itemp1 = itemp1;
      m_itemp2 = itemp2;
      m_iVelX = iVelX;
      m_iVelY = iVelY;
      m_iPosX = iPosX;
      m_iPosY = iPosY;
    } // set
    #endregion Methoden
  } // public class MotionTrackerItem
} // namespace Britetec.VidosLite.ConfigManager.Controls
