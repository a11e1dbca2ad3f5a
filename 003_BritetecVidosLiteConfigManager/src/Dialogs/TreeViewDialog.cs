/*
 * Provides a general dialog that holds a DBTreeListView built in code and sized to fill the space
 * above the Close button. Callers fill the tree through TreeListView. Double-clicking a row copies
 * one cell's text to the clipboard. The Copy button writes the column headers and every node,
 * depth-first, as text padded to 35 characters per cell. Clipboard errors are ignored in both
 * cases.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;


namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  using Design.IxdalinStyle2018;
  using DBControls;
  using LayoutManagement;
  using Icons;
  using Utility;
  using Resources;

  /// <summary>
  /// Summary description for TreeViewDialog.
  /// </summary>
  public class TreeViewDialog : IxdalinForm
  {
    private DBTreeListView m_treeListView;
    private System.ComponentModel.IContainer components;

    Button m_buttonClose;
    Button m_buttonCopy;

    public DBTreeListView TreeListView
    {
      get { return m_treeListView; }
    }

    public Button ButtonClose
    {
      get { return m_buttonClose; }
    }

    public Button ButtonCopy
    {
      get { return m_buttonCopy; }
    }

    /// <summary>
    /// Passing false leaves the column headers to the caller. The tree is built after
    /// InitializeComponent because its height comes from the Close button's position: 366 - 10 - 10
    /// = 346.
    /// </summary>
    public TreeViewDialog(bool addDefaultHeaderNameValue = true)
    {
      InitializeComponent();
      Icon = IconManager.CmIcon;
      BackColor = ColorScheme.DialogBackgroundColor;

      IxdalinDialog.SetStartPosition(this);

      m_treeListView = new DBTreeListView(true, true);

      m_treeListView.BeginInit();
      m_treeListView.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
      m_treeListView.Top = 10;
      m_treeListView.Left = 10;
      m_treeListView.Height = m_buttonClose.Top - m_treeListView.Top - 10;
      m_treeListView.Width = Width - 35;
      m_treeListView.Name = "m_treeListView";
      m_treeListView.Text = "m_treeListView";
      m_treeListView.TabIndex = 0;
      m_treeListView.MultiSelect = true;
      m_treeListView.DragDropEnabled = false;

      if (addDefaultHeaderNameValue)
      {
        m_treeListView.AddColumnHead("Name", 40, false, true);
        m_treeListView.AddColumnHead("Value", 55, false);
      }

      Controls.Add(m_treeListView);
      m_treeListView.EndInit();

      m_treeListView.DoubleClick += this.OnTreeListView_DoubleClick;

    }

    /// <summary>
    /// One cell copies that cell; more copies the second (the Value column with default headers).
    /// Empty text is skipped, since Clipboard.SetText rejects null or empty strings.
    /// </summary>
    private void OnTreeListView_DoubleClick(object sender, EventArgs e)
    {
      if (m_treeListView.SelectedNode == null)
      {
        return;
      }

      string textValue = "";

      if (m_treeListView.SelectedNode.Cells.Count == 1)
      {
        textValue = m_treeListView.SelectedNode.Cells[0].Text;
      }
      else if (m_treeListView.SelectedNode.Cells.Count > 1)
      {
        textValue = m_treeListView.SelectedNode.Cells[1].Text;
      }

      if (string.IsNullOrEmpty(textValue))
      {
        return;
      }

      try
      {
        Clipboard.SetText(textValue);
      }
      catch
      {
      }

    }

    /// <summary>
    /// Writes a header row, then every top-level node together with its descendants.
    /// </summary>
    private void OnButtonCopy_Click(object sender, EventArgs e)
    {
      if (m_treeListView.Nodes == null)
      {
        return;
      }

      StringBuilder text = new StringBuilder();

      // header
      foreach (DevComponents.AdvTree.ColumnHeader columnHeader in m_treeListView.Columns)
      {
        text.Append(StringTools.PadRight(columnHeader.Text, 35));
      }

      text.AppendLine();

      foreach (DBTreeListViewNode node in m_treeListView.Nodes)
      {
        text.Append(GetNodeText(node, 0));
      }

      if (text.Length > 0)
      {
        try
        {
          Clipboard.SetText(text.ToString());
        }
        catch
        {
        }
      }

    }

    /// <summary>
    /// Recurses depth-first, so children follow their parent. Each row starts with a line break
    /// before its first cell, which also leaves a blank line after the header.
    /// </summary>
    private string GetNodeText(DBTreeListViewNode node, int indent)
    {
      StringBuilder t = new StringBuilder();

      for (int cellIndex = 0; cellIndex < node.Cells.Count; cellIndex++)
      {
        DBTreeListViewNode.CellInfo ci = node.TryGetCellInfo(cellIndex);

        // Stops at the first cell with no info; if that is cell 0, the node gives no row but its
        // children still do.
        if (ci == null)
        {
          break;
        }

        if (cellIndex == 0)
        {
          t.AppendLine();
        }

        t.Append(StringTools.PadRight(ci.Text, 35));        
      }

      foreach (DBTreeListViewNode n in node.Nodes)
      {
        t.Append(GetNodeText(n, indent + 1));
      }

      return t.ToString();
    }

    #region Windows Form Designer generated code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The Close button has DialogResult Cancel and is the form's CancelButton, so Esc or a click
    /// closes the dialog with Cancel.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.m_buttonCopy = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      this.SuspendLayout();
      // 
      // m_buttonClose
      // 
      this.m_buttonClose.AdjustSize = false;
      this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonClose.DefaultChars = -1;
      this.m_buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_buttonClose.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.m_buttonClose.Label = "Close";
      this.m_buttonClose.Location = new System.Drawing.Point(611, 366);
      this.m_buttonClose.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.m_buttonClose.Name = "m_buttonClose";
      this.m_buttonClose.ReadOnly = false;
      this.m_buttonClose.Size = new System.Drawing.Size(88, 27);
      this.m_buttonClose.TabIndex = 0;
      this.m_buttonClose.Text = "Close";
      this.m_buttonClose.UseVisualStyleBackColor = false;
      // 
      // m_buttonCopy
      // 
      this.m_buttonCopy.AdjustSize = false;
      this.m_buttonCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonCopy.DefaultChars = -1;
      this.m_buttonCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_buttonCopy.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.m_buttonCopy.Label = "Copy";
      this.m_buttonCopy.Location = new System.Drawing.Point(506, 366);
      this.m_buttonCopy.Name = "m_buttonCopy";
      this.m_buttonCopy.ReadOnly = false;
      this.m_buttonCopy.Size = new System.Drawing.Size(88, 28);
      this.m_buttonCopy.TabIndex = 1;
      this.m_buttonCopy.Text = "Copy";
      this.m_buttonCopy.UseVisualStyleBackColor = false;
      this.m_buttonCopy.Click += new System.EventHandler(this.OnButtonCopy_Click);
      // 
      // TreeViewDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_buttonClose;
      this.ClientSize = new System.Drawing.Size(713, 406);
      this.Controls.Add(this.m_buttonCopy);
      this.Controls.Add(this.m_buttonClose);
      this.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
      this.Name = "TreeViewDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "TreeViewDialog";
      this.ResumeLayout(false);

    }

    #endregion
  }
}
