/*
 * Edits a fixed table of twenty daylight-saving switch entries, each a local date and time plus an
 * offset in seconds. Callers load the table with SetTime and SetOffset, show the form, and read it
 * back with GetTime and GetOffset, where each array slot matches a row's ID. Selecting a row
 * copies its fields into the manual-setting combo boxes, and changing a combo writes the fields
 * back to the selected row. m_init keeps these two directions from triggering each other. Generate
 * fills rows from the current time zone's rules, Delete removes a row and shifts later ones up,
 * and any edit enables OK.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// Form whose list view holds DSTEntriesCount rows after construction, because removing a row
	/// appends a fresh blank row in its place.
	/// </summary>
	public class DaylightSaveTimeTableDialog : System.Windows.Forms.Form
	{
    #region control designer
    /// <summary>
    /// Number of rows, and the array length that SetTime requires and that GetTime and GetOffset
    /// return.
    /// </summary>
    private const int DSTEntriesCount = 20;

		private System.Windows.Forms.ListView m_listView;
		private System.Windows.Forms.ColumnHeader m_columnHeaderDate;
		private System.Windows.Forms.ColumnHeader m_columnHeaderOffset;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonGenerate;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonDelete;
		private System.Windows.Forms.GroupBox m_groupBoxManualSetting;
		private System.Windows.Forms.Label m_labelDay;
		private System.Windows.Forms.ComboBox m_comboBoxDay;
		private System.Windows.Forms.Label m_labelMonth;
		private System.Windows.Forms.ComboBox m_comboBoxMonth;
		private System.Windows.Forms.Label m_labelYear;
		private System.Windows.Forms.ComboBox m_comboBoxYear;
		private System.Windows.Forms.Label m_labelHour;
		private System.Windows.Forms.ComboBox m_comboBoxHour;
		private System.Windows.Forms.Label m_labelMinute;
		private System.Windows.Forms.ComboBox m_comboBoxMinute;
		private System.Windows.Forms.Label m_labelOffset;
		private System.Windows.Forms.ComboBox m_comboBoxOffset;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
		private System.ComponentModel.Container components = null;

    /// <summary>
    /// Looks up UI text under this dialog's translation context.
    /// </summary>
    private static string tr(string text)
    {
        return Translator.Translate("DaylightSaveTimeTableDialog", text);
    }
    #endregion control designer

    /// <summary>
    /// While true, the selection and combo handlers return at once. It starts true so that filling
    /// the combos in the constructor does not write back into a row, and SetManualSettingsControls
    /// sets it again while it syncs the combos.
    /// </summary>
    private bool m_init = true;
    /// <summary>
    /// Base year for the year combo: index 0 is this year, so a row's year maps to index Year minus
    /// m_curYear. The constructor sets it to the current year.
    /// </summary>
    private int m_curYear = 2000;

		public DaylightSaveTimeTableDialog()
		{
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // translate
      Text = tr("DST Dialog");
      m_columnHeaderDate.Text = tr("Date");
      m_columnHeaderOffset.Text = tr("Offset");
      m_buttonGenerate.Text = tr("Generate");
      m_buttonDelete.Text = tr("Delete");
      m_groupBoxManualSetting.Text = tr("Manual setting");
      m_labelDay.Text = tr("Day");
      m_labelMonth.Text = tr("Month");
      m_labelYear.Text = tr("Year");
      m_labelHour.Text = tr("Hour");
      m_labelMinute.Text = tr("Minute");
      m_labelOffset.Text = tr("Offset");
      m_buttonCancel.Text = tr("Cancel");
      m_buttonOK.Text = tr("OK");
            
      Icon = IconManager.CmIcon;
      BackColor = ColorScheme.DialogBackgroundColor;
      AcceptButton = m_buttonOK;
      CancelButton = m_buttonCancel;
      m_buttonOK.DialogResult = DialogResult.OK;
      m_buttonCancel.DialogResult = DialogResult.Cancel;

      IxdalinDialog.SetStartPosition(this);

      m_curYear = System.DateTime.Now.Year;

      // Each row starts blank with the ID of its slot, so GetTime and GetOffset put it back into
      // the same array index.
      for (int i=0; i<DSTEntriesCount; i++)
      {
        DSTListViewItem item;
        item = new DSTListViewItem("-");
        item.SubItems.Add("+00:00");
        item.ID = i;
        item.Year = m_curYear;
        m_listView.Items.Add(item);
      }

      for (int i=0; i<31; i++)
      {
        string itemstring = String.Format("{0:00}", i+1);
        m_comboBoxDay.Items.Add(itemstring);
      }
      m_comboBoxDay.SelectedIndex = 0;

      for (int i=0; i<12; i++)
      {
        string itemstring = String.Format("{0:00}", i+1);
        m_comboBoxMonth.Items.Add(itemstring);
      }
      m_comboBoxMonth.SelectedIndex = 0;

      // The year combo offers the current year and the next 29; rows outside this range fall back
      // to index 0 when selected.
      for (int i=0; i<30; i++)
      {
        m_comboBoxYear.Items.Add((m_curYear + i).ToString());
      }
      m_comboBoxYear.SelectedIndex = 0;

      for (int i=0; i<24; i++)
      {
        string itemstring = String.Format("{0:00}", i);
        m_comboBoxHour.Items.Add(itemstring);
      }
      m_comboBoxHour.SelectedIndex = 0;

      // Minutes come in quarter hours only; SetManualSettingsControls and SetListViewValues map
      // indices 0 to 3 to the values 0, 15, 30 and 45.
      m_comboBoxMinute.Items.Add("00");
      m_comboBoxMinute.Items.Add("15");
      m_comboBoxMinute.Items.Add("30");
      m_comboBoxMinute.Items.Add("45");
      m_comboBoxMinute.SelectedIndex = 0;

      // Offset index i stands for (i - 4) * 1800 seconds, so index 4 is zero and index 6 is 3600.
      // The two switch statements below rely on this order.
      m_comboBoxOffset.Items.Add("-2.0 hrs");
      m_comboBoxOffset.Items.Add("-1.5 hrs");
      m_comboBoxOffset.Items.Add("-1.0 hrs");
      m_comboBoxOffset.Items.Add("-0.5 hrs");
      m_comboBoxOffset.Items.Add("0 hrs");
      m_comboBoxOffset.Items.Add("+0.5 hrs");
      m_comboBoxOffset.Items.Add("+1.0 hrs");
      m_comboBoxOffset.Items.Add("+1.5 hrs");
      m_comboBoxOffset.Items.Add("+2.0 hrs");
      m_comboBoxOffset.SelectedIndex = 4;

      // From here on, user changes to the combos update the selected row.
      m_init = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DaylightSaveTimeTableDialog));
			this.m_listView = new System.Windows.Forms.ListView();
			this.m_columnHeaderDate = new System.Windows.Forms.ColumnHeader();
			this.m_columnHeaderOffset = new System.Windows.Forms.ColumnHeader();
			this.m_buttonGenerate = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonDelete = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_groupBoxManualSetting = new System.Windows.Forms.GroupBox();
			this.m_comboBoxOffset = new System.Windows.Forms.ComboBox();
			this.m_labelOffset = new System.Windows.Forms.Label();
			this.m_comboBoxMinute = new System.Windows.Forms.ComboBox();
			this.m_labelMinute = new System.Windows.Forms.Label();
			this.m_comboBoxHour = new System.Windows.Forms.ComboBox();
			this.m_labelHour = new System.Windows.Forms.Label();
			this.m_comboBoxYear = new System.Windows.Forms.ComboBox();
			this.m_labelYear = new System.Windows.Forms.Label();
			this.m_comboBoxMonth = new System.Windows.Forms.ComboBox();
			this.m_labelMonth = new System.Windows.Forms.Label();
			this.m_comboBoxDay = new System.Windows.Forms.ComboBox();
			this.m_labelDay = new System.Windows.Forms.Label();
			this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
			this.m_groupBoxManualSetting.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_listView
			// 
			this.m_listView.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.m_columnHeaderDate,
																						 this.m_columnHeaderOffset});
			this.m_listView.FullRowSelect = true;
			this.m_listView.HideSelection = false;
			this.m_listView.Location = new System.Drawing.Point(8, 8);
			this.m_listView.MultiSelect = false;
			this.m_listView.Name = "m_listView";
			this.m_listView.Size = new System.Drawing.Size(536, 176);
			this.m_listView.TabIndex = 0;
			this.m_listView.UseCompatibleStateImageBehavior = false;
			this.m_listView.View = System.Windows.Forms.View.Details;
			this.m_listView.SelectedIndexChanged += new System.EventHandler(this.m_listView_SelectedIndexChanged);
			// 
			// m_columnHeaderDate
			// 
			this.m_columnHeaderDate.Text = "Date";
			this.m_columnHeaderDate.Width = 258;
			// 
			// m_columnHeaderOffset
			// 
			this.m_columnHeaderOffset.Text = "Offset";
			this.m_columnHeaderOffset.Width = 250;
			// 
			// m_buttonGenerate
			// 
			this.m_buttonGenerate.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_buttonGenerate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonGenerate.Location = new System.Drawing.Point(312, 192);
			this.m_buttonGenerate.Name = "m_buttonGenerate";
			this.m_buttonGenerate.Size = new System.Drawing.Size(112, 23);
			this.m_buttonGenerate.TabIndex = 1;
			this.m_buttonGenerate.Text = "Generate";
			this.m_buttonGenerate.Click += new System.EventHandler(this.m_buttonGenerate_Click);
			// 
			// m_buttonDelete
			// 
			this.m_buttonDelete.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonDelete.Location = new System.Drawing.Point(432, 192);
			this.m_buttonDelete.Name = "m_buttonDelete";
			this.m_buttonDelete.Size = new System.Drawing.Size(112, 23);
			this.m_buttonDelete.TabIndex = 2;
			this.m_buttonDelete.Text = "Delete";
			this.m_buttonDelete.Click += new System.EventHandler(this.m_buttonDelete_Click);
			// 
			// m_groupBoxManualSetting
			// 
			this.m_groupBoxManualSetting.Controls.Add(this.m_comboBoxOffset);
			this.m_groupBoxManualSetting.Controls.Add(this.m_labelOffset);
			this.m_groupBoxManualSetting.Controls.Add(this.m_comboBoxMinute);
			this.m_groupBoxManualSetting.Controls.Add(this.m_labelMinute);
			this.m_groupBoxManualSetting.Controls.Add(this.m_comboBoxHour);
			this.m_groupBoxManualSetting.Controls.Add(this.m_labelHour);
			this.m_groupBoxManualSetting.Controls.Add(this.m_comboBoxYear);
			this.m_groupBoxManualSetting.Controls.Add(this.m_labelYear);
			this.m_groupBoxManualSetting.Controls.Add(this.m_comboBoxMonth);
			this.m_groupBoxManualSetting.Controls.Add(this.m_labelMonth);
			this.m_groupBoxManualSetting.Controls.Add(this.m_comboBoxDay);
			this.m_groupBoxManualSetting.Controls.Add(this.m_labelDay);
			this.m_groupBoxManualSetting.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_groupBoxManualSetting.Location = new System.Drawing.Point(8, 224);
			this.m_groupBoxManualSetting.Name = "m_groupBoxManualSetting";
			this.m_groupBoxManualSetting.Size = new System.Drawing.Size(536, 80);
			this.m_groupBoxManualSetting.TabIndex = 3;
			this.m_groupBoxManualSetting.TabStop = false;
			this.m_groupBoxManualSetting.Text = "Manual setting";
			// 
			// m_comboBoxOffset
			// 
			this.m_comboBoxOffset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxOffset.Location = new System.Drawing.Point(424, 48);
			this.m_comboBoxOffset.Name = "m_comboBoxOffset";
			this.m_comboBoxOffset.Size = new System.Drawing.Size(104, 21);
			this.m_comboBoxOffset.TabIndex = 11;
			this.m_comboBoxOffset.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxOffset_SelectedIndexChanged);
			// 
			// m_labelOffset
			// 
			this.m_labelOffset.AutoSize = true;
			this.m_labelOffset.Location = new System.Drawing.Point(424, 24);
			this.m_labelOffset.MaximumSize = new System.Drawing.Size(104, 0);
			this.m_labelOffset.Name = "m_labelOffset";
			this.m_labelOffset.Size = new System.Drawing.Size(35, 13);
			this.m_labelOffset.TabIndex = 10;
			this.m_labelOffset.Text = "Offset";
			// 
			// m_comboBoxMinute
			// 
			this.m_comboBoxMinute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxMinute.Location = new System.Drawing.Point(336, 48);
			this.m_comboBoxMinute.Name = "m_comboBoxMinute";
			this.m_comboBoxMinute.Size = new System.Drawing.Size(72, 21);
			this.m_comboBoxMinute.TabIndex = 9;
			this.m_comboBoxMinute.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxMinute_SelectedIndexChanged);
			// 
			// m_labelMinute
			// 
			this.m_labelMinute.AutoSize = true;
			this.m_labelMinute.Location = new System.Drawing.Point(336, 24);
			this.m_labelMinute.MaximumSize = new System.Drawing.Size(72, 0);
			this.m_labelMinute.Name = "m_labelMinute";
			this.m_labelMinute.Size = new System.Drawing.Size(39, 13);
			this.m_labelMinute.TabIndex = 8;
			this.m_labelMinute.Text = "Minute";
			// 
			// m_comboBoxHour
			// 
			this.m_comboBoxHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxHour.Location = new System.Drawing.Point(256, 48);
			this.m_comboBoxHour.Name = "m_comboBoxHour";
			this.m_comboBoxHour.Size = new System.Drawing.Size(72, 21);
			this.m_comboBoxHour.TabIndex = 7;
			this.m_comboBoxHour.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxHour_SelectedIndexChanged);
			// 
			// m_labelHour
			// 
			this.m_labelHour.AutoSize = true;
			this.m_labelHour.Location = new System.Drawing.Point(256, 24);
			this.m_labelHour.MaximumSize = new System.Drawing.Size(72, 0);
			this.m_labelHour.Name = "m_labelHour";
			this.m_labelHour.Size = new System.Drawing.Size(30, 13);
			this.m_labelHour.TabIndex = 6;
			this.m_labelHour.Text = "Hour";
			// 
			// m_comboBoxYear
			// 
			this.m_comboBoxYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxYear.Location = new System.Drawing.Point(168, 48);
			this.m_comboBoxYear.Name = "m_comboBoxYear";
			this.m_comboBoxYear.Size = new System.Drawing.Size(72, 21);
			this.m_comboBoxYear.TabIndex = 5;
			this.m_comboBoxYear.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxYear_SelectedIndexChanged);
			// 
			// m_labelYear
			// 
			this.m_labelYear.AutoSize = true;
			this.m_labelYear.Location = new System.Drawing.Point(168, 24);
			this.m_labelYear.MaximumSize = new System.Drawing.Size(72, 0);
			this.m_labelYear.Name = "m_labelYear";
			this.m_labelYear.Size = new System.Drawing.Size(29, 13);
			this.m_labelYear.TabIndex = 4;
			this.m_labelYear.Text = "Year";
			// 
			// m_comboBoxMonth
			// 
			this.m_comboBoxMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxMonth.Location = new System.Drawing.Point(88, 48);
			this.m_comboBoxMonth.Name = "m_comboBoxMonth";
			this.m_comboBoxMonth.Size = new System.Drawing.Size(72, 21);
			this.m_comboBoxMonth.TabIndex = 3;
			this.m_comboBoxMonth.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxMonth_SelectedIndexChanged);
			// 
			// m_labelMonth
			// 
			this.m_labelMonth.AutoSize = true;
			this.m_labelMonth.Location = new System.Drawing.Point(88, 24);
			this.m_labelMonth.MaximumSize = new System.Drawing.Size(72, 0);
			this.m_labelMonth.Name = "m_labelMonth";
			this.m_labelMonth.Size = new System.Drawing.Size(37, 13);
			this.m_labelMonth.TabIndex = 2;
			this.m_labelMonth.Text = "Month";
			// 
			// m_comboBoxDay
			// 
			this.m_comboBoxDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxDay.Location = new System.Drawing.Point(8, 48);
			this.m_comboBoxDay.Name = "m_comboBoxDay";
			this.m_comboBoxDay.Size = new System.Drawing.Size(72, 21);
			this.m_comboBoxDay.TabIndex = 1;
			this.m_comboBoxDay.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxDay_SelectedIndexChanged);
			// 
			// m_labelDay
			// 
			this.m_labelDay.AutoSize = true;
			this.m_labelDay.Location = new System.Drawing.Point(8, 24);
			this.m_labelDay.MaximumSize = new System.Drawing.Size(72, 0);
			this.m_labelDay.Name = "m_labelDay";
			this.m_labelDay.Size = new System.Drawing.Size(26, 13);
			this.m_labelDay.TabIndex = 0;
			this.m_labelDay.Text = "Day";
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonCancel.Location = new System.Drawing.Point(456, 314);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(88, 23);
			this.m_buttonCancel.TabIndex = 14;
			this.m_buttonCancel.Text = "Cancel";
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_buttonOK.Enabled = false;
			this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_buttonOK.Location = new System.Drawing.Point(360, 314);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new System.Drawing.Size(88, 23);
			this.m_buttonOK.TabIndex = 13;
			this.m_buttonOK.Text = "OK";
			// 
			// DaylightSaveTimeTableDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(552, 344);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.Controls.Add(this.m_groupBoxManualSetting);
			this.Controls.Add(this.m_buttonDelete);
			this.Controls.Add(this.m_buttonGenerate);
			this.Controls.Add(this.m_listView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DaylightSaveTimeTableDialog";
			this.Text = "Table daylight saving time";
			this.m_groupBoxManualSetting.ResumeLayout(false);
			this.m_groupBoxManualSetting.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

    /// <summary>
    /// Loads stored values into the rows. If either array is not exactly DSTEntriesCount long,
    /// nothing changes. Each row reads the slot matching its ID, and a null slot leaves that row's
    /// fields as they were because the row's setters return on null.
    /// </summary>
    public void SetTime(Int32ValueContainer[] ivcTime, Int32ValueContainer[] ivcOffset)
    {
      if (ivcTime.Length != DSTEntriesCount || ivcOffset.Length != DSTEntriesCount) return;
      IEnumerator enumerator = m_listView.Items.GetEnumerator();
      while (enumerator.MoveNext())
      {
        DSTListViewItem item = (DSTListViewItem)enumerator.Current;
        if (item != null)
        {
          item.SetTime(ivcTime[item.ID]);
          item.SetOffset(ivcOffset[item.ID]);
          // Refreshes the row's two text cells from the new fields.
          item.Update();
        }
      }
    }

    /// <summary>
    /// Copies the selected row into the combos. An out-of-range day, month, year or hour selects
    /// index 0. A minute or offset that is not in the fixed lists leaves that combo's previous
    /// selection in place.
    /// </summary>
    private void SetManualSettingsControls()
    {
      if (m_listView.SelectedItems.Count < 1) return;
      DSTListViewItem item = (DSTListViewItem)m_listView.SelectedItems[0];
      if (item == null) return;
      // Suppresses the combo handlers so that these assignments do not call SetListViewValues and
      // mark the row changed.
      m_init = true;

      int index = 0;
      index = item.Day-1;
      if (index >= 0 && index < m_comboBoxDay.Items.Count)
        m_comboBoxDay.SelectedIndex = index;
      else
        m_comboBoxDay.SelectedIndex = 0;

      index = item.Month-1;
      if (index >= 0 && index < m_comboBoxMonth.Items.Count)
        m_comboBoxMonth.SelectedIndex = index;
      else
        m_comboBoxMonth.SelectedIndex = 0;

      // A row one year after m_curYear selects index 1; a row with an earlier year selects index
      // 0.
      index = item.Year - m_curYear;
      if (index >= 0 && index < m_comboBoxYear.Items.Count)
        m_comboBoxYear.SelectedIndex = index;
      else
        m_comboBoxYear.SelectedIndex = 0;

      index = item.Hour;
      if (index >= 0 && index < m_comboBoxHour.Items.Count)
        m_comboBoxHour.SelectedIndex = index;
      else
        m_comboBoxHour.SelectedIndex = 0;

      int minute = item.Minute;
      switch (minute)
      {
        case 0 : m_comboBoxMinute.SelectedIndex = 0;
          break;
        case 15 : m_comboBoxMinute.SelectedIndex = 1;
          break;
        case 30 : m_comboBoxMinute.SelectedIndex = 2;
          break;
        case 45 : m_comboBoxMinute.SelectedIndex = 3;
          break;
      }
  
      int offset = item.Offset;
      switch(offset)
      {
        case -7200 : m_comboBoxOffset.SelectedIndex = 0;
          break;
        case -5400 : m_comboBoxOffset.SelectedIndex = 1;
          break;
        case -3600 : m_comboBoxOffset.SelectedIndex = 2;
          break;
        case -1800 : m_comboBoxOffset.SelectedIndex = 3;
          break;
        case 0 : m_comboBoxOffset.SelectedIndex = 4;
          break;
        case 1800 : m_comboBoxOffset.SelectedIndex = 5;
          break;
        case 3600 : m_comboBoxOffset.SelectedIndex = 6;
          break;
        case 5400 : m_comboBoxOffset.SelectedIndex = 7;
          break;
        case 7200 : m_comboBoxOffset.SelectedIndex = 8;
          break;
      }

      m_init = false;
    }

    /// <summary>
    /// Writes the combo selections into the selected row, reversing the mappings used by
    /// SetManualSettingsControls. It then marks the row as set, changed and single-valued and
    /// redraws it, so editing a row this way clears any multiple-value marker it had.
    /// </summary>
    private void SetListViewValues()
    {
      if (m_listView.SelectedItems.Count < 1) return;
      DSTListViewItem item = (DSTListViewItem)m_listView.SelectedItems[0];
      if (item == null) return;
      item.Day = m_comboBoxDay.SelectedIndex + 1;
      item.Month = m_comboBoxMonth.SelectedIndex + 1;
      item.Year = m_comboBoxYear.SelectedIndex + m_curYear;
      item.Hour = m_comboBoxHour.SelectedIndex;

      int minute = m_comboBoxMinute.SelectedIndex;
      switch (minute)
      {
        case 0 : item.Minute = 0;
          break;
        case 1 : item.Minute = 15;
          break;
        case 2 : item.Minute = 30;
          break;
        case 3 : item.Minute = 45;
          break;
      }

      int offset = m_comboBoxOffset.SelectedIndex;
      switch (offset)
      {
        case 0 : item.Offset = -7200;
          break;
        case 1 : item.Offset = -5400;
          break;
        case 2 : item.Offset = -3600;
          break;
        case 3 : item.Offset = -1800;
          break;
        case 4 : item.Offset = 0;
          break;
        case 5 : item.Offset = 1800;
          break;
        case 6 : item.Offset = 3600;
          break;
        case 7 : item.Offset = 5400;
          break;
        case 8 : item.Offset = 7200;
          break;
      }

      item.MultipleTime = false;
      item.MultipleOffset = false;
      item.Empty = false;
      item.Changed = true;

      item.Update();
    }

    /// <summary>
    /// Builds one container per slot from each row's GetTime, placed by ID; a slot whose ID has no
    /// row stays null.
    /// </summary>
    public Int32ValueContainer[] GetTime()
    {
      Int32ValueContainer[] ivcReturn = new Int32ValueContainer[DSTEntriesCount];
      IEnumerator enumerator = m_listView.Items.GetEnumerator();
      while (enumerator.MoveNext())
      {
        DSTListViewItem item = (DSTListViewItem)enumerator.Current;
        if (item != null)
        {
          ivcReturn[item.ID] = item.GetTime();
        }
      }
      return ivcReturn;
    }

    /// <summary>
    /// Same slot placement as GetTime, carrying each row's offset in seconds.
    /// </summary>
    public Int32ValueContainer[] GetOffset()
    {
      Int32ValueContainer[] ivcReturn = new Int32ValueContainer[DSTEntriesCount];
      IEnumerator enumerator = m_listView.Items.GetEnumerator();
      while (enumerator.MoveNext())
      {
        DSTListViewItem item = (DSTListViewItem)enumerator.Current;
        if (item != null)
        {
          ivcReturn[item.ID] = item.GetOffset();
        }
      }
      return ivcReturn;
    }

    /// <summary>
    /// Fills rows from the current time zone for this year and the next nine, two rows per year
    /// that has a daylight period: a start row carrying the zone's delta in seconds and an end row
    /// with offset 0. A year whose start equals its end has no daylight period; it is skipped and
    /// uses no rows, so later years move up. Ten years at two rows each fit the twenty rows
    /// exactly, and rows beyond those written keep their previous contents.
    /// </summary>
    public void GenerateTable()
    {
      TimeZone tz = TimeZone.CurrentTimeZone;
      int listinex = 0;
      for (int year=m_curYear; year<m_curYear+10; year++)
      {
        DaylightTime dst = tz.GetDaylightChanges(year);
        if (dst.Start == dst.End) continue;
        int indexstart = 0;
        int indexend = 0;
        // The earlier of the two transitions goes in the lower row, so when the period ends before
        // it starts within the calendar year, the end row comes first.
        if (dst.Start.Ticks <= dst.End.Ticks)
        {
          indexstart = listinex;
          indexend = listinex+1;
        }
        else
        {
          indexend = listinex;
          indexstart = listinex+1;
        }

        DateTime dt = dst.Start;
        // A transition reported at 59 seconds is moved one minute forward, so the displayed minute
        // is the one that follows it; 01:59:59 becomes 02:00:59 and shows as 02:00.
        if (dt.Second == 59)
        {
          GregorianCalendar gregcal = new GregorianCalendar();
          dt = gregcal.AddMinutes(dt, 1);
        }
        DSTListViewItem item = (DSTListViewItem)m_listView.Items[indexstart];
        item.Day = dt.Day;
        item.Month = dt.Month;
        item.Year = dt.Year;
        item.Hour = dt.Hour;
        item.Minute = dt.Minute;
        // Delta is the daylight saving shift; a one-hour shift gives 3600.
        item.Offset = (int)dst.Delta.TotalSeconds;
        item.MultipleTime = false;
        item.MultipleOffset = false;
        item.Empty = false;
        item.Changed = true;

        item.Update();    

        dt = dst.End;
        if (dt.Second == 59)
        {
          GregorianCalendar gregcal = new GregorianCalendar();
          dt = gregcal.AddMinutes(dt, 1);
        }

        dt = dst.End;
        if (dt.Second == 59)
        {
          GregorianCalendar gregcal = new GregorianCalendar();
          dt = gregcal.AddMinutes(dt, 1);
        }
        item = (DSTListViewItem)m_listView.Items[indexend];
        item.Day = dt.Day;
        item.Month = dt.Month;
        item.Year = dt.Year;
        item.Hour = dt.Hour;
        item.Minute = dt.Minute;
        item.Offset = 0;
        item.MultipleTime = false;
        item.MultipleOffset = false;
        item.Empty = false;
        item.Changed = true;

        item.Update();    

        listinex = listinex + 2;
      }
      // Selecting the first row fires the selection handler, which copies that row into the
      // combos.
      m_listView.Items[0].Selected = true;
    }

    /// <summary>
    /// Removes the selected row and keeps the table at DSTEntriesCount rows: each row with a higher
    /// ID moves down by one, and a blank row with the last ID is appended. The new blank row is
    /// marked changed, so GetTime reports it as a changed empty entry.
    /// </summary>
    private void RemoveSelectedListViewItem()
    {
      if (m_listView.SelectedItems.Count < 1) return;
      DSTListViewItem item = (DSTListViewItem)m_listView.SelectedItems[0];
      if (item == null) return;
      int removedIndex = item.ID;

      m_listView.Items.Remove(item);

      IEnumerator enumerator = m_listView.Items.GetEnumerator();
      while (enumerator.MoveNext())
      {
        DSTListViewItem laterItem = (DSTListViewItem)enumerator.Current;
        if (laterItem != null && laterItem.ID > removedIndex)
          laterItem.ID = laterItem.ID-1;
      }

      item = new DSTListViewItem("-");
      item.SubItems.Add("+00:00");
      item.ID = 19;
      item.Year = m_curYear;
      item.Changed = true;
      m_listView.Items.Add(item);      
      // Selects the row that now occupies the removed position: the row that followed it, or the
      // new blank row if the last row was removed.
      m_listView.Items[removedIndex].Selected = true;
    }

    /// <summary>
    /// List view row holding one entry's date fields, its offset and its state flags. ID is the
    /// row's slot in the arrays exchanged with the caller. MultipleTime and MultipleOffset are set
    /// from containers whose MultipleValue is set, and they make Update show the multiple marker
    /// instead of a value.
    /// </summary>
    public class DSTListViewItem : ListViewItem
    {
      private int m_day = 1;
      private int m_month = 1;
      private int m_year = 2000;
      private int m_hour = 1;
      private int m_minute = 0;
      private int m_offset = 0;
      private bool m_changed = false;
      /// <summary>
      /// A new row is empty until SetTime, the combos or GenerateTable gives it a time.
      /// </summary>
      private bool m_empty = true;
      private bool m_multipleTime = false;
      private bool m_multipleOffset = false;
      /// <summary>
      /// Stays -1 until the dialog assigns a slot.
      /// </summary>
      private int m_id = -1;

      public int ID
      {
        get { return m_id; }
        set { m_id = value; }
      }

      public int Day
      {
        get { return m_day; }
        set { m_day = value; }
      }

      public int Month
      {
        get { return m_month; }
        set { m_month = value; }
      }

      public int Year
      {
        get { return m_year; }
        set { m_year = value; }
      }

      public int Hour
      {
        get { return m_hour; }
        set { m_hour = value; }
      }

      public int Minute
      {
        get { return m_minute; }
        set { m_minute = value; }
      }

      public int Offset
      {
        get { return m_offset; }
        set { m_offset = value; }
      }

      public bool Changed
      {
        get { return m_changed; }
        set { m_changed = value; }
      }

      public bool Empty
      {
        get { return m_empty; }
        set { m_empty = value; }
      }

      public bool MultipleTime
      {
        get { return m_multipleTime; }
        set { m_multipleTime = value; }
      }

      public bool MultipleOffset
      {
        get { return m_multipleOffset; }
        set { m_multipleOffset = value; }
      }

      public DSTListViewItem(string text) : base(text)
      {
      }

      /*
       * If ivc is an empty container, no action is performed.
       * If ivc has a multiple value, the value will mark this item
       * as containing a multiple value to display the right values later.
       * Else, the time will be set.
       */
      public void SetTime(Int32ValueContainer ivcTime)
      {
        if (ivcTime == null) return;
        TimeZone tz = TimeZone.CurrentTimeZone;
        if (ivcTime.MultipleValue)
        {
          m_multipleTime = true;
          return;
        }
        // A stored value of 0 is read as no entry, so the row becomes empty instead of showing the
        // base instant.
        if (ivcTime.Value == 0)
        {
          m_empty = true;
          return;
        }

        // The value counts seconds since the start of 2000. The UTC offset at that instant is
        // added, hours and minutes separately, to give the local fields. Example: 86400 in a UTC+1
        // zone gives day 2, month 1, hour 1.
        GregorianCalendar gc = new GregorianCalendar();
        DateTime dtSeconds = new DateTime(2000, 1, 1, new GregorianCalendar());
        dtSeconds = gc.AddSeconds(dtSeconds, ivcTime.Value);
        TimeSpan offset = tz.GetUtcOffset(dtSeconds);
        dtSeconds = gc.AddHours(dtSeconds, offset.Hours);
        dtSeconds = gc.AddMinutes(dtSeconds, offset.Minutes);

        m_day = gc.GetDayOfMonth(dtSeconds);
        m_month = gc.GetMonth(dtSeconds);
        m_year = gc.GetYear(dtSeconds);
        m_hour = gc.GetHour(dtSeconds);
        m_minute = gc.GetMinute(dtSeconds);

        m_empty = false;
      }

      /*
       * If ivc is an empty container, no action is performed.
       * If ivc has a multiple value, the value will mark this item
       * as containing a multiple value to display the right values later.
       * Else, the offset will be set.
       */
      public void SetOffset(Int32ValueContainer ivcOffset)
      {
        if (ivcOffset == null) return;
        if (ivcOffset.MultipleValue)
        {
          m_multipleOffset = true;
          return;
        }
        // The offset is kept in seconds as stored, with no range check.
        m_offset = ivcOffset.Value;
      }

      /// <summary>
      /// Converts the local fields back to seconds since the start of 2000, the reverse of SetTime.
      /// An empty row returns a container with only Changed and Tag set, with Tag being true.
      /// </summary>
      public Int32ValueContainer GetTime()
      {
        Int32ValueContainer ivcReturn = new Int32ValueContainer();
        if (m_empty)
        {
          ivcReturn.Changed = m_changed;
          ivcReturn.Tag = m_empty;
          return ivcReturn;
        }
        DateTime dt1970 = new DateTime(2000, 1, 1, new GregorianCalendar());
        TimeZone tz = TimeZone.CurrentTimeZone;
        Calendar c = CultureInfo.InvariantCulture.Calendar;

        // The UTC offset is looked up two hours before the entered time, clamped to midnight of
        // the same day: hour 3 looks up at 01:00, and hour 1 looks up at 00:00.
        int hour = m_hour - 2; if (hour < 0) hour = 0;

        DateTime dtLocal = new DateTime(m_year, m_month, m_day, hour, m_minute, 0, new GregorianCalendar());
        DateTime dtTemp = new DateTime(m_year, m_month, m_day, System.Math.Abs(m_hour), m_minute, 0, new GregorianCalendar());

        TimeSpan utcOffset = tz.GetUtcOffset(dtLocal);
        // Subtracts that offset from the entered time. In a UTC+1 zone, 01:00 local one day after
        // the base gives 00:00 of that day, which is 86400 seconds.
        dtLocal = c.AddHours(dtTemp, -1 * utcOffset.Hours);
        dtLocal = c.AddMinutes(dtLocal, -1 * utcOffset.Minutes);

        TimeSpan seconds = new TimeSpan(dtLocal.Ticks - dt1970.Ticks);
        
        // The cast to int limits the result to about 68 years either side of the base.
        ivcReturn.Value = (int)seconds.TotalSeconds;
        ivcReturn.MultipleValue = m_multipleOffset;
        ivcReturn.Changed = m_changed;
        // Tag carries the empty flag, which is false on this path.
        ivcReturn.Tag = m_empty;

        return ivcReturn;
      }

      /// <summary>
      /// Returns the stored offset with the row's flags. An empty row still reports its offset
      /// field, and Tag tells the caller that the row is empty.
      /// </summary>
      public Int32ValueContainer GetOffset()
      {
        Int32ValueContainer ivcReturn = new Int32ValueContainer();
        ivcReturn.Value = m_offset;
        ivcReturn.MultipleValue = m_multipleOffset;
        ivcReturn.Changed = m_changed;
        ivcReturn.Tag = m_empty;
        return ivcReturn;
      }

      /// <summary>
      /// Redraws both cells. The multiple marker takes priority, then the blank placeholders for an
      /// empty row, and otherwise the formatted values are shown.
      /// </summary>
      public void Update()
      {
        if (m_multipleTime)
        {
          SubItems[0].Text = Translations.Multiple;
        }
        else if (m_empty)
        {
          SubItems[0].Text = "-";
        }
        else
        {  
          // Day, month and four-digit year, then hour and minute, each zero-padded.
          SubItems[0].Text = String.Format("{0:00}.{1:00}.{2:0000}, {3:00}:{4:00}", m_day, m_month, m_year, m_hour, m_minute);
        }
        
        if (m_multipleOffset)
        {
          SubItems[1].Text = Translations.Multiple;
        }
        else if (m_empty)
        {
          SubItems[1].Text = "+00:00";
        }
        else
        {
          // The sign is written here and the magnitude is formatted separately, so -5400 shows a
          // minus sign followed by DateTimeTools' formatting of 5400.
          string sgn="+";
          if (m_offset < 0) sgn="-";
          SubItems[1].Text = sgn + DateTimeTools.ToStringHM(System.Math.Abs(m_offset));
        }
      }
    }

    // control events
    private void m_listView_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Ignored while m_init is set, so selection changes during setup or syncing do not reload
      // the combos.
      if (m_init) return;
      SetManualSettingsControls();
    }

    private void m_buttonGenerate_Click(object sender, EventArgs e)
    {
      GenerateTable();
      // Generating, deleting or editing a combo enables OK, which starts disabled.
      m_buttonOK.Enabled = true;
    }

    private void m_buttonDelete_Click(object sender, EventArgs e)
    {
      RemoveSelectedListViewItem();
      m_buttonOK.Enabled = true;
    }

    private void m_comboBoxDay_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Each combo handler writes all six combos into the selected row, not just its own field.
      if (m_init) return;
      SetListViewValues();
      m_buttonOK.Enabled = true;
    }

    private void m_comboBoxMonth_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init) return;
      SetListViewValues();
      m_buttonOK.Enabled = true;
    }

    private void m_comboBoxYear_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init) return;
      SetListViewValues();
      m_buttonOK.Enabled = true;
    }

    private void m_comboBoxHour_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init) return;
      SetListViewValues();
      m_buttonOK.Enabled = true;
    }

    private void m_comboBoxMinute_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init) return;
      SetListViewValues();
      m_buttonOK.Enabled = true;
    }

    private void m_comboBoxOffset_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_init) return;
      SetListViewValues();
      m_buttonOK.Enabled = true;
    }
	}
}
