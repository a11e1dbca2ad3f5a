/*
 * Holds one cell of a dynamic form grid: its column and row, an id, a caption label and the
 * control built for it. The constructor creates the label and, if the named control kind is
 * registered in DynControlCollection, has that entry create the IDynControl and keeps its WinForms
 * control. The label and the control both carry the id in Tag, so a handler can map either back to
 * its item.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
  public class DynControlItem
  {
    private int m_col = 0;
    private int m_row = 0;
    private string m_id = "";
    private Control m_control = null;
    private IDynControl m_iDynControl = null;
    private Label m_label = null;

    public int Col
    {
      get { return m_col; }
      set { m_col = value; }
    }

    public int Row
    {
      get { return m_row; }
      set { m_row = value; }
    }

    public string ID
    {
      get { return m_id; }
      set { m_id = value; }
    }

    public Control Control
    {
      get { return m_control; }
      set { m_control = value; }
    }

    public IDynControl IDynControl
    {
      get { return m_iDynControl; }
    }

    public Label Label
    {
      get { return m_label; }
      set { m_label = value; }
    }
    
    public DynControlItem(int col, int row, string controlName, string id, string labelText)
    {
      m_col = col;
      m_row = row;
      m_id = id;
      
      m_label = new System.Windows.Forms.Label();
      m_label.Text = labelText;
      m_label.Tag = id; 
      
      // An unregistered controlName leaves IDynControl and Control null, and DynControlMatrix.Add
      // uses that null to drop the item.
      if (DynControlCollection.Control.ContainsKey(controlName))
      {
        m_iDynControl = DynControlCollection.Control[controlName].CreateControl(null);
        m_control = m_iDynControl.Control;
        
        if (m_control != null)
          m_control.Tag = id;
      }
    }
  }
}
