/*
 * Web date/time picker built on WebUserControl, adding no wiring of its own.
 */
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   public class WebDynDateTimePicker : DynDateTimePickerBase<WebUserControl>
   {
      public WebDynDateTimePicker() { }
   }
}
