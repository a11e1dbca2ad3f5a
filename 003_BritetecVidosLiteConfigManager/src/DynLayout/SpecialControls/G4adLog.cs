/*
 * Adapts a G4adLogControl to the dynamic layout framework by forwarding each lifecycle and value
 * call to that inner control. A ClassInfo is registered under "g4adlog", and the constructor
 * builds the inner control with this wrapper as its owner.
 */
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
   public class G4adLog : DynControl<G4adLogControl>
   {
      
      public override ClassInfo ClassInfo
      {
         get 
         {
            // The factory delegate ignores the layout attributes and always builds a plain
            // instance.
            return new ClassInfo("g4adlog", delegate(Attributes a){ return new G4adLog(); } ); 
         }
      }
      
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
         // Counters and state are cleared before the inner control issues new reads, so replies
         // are counted from zero.
         Reset();
         DControl.LoadValues();
      }

      public override void Reset()
      {
         base.Reset();
         DControl.Reset();
      }

      public override void AddValue(string id, object val, ValueOptions vo = null)
      {
         DControl.SetValue(id, val, vo);
      }
      
      public override void RWError(string id, ValueOptions vo)
      {
         // Errors are dropped while the control is frozen, covered, or when no value options are
         // given, because the inner control needs the options to classify the error.
         if(State == ControlState.Freeze || vo == null || CoverVisible)
            return;


         DControl.RWError(id, vo);
      }
      
      public G4adLog()
         : base()
      {
         m_control = new G4adLogControl(this);
      }

      
   }
}
