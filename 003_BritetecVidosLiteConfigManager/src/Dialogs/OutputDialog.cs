/*
 * Runs one output window with three read-only text tabs: Output, ONVIF and Find Results. Each
 * tab's box is fed by its own LogTextCollector. Static entry points such as AppendText and
 * AppendTextLine reach the window through the shared m_instance, cut overlong text and hand it to
 * the collector for the chosen destination. The collector's newText event brings the text back,
 * and the *Sync methods move it onto the UI thread before appending and scrolling. While the
 * window is shown, Trace output is also sent into the Output collector. A user close only hides
 * the window, after saving filter history and the selected tab to the configuration.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs {
  using System;
  using System.Diagnostics;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.IO;
  using System.Text;
  using Britetec.VidosLite.ConfigManager.Icons;
  using Britetec.VidosLite.ConfigManager.Utility;
  using Britetec.VidosLite.ConfigManager.LayoutManagement;

  /// <summary>
  /// The OutputDialog class shows the output of the application.
  /// </summary>
  public class OutputDialog : Form {
    /// <summary>
    /// The window that every static method works through. The constructor sets it, so the most
    /// recently constructed dialog is the one in use. CloseOutputDialog resets it to null, after
    /// which the static calls return without effect until a new dialog exists.
    /// </summary>
    private static OutputDialog m_instance=null; //singleton.
    /// <summary>
    /// Feeds the Output tab; it also receives everything written through m_traceListener.
    /// </summary>
    private LogTextCollector m_logTextCollector = null;
    /// <summary>
    /// Feeds the ONVIF tab; its RegexFilter follows the ONVIF filter box, and the ONVIF freeze
    /// button stops and restarts it.
    /// </summary>
    private LogTextCollector m_logTextCollectorOnvif = null;
    /// <summary>
    /// Feeds the Find Results tab, which has no filter or freeze controls.
    /// </summary>
    private LogTextCollector m_logTextCollectorFindResults = null;
    /// <summary>
    /// Writes into m_logTextCollector; ShowOutputDialog adds it to Trace.Listeners, and
    /// this_Closing removes it again by clearing that list.
    /// </summary>
    private OutputTraceListener m_traceListener = null;
    /// <summary>
    /// Set while CloseOutputDialog runs, so that a second call arriving during its Close and
    /// Dispose steps returns at once instead of closing again.
    /// </summary>
    private static bool m_closeDialogRunning = false;
    /// <summary>
    /// True only while ComboBoxFilter_KeyDown inserts a new pattern, so that both
    /// SelectedIndexChanged handlers skip updating the collector filter during that insert.
    /// </summary>
    private bool m_initRegExPattern = false;

    /// <summary>
    /// Passes the text to Translator.Translate under the "OutputDialog" context.
    /// </summary>
    private string tr(string text) {
      return( Translator.Translate( "OutputDialog", text));
    }
     
    private System.Windows.Forms.RichTextBox m_richTextBoxOutput;
    private System.Windows.Forms.ToolStrip m_toolStrip;
    private System.Windows.Forms.ToolStripButton m_toolStripButtonClear;
    private System.Windows.Forms.ToolStripButton m_toolStripButtonCopy;
    private TabControl m_tabControl;
    private TabPage m_tabPageOutput;
    private TabPage m_tabPageONVIF;
    private RichTextBox m_richTextBoxONVIF;
    private ToolStrip m_toolStripOutput;
    private ToolStripLabel m_toolStripLabelOutputFilter;
    private ToolStripComboBox m_toolStripComboBoxOutputFilter;
    private ToolStripButton m_toolStripButtonOututClearFilter;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton m_toolStripButtonOutputFreese;
    private ToolStrip toolStrip1;
    private ToolStripButton m_toolStripButtonOnvifFreeze;
    private ToolStripButton m_toolStripButtonTopMost;

    private ContextMenuStrip m_contextMenuStripOutput;
    private ToolStripMenuItem m_toolStripMenuItemCopy;
    private ToolStripMenuItem m_toolStripMenuItemClear;
    private ToolStripMenuItem m_toolStripMenuItemOpenFile;
    private TabPage m_tabPageFindResults;
    private RichTextBox m_richTextBoxFindResults;
    private ToolStripLabel m_toolStripLabelOnvifFilter;
    private ToolStripComboBox m_toolStripComboBoxOnvifFilter;
    private ToolStripButton m_toolStripButtonOnvifClearFilter;
    private ToolStripSeparator m_toolStripSeparatorOnvif;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Line under the last right-click in the Output or Find Results box, kept only when it
    /// contains ":\"; the Open file menu item reads it.
    /// </summary>
    private string m_openFile = "";

    /// <summary>
    /// Определяет параметр перенаправления вывода.
    /// </summary>
    public enum DestinationEn {
      /// <summary>
      /// Output.
      /// </summary>
      Output=0, 
      /// <summary>
      /// ONVIF.
      /// </summary>
      Onvif = 1,
      /// <summary>
      /// Find Results.
      /// </summary>
      FindResults
    };

    /// <summary>
    /// The Constructor of the OutputDialog class.
    /// </summary>
    public OutputDialog () {      
      // InitializeComponent must run first; the BackColor set below overrides the designer's
      // SystemColors.Window because it is assigned afterwards.
      InitializeComponent();
      this.Icon = IconManager.GetIcon("log");
      this.BackColor = ColorScheme.DialogBackgroundColor;
      // Registering the singleton here lets ShowOutputDialog create a dialog without keeping the
      // local variable.
      m_instance=this;
      m_logTextCollector = new LogTextCollector();
      m_logTextCollector.newText += new LogTextCollector.NewTextEvent(LogTextCollector_newText);
      m_logTextCollectorOnvif = new LogTextCollector();
      m_logTextCollectorOnvif.newText += new LogTextCollector.NewTextEvent(LogTextCollectorOnvif_newText);
      m_logTextCollectorFindResults = new LogTextCollector();
      m_logTextCollectorFindResults.newText += new LogTextCollector.NewTextEvent(LogTextCollectorFindResults_newText);
      // Only the Output collector is wrapped, so Trace messages appear in the Output tab and never
      // in ONVIF or Find Results.
      m_traceListener = new OutputTraceListener(new OutputWriter(m_logTextCollector));
      // this_Load restores placement, filter history and the selected tab; this_Closing turns a
      // user close into a hide.
      this.Load+=new EventHandler(this_Load);
      this.Closing += new CancelEventHandler(this_Closing);
      // init contexMenu Output.
      this.m_contextMenuStripOutput = new ContextMenuStrip();
      // The menu is built in code with fixed English labels and is shared by all three text boxes.
      // Copy and Clear act on whichever tab is selected, not on the box that was clicked.
      this.m_toolStripMenuItemCopy = new ToolStripMenuItem();
      this.m_toolStripMenuItemCopy.Text = "Copy";
      this.m_toolStripMenuItemCopy.Click += m_toolStripMenuItemCopy_Click;
      this.m_contextMenuStripOutput.Items.Add( this.m_toolStripMenuItemCopy);
      this.m_toolStripMenuItemClear = new ToolStripMenuItem();
      this.m_toolStripMenuItemClear.Text = "Clear";
      this.m_toolStripMenuItemClear.Click += this.m_toolStripMenuItemClear_Click;
      this.m_contextMenuStripOutput.Items.Add( this.m_toolStripMenuItemClear);
      this.m_toolStripMenuItemOpenFile = new ToolStripMenuItem();
      this.m_toolStripMenuItemOpenFile.Text = "Open file";
      this.m_toolStripMenuItemOpenFile.Click += this.m_toolStripMenuItemOpenFile_Click;
      this.m_contextMenuStripOutput.Items.Add( this.m_toolStripMenuItemOpenFile);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      // components holds only designer-created components; the child controls are released by
      // base.Dispose through the form's Controls collection.
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutputDialog));
      this.m_richTextBoxOutput = new System.Windows.Forms.RichTextBox();
      this.m_toolStrip = new System.Windows.Forms.ToolStrip();
      this.m_toolStripButtonCopy = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonTopMost = new System.Windows.Forms.ToolStripButton();
      this.m_tabControl = new System.Windows.Forms.TabControl();
      this.m_tabPageOutput = new System.Windows.Forms.TabPage();
      this.m_toolStripOutput = new System.Windows.Forms.ToolStrip();
      this.m_toolStripLabelOutputFilter = new System.Windows.Forms.ToolStripLabel();
      this.m_toolStripComboBoxOutputFilter = new System.Windows.Forms.ToolStripComboBox();
      this.m_toolStripButtonOututClearFilter = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.m_toolStripButtonOutputFreese = new System.Windows.Forms.ToolStripButton();
      this.m_tabPageONVIF = new System.Windows.Forms.TabPage();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.m_toolStripButtonOnvifFreeze = new System.Windows.Forms.ToolStripButton();
      this.m_richTextBoxONVIF = new System.Windows.Forms.RichTextBox();
      this.m_tabPageFindResults = new System.Windows.Forms.TabPage();
      this.m_richTextBoxFindResults = new System.Windows.Forms.RichTextBox();
      this.m_toolStripLabelOnvifFilter = new System.Windows.Forms.ToolStripLabel();
      this.m_toolStripComboBoxOnvifFilter = new System.Windows.Forms.ToolStripComboBox();
      this.m_toolStripButtonOnvifClearFilter = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripSeparatorOnvif = new System.Windows.Forms.ToolStripSeparator();
      this.m_toolStrip.SuspendLayout();
      this.m_tabControl.SuspendLayout();
      this.m_tabPageOutput.SuspendLayout();
      this.m_toolStripOutput.SuspendLayout();
      this.m_tabPageONVIF.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.m_tabPageFindResults.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_richTextBoxOutput
      // 
      this.m_richTextBoxOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_richTextBoxOutput.BackColor = System.Drawing.Color.White;
      this.m_richTextBoxOutput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_richTextBoxOutput.Location = new System.Drawing.Point(0, 31);
      this.m_richTextBoxOutput.Name = "m_richTextBoxOutput";
      this.m_richTextBoxOutput.ReadOnly = true;
      this.m_richTextBoxOutput.Size = new System.Drawing.Size(965, 332);
      this.m_richTextBoxOutput.TabIndex = 0;
      this.m_richTextBoxOutput.Text = "";
      this.m_richTextBoxOutput.WordWrap = false;
      this.m_richTextBoxOutput.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_richTextBoxOutput_MouseDown);
      // 
      // m_toolStrip
      // 
      this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonCopy,
            this.m_toolStripButtonClear,
            this.m_toolStripButtonTopMost});
      this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
      this.m_toolStrip.Name = "m_toolStrip";
      this.m_toolStrip.Size = new System.Drawing.Size(976, 25);
      this.m_toolStrip.TabIndex = 3;
      this.m_toolStrip.Text = "toolStrip1";
      // 
      // m_toolStripButtonCopy
      // 
      this.m_toolStripButtonCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonCopy.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonCopy.Image")));
      this.m_toolStripButtonCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonCopy.Name = "m_toolStripButtonCopy";
      this.m_toolStripButtonCopy.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonCopy.ToolTipText = "Copy content of selected tab";
      this.m_toolStripButtonCopy.Click += new System.EventHandler(this.m_toolStripButtonCopy_Click);
      // 
      // m_toolStripButtonClear
      // 
      this.m_toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonClear.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonClear.Image")));
      this.m_toolStripButtonClear.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonClear.Name = "m_toolStripButtonClear";
      this.m_toolStripButtonClear.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonClear.ToolTipText = "Clear content of selected tab";
      this.m_toolStripButtonClear.Click += new System.EventHandler(this.m_toolStripButtonClear_Click);
      // 
      // m_toolStripButtonTopMost
      // 
      this.m_toolStripButtonTopMost.CheckOnClick = true;
      this.m_toolStripButtonTopMost.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonTopMost.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonTopMost.Image")));
      this.m_toolStripButtonTopMost.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonTopMost.Name = "m_toolStripButtonTopMost";
      this.m_toolStripButtonTopMost.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonTopMost.Text = "Top most";
      this.m_toolStripButtonTopMost.Click += new System.EventHandler(this.m_toolStripButtonTopMost_Click);
      // 
      // m_tabControl
      // 
      this.m_tabControl.Controls.Add(this.m_tabPageOutput);
      this.m_tabControl.Controls.Add(this.m_tabPageONVIF);
      this.m_tabControl.Controls.Add(this.m_tabPageFindResults);
      this.m_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_tabControl.Location = new System.Drawing.Point(0, 25);
      this.m_tabControl.Name = "m_tabControl";
      this.m_tabControl.SelectedIndex = 0;
      this.m_tabControl.Size = new System.Drawing.Size(976, 392);
      this.m_tabControl.TabIndex = 4;
      // 
      // m_tabPageOutput
      // 
      this.m_tabPageOutput.Controls.Add(this.m_toolStripOutput);
      this.m_tabPageOutput.Controls.Add(this.m_richTextBoxOutput);
      this.m_tabPageOutput.Location = new System.Drawing.Point(4, 22);
      this.m_tabPageOutput.Name = "m_tabPageOutput";
      this.m_tabPageOutput.Padding = new System.Windows.Forms.Padding(3);
      this.m_tabPageOutput.Size = new System.Drawing.Size(968, 366);
      this.m_tabPageOutput.TabIndex = 0;
      this.m_tabPageOutput.Text = "Output";
      this.m_tabPageOutput.UseVisualStyleBackColor = true;
      // 
      // m_toolStripOutput
      // 
      this.m_toolStripOutput.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripLabelOutputFilter,
            this.m_toolStripComboBoxOutputFilter,
            this.m_toolStripButtonOututClearFilter,
            this.toolStripSeparator1,
            this.m_toolStripButtonOutputFreese});
      this.m_toolStripOutput.Location = new System.Drawing.Point(3, 3);
      this.m_toolStripOutput.Name = "m_toolStripOutput";
      this.m_toolStripOutput.Size = new System.Drawing.Size(962, 25);
      this.m_toolStripOutput.TabIndex = 1;
      this.m_toolStripOutput.Text = "toolStrip1";
      // 
      // m_toolStripLabelOutputFilter
      // 
      this.m_toolStripLabelOutputFilter.Name = "m_toolStripLabelOutputFilter";
      this.m_toolStripLabelOutputFilter.Size = new System.Drawing.Size(33, 22);
      this.m_toolStripLabelOutputFilter.Text = "Filter";
      // 
      // m_toolStripComboBoxOutputFilter
      // 
      this.m_toolStripComboBoxOutputFilter.Name = "m_toolStripComboBoxOutputFilter";
      this.m_toolStripComboBoxOutputFilter.Size = new System.Drawing.Size(250, 25);
      this.m_toolStripComboBoxOutputFilter.SelectedIndexChanged += new System.EventHandler(this.m_toolStripComboBoxOutputFilter_SelectedIndexChanged);
      this.m_toolStripComboBoxOutputFilter.TextUpdate += new System.EventHandler(this.m_toolStripComboBoxOutputFilter_TextUpdate);
      this.m_toolStripComboBoxOutputFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_toolStripComboBoxOutputFilter_KeyDown);
      // 
      // m_toolStripButtonOututClearFilter
      // 
      this.m_toolStripButtonOututClearFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonOututClearFilter.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonOututClearFilter.Image")));
      this.m_toolStripButtonOututClearFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonOututClearFilter.Name = "m_toolStripButtonOututClearFilter";
      this.m_toolStripButtonOututClearFilter.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonOututClearFilter.Text = "Clear filter";
      this.m_toolStripButtonOututClearFilter.Click += new System.EventHandler(this.m_toolStripButtonOututClearFilter_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // m_toolStripButtonOutputFreese
      // 
      this.m_toolStripButtonOutputFreese.CheckOnClick = true;
      this.m_toolStripButtonOutputFreese.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonOutputFreese.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonOutputFreese.Image")));
      this.m_toolStripButtonOutputFreese.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonOutputFreese.Name = "m_toolStripButtonOutputFreese";
      this.m_toolStripButtonOutputFreese.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonOutputFreese.Text = "Freeze";
      this.m_toolStripButtonOutputFreese.Click += new System.EventHandler(this.m_toolStripButtonOutputFreese_Click);
      // 
      // m_tabPageONVIF
      // 
      this.m_tabPageONVIF.Controls.Add(this.toolStrip1);
      this.m_tabPageONVIF.Controls.Add(this.m_richTextBoxONVIF);
      this.m_tabPageONVIF.Location = new System.Drawing.Point(4, 22);
      this.m_tabPageONVIF.Name = "m_tabPageONVIF";
      this.m_tabPageONVIF.Padding = new System.Windows.Forms.Padding(3);
      this.m_tabPageONVIF.Size = new System.Drawing.Size(968, 366);
      this.m_tabPageONVIF.TabIndex = 1;
      this.m_tabPageONVIF.Text = "ONVIF";
      this.m_tabPageONVIF.UseVisualStyleBackColor = true;
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripLabelOnvifFilter,
            this.m_toolStripComboBoxOnvifFilter,
            this.m_toolStripButtonOnvifClearFilter,
            this.m_toolStripSeparatorOnvif,
            this.m_toolStripButtonOnvifFreeze});
      this.toolStrip1.Location = new System.Drawing.Point(3, 3);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(962, 25);
      this.toolStrip1.TabIndex = 1;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // m_toolStripButtonOnvifFreeze
      // 
      this.m_toolStripButtonOnvifFreeze.CheckOnClick = true;
      this.m_toolStripButtonOnvifFreeze.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonOnvifFreeze.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonOnvifFreeze.Image")));
      this.m_toolStripButtonOnvifFreeze.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonOnvifFreeze.Name = "m_toolStripButtonOnvifFreeze";
      this.m_toolStripButtonOnvifFreeze.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonOnvifFreeze.Text = "Freeze";
      this.m_toolStripButtonOnvifFreeze.Click += new System.EventHandler(this.m_toolStripButtonOnvifFreeze_Click);
      // 
      // m_richTextBoxONVIF
      // 
      this.m_richTextBoxONVIF.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_richTextBoxONVIF.BackColor = System.Drawing.Color.White;
      this.m_richTextBoxONVIF.Location = new System.Drawing.Point(0, 31);
      this.m_richTextBoxONVIF.Name = "m_richTextBoxONVIF";
      this.m_richTextBoxONVIF.ReadOnly = true;
      this.m_richTextBoxONVIF.Size = new System.Drawing.Size(965, 332);
      this.m_richTextBoxONVIF.TabIndex = 0;
      this.m_richTextBoxONVIF.Text = "";
      this.m_richTextBoxONVIF.WordWrap = false;
      this.m_richTextBoxONVIF.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_richTextBoxONVIF_MouseDown);
      // 
      // m_tabPageFindResults
      // 
      this.m_tabPageFindResults.Controls.Add(this.m_richTextBoxFindResults);
      this.m_tabPageFindResults.Location = new System.Drawing.Point(4, 22);
      this.m_tabPageFindResults.Name = "m_tabPageFindResults";
      this.m_tabPageFindResults.Size = new System.Drawing.Size(968, 366);
      this.m_tabPageFindResults.TabIndex = 2;
      this.m_tabPageFindResults.Text = "Find Results";
      this.m_tabPageFindResults.UseVisualStyleBackColor = true;
      // 
      // m_richTextBoxFindResults
      // 
      this.m_richTextBoxFindResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_richTextBoxFindResults.Location = new System.Drawing.Point(0, 3);
      this.m_richTextBoxFindResults.Name = "m_richTextBoxFindResults";
      this.m_richTextBoxFindResults.Size = new System.Drawing.Size(965, 360);
      this.m_richTextBoxFindResults.TabIndex = 0;
      this.m_richTextBoxFindResults.Text = "";
      this.m_richTextBoxFindResults.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_richTextBoxFindResults_MouseDown);
      // 
      // m_toolStripLabelOnvifFilter
      // 
      this.m_toolStripLabelOnvifFilter.Name = "m_toolStripLabelOnvifFilter";
      this.m_toolStripLabelOnvifFilter.Size = new System.Drawing.Size(33, 22);
      this.m_toolStripLabelOnvifFilter.Text = "Filter";
      // 
      // m_toolStripComboBoxOnvifFilter
      // 
      this.m_toolStripComboBoxOnvifFilter.Name = "m_toolStripComboBoxOnvifFilter";
      this.m_toolStripComboBoxOnvifFilter.Size = new System.Drawing.Size(250, 25);
      this.m_toolStripComboBoxOnvifFilter.SelectedIndexChanged += new System.EventHandler(this.m_toolStripComboBoxOnvifFilter_SelectedIndexChanged);
      this.m_toolStripComboBoxOnvifFilter.TextUpdate += new System.EventHandler(this.m_toolStripComboBoxOnvifFilter_TextUpdate);
      this.m_toolStripComboBoxOnvifFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_toolStripComboBoxOnvifFilter_KeyDown);
      // 
      // m_toolStripButtonOnvifClearFilter
      // 
      this.m_toolStripButtonOnvifClearFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonOnvifClearFilter.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonOnvifClearFilter.Image")));
      this.m_toolStripButtonOnvifClearFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonOnvifClearFilter.Name = "m_toolStripButtonOnvifClearFilter";
      this.m_toolStripButtonOnvifClearFilter.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonOnvifClearFilter.ToolTipText = "Clear filter";
      this.m_toolStripButtonOnvifClearFilter.Click += new System.EventHandler(this.m_toolStripButtonOnvifClearFilter_Click);
      // 
      // m_toolStripSeparatorOnvif
      // 
      this.m_toolStripSeparatorOnvif.Name = "m_toolStripSeparatorOnvif";
      this.m_toolStripSeparatorOnvif.Size = new System.Drawing.Size(6, 25);
      // 
      // OutputDialog
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.SystemColors.Window;
      this.ClientSize = new System.Drawing.Size(976, 417);
      this.Controls.Add(this.m_tabControl);
      this.Controls.Add(this.m_toolStrip);
      this.Name = "OutputDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Output";
      this.m_toolStrip.ResumeLayout(false);
      this.m_toolStrip.PerformLayout();
      this.m_tabControl.ResumeLayout(false);
      this.m_tabPageOutput.ResumeLayout(false);
      this.m_tabPageOutput.PerformLayout();
      this.m_toolStripOutput.ResumeLayout(false);
      this.m_toolStripOutput.PerformLayout();
      this.m_tabPageONVIF.ResumeLayout(false);
      this.m_tabPageONVIF.PerformLayout();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.m_tabPageFindResults.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Shows the Output Dialog. If it has been closed the Dialog will be recreated.
    /// </summary>
    public static void ShowOutputDialog() {
      // The constructor stores itself in m_instance, so the local is not needed after this line.
      // This path runs once CloseOutputDialog has disposed the previous dialog.
      if(m_instance==null) {// should not happen
        OutputDialog dlg = new OutputDialog();
      }
      m_instance.Show();
      m_instance.BringToFront();
      // start from the head of the message queue.
      m_instance.StartCollector();
      // the program's trace lines go to the Output tab until the dialog is closed (this_Closing).
      if(!Trace.Listeners.Contains(m_instance.m_traceListener))
        Trace.Listeners.Add(m_instance.m_traceListener);
    }

    /// <summary>
    /// Hides the Output Dialog.
    /// </summary>
    public static void HideOutputDialog() {
      // stop all collectors.
      m_instance.StopCollector();
      // Hide keeps the window and its text, so a later ShowOutputDialog restarts the collectors on
      // the same instance.
      m_instance.Hide();
    }

    /// <summary>
    /// Closes the Output Dialog.
    /// </summary>
    public static void CloseOutputDialog() {
      // prevent microsoft from running multiple instances.
      if(m_closeDialogRunning) {
        return;
      }
      m_closeDialogRunning=true;
      if(m_instance==null) {
        return;
      }
      // write settings on app closing...
      m_instance.WriteSettings();
      // cannot close main form via suspend or standby.
      m_instance.Close();
      // call Dispose().
      m_instance.Dispose();
      // The Close above only hides the window, since this_Closing cancels it after saving filter
      // history and the selected tab. Dispose is what destroys the window. Clearing the reference
      // makes later static calls return without effect until ShowOutputDialog builds a new dialog.
      m_instance=null;
      // prevent microsoft from running multiple instances.
      m_closeDialogRunning=false;
    }

    /// <summary>
    /// Writes the class specific properties (dialog rectangle and top most state) to the configuration.
    /// </summary>
    public void WriteSettings() {
      // Saves the placement under the dialog's configuration path. TopMost is stored as
      // bool.ToString() text, "True" or "False", which this_Load reads back.
      Config.SetDialogRect( "/config/ConfigManager/OutputDialog", this);
      Config.SetValue( Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/TopMost", this.TopMost.ToString());
    }

    /// <summary>
    /// Select the Output tab.
    /// </summary>
    public void SelectTabPriv(DestinationEn destination) {
      // Indices follow the order in which InitializeComponent adds the pages: Output 0, ONVIF 1,
      // Find Results 2. Any other value leaves the selection unchanged.
      switch(destination) {
      case DestinationEn.Output:
        m_tabControl.SelectedIndex = 0;
        break;
      case DestinationEn.Onvif:
        m_tabControl.SelectedIndex = 1;
        break;
      case DestinationEn.FindResults:
        m_tabControl.SelectedIndex = 2;
        break;
      }
    }

    /// <summary>
    /// Clears the output text.
    /// </summary>
    public void Clear() {
      // Only the three boxes are emptied; unlike ClearOutputText, the collectors are left as they
      // are.
      m_richTextBoxOutput.Clear();
      m_richTextBoxONVIF.Clear();
      m_richTextBoxFindResults.Clear();
    }

    /// <summary>
    /// Clear the output text by the destination.
    /// </summary>
    public void Clear(DestinationEn destination) {
      switch(destination) {
      case DestinationEn.Output:
        m_richTextBoxOutput.Clear();
        break;
      case DestinationEn.Onvif:
        m_richTextBoxONVIF.Clear();
        break;
      case DestinationEn.FindResults:
        m_richTextBoxFindResults.Clear();
        break;
      }
    }

    /// <summary>
    /// Starts the scheduling threads.
    /// </summary>
    public void StartCollector() {
      // Called by ShowOutputDialog each time the window is shown; the freeze buttons call Start
      // and Stop on a single collector instead.
      m_logTextCollector.Start();
      m_logTextCollectorOnvif.Start();
      m_logTextCollectorFindResults.Start();
    }

    /// <summary>
    /// Stops the scheduling threads.
    /// </summary>
    public void StopCollector() {
      // Called by HideOutputDialog and by this_Closing, so all three collectors are stopped
      // whenever the window is hidden.
      m_logTextCollector.Stop();
      m_logTextCollectorOnvif.Stop();
      m_logTextCollectorFindResults.Stop();
    }

    /// <summary>
    /// Empties the message queues of all Scheduling object.
    /// </summary>
    public void FlushCollector() {
      // Reached from the static FlushText, which does nothing when no dialog exists.
      m_logTextCollector.Flush();
      m_logTextCollectorOnvif.Flush();
      m_logTextCollectorFindResults.Flush();
    }

    /// <summary>
    /// Copies the text of the selected tab to the clipboard.
    /// </summary>
    private void CopyOutputText() {
      // Switches on the page's Name string, so renaming a tab page in the designer would make the
      // copy do nothing for that page. A non-empty selection wins over the whole text. When both
      // are empty nothing is copied, which also keeps empty strings away from Clipboard.SetText,
      // which rejects them.
      switch (this.m_tabControl.SelectedTab.Name) {
        case "m_tabPageOutput": {
            if (!string.IsNullOrEmpty(this.m_richTextBoxOutput.SelectedText)) {
              Clipboard.SetText(this.m_richTextBoxOutput.SelectedText);
            } else {
              if (!string.IsNullOrEmpty(this.m_richTextBoxOutput.Text)) Clipboard.SetText(this.m_richTextBoxOutput.Text);
            }
            break;
          }
        case "m_tabPageONVIF": {
            if (!string.IsNullOrEmpty(this.m_richTextBoxONVIF.SelectedText)) {
              Clipboard.SetText(this.m_richTextBoxONVIF.SelectedText);
            } else {
              if (!string.IsNullOrEmpty(this.m_richTextBoxONVIF.Text)) Clipboard.SetText(this.m_richTextBoxONVIF.Text);
            }
            break;
          }
        case "m_tabPageFindResults": {
            if (!string.IsNullOrEmpty(this.m_richTextBoxFindResults.SelectedText)) {
              Clipboard.SetText(this.m_richTextBoxFindResults.SelectedText);
            } else {
              if (!string.IsNullOrEmpty(this.m_richTextBoxFindResults.Text)) Clipboard.SetText(this.m_richTextBoxFindResults.Text);
            }
            break;
          }
      }//switch
    }

    /// <summary>
    /// Clears the text of the selected tab.
    /// </summary>
    private void ClearOutputText() {
      // Empties both the selected tab's collector and its box, whereas Clear(DestinationEn)
      // empties only the box. The page is chosen by Name, as in CopyOutputText.
      switch (this.m_tabControl.SelectedTab.Name) {
        case "m_tabPageOutput": {
            this.m_logTextCollector.Clear();
            this.m_richTextBoxOutput.Clear();
            break;
          }
        case "m_tabPageONVIF": {
            this.m_logTextCollectorOnvif.Clear();
            this.m_richTextBoxONVIF.Clear();
            break;
          }
        case "m_tabPageFindResults": {
            this.m_logTextCollectorFindResults.Clear();
            this.m_richTextBoxFindResults.Clear();
            break;
          }
      }//switch
    }

    /// <summary>
    /// Appends text to the collector through scheduling thread. Output are performed within same thread.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextToCollector(string text,DestinationEn destination=DestinationEn.Output) {
      // A destination outside the three named values, such as (DestinationEn)5, matches no case,
      // and the text is dropped.
      switch(destination) {
      case DestinationEn.Output:
        m_logTextCollector.AppendText(text);
        break;
      case DestinationEn.Onvif:
        m_logTextCollectorOnvif.AppendText(text);
        break;
      case DestinationEn.FindResults:
        m_logTextCollectorFindResults.AppendText(text);
        break;
      }
    }

    /// <summary>
    /// Delegate for appending text to the RichTextBox. (Used with Invoke()).
    /// </summary>
    /// <param name="text">Text to append.</param>
    private delegate void AppendTextDelegate(string text);

    /// <summary>
    /// Synchronous appending of text to the RichTextBox. Tunnels the UI thread submittal,
    /// if called from other thread context.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextSync(string text) {
      // BeginInvoke posts the append to the UI thread's message queue and returns without waiting,
      // so a collector callback on another thread is not held up by the UI. Posted appends run in
      // the order they were posted.
      if(this.InvokeRequired) {
        AppendTextDelegate appendTextDelegate=new AppendTextDelegate(this.AppendTextInvoked);
        this.BeginInvoke(appendTextDelegate, new object[] { text });
      }
      else {
        AppendTextInvoked(text);
      }
    }

    /// <summary>
    /// Appends text to the RichTextBox. Called from GUI thread only.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextInvoked(string text) {
      // AppendText leaves the caret at the end of the text, so ScrollToCaret keeps the newest text
      // in view.
      this.m_richTextBoxOutput.AppendText(text);
      this.m_richTextBoxOutput.ScrollToCaret();
    }

    /// <summary>
    /// Synchronous appending of text to the RichTextBox. Tunnels the UI thread submittal,
    /// if called from other thread context.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextOnvifSync(string text) {
      if(this.InvokeRequired) {
        AppendTextDelegate appendTextDelegate=new AppendTextDelegate(this.AppendTextOnvifInvoked);
        this.BeginInvoke(appendTextDelegate, new object[] { text });
      }
      else {
        AppendTextOnvifInvoked(text);
      }
    }

    /// <summary>
    /// Appends text to the RichTextBox. Called from GUI thread only.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextOnvifInvoked(string text) {
      this.m_richTextBoxONVIF.AppendText(text);
      this.m_richTextBoxONVIF.ScrollToCaret();
    }

    /// <summary>
    /// Synchronous appending of text to the RichTextBox. Tunnels the UI thread submittal,
    /// if called from other thread context.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextFindResultsSync(string text) {
      if (this.InvokeRequired) {
        AppendTextDelegate appendTextDelegate = new AppendTextDelegate(this.AppendTextFindResultsInvoked);
        this.BeginInvoke(appendTextDelegate, new object[] { text });
      } else {
        AppendTextFindResultsInvoked(text);
      }
    }

    /// <summary>
    /// Appends text to the RichTextBox. Called from GUI thread only.
    /// </summary>
    /// <param name="text">Text to append.</param>
    private void AppendTextFindResultsInvoked(string text) {
      this.m_richTextBoxFindResults.AppendText(text);
      this.m_richTextBoxFindResults.ScrollToCaret();
    }

    /// <summary>
    /// Client request for selecting a tab of the output dialog window.
    /// </summary>
    /// <param name="destination">Destination.</param>
    public static void SelectTab(DestinationEn destination) {
      // Each static entry point returns quietly when no dialog has been constructed or after
      // CloseOutputDialog, so callers need not check first.
      if (m_instance == null) {
        return;
      }
      m_instance.SelectTabPriv(destination);
    }

    /// <summary>
    /// Clears the output text.
    /// </summary>
    public static void ClearText() {
      if (m_instance == null) {
        return;
      }
      m_instance.Clear();
    }

    /// <summary>
    /// Clears the output text by the specified destination.
    /// </summary>
    /// <param name="destination">Destination.</param>
    public static void ClearText(DestinationEn destination) {
      if (m_instance == null) {
        return;
      }
      m_instance.Clear(destination);
    }

    /// <summary>
    /// Client request for appending output text.
    /// </summary>
    /// <param name="text">Text to append.</param>
    public static void AppendText(string text, DestinationEn destination=DestinationEn.Output) {
      if (m_instance == null) {
        return;
      }
      // Text is cut before it reaches the collector, so the limit applies to each call, not to the
      // box's total content.
      m_instance.AppendTextToCollector(FitToMaxTextLen(text),destination);
    }

    /// <summary>
    /// Client request for appending output text.
    /// </summary>
    /// <param name="text">Text to append.</param>
    public static bool AppendTextLine(string text,DestinationEn destination=DestinationEn.Output) {
      // Returns false when the line was dropped because no dialog exists, and true once it has
      // been handed to the collector.
      if (m_instance == null) {
        return false;
      }
      // The newline is added after cutting, so an overlong line still ends with "\n"; a null text
      // becomes just "\n".
      m_instance.AppendTextToCollector(FitToMaxTextLen(text) + "\n",destination);
      return true;
    }

    private static string FitToMaxTextLen(string text) {
      // Example: a 150000-character string becomes its first 100000 characters followed by the
      // marker text. Strings of 100000 characters or fewer, and null, come back unchanged.
      if (text != null && text.Length > 100000) {
        return text.Substring(0, 100000) + " ... __OUTPUT_STRING_LENGTH_LIMIT_REACHED__";
      } else {
        return text;
      }
    }

    /// <summary>
    /// Flushes the collected output text.
    /// </summary>
    public static void FlushText() {
      if (m_instance == null) {
        return;
      }
      m_instance.FlushCollector();
    }

    #region On destination events

    /// <summary>
    /// Called on new arrived text in the LogTextCollector.
    /// </summary>
    /// <param name="text">Text that has arrived.</param>
    void LogTextCollector_newText(string text) {
      // Collector events can arrive on a thread other than the UI thread, which is why they go
      // through the Sync methods instead of touching the box directly.
      AppendTextSync(text);
    }

    /// <summary>
    /// Called on new arrived text in the LogTextCollectorOnvif.
    /// </summary>
    /// <param name="text">Text that has arrived.</param>
    void LogTextCollectorOnvif_newText(string text) {
      AppendTextOnvifSync(text);
    }

    /// <summary>
    /// Called on new arrived text in the LogTextCollectorFindResults.
    /// </summary>
    /// <param name="text">Text that has arrived.</param>
    void LogTextCollectorFindResults_newText(string text) {
      AppendTextFindResultsSync(text);
    }

    #endregion
    #region Others

    /// <summary>
    /// Called on users typing a independent enter or Return key in the Filter.
    /// The Key Board Event needs to be discriminated from the Select Event.
    /// This is the Key Board Event which at first needs to be moved by one level
    /// to the upper part of the combo box items.
    /// </summary>
    /// <param name="comboBox">ComboBox which was selected.</param>
    /// <param name="e">EventArgs.</param>
    void ComboBoxFilter_KeyDown(ToolStripComboBox comboBox, KeyEventArgs e) {
      // Keys.Enter and Keys.Return are the same key code, so both tests match the same key. Only
      // this key commits the typed pattern to the drop-down list; while typing, the filter follows
      // TextUpdate.
      if(e.KeyCode==Keys.Enter || e.KeyCode==Keys.Return) {
        if(comboBox.Text.Length>0) {
          // first check whether the regular expression pattern
          // is redundant.
          string pattern=comboBox.Text;
          string item="";
          bool found=false;
          // The comparison is exact and case-sensitive. A pattern already in the list stays where
          // it is rather than moving to the top.
          for(int i=0; i<comboBox.Items.Count; i++) {
            item=(string)comboBox.Items[i];
            if(pattern==item) {
              // the regular expression pattern is redundant. Don't insert it again.
              found=true;
              break;
            }
          }
          if(!found) {
            // New patterns go to index 0, so the list runs newest first. this_Closing saves that
            // order to slots 1 to 10, and this_Load restores it.
            this.m_initRegExPattern=true;
            comboBox.Items.Insert(0, pattern);
            this.m_initRegExPattern=false;
          }
        }
      }
    }

    #endregion
    #region Dialog form events

    private void this_Load(object sender, EventArgs e) {
      // The Rect is passed to RestoreDialogRect as the default placement.
      Config.RestoreDialogRect("/config/ConfigManager/OutputDialog", this, new Rect(200, 200, 744, 392));
      // A missing TopMost value defaults to "false". The toolbar button is then set so its check
      // state matches the form.
      this.TopMost = GuardedConvert.ToBoolean( Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/TopMost", "false"));
      this.m_toolStripButtonTopMost.Checked = this.TopMost;
      //
      // Get the values for MruList FilterRegExPattern.
      string regExPattern=Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPattern", "");
      // The current pattern, when set, becomes the first list entry, and the MRU slots follow in
      // slot order, skipping any slot equal to it. Example: FilterRegExPattern "err", slot 1
      // "warn" and slot 2 "err" give the list "err", "warn".
      if(regExPattern.Length>0) {
        m_toolStripComboBoxOutputFilter.Items.Add(regExPattern);
      }
      string item="";
      //
      // MRU list.
      for(int i=1; i<=10; i++) {
        item=Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPattern"+i.ToString(), "");
        if(item.Length>0 && regExPattern!=item) {
          m_toolStripComboBoxOutputFilter.Items.Add(item);
        }
      }
      //
      // Automatcally select the first entry.
      if(regExPattern.Length>0) {
        m_toolStripComboBoxOutputFilter.Text=regExPattern;
      }
      // 
      // Get the values for MruList FilterRegExPattern for ONVIF.
      regExPattern=Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPatternOnvif", "");
      // The ONVIF list is rebuilt the same way from its own keys, which end in "Onvif".
      if(regExPattern.Length>0) {
        m_toolStripComboBoxOnvifFilter.Items.Add(regExPattern);
      }
      //
      // MRU list for ONVIF.
      for(int i=1; i<=10; i++) {
        item=Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPatternOnvif"+i.ToString(), "");
        if(item.Length>0 && regExPattern!=item) {
          m_toolStripComboBoxOnvifFilter.Items.Add(item);
        }
      }
      //
      // Automatcally select the first entry for ONVIF.
      if(regExPattern.Length>0) {
        m_toolStripComboBoxOnvifFilter.Text=regExPattern;
      }
      // Get selected tab.
      int index=Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/SelectedTab", 0);
      // A stored index outside 0 to TabPages.Count-1, such as 5, is ignored, and the designer's
      // selection of tab 0 stays.
      if(index>=0 && index<m_tabControl.TabPages.Count) {
        m_tabControl.SelectedIndex=index;
      }
    }

    private void this_Closing(object sender, CancelEventArgs e) {
      // just hide the window, so don't pass the event to the base class.
      Trace.Listeners.Clear();
      Trace.Listeners.Add(new DefaultTraceListener());
      // Prevent the default operation of closing the window, but
      // just hide it, so all the member values are not destroyed
      e.Cancel=true;
      // Because the close is cancelled, the form keeps its text and controls; the collectors are
      // stopped to match the hidden state.
      StopCollector();
      string pattern=null;
      // save the MRU entries to the configuration.
      pattern=m_toolStripComboBoxOutputFilter.Text;
      // The visible text is stored as the current pattern even if it was never committed with
      // Enter.
      Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPattern", pattern);
      string item="";
      int index=1;
      // Items equal to the current pattern are skipped and the rest are numbered from 1, so at
      // most 10 slots are written. Example: text "err" with items "err", "warn", "fatal" writes
      // slot 1 "warn" and slot 2 "fatal".
      for(int i=0; i<m_toolStripComboBoxOutputFilter.Items.Count; i++) {
        if(index>10)
          break;
        item=(string)m_toolStripComboBoxOutputFilter.Items[i];
        if(pattern!=item) {
          Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPattern"+index.ToString(), item);
          index++;
        }
      }
      // ONVIF tab.
      // save the MRU entries to the configuration.
      pattern=m_toolStripComboBoxOnvifFilter.Text;
      // The same scheme saves the ONVIF filter under its own keys.
      Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPatternOnvif", pattern);
      item="";
      index=1;
      for(int i=0; i<m_toolStripComboBoxOnvifFilter.Items.Count; i++) {
        if(index>10)
          break;
        item=(string)m_toolStripComboBoxOnvifFilter.Items[i];
        if(pattern!=item) {
          Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/FilterRegExPatternOnvif"+index.ToString(), item);
          index++;
        }
      }
      // Set selected tab.
      int selected = 0;
      // Maps the page Name back to the index that this_Load reads; an unknown name saves 0.
      switch (m_tabControl.SelectedTab.Name) {
        case "m_tabPageOutput":
          selected = 0;
          break;
        case "m_tabPageONVIF":
          selected = 1;
          break;
        case "m_tabPageFindResults":
          selected = 2;
          break;
      }
      Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OutputDialog/SelectedTab", selected.ToString());
      // Hide is called explicitly because the cancelled close leaves the window visible.
      this.Hide();
    }

    #endregion
    #region ToolBar events
    private void m_toolStripButtonClear_Click(object sender, EventArgs e) {
      this.ClearOutputText();
    }

    /// <summary>
    /// ComboBox on KeyDown event for Output.
    /// </summary>
    /// <param name="sender">Object.</param>
    /// <param name="e">EventArgs.</param>
    private void m_toolStripComboBoxOutputFilter_KeyDown(object sender, KeyEventArgs e) {
      ComboBoxFilter_KeyDown(m_toolStripComboBoxOutputFilter, e);
    }

    #endregion

    private void m_toolStripButtonTopMost_Click(object sender, EventArgs e) {
      // CheckOnClick toggles Checked before Click is raised, so Checked already holds the new
      // state here.
      this.TopMost = this.m_toolStripButtonTopMost.Checked;
    }

    /// <summary>
    /// RegExPattern selected.
    /// </summary>
    /// <param name="sender">Object.</param>
    /// <param name="e">EventArgs.</param>
    private void m_toolStripComboBoxOutputFilter_SelectedIndexChanged(object sender, EventArgs e) {
      if(m_initRegExPattern) {
	 return;
      }
      // Choosing an entry from the drop-down applies it to the Output collector at once.
      m_logTextCollector.RegexFilter = m_toolStripComboBoxOutputFilter.Text;
    }
 
    /// <summary>
    /// Called on changes of output filter.
    /// </summary>
    private void m_toolStripComboBoxOutputFilter_TextUpdate(object sender, EventArgs e) {
      // called on typing text into combobox.
      m_logTextCollector.RegexFilter = m_toolStripComboBoxOutputFilter.Text;
    }

    /// <summary>
    /// Called on clearing the output filter.
    /// </summary>
    private void m_toolStripButtonOututClearFilter_Click(object sender, EventArgs e) {
      // Assigning Text in code doesn't raise TextUpdate, which WinForms raises only for user
      // edits. The handler is therefore called by hand so that the collector's filter is cleared
      // too.
      m_toolStripComboBoxOutputFilter.Text = "";
      m_toolStripComboBoxOutputFilter_TextUpdate(null, null);
    }

    /// <summary>
    /// Called on copy the output to the clipboard.
    /// </summary>
    private void m_toolStripButtonCopy_Click(object sender, EventArgs e) {
      CopyOutputText();
    }

    private void m_toolStripButtonOutputFreese_Click(object sender, EventArgs e) {
      // Checked has already been toggled by CheckOnClick. When pressed, only the Output collector
      // is stopped; when released, it is started again.
      if(m_toolStripButtonOutputFreese.Checked) {
        m_logTextCollector.Stop();
      }
      else {
        m_logTextCollector.Start();
      }
    }

    private void m_toolStripButtonOnvifFreeze_Click(object sender, EventArgs e) {
      if (m_toolStripButtonOnvifFreeze.Checked) {
        m_logTextCollectorOnvif.Stop();
      } else {
        m_logTextCollectorOnvif.Start();
      }
    }

    private void m_richTextBoxOutput_MouseDown(object sender, MouseEventArgs e) {
      // Only a right click opens the context menu; other buttons keep the box's normal selection
      // behaviour.
      if (e.Button != MouseButtons.Right) {
        return;
      }
      RichTextBox rtb = sender as RichTextBox;
      if (rtb == null) {
        return;
      }
      // Reset first, so that a line from an earlier click can't be opened from this menu.
      m_openFile = "";
      if (rtb.Lines.Length > 0) {
        // Maps the click point to the nearest character index and then to its line. The bounds
        // check below guards the Lines lookup.
        int j = rtb.GetLineFromCharIndex(rtb.GetCharIndexFromPosition(new Point(e.X, e.Y)));
        if (rtb.Lines.Length > j) {
          m_openFile = rtb.Lines[j];
          // A line counts as a file only if it contains ":\", as in C:\temp\a.txt; the whole line
          // is kept as the path.
          if (!m_openFile.Contains(":\\")) {
            m_openFile = "";
          }
        }
      }
      // Open file is shown only when such a line was found; Copy and Clear are always offered.
      m_toolStripMenuItemOpenFile.Visible = !string.IsNullOrEmpty(m_openFile);
      m_contextMenuStripOutput.Show(rtb, new Point(e.X, e.Y));
    }

    private void m_richTextBoxONVIF_MouseDown(object sender, MouseEventArgs e) {
      if (e.Button != MouseButtons.Right) {
        return;
      }
      // The ONVIF box never offers Open file; Copy and Clear still act on the selected tab.
      m_toolStripMenuItemOpenFile.Visible = false;
      m_contextMenuStripOutput.Show(this.m_richTextBoxOutput, new Point(e.X, e.Y));
    }

    private void m_richTextBoxFindResults_MouseDown(object sender, MouseEventArgs e) {
      // Find Results reuses the Output handler. Since sender is the Find Results box, its own
      // lines are examined.
      m_richTextBoxOutput_MouseDown(sender, e);
    }


    private void m_toolStripMenuItemOpenFile_Click(object sender, EventArgs e) {
      if (string.IsNullOrEmpty(m_openFile)) {
        return;
      }
      try {
        // Process.Start is given the whole stored line as the file name. Any exception, for
        // example for a missing file, is swallowed, so the click then has no visible effect.
        Process.Start(m_openFile);
      } catch { }
    }

    private void m_toolStripMenuItemClear_Click(object sender, EventArgs e) {
      ClearOutputText();
    }

    private void m_toolStripMenuItemCopy_Click(object sender, EventArgs e) {
      CopyOutputText();
    }

    /// <summary>
    /// ComboBox on KeyDown event for ONVIF.
    /// </summary>
    /// <param name="sender">Object.</param>
    /// <param name="e">EventArgs.</param>
    private void m_toolStripComboBoxOnvifFilter_KeyDown(object sender, KeyEventArgs e) {
      ComboBoxFilter_KeyDown(m_toolStripComboBoxOnvifFilter, e);
    }

    /// <summary>
    /// Called on changes of ONVIF filter.
    /// </summary>
    private void m_toolStripComboBoxOnvifFilter_SelectedIndexChanged(object sender, EventArgs e) {
      if(m_initRegExPattern) {
	 return;
      }
      m_logTextCollectorOnvif.RegexFilter = m_toolStripComboBoxOnvifFilter.Text;
    }

    /// <summary>
    /// Called on changes of ONVIF filter.
    /// </summary>
    private void m_toolStripComboBoxOnvifFilter_TextUpdate(object sender, EventArgs e) {
      // called on typing text into combobox.
      m_logTextCollectorOnvif.RegexFilter = m_toolStripComboBoxOnvifFilter.Text;
    }

    /// <summary>
    /// Called on clearing the ONVIF filter.
    /// </summary>
    private void m_toolStripButtonOnvifClearFilter_Click(object sender, EventArgs e) {
      // Same manual TextUpdate call as for the Output filter's clear button.
      m_toolStripComboBoxOnvifFilter.Text = "";
      m_toolStripComboBoxOnvifFilter_TextUpdate(null, null);
    }

    /// <summary>
    /// A Trace Listener used for redirection of trace output to a text editor window.
    /// </summary>
    internal class OutputTraceListener : TextWriterTraceListener {
      /// <summary>
      /// TextWriterTraceListener sends all Write and WriteLine output to this writer, which here is
      /// an OutputWriter feeding the Output collector.
      /// </summary>
      internal OutputTraceListener(System.IO.TextWriter writer)
        : base(writer) {
      }

      public override void Fail(string message) {
        // Skipping two frames leaves out the innermost calls, Fail among them, so the trace starts
        // nearer the failing code; true asks for file and line information where symbols allow.
        StackTrace t = new StackTrace(2, true);
        // The message and the stack text go through WriteLine, so a failed Trace assertion is
        // written into the Output tab.
        WriteLine(message + "\n" + t.ToString());
      }

      public override void WriteLine(object o) {
        base.WriteLine(o);
      }
    }

    /// <summary>
    /// A TextWriter Class used for redirection of the standard out or standard error streams
    /// which then can be easily redirected to any text box ouput window.
    /// </summary>
    internal class OutputWriter : TextWriter {
      /// <summary>
      /// Collector that receives every string written; this writer keeps no buffer of its own.
      /// </summary>
      LogTextCollector dest;
      internal OutputWriter(LogTextCollector d) {
        this.dest=d;
      }
      /// <summary>
      /// Strings pass through unchanged, including any '\r' they contain; only single characters
      /// are filtered below.
      /// </summary>
      public override void Write(string value) {
        dest.AppendText(value);
      }
      /// <summary>
      /// Characters written one at a time arrive here. Dropping '\r' turns a "\r\n" pair written
      /// this way into "\n".
      /// </summary>
      public override void Write(char value) {
        // avoid <CR> in output.
        if(value!='\r')
          dest.AppendText(value.ToString());
      }
      public override Encoding Encoding {
        // TextWriter requires this property. The text reaches the collector as strings, so no
        // bytes are encoded here.
        get { return Encoding.Default; }
      }
    }
  }
}
