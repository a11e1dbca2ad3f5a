/*
 * Wraps a PasswordEdit as a dynamic-layout control and registers WebDynPasswordEdit as its web
 * factory in the shared ClassInfo. Values arrive whole through ValueString or Set("Value"), or
 * piecewise through AddValue, which collects one value per request and switches to the
 * multiple-value state as soon as two differ. m_init guards programmatic writes so that
 * OnValueChanged only records user edits, and a user edit also clears the multiple-value display.
 * While the first box reveals its password, the confirmation box is unmasked too.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.DynLayout
	{
	public class DynPasswordEdit : DynControl<PasswordEdit>
		{
		#region Data Members

		static ClassInfo m_classInfo;
		bool m_init;

		#endregion

		#region Properties/Methods

		public const string Name = "passwordedit";

		#endregion

		/// <summary>
		/// Protected, so instances come from CreateDynControl through the ClassInfo factory.
		/// </summary>
		protected DynPasswordEdit ()
			{
			m_control = new PasswordEdit ();

			DControl.passwordChanged += OnValueChanged;
			DControl.TextBoxPassword1.KeyDown += this_KeyDown;
			DControl.TextBoxPassword2.KeyDown += this_KeyDown;
			DControl.TextBoxPassword1.showPassStart += TextBoxPassword1_showPassStart;
			DControl.TextBoxPassword1.showPassEnd += TextBoxPassword1_showPassEnd;


			ToolTip.InitialDelay = 0;
			ToolTip.ShowAlways = true;
			}

		private void TextBoxPassword1_showPassStart ()
			{
			// A PasswordChar of '\0' turns masking off, so the confirmation box reveals its text
			// together with the first box.
			DControl.TextBoxPassword2.PasswordChar = '\0';
			}
		private void TextBoxPassword1_showPassEnd ()
			{
			// Masks the confirmation box again with '*'.
			DControl.TextBoxPassword2.PasswordChar = '*';
			}

		#region IDynControl Members

		#region Properties

		public override ClassInfo ClassInfo
			{
			get { return GetClassInfo (); }
			}

		private string m_svcValue = "";

		public override string ValueString
			{
			// Returns an empty string when no control exists; otherwise the password goes through
			// RemoveEvilChars with the same character list as the other text controls.
			get { return DControl != null ? XmlStringValueController.RemoveEvilChars (DControl.Password, "<>|&\"") : string.Empty; }
			set
				{
				m_svcValue = value;
				bool bInit = m_init;
				m_init = true;
				m_multipleValue = false;
				DControl.MultiplePassword = false;
				DControl.Password = m_svcValue;
				// Restoring the saved flag, rather than clearing it, keeps the guard intact when
				// this setter runs inside another guarded write.
				m_init = bInit;
				SetState (ControlState.Loaded);
				}
			}

		public override bool MultipleValue
			{
			get { return m_multipleValue; }
			// The assigned value is ignored; any assignment enters the multiple-value state.
			set
				{
				bool bInit = m_init;
				m_init = m_multipleValue = true;
				DControl.MultiplePassword = true;
				m_init = bInit;
				SetState (ControlState.Loaded);
				}
			}

		public bool Empty
			{
			get { return String.IsNullOrEmpty (IsValueChanged ? DControl.Password : MultipleValue ? "x" : m_svcValue); }
			}

		#endregion

		#region Methods

		public static IDynControl CreateDynControl (Attributes a)
			{
			return new DynPasswordEdit ();
			}

		public static ClassInfo GetClassInfo ()
			{
			if (m_classInfo == null)
				{
				m_classInfo = new ClassInfo ();
				m_classInfo.SetName (Name);
				m_classInfo.SetProperties (DCProperties.ValueString);
				m_classInfo.createControl = new ClassInfo.CreateControlDelegate (CreateDynControl);
				m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate (WebDynPasswordEdit.CreateDynControl);
				}

			return m_classInfo;
			}

		public override void SetAttribute (string key, string val)
			{
			base.SetAttribute (key, val);
			switch (key)
				{
				case "width":
					DControl.SetSize (val, -1);
					break;
				case "height":
					DControl.Height = DynLayoutTools.ToInt (val);
					break;
				case "minval":
					DControl.MinLength = DynLayoutTools.ToInt (val);
					break;
				case "maxval":
					DControl.MaxLength = DynLayoutTools.ToInt (val);
					break;
				case "readonly":
					bool b = false;
					// bool.TryParse accepts "true" or "false" in any case; anything else leaves
					// the setting unchanged.
					if (bool.TryParse (val, out b))
						DControl.ReadOnly = b;
					break;
				case "charsdenied":
					CharsDenied = val;
					break;
				case "charsallowed":
					CharsAllowed = val;
					break;
				case "ConfirmPassword":
					DControl.ConfirmPassword = DynLayoutTools.ToBool (val);
					break;
				case "PasswordChar":
					// Only the first character of the value is used.
					DControl.PasswordChar = val [0];
					break;
				case "PolicyCheck":
					DControl.PolicyCheckEnabled = DynLayoutTools.ToBool (val);
					break;
				case "PolicyMinLength":
					DControl.PolicyMinLength = DynLayoutTools.ToInt (val);
					break;
				case "allowClearing":
					DControl.AllowClearing = DynLayoutTools.ToBool (val);
					break;
				case "allowedEncoding":
					DControl.AllowedEncoding = val;
					break;
				}
			}

		/// <summary>
		/// Null values are neither counted nor compared. With RequestCount 3 and values "a", "a",
		/// "a", the password is written on the third call; with "a" then "b", the second call sets
		/// MultipleValue and the password is never written.
		/// </summary>
		public override void AddValue (string id, Object val, ValueOptions vo = null)
			{
			if (val == null)
				return;

			string str = val.ToString();
			if (++ReceivedCount == 1)
				m_svcValue = str;
			else if (m_svcValue != str)
				MultipleValue = true;

			if (!MultipleValue && ReceivedCount == RequestCount)
				{
				bool bInit = m_init;
				m_init = true;
				DControl.Password = m_svcValue;
				m_init = bInit;
				SetState (ControlState.Loaded);
				}
			}

		public override Object Get (string key)
			{
			if (key == "Empty")
				return Empty.ToString ();

			else return base.Get (key);
			}

		/// <summary>
		/// Only "Value" is handled; other keys are dropped without reaching the base class.
		/// </summary>
		public override void Set (string key, object val)
			{
			if (val == null)
				return;

			if (key == "Value")
				ValueString = val.ToString ();
			}

		public override void Reset ()
			{
			m_init = true;
			base.Reset ();
			DControl.Reset ();
			DControl.MultiplePassword = false;
			m_init = false;
			}
		#endregion

		#endregion


		public override bool IsValidData ()
			{
			bool bValid;
			PasswordEdit.InvalidStatus invalid;
			PasswordEdit.PolicyCheck policyCheck;
			// A failing IsValid check sets the error status with the control's EntryNotValid text;
			// the returned result comes from the control's IsValidData property.
			bValid = DControl.IsValid (out invalid, out policyCheck);
			if (!bValid)
				SetStatus (Design.IxdalinStyle2018.ControlStatus.Error, PasswordEdit.EntryNotValid, null);

			return DControl.IsValidData;
			}

		public string CharsDenied
			{
			get
				{
				return DControl.CharsDenied;
				}
			set
				{
				DControl.CharsDenied = value;
				}
			}
		public string CharsAllowed
			{
			get
				{
				return DControl.CharsAllowed;
				}
			set
				{
				DControl.CharsAllowed = value;
				}
			}
		/// <summary>
		/// Ignores writes made while m_init is set; a user edit leaves the multiple-value state in
		/// both this wrapper and the control.
		/// </summary>
		private void OnValueChanged (PasswordEdit sender)
			{
			if (m_init)
				return;

			if (m_multipleValue)
				{
				m_multipleValue = false;
				DControl.MultiplePassword = false;
				}
			IsValueChanged = true;
			}

		private void this_KeyDown (object sender, KeyEventArgs e)
			{
			CheckControlKey (e.KeyCode, this);
			}
		}
	}
