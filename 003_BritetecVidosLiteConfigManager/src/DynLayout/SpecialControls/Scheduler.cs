/*
 * Registers the recordingscheduler layout element with user-privilege properties, whose factory
 * builds a RecordingScheduler3 that gets its FormsRecordingScheduler from a lambda.
 */
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class Scheduler
    {
        static string tr(string text) => Translator.Translate("RecordingScheduler2", text);

        public static ClassInfo GetClassInfo()
        {
            var ci = new ClassInfo();
            ci.SetName("recordingscheduler");
            ci.SetProperties(DCProperties.UserPrivileges);
            ci.createControl = CreateDynControl;
            return ci;
        }

        /// <summary>
        /// The attributes are ignored; each call returns a new scheduler whose lambda builds the
        /// Forms part when called with a parent.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new RecordingScheduler3<FormsRecordingScheduler>((parent) => new FormsRecordingScheduler(parent));
        }
    }
}
