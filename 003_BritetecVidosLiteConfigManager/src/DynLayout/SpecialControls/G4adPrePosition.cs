/*
 * Wraps a G4adPrePositionControl in the dynamic layout framework and forwards values, write
 * confirmations, errors, freeze and reset to it. The inner panel builds its fields only when
 * FinishControlCreation runs, so any other call that reaches the panel's combo box must come after
 * that. The class also acts as a control group and keeps a list of child controls without
 * duplicates.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class G4adPrePosition : DynControl<G4adPrePositionControl>, IDynControlGroup
	{
		/// <summary>
		/// Child controls registered through AddControl; each control appears at most once.
		/// </summary>
		protected System.Collections.Generic.List<IDynControl>		m_childControls			= new System.Collections.Generic.List<IDynControl>();
		
		//##################################################################
		// class methods
		//##################################################################

    public override ClassInfo ClassInfo
    {
      get 
      { 
        return new ClassInfo("g4adpreposition", delegate(Attributes a) { return new G4adPrePosition(); }); 
      }
    }
    
		//##################################################################
		// public methods
		//##################################################################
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
			// Reset runs first so the inner panel's receive and save counters start at zero before
			// it sends its read requests.
			Reset();
			DControl.LoadValues();
		}

    public override void Reset()
    {
			base.Reset();
      DControl.Reset();
    }
		
		public override void AddValue( string id, object val, ValueOptions vo = null )
		{
			DControl.SetValue(id, val, vo);
		}

		public override void RWError(string id, ValueOptions vo)
		{
			// Errors are ignored while frozen, while the cover is visible, or without options,
			// since the inner panel reads the value id from the options' Tag.
			if( State == ControlState.Freeze || vo == null || CoverVisible)
				return;

			DControl.RWError(id, vo);
		}

		//##################################################################
		// constructor
		//##################################################################

		public G4adPrePosition ()
			: base()
		{
			m_control = new G4adPrePositionControl(this);
		}

		public override void FinishControlCreation()
		{
			// The pre-position selector, title box and tour combo exist only after this call.
			DControl.CreateControls();
		}

		public System.Collections.Generic.IEnumerable<IDynControl> ChildControls
		{
			get { return m_childControls; }
		}
		
		public void AddControl(IDynControl control)
		{
			// Adding a control that is already listed does nothing, so repeated registration keeps
			// a single entry.
			if(!m_childControls.Contains(control))
			{
				m_childControls.Add(control);
			}
		}
		
		public void RemoveControl(IDynControl control)
		{
			if(m_childControls.Contains(control))
			{
				m_childControls.Remove(control);
			}
		}
	}

}
