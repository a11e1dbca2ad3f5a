using System.ComponentModel;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
	public class DACaption: System.Windows.Forms.UserControl
	{

		private System.ComponentModel.IContainer components;
		private DAPermissionChecker permissionChecker1;
		private System.Windows.Forms.Label label1;


		#region Public Properties

		public DAPermissionChecker PermissionChecker
		{
			get
			{
				return permissionChecker1;
			}
		}

		public override string Text
		{
			get
			{
				return label1.Text;
			}
			set
			{
				label1.Text = value;
			}
		}

		#endregion Public Properties

		public DACaption()
		{
			InitializeComponent();
		}


		#region Designer Support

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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.permissionChecker1 = new DAPermissionChecker();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// permissionChecker1
			// 
			this.permissionChecker1.Location = new System.Drawing.Point(3, 3);
			this.permissionChecker1.MaximumSize = new System.Drawing.Size(21, 21);
			this.permissionChecker1.MinimumSize = new System.Drawing.Size(21, 21);
			this.permissionChecker1.Name = "permissionChecker1";
			this.permissionChecker1.Size = new System.Drawing.Size(21, 21);
			this.permissionChecker1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(30, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(265, 26);
			this.label1.TabIndex = 1;
			this.label1.Text = "label1";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Caption
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.permissionChecker1);
			this.Name = "Caption";
			this.Size = new System.Drawing.Size(295, 27);
			this.ResumeLayout(false);

		}

		#endregion

	}


}
