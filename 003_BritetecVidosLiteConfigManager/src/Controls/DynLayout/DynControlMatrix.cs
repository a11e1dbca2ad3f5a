/*
 * Lays out dynamic form controls in a grid inside a UserControl. Add builds a DynControlItem for
 * each new id, stores it in a dictionary keyed by id, adds its label and control as child
 * controls, and grows the column and row counts to cover the cell. AlignWidgets runs on every
 * resize and places each item; when labels are shown, each logical column becomes a label column
 * followed by a control column. Value changes from any item are re-raised through the matrix's own
 * valueChanged event, and the id-based getters and setters read from the same dictionary.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
  public class DynControlMatrix : System.Windows.Forms.UserControl
  {
    private int m_cols = 0;
    private int m_rows = 0;
    /// <summary>
    /// Keyed by item id, and the first item added under an id wins, because Add ignores later
    /// duplicates.
    /// </summary>
    private Dictionary<string, DynControlItem> m_controls = new Dictionary<string, DynControlItem>();

    private int m_hSpacing = 5;
    private int m_vSpacing = 5;

    private bool m_autoAlignCols = true;
    /// <summary>
    /// Widths of the physical columns; caller-set widths are kept only when AutoAlignCols is false
    /// and the array covers every physical column.
    /// </summary>
    private int[] m_colWidth = null;

    private bool m_showControlLabes = true;

    public delegate void ValueChangedEvent(IDynControl idc);
    public event ValueChangedEvent valueChanged;

    private System.ComponentModel.Container components = null;

    public int HSpacing
    {
      get { return m_hSpacing; }
      set { m_hSpacing = value; }
    }

    public int VSpacing
    {
      get { return m_vSpacing; }
      set { m_vSpacing = value; }
    }

    public int[] ColWidth
    {
      get { return m_colWidth; }
      set { m_colWidth = value; }
    }

    public bool AutoAlignCols
    {
      get { return m_autoAlignCols; }
      set { m_autoAlignCols = value; }
    }

    public bool ShowControlLabes
    {
      get { return m_showControlLabes; }
      set { m_showControlLabes = value; }
    }

    public int ControlCount
    {
      get { return m_controls.Count; }
    }

    public DynControlMatrix()
    {
      // call designer generated method
      InitializeComponent();

      // Rerunning the layout on resize makes automatic column widths follow the new Width.
      this.Resize += new EventHandler(DynControlMatrix_Resize);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.Name = "DynControlMatrix";
      this.Size = new System.Drawing.Size(616, 150);
    }
    
    public void Clear()
    {
      foreach (KeyValuePair<string, DynControlItem> entry in m_controls)
        entry.Value.IDynControl.Reset();
    }
    
    public void Clear(string controlName)
    {
      // Resets only the items whose control class name equals controlName.
      foreach (KeyValuePair<string, DynControlItem> entry in m_controls)
        if (!(entry.Value.IDynControl.ClassInfo.Name != controlName))
          entry.Value.IDynControl.Reset();
    }
    
    public void Add(int col, int row, string controlName, string id, string labelText)
    {
      if (m_controls.ContainsKey(id))return;

      DynControlItem ctrl = new DynControlItem(col, row, controlName, id, labelText);
      // A control name not found in DynControlCollection yields no IDynControl; such an item is not stored.
      if (ctrl.IDynControl == null) return;
      m_controls.Add(id, ctrl);
      
      if (ctrl.Label != null) this.Controls.Add(ctrl.Label);
      if (ctrl.Control != null) this.Controls.Add(ctrl.Control);
      
      // The control name was found in DynControlCollection, so IDynControl is set here.
      ctrl.IDynControl.valueChanged += new Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs.ValueChangedDelegate(OnValueChanged);

      // Column and row counts only grow; adding column 3 makes m_cols at least 4.
      if (col+1 > m_cols) m_cols = col+1;
      if (row+1 > m_rows) m_rows = row+1;
    }
    
    public void AlignWidgets()
    {
      if (m_controls.Count == 0) return;

      int widgetWidth = 0, tmpCols = 0;
      if(m_showControlLabes)
      {
          // Equal widths after subtracting one spacing before each column and one at the end;
          // Width 616 with 2 logical columns gives 4 physical ones and (616 - 25) / 4 = 147.
          widgetWidth =  (Width - ((m_cols*2)*(m_hSpacing) + m_hSpacing))    /  (m_cols*2);
          tmpCols = m_cols * 2;
      }
      else
      {
        widgetWidth =  (Width - ((m_cols)*(m_hSpacing) + m_hSpacing))    /  (m_cols);
        tmpCols =  m_cols;
      }

      int hh = 22; // default height of the widgets
      // Widths are recomputed when auto-align is on, when none are set, or when the set array is
      // too short for the physical column count.
      if (m_autoAlignCols || m_colWidth == null || m_colWidth.Length < tmpCols)
      {
        if(m_showControlLabes)
        {
           m_colWidth = new int[m_cols * 2];
        }
        else
        {
           m_colWidth = new int[m_cols];
        }

        for (int i = 0; i < m_colWidth.Length; ++i)
          m_colWidth[i] = widgetWidth;
      }

      foreach (KeyValuePair<string, DynControlItem> entry in m_controls)
      {
        DynControlItem item = entry.Value;
        
        int tmpCol=0;
        if(m_showControlLabes)
        {
          // With labels shown, logical column c maps to label column 2c and control column 2c + 1.
          tmpCol = item.Col * 2;
        }
        else
        {
          tmpCol = item.Col;
        }
        
        if(m_showControlLabes)
        {
          // Rows use a fixed height of 22 plus the vertical spacing, so row 2 starts at 2 * 22 + 2
          // * 5 = 54.
          item.Label.Top = (item.Row * hh) + (item.Row * m_vSpacing);
           item.Label.Left = GetColStartPos(tmpCol);
           item.Label.Width = m_colWidth[tmpCol];
        }
       
        item.Control.Top = (item.Row * hh) + (item.Row * m_vSpacing);

        if(m_showControlLabes)
        {
           item.Control.Left = GetColStartPos(tmpCol + 1);
           item.Control.Width = m_colWidth[tmpCol+1];
        }
        else
        {
           item.Control.Left = GetColStartPos(tmpCol);
           item.Control.Width = m_colWidth[tmpCol];
        }
       
      }
    }
    
    public Control GetControl(string id)
    {
      DynControlItem item = null;
      if (m_controls.TryGetValue(id, out item)) return item.Control;

      return null;
    }   
    
    public Britetec.VidosLite.ConfigManager.DynLayout.IDynControl GetIDynControl(string id)
    {
      DynControlItem item = null;
      if (m_controls.TryGetValue(id, out item)) return item.IDynControl;      

      return null;
    }
    
    private int GetColStartPos(int col)
    {
      int pos = 0;
      // The start is the sum of all earlier widths plus one spacing each, plus a leading spacing;
      // column 2 with widths of 147 starts at 2 * 152 + 5 = 309.
      for (int i=0; i<col; ++i)
        pos+=m_colWidth[i] + m_hSpacing;
      
      return pos+=m_hSpacing;
    }    
    
    
    public Label GetLabel(string id)
    {
      DynControlItem item = null;
      if (m_controls.TryGetValue(id, out item)) return item.Label;

      return null;
    }

    public void SetValue(string id, string val)
    {
      IDynControl dynControl = GetIDynControl(id);
      if(dynControl == null)return;

      // Does nothing when the id is unknown; otherwise the value goes to AddValue as its middle
      // argument, with null on both sides.
      dynControl.AddValue(null, val, null);
    }
    
    public void SetValueMap(string id, string valueMap)
    {
      IDynControl dynControl = GetIDynControl(id);
      if(dynControl == null)return;
      
      // A value map applies only to combo boxes; for any other control kind the call is silently
      // ignored.
      DynComboBox combo = dynControl as DynComboBox;
      if(combo == null)return;
      
      combo.SetValueMap(valueMap);
    }
    
    public void SetControlsValuesCount(int count)
    {
      // Applies the same RequestCount to every stored item.
      foreach (KeyValuePair<string, DynControlItem> entry in m_controls)
        entry.Value.IDynControl.RequestCount = count;
    }
    
    private void DynControlMatrix_Resize(object sender, EventArgs e)
    {
      AlignWidgets();
    }
    

    private void OnValueChanged(IDynControl idc)
    {
      // With no subscriber, the item's change is dropped.
      if (valueChanged != null)
         valueChanged(idc);
    }
  }
}
