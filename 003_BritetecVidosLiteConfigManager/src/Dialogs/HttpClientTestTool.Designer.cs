namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  partial class HttpClientTestTool
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HttpClientTestTool));
      this.m_textBoxUrl = new System.Windows.Forms.TextBox();
      this.m_buttonClearUrl = new System.Windows.Forms.Button();
      this.m_buttonPost = new System.Windows.Forms.Button();
      this.m_buttonGet = new System.Windows.Forms.Button();
      this.m_labelUrl = new System.Windows.Forms.Label();
      this.m_textBoxPost = new System.Windows.Forms.TextBox();
      this.m_labelPost = new System.Windows.Forms.Label();
      this.m_richTextBoxResponse = new System.Windows.Forms.RichTextBox();
      this.m_labelMediaType = new System.Windows.Forms.Label();
      this.m_textBoxMediaType = new System.Windows.Forms.TextBox();
      this.m_labelUser = new System.Windows.Forms.Label();
      this.m_textBoxUser = new System.Windows.Forms.TextBox();
      this.m_labelPassword = new System.Windows.Forms.Label();
      this.m_textBoxPassword = new System.Windows.Forms.TextBox();
      this.m_buttonClearOutput = new System.Windows.Forms.Button();
      this.m_labelHeaderItems = new System.Windows.Forms.Label();
      this.m_textBoxHeaderItems = new System.Windows.Forms.TextBox();
      this.m_labelResponse = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // m_textBoxUrl
      // 
      this.m_textBoxUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_textBoxUrl.Location = new System.Drawing.Point(70, 69);
      this.m_textBoxUrl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_textBoxUrl.Name = "m_textBoxUrl";
      this.m_textBoxUrl.Size = new System.Drawing.Size(1081, 26);
      this.m_textBoxUrl.TabIndex = 0;
      this.m_textBoxUrl.TextChanged += new System.EventHandler(this.m_textBoxUrl_TextChanged);
      // 
      // m_buttonClearUrl
      // 
      this.m_buttonClearUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonClearUrl.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonClearUrl.Image")));
      this.m_buttonClearUrl.Location = new System.Drawing.Point(1170, 66);
      this.m_buttonClearUrl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_buttonClearUrl.Name = "m_buttonClearUrl";
      this.m_buttonClearUrl.Size = new System.Drawing.Size(34, 35);
      this.m_buttonClearUrl.TabIndex = 1;
      this.m_buttonClearUrl.UseVisualStyleBackColor = true;
      this.m_buttonClearUrl.Click += new System.EventHandler(this.m_buttonClearUrl_Click);
      // 
      // m_buttonPost
      // 
      this.m_buttonPost.Enabled = false;
      this.m_buttonPost.Location = new System.Drawing.Point(142, 610);
      this.m_buttonPost.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_buttonPost.Name = "m_buttonPost";
      this.m_buttonPost.Size = new System.Drawing.Size(112, 35);
      this.m_buttonPost.TabIndex = 3;
      this.m_buttonPost.Text = "POST";
      this.m_buttonPost.UseVisualStyleBackColor = true;
      this.m_buttonPost.Click += new System.EventHandler(this.m_buttonPost_Click);
      // 
      // m_buttonGet
      // 
      this.m_buttonGet.Enabled = false;
      this.m_buttonGet.Location = new System.Drawing.Point(20, 610);
      this.m_buttonGet.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_buttonGet.Name = "m_buttonGet";
      this.m_buttonGet.Size = new System.Drawing.Size(112, 35);
      this.m_buttonGet.TabIndex = 2;
      this.m_buttonGet.Text = "GET";
      this.m_buttonGet.UseVisualStyleBackColor = true;
      this.m_buttonGet.Click += new System.EventHandler(this.m_buttonGet_Click);
      // 
      // m_labelUrl
      // 
      this.m_labelUrl.AutoSize = true;
      this.m_labelUrl.Location = new System.Drawing.Point(14, 74);
      this.m_labelUrl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.m_labelUrl.Name = "m_labelUrl";
      this.m_labelUrl.Size = new System.Drawing.Size(42, 20);
      this.m_labelUrl.TabIndex = 4;
      this.m_labelUrl.Text = "URL";
      // 
      // m_textBoxPost
      // 
      this.m_textBoxPost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_textBoxPost.Location = new System.Drawing.Point(20, 345);
      this.m_textBoxPost.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_textBoxPost.Multiline = true;
      this.m_textBoxPost.Name = "m_textBoxPost";
      this.m_textBoxPost.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.m_textBoxPost.Size = new System.Drawing.Size(1184, 185);
      this.m_textBoxPost.TabIndex = 5;
      // 
      // m_labelPost
      // 
      this.m_labelPost.AutoSize = true;
      this.m_labelPost.Location = new System.Drawing.Point(16, 309);
      this.m_labelPost.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.m_labelPost.Name = "m_labelPost";
      this.m_labelPost.Size = new System.Drawing.Size(109, 20);
      this.m_labelPost.TabIndex = 6;
      this.m_labelPost.Text = "POST content";
      // 
      // m_richTextBoxResponse
      // 
      this.m_richTextBoxResponse.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_richTextBoxResponse.BackColor = System.Drawing.Color.White;
      this.m_richTextBoxResponse.Location = new System.Drawing.Point(18, 701);
      this.m_richTextBoxResponse.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_richTextBoxResponse.Name = "m_richTextBoxResponse";
      this.m_richTextBoxResponse.ReadOnly = true;
      this.m_richTextBoxResponse.Size = new System.Drawing.Size(1184, 396);
      this.m_richTextBoxResponse.TabIndex = 7;
      this.m_richTextBoxResponse.Text = "";
      // 
      // m_labelMediaType
      // 
      this.m_labelMediaType.AutoSize = true;
      this.m_labelMediaType.Location = new System.Drawing.Point(16, 559);
      this.m_labelMediaType.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.m_labelMediaType.Name = "m_labelMediaType";
      this.m_labelMediaType.Size = new System.Drawing.Size(86, 20);
      this.m_labelMediaType.TabIndex = 8;
      this.m_labelMediaType.Text = "Media type";
      // 
      // m_textBoxMediaType
      // 
      this.m_textBoxMediaType.Location = new System.Drawing.Point(126, 555);
      this.m_textBoxMediaType.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_textBoxMediaType.Name = "m_textBoxMediaType";
      this.m_textBoxMediaType.Size = new System.Drawing.Size(326, 26);
      this.m_textBoxMediaType.TabIndex = 9;
      this.m_textBoxMediaType.Text = "application/json";
      // 
      // m_labelUser
      // 
      this.m_labelUser.AutoSize = true;
      this.m_labelUser.Location = new System.Drawing.Point(14, 23);
      this.m_labelUser.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.m_labelUser.Name = "m_labelUser";
      this.m_labelUser.Size = new System.Drawing.Size(43, 20);
      this.m_labelUser.TabIndex = 10;
      this.m_labelUser.Text = "User";
      // 
      // m_textBoxUser
      // 
      this.m_textBoxUser.Location = new System.Drawing.Point(70, 18);
      this.m_textBoxUser.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_textBoxUser.Name = "m_textBoxUser";
      this.m_textBoxUser.Size = new System.Drawing.Size(352, 26);
      this.m_textBoxUser.TabIndex = 11;
      this.m_textBoxUser.TextChanged += new System.EventHandler(this.m_textBoxUser_TextChanged);
      // 
      // m_labelPassword
      // 
      this.m_labelPassword.AutoSize = true;
      this.m_labelPassword.Location = new System.Drawing.Point(462, 23);
      this.m_labelPassword.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.m_labelPassword.Name = "m_labelPassword";
      this.m_labelPassword.Size = new System.Drawing.Size(78, 20);
      this.m_labelPassword.TabIndex = 12;
      this.m_labelPassword.Text = "Password";
      // 
      // m_textBoxPassword
      // 
      this.m_textBoxPassword.Location = new System.Drawing.Point(550, 18);
      this.m_textBoxPassword.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_textBoxPassword.Name = "m_textBoxPassword";
      this.m_textBoxPassword.Size = new System.Drawing.Size(352, 26);
      this.m_textBoxPassword.TabIndex = 13;
      this.m_textBoxPassword.UseSystemPasswordChar = true;
      this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged);
      // 
      // m_buttonClearOutput
      // 
      this.m_buttonClearOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.m_buttonClearOutput.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonClearOutput.Image")));
      this.m_buttonClearOutput.Location = new System.Drawing.Point(1168, 652);
      this.m_buttonClearOutput.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.m_buttonClearOutput.Name = "m_buttonClearOutput";
      this.m_buttonClearOutput.Size = new System.Drawing.Size(34, 35);
      this.m_buttonClearOutput.TabIndex = 14;
      this.m_buttonClearOutput.UseVisualStyleBackColor = true;
      this.m_buttonClearOutput.Click += new System.EventHandler(this.m_buttonClearOutput_Click);
      // 
      // m_labelHeaderItems
      // 
      this.m_labelHeaderItems.AutoSize = true;
      this.m_labelHeaderItems.Location = new System.Drawing.Point(14, 116);
      this.m_labelHeaderItems.Name = "m_labelHeaderItems";
      this.m_labelHeaderItems.Size = new System.Drawing.Size(104, 20);
      this.m_labelHeaderItems.TabIndex = 15;
      this.m_labelHeaderItems.Text = "Header items";
      // 
      // m_textBoxHeaderItems
      // 
      this.m_textBoxHeaderItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_textBoxHeaderItems.Location = new System.Drawing.Point(20, 152);
      this.m_textBoxHeaderItems.Multiline = true;
      this.m_textBoxHeaderItems.Name = "m_textBoxHeaderItems";
      this.m_textBoxHeaderItems.Size = new System.Drawing.Size(1182, 142);
      this.m_textBoxHeaderItems.TabIndex = 16;
      // 
      // m_labelResponse
      // 
      this.m_labelResponse.AutoSize = true;
      this.m_labelResponse.Location = new System.Drawing.Point(16, 667);
      this.m_labelResponse.Name = "m_labelResponse";
      this.m_labelResponse.Size = new System.Drawing.Size(82, 20);
      this.m_labelResponse.TabIndex = 17;
      this.m_labelResponse.Text = "Response";
      // 
      // HttpClientTestTool
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1222, 1117);
      this.Controls.Add(this.m_labelResponse);
      this.Controls.Add(this.m_textBoxHeaderItems);
      this.Controls.Add(this.m_labelHeaderItems);
      this.Controls.Add(this.m_buttonClearOutput);
      this.Controls.Add(this.m_textBoxPassword);
      this.Controls.Add(this.m_labelPassword);
      this.Controls.Add(this.m_textBoxUser);
      this.Controls.Add(this.m_labelUser);
      this.Controls.Add(this.m_textBoxMediaType);
      this.Controls.Add(this.m_labelMediaType);
      this.Controls.Add(this.m_richTextBoxResponse);
      this.Controls.Add(this.m_labelPost);
      this.Controls.Add(this.m_textBoxPost);
      this.Controls.Add(this.m_labelUrl);
      this.Controls.Add(this.m_buttonGet);
      this.Controls.Add(this.m_buttonPost);
      this.Controls.Add(this.m_buttonClearUrl);
      this.Controls.Add(this.m_textBoxUrl);
      this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.Name = "HttpClientTestTool";
      this.Text = "Http Client Test Tool";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HttpClientTestTool_FormClosed);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private System.Windows.Forms.TextBox m_textBoxUrl;
    private System.Windows.Forms.Button m_buttonClearUrl;
    private System.Windows.Forms.Button m_buttonPost;
    private System.Windows.Forms.Button m_buttonGet;
    private System.Windows.Forms.Label m_labelUrl;
    private System.Windows.Forms.TextBox m_textBoxPost;
    private System.Windows.Forms.Label m_labelPost;
    private System.Windows.Forms.RichTextBox m_richTextBoxResponse;
    private System.Windows.Forms.Label m_labelMediaType;
    private System.Windows.Forms.TextBox m_textBoxMediaType;
    private System.Windows.Forms.Label m_labelUser;
    private System.Windows.Forms.TextBox m_textBoxUser;
    private System.Windows.Forms.Label m_labelPassword;
    private System.Windows.Forms.TextBox m_textBoxPassword;
    private System.Windows.Forms.Button m_buttonClearOutput;
    private System.Windows.Forms.Label m_labelHeaderItems;
    private System.Windows.Forms.TextBox m_textBoxHeaderItems;
    private System.Windows.Forms.Label m_labelResponse;
  }
}
