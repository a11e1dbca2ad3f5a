/*
 * Sets up the WinForms date/time picker by wiring the styled picker's change and key events to the
 * base handlers and sizing it from the attributes.
 */
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   public class FormsDynDateTimePicker : DynDateTimePickerBase<DateTimePicker>
   {
      public FormsDynDateTimePicker(Attributes a)
      {
         DControl.ValueChanged += DControl_ValueChanged;
         DControl.KeyDown += FormsPicker_KeyDown;

         DynSizeTools.SetWidth(a, DControl);
      }
   }
}
