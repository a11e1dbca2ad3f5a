/*
 * Shows a dialog comparing one device's settings between two revisions, using the same
 * DiffrenceGrid as DiffrenceView2 but with a single column pair. The constructor creates the grid.
 * Init then adds the Setting, Old and New columns, and FillDiffrences adds one row per
 * ConfigDiffrence with its name and its value under each revision. No group labels are stored in
 * HeadersByColumns, so the grid paints a blank band above columns 1 and 2.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class DiffrencesView : IxdalinForm
    {
        private IContainer components;
        private DiffrenceView2.DiffrenceGrid m_gridView;

        private string tr(string text)
        {
            return Translator.Translate("DiffrencesView", text);
        }

        public DiffrencesView(string urlID, List<ConfigDiffrence> diff, string revA, string revB)
        {
            this.InitializeComponent();
            this.Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.CmIcon;
            this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.Init(urlID, diff, revA, revB);
        }

        public void Init(string urlID, List<ConfigDiffrence> diff, string revA, string revB)
        {
            // The translation lookup receives the text with urlID already appended.
            Text = tr("Backup differences " + urlID);

            DataGridViewTextBoxColumn nameColumn = new DataGridViewTextBoxColumn();
            nameColumn.HeaderText = tr("Setting");
            nameColumn.Name = "Setting";
            nameColumn.ReadOnly = true;
            nameColumn.Width = 300;
            m_gridView.Columns.Add(nameColumn);

            DataGridViewTextBoxColumn columnOld = new DataGridViewTextBoxColumn();
            columnOld.HeaderText = revA;
            columnOld.Name = "Old";
            columnOld.ReadOnly = true;
            columnOld.Width = 200;
            m_gridView.Columns.Add(columnOld);

            DataGridViewTextBoxColumn columnNew = new DataGridViewTextBoxColumn();
            columnNew.HeaderText = revB;
            columnNew.Name = "New";
            columnNew.ReadOnly = true;
            columnNew.Width = 200;
            m_gridView.Columns.Add(columnNew);

            // Must follow the column setup, because each row is given one cell per existing column
            // and cells 1 and 2 are written by index.
            FillDiffrences(diff);
        }


        private void FillDiffrences(List<ConfigDiffrence> diffrences)
        {
            // Rows are not merged by CID, so a setting listed twice shows up as two rows; an empty
            // list leaves only the header.
            foreach (ConfigDiffrence setting in diffrences)
            {
                DataGridViewRow row = new DataGridViewRow();

                for (int c = 0; c < m_gridView.ColumnCount; c++)
                {
                    DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                    row.Cells.Add(cell);
                }

                row.Cells[0].Value = setting.Name;
                row.Cells[1].Value = setting.ValueRevA;
                row.Cells[2].Value = setting.ValueRevB;
                m_gridView.Rows.Add(row);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_gridView = new DiffrenceView2.DiffrenceGrid();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_gridView
            // 
            this.m_gridView.AllowUserToAddRows = false;
            this.m_gridView.AllowUserToDeleteRows = false;
            this.m_gridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_gridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_gridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.m_gridView.Location = new System.Drawing.Point(0, 0);
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.RowHeadersVisible = false;
            this.m_gridView.Size = new System.Drawing.Size(784, 561);
            this.m_gridView.TabIndex = 0;
            // 
            // DiffrencesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.m_gridView);
            this.Name = "DiffrencesView";
            this.Text = "Diff";
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
