/*
 * A modal form where the user picks an old and a new .ts translation file through file dialogs.
 * The paths land in read-only text boxes, so browsing is the only way to set them. The Diff button
 * stays disabled until both paths are set. Clicking it returns DialogResult.OK, so
 * TranslationFileTools.Diff can read OldFile and NewFile.
 */
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using System;
using System.Drawing;
using System.Windows.Forms;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Utility
{
  public class TranslationFileChooser : Form
  {
    public TranslationFileChooser()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Called after each browse, because the read-only boxes take no typed input; an empty path on
    /// either side disables Diff.
    /// </summary>
    private void EnableDiff()
    {
      m_diff.Enabled = !string.IsNullOrEmpty(m_textOldFile.Text) && !string.IsNullOrEmpty(m_textNewFile.Text);
    }

    private void m_browsOldFile_Click(object sender, EventArgs e)
    {
      var openFileDialog = new OpenFileDialog();
      openFileDialog.Filter = "Translation files (*.ts)|*.ts";
      openFileDialog.FilterIndex = 1;
      openFileDialog.RestoreDirectory = true;
      openFileDialog.Title = "Old translation file";

      // Cancelling the dialog clears the earlier choice instead of keeping it.
      m_textOldFile.Text = openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : "";

      EnableDiff();
    }

    private void m_browsNewFile_Click(object sender, EventArgs e)
    {
      var openFileDialog = new OpenFileDialog();
      openFileDialog.Filter = "Translation files (*.ts)|*.ts";
      openFileDialog.FilterIndex = 1;
      openFileDialog.RestoreDirectory = true;
      openFileDialog.Title = "New translation file";

      m_textNewFile.Text = openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : "";

      EnableDiff();
    }

    /// <summary>
    /// Return the text box contents, which are empty strings when nothing was chosen.
    /// </summary>
    public string OldFile => m_textOldFile.Text;

    public string NewFile => m_textNewFile.Text;

    private void m_diff_Click(object sender, EventArgs e)
    {
      // Closes the dialog; the caller reads OldFile and NewFile.
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // components is never assigned in this form, so this branch is skipped and base.Dispose does
      // the rest.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      m_labelOldFile = new Label();
      m_textOldFile = new TextBox();
      m_browsOldFile = new Button();
      m_labelNewFile = new Label();
      m_textNewFile = new TextBox();
      m_browsNewFile = new Button();
      m_diff = new Button();
      SuspendLayout();
      // 
      // m_labelOldFile
      // 
      m_labelOldFile.AutoSize = true;
      m_labelOldFile.Location = new Point(13, 13);
      m_labelOldFile.Name = "m_labelOldFile";
      m_labelOldFile.Size = new Size(90, 13);
      m_labelOldFile.TabIndex = 0;
      m_labelOldFile.Text = "Old translation file";
      // 
      // m_textOldFile
      // 
      m_textOldFile.Location = new Point(16, 30);
      m_textOldFile.Name = "m_textOldFile";
      m_textOldFile.ReadOnly = true;
      m_textOldFile.Size = new Size(447, 20);
      m_textOldFile.TabIndex = 1;
      // 
      // m_browsOldFile
      // 
      m_browsOldFile.Location = new Point(470, 29);
      m_browsOldFile.Name = "m_browsOldFile";
      m_browsOldFile.Size = new Size(95, 20);
      m_browsOldFile.TabIndex = 2;
      m_browsOldFile.Text = "Browse...";
      m_browsOldFile.UseVisualStyleBackColor = true;
      m_browsOldFile.Click += m_browsOldFile_Click;
      // 
      // m_labelNewFile
      // 
      m_labelNewFile.AutoSize = true;
      m_labelNewFile.Location = new Point(13, 63);
      m_labelNewFile.Name = "m_labelNewFile";
      m_labelNewFile.Size = new Size(96, 13);
      m_labelNewFile.TabIndex = 3;
      m_labelNewFile.Text = "New translation file";
      // 
      // m_textNewFile
      // 
      m_textNewFile.Location = new Point(16, 79);
      m_textNewFile.Name = "m_textNewFile";
      m_textNewFile.ReadOnly = true;
      m_textNewFile.Size = new Size(447, 20);
      m_textNewFile.TabIndex = 4;
      // 
      // m_browsNewFile
      // 
      m_browsNewFile.Location = new Point(470, 79);
      m_browsNewFile.Name = "m_browsNewFile";
      m_browsNewFile.Size = new Size(95, 20);
      m_browsNewFile.TabIndex = 5;
      m_browsNewFile.Text = "Browse...";
      m_browsNewFile.UseVisualStyleBackColor = true;
      m_browsNewFile.Click += m_browsNewFile_Click;
      // 
      // m_diff
      // 
      m_diff.Location = new Point(13, 106);
      m_diff.Name = "m_diff";
      m_diff.Size = new Size(75, 23);
      m_diff.TabIndex = 6;
      m_diff.Text = "Diff...";
      m_diff.UseVisualStyleBackColor = true;
      m_diff.Click += m_diff_Click;
      m_diff.Enabled = false;
      // 
      // TranslationFileChooser
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(577, 142);
      Controls.Add(m_diff);
      Controls.Add(m_browsNewFile);
      Controls.Add(m_textNewFile);
      Controls.Add(m_labelNewFile);
      Controls.Add(m_browsOldFile);
      Controls.Add(m_textOldFile);
      Controls.Add(m_labelOldFile);      
      Name = "TranslationFileChooser";
      Text = "Translation File Tools";
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion
       
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Created in InitializeComponent; the browse handlers fill the two text boxes, and EnableDiff
    /// toggles m_diff.
    /// </summary>
    private Label m_labelOldFile;
    private TextBox m_textOldFile;
    private Button m_browsOldFile;
    private Label m_labelNewFile;
    private TextBox m_textNewFile;
    private Button m_browsNewFile;
    private Button m_diff;
  }
}
