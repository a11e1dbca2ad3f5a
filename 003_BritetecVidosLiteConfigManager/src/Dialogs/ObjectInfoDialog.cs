#region Using directives
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

#endregion

namespace Britetec.VidosLite.ConfigManager.Dialogs;

/// <summary>
/// Dialog that lists name/value pairs.
/// </summary>
public class ObjectInfoDialog : Form
{
  /// <summary>
  /// Serialises ShowDialog calls from different threads; the same thread can still re-enter the
  /// lock.
  /// </summary>
  static object m_showDialogLock = new();
  string tr(string text) => Translator.Translate("ObjectInfoDialog", text);
  #region Windows Form Designer generated code

  private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
  private ListView m_listView;
  private System.ComponentModel.Container components = null;

  #endregion

  #region Constructor and destructor

  /// <summary>
  /// Constructor.
  /// </summary>
  public ObjectInfoDialog(ArrayList array)
  {
    //
    // Required for Windows Form Designer support
    //
    InitializeComponent();
    Text = tr("Info");
    m_buttonOK.Text = tr("OK");

    //
    // Buttons
    //
    m_buttonOK.DialogResult = DialogResult.OK;
    AcceptButton = m_buttonOK;
    // Enter and Escape both close the dialog with DialogResult.OK.
    CancelButton = m_buttonOK;

    //
    // Start position
    //
    IxdalinDialog.SetStartPosition(this);
    Icon = IconManager.GetIcon("info");

    //
    // ColorScheme
    //
    BackColor = ColorScheme.DialogBackgroundColor;

    //
    // list view
    //
    m_listView.View = View.Details;
    m_listView.AllowColumnReorder = true;
    m_listView.Columns.Add(tr("Name"), 190, HorizontalAlignment.Left);
    // A width of -1 asks the list view to size the column to its content.
    m_listView.Columns.Add(tr("Value"), -1, HorizontalAlignment.Left);
    Add(array);
  }
  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
      components.Dispose();

    base.Dispose(disposing);
  }
  #endregion

  #region InitializeComponent and members

  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectInfoDialog));
    m_listView = new ListView();
    m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
    SuspendLayout();
    // 
    // m_listView
    // 
    m_listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    m_listView.FullRowSelect = true;
    m_listView.Location = new System.Drawing.Point(8, 8);
    m_listView.MultiSelect = false;
    m_listView.Name = "m_listView";
    m_listView.Size = new System.Drawing.Size(408, 364);
    m_listView.TabIndex = 0;
    m_listView.UseCompatibleStateImageBehavior = false;
    m_listView.DoubleClick += new System.EventHandler(m_listView_DoubleClick);
    // 
    // m_buttonOK
    // 
    m_buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    m_buttonOK.DialogResult = DialogResult.OK;
    m_buttonOK.FlatStyle = FlatStyle.System;
    m_buttonOK.Location = new System.Drawing.Point(344, 380);
    m_buttonOK.Name = "m_buttonOK";
    m_buttonOK.Size = new System.Drawing.Size(75, 23);
    m_buttonOK.TabIndex = 1;
    m_buttonOK.Text = "OK";
    // 
    // ObjectInfoDialog
    // 
    AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    ClientSize = new System.Drawing.Size(424, 406);
    Controls.Add(m_buttonOK);
    Controls.Add(m_listView);
    MinimizeBox = false;
    Name = "ObjectInfoDialog";
    Text = "Info";
    ResumeLayout(false);

  }
  /// <summary>
  /// Add all items in the given ArrayList to the list view.
  /// </summary>
  /// <param name="array">An array of StringPairObjects.</param>
  public void Add(ArrayList array)
  {
    if (array == null)
      return;

    // Every element must be a StringPairObject or the cast throws. Null elements pass the cast and
    // are skipped below.
    foreach (StringPairObject item in array)
    {
      if (item == null) continue;
      // A row with no value gets no second column, so double-clicking it opens nothing.
      if (item.Value == null)
      {
        // no value
        ListViewItem lvi = new ListViewItem(item.Name);
        m_listView.Items.Add(lvi);
      }
      else if (item.Value.StartsWith("System.Drawing.Color."))
      {
        if (item.Value.EndsWith("PowderBlue"))
          Add(item.Name, "", Color.PowderBlue);
        else
          Add(item.Name, item.Value);
      }
      else
      {
        ListViewItem lvi = new ListViewItem(item.Name);
        lvi.SubItems.Add(item.Value);
        m_listView.Items.Add(lvi);
      }
    }
  }

  /// <summary>
  /// Add name and value to the list view.
  /// </summary>
  /// <param name="name">Name string. The name is added in the first column, and may be 
  /// left or right aligned depending on locale.</param>
  /// <param name="val">Value string. The value is added in the second column, and may be 
  /// left or right aligned depending on locale.</param>
  public void Add(string name, string val)
  {
    ListViewItem lvi = new ListViewItem(name);
    lvi.SubItems.Add(val);
    m_listView.Items.Add(lvi);
  }

  /// <summary>
  /// Add a line (name and value) to the list view with the given background color.
  /// </summary>
  /// <param name="name">The name string in first column.</param>
  /// <param name="val">The value string in second column.</param>
  /// <param name="bgColor">The background color for the line.</param>
  public void Add(string name, string val, Color bgColor)
  {
    ListViewItem lvi = new ListViewItem(name);
    lvi.BackColor = bgColor;
    lvi.SubItems.Add(val);
    m_listView.Items.Add(lvi);
  }
  #endregion

  #region Public static functions

  /// <summary>
  /// Show the dialog.
  /// </summary>
  /// <param name="items">An ArrayList of StringPairObjects.</param>
  public static void ShowDialog(ArrayList items)
  {
    lock (m_showDialogLock)
    {
      ObjectInfoDialog dlg = new ObjectInfoDialog(items);
      dlg.ShowDialog();
      // A form shown modally is not disposed when it closes, so it is disposed here.
      dlg.Dispose();
    }
  }

  #endregion

  #region Event handlers

  private void m_listView_DoubleClick(object sender, System.EventArgs e)
  {
    // Opens the full value in a text viewer. Rows without a second column, or with an empty value,
    // are ignored.
    if (m_listView.SelectedItems.Count != 1) return;
    if (m_listView.SelectedItems[0].SubItems.Count < 2) return;
    if (m_listView.SelectedItems[0].SubItems[1].Text == null || m_listView.SelectedItems[0].SubItems[1].Text.Length == 0) return;
    TextViewer dlg = new TextViewer(m_listView.SelectedItems[0].SubItems[1].Text, 4, false, false);
    dlg.ShowDialog();
    // The viewer is shown modally and must be disposed explicitly.
    dlg.Dispose();
  }

  #endregion
}
