/*
 * Serves as the web counterpart of DynPasswordEdit: a WebDynTextBox whose control is a
 * WebPasswordEdit. Its ClassInfo points back at DynPasswordEdit as the desktop factory. Here
 * m_init is a counter that is incremented around programmatic writes. Set("Value") writes the
 * password, leaves the multiple-value state, and then calls CheckReceiveStatus.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.DynLayout
	{
	public class WebDynPasswordEdit : WebDynTextBox
		{
		#region Data Members

		static ClassInfo m_passwordClassInfo;

		#endregion

		#region Properties/Methods

		private static string tr (string text)
			{
			return Britetec.Translator.Translate ("PasswordEdit", text);
			}

		/// <summary>
		/// Built on first access and cached in a static field shared by all instances.
		/// </summary>
		public override ClassInfo ClassInfo
			{
			get
				{
				if (m_passwordClassInfo == null)
					{
					m_passwordClassInfo = new ClassInfo ();
					m_passwordClassInfo.SetName (Name);
					m_passwordClassInfo.SetProperties (DCProperties.ValueString);
					m_passwordClassInfo.createControl = new ClassInfo.CreateControlDelegate (DynPasswordEdit.CreateDynControl);
					m_passwordClassInfo.createWebControl = new ClassInfo.CreateControlDelegate (CreateDynControl);
					}
				return m_passwordClassInfo;
				}
			}
		#endregion

		protected WebDynPasswordEdit ()
			{
			DControl = new WebPasswordEdit ();
			// windows defaults
			DControl.PasswordChar = '*';
			}

		/// <summary>
		/// Hides the base DControl with the typed WebPasswordEdit stored in the same m_control
		/// field.
		/// </summary>
		public new WebPasswordEdit DControl
			{
			get { return m_control as WebPasswordEdit; }
			set { m_control = value; }
			}

		#region IDynControl Members

		public override bool MultipleValue
			{
			get { return m_multipleValue; }
			set
				{
				// Counting up and back down lets nested guarded writes unwind correctly.
				++m_init;
				m_multipleValue = true;
				DControl.MultiplePassword = true;
				--m_init;
				SetState (ControlState.Loaded);
				}
			}

		public static IDynControl CreateDynControl (Attributes a)
			{
			return new WebDynPasswordEdit ();
			}

		public override void Reset ()
			{
			base.Reset ();
			DControl.MultiplePassword = false;
			}

		public override void Set (string key, Object val)
			{
			if (val == null)
				return;

			if (key == "Value")
				{
				m_value = val.ToString ();
				++m_init;
				m_multipleValue = false;
				DControl.MultiplePassword = false;
				DControl.Password = m_value;
				--m_init;

				CheckReceiveStatus ();
				}
			}

		public override void SetAttribute (string key, string val)
			{
			base.SetAttribute (key, val);

			if (key == "username")
				{
				m_userName = val;
				// The label shows the user name inside the translated "Password '{0}'" text.
				Info.Label = string.Format (tr ("Password '{0}'"), m_userName);
				}

			else if (key == "maxval")
				DControl.MaxLength = DynLayoutTools.ToInt (val);

			else if (key == "readonly")
				{
				bool b = false;
				if (bool.TryParse (val, out b))
					DControl.ReadOnly = b;
				}
			}

		#endregion

		#region Data Members

		private string m_userName = "";

		#endregion
		}

	}
