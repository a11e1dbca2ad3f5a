/*
 * Asks for one number in a numeric up-down box and returns it in the same numeric type as the
 * starting value. The constructor records that value's TypeCode and limits the box to that type's
 * range through GuardedConvert. Value then converts the box's decimal back using the recorded
 * code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class NumberInputDialog : Form
	{
		#region Properties
		/// <summary>
		/// Reads the box at call time, so it returns the last entry whether the dialog ended with
		/// OK or Cancel.
		/// </summary>
		public object Value
		{ 
			get
			{
				return GuardedConvert.ConvertToTypeCodeObject(m_numericUpDown.Value, m_typeCode);
			}
		}
		#endregion

		#region Data members
		/// <summary>
		/// Stays at its default when the constructor gets null, and in that case the box also keeps
		/// its default range.
		/// </summary>
		private TypeCode m_typeCode;
		#endregion

		#region Constructors
		/// <summary>
		/// Translates the text for this dialog.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		string tr(string text)
		{
			return Translator.Translate("NumberInputDialog", text);
		}

		public NumberInputDialog(object value, string dialogCaption)
		{
			InitializeComponent();
			BackColor = ColorScheme.DialogBackgroundColor;

			// Translate
			m_buttonOK.Text = tr("OK");
			m_buttonCancel.Text = tr("Cancel");
			this.AcceptButton = m_buttonOK;
			// With DialogResult set on the buttons, a click closes the dialog with that result.
			// AcceptButton and CancelButton map Enter and Escape to those buttons.
			m_buttonOK.DialogResult = DialogResult.OK;
			this.CancelButton = m_buttonCancel;
			m_buttonCancel.DialogResult = DialogResult.Cancel;
			StartPosition = FormStartPosition.CenterScreen;

			Text = dialogCaption;

			if (value != null)
			{
				m_typeCode = Type.GetTypeCode(value.GetType());

				// Depending on type, set minimum and maximum
				m_numericUpDown.Minimum = GuardedConvert.GetMinValue(m_typeCode);
				// Minimum and Maximum are set before Value because NumericUpDown rejects a Value
				// outside its current range. For example, an int of 500 would fail against the
				// default maximum of 100.
				m_numericUpDown.Maximum = GuardedConvert.GetMaxValue(m_typeCode);

				m_numericUpDown.Value = GuardedConvert.ToDecimal(value);
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_numericUpDown = new System.Windows.Forms.NumericUpDown();
			this.m_buttonOK = new Design.IxdalinStyle2018.Button();
			this.m_buttonCancel = new Design.IxdalinStyle2018.Button();
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// m_numericUpDown
			// 
			this.m_numericUpDown.Location = new System.Drawing.Point(12, 12);
			this.m_numericUpDown.Name = "m_numericUpDown";
			this.m_numericUpDown.Size = new System.Drawing.Size(155, 20);
			this.m_numericUpDown.TabIndex = 0;
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonOK.Location = new System.Drawing.Point(11, 46);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
			this.m_buttonOK.TabIndex = 1;
			this.m_buttonOK.Text = "OK";
			this.m_buttonOK.UseVisualStyleBackColor = true;
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_buttonCancel.Location = new System.Drawing.Point(92, 46);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.m_buttonCancel.TabIndex = 2;
			this.m_buttonCancel.Text = "Cancel";
			this.m_buttonCancel.UseVisualStyleBackColor = true;
			// 
			// NumberInputDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(179, 81);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.Controls.Add(this.m_numericUpDown);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NumberInputDialog";
			this.ShowIcon = false;
			this.Text = "Number Input Dialog";
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.NumericUpDown m_numericUpDown;
		private Design.IxdalinStyle2018.Button m_buttonOK;
		private Design.IxdalinStyle2018.Button m_buttonCancel;
		private System.ComponentModel.IContainer components;
		#endregion
	}
}
