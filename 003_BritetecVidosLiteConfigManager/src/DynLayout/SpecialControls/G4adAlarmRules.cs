using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// Panel element for alarm rules that forwards loading, writing, resetting, freezing and
	/// read/write errors to its inner G4adAlarmRulesControl and keeps its own list of child
	/// elements.
	/// </summary>
	public class G4adAlarmRules: DynControl<G4adAlarmRulesControl>, IDynControlGroup
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public G4adAlarmRules()
		{
			m_control = new G4adAlarmRulesControl(this);
		}

		#endregion

		#region IDynControl Members

		public override ClassInfo ClassInfo => new ClassInfo("g4adalarmrules", a => new G4adAlarmRules());

		/// <summary>
		/// Signalizes that the controls are created and that the child controls
		/// Can be created.
		/// </summary>
		public override void FinishControlCreation()
		{
			// Child controls of the inner editor are created only after this element's own
			// controls exist.
			DControl.CreateControls();
		}

		#endregion

		#region IDynControlGroup Members

		public override void ValueWritten(string id, ValueOptions vo)
		{
			DControl.ValueWritten(id);
		}

		public override void Freeze(bool on)
		{
			base.Freeze(on);
			DControl.Freeze(on);
		}

		public override void LoadValues()
		{
			// Reset runs first so that values left from an earlier load are cleared before the
			// inner editor loads again.
			Reset();
			DControl.LoadValues();
		}

		public override void Reset()
		{
			base.Reset();
			DControl.Reset();
		}

		/// <summary>
		/// Adds the value specified with the id to the child control
		/// </summary>
		/// <param name="id">ID of the values</param>
		/// <param name="val">value</param>
		/// <param name="vo">options</param>
		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			DControl.SetValue(id, val, vo);
		}

		/// <summary>
		/// Signalizes that an read/write error has occured while getting/setting values
		/// </summary>
		/// <param name="id">wrong id</param>
		/// <param name="vo">id options</param>
		public override void RWError(string id, ValueOptions vo)
		{
			// Errors are dropped while frozen, when no options are given, when a tag is set whose
			// sTag lacks the "bicom:" prefix, or while the cover is shown.
			if (State == ControlState.Freeze || vo == null || (vo.Tag != null && !vo.sTag.StartsWith("bicom:")) || CoverVisible)
				return;

			DControl.RWError(id, vo);
		}
		#endregion

		#region List<IDynControl> Member

		protected List<IDynControl> m_childControls = new List<IDynControl>();
		public IEnumerable<IDynControl> ChildControls => m_childControls;

		public void AddControl(IDynControl control)
		{
			// Each control is kept at most once; adding a duplicate does nothing.
			if (!m_childControls.Contains(control))
				m_childControls.Add(control);
		}

		public void RemoveControl(IDynControl control)
		{
			if (m_childControls.Contains(control))
				m_childControls.Remove(control);
		}
		#endregion
	}
}
