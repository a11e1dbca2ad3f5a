/*
 * Adds a password and a multiple-value flag to WebDynTextBoxControl; the password is read back
 * from the control's Text.
 */
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.DynLayout
	{
	public class WebPasswordEdit : WebDynTextBoxControl
		{
		#region Properties

		public string Password
			{
			// Returns Text, so later edits to Text show here while m_password keeps the last value
			// set.
			get { return Text; }
			set
				{
				m_password = value;
				Text = m_password;
				}
			}

		public bool MultiplePassword
		{
			get { return m_multiplePassword; }
			set { m_multiplePassword = value; }
		}

		#endregion

		#region Data
		private string m_password = "";

		private bool m_multiplePassword;


		#endregion
		}
	}
