/*
 * Adapts a TranscoderSetupControl to the dynamic layout framework: loading, saving, resetting,
 * write confirmations, read/write errors and incoming values are all handed straight to the inner
 * control, which receives this wrapper when it is built. Its shared ClassInfo registers the name
 * "TranscoderSetup" with a desktop creation hook only.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class TranscoderSetup : DynControl<TranscoderSetupControl>
    {
        private static ClassInfo m_classInfo;
        override public ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new TranscoderSetup();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("TranscoderSetup");
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            // Resetting first means the load starts from a cleared control rather than on top of
            // earlier values.
            DControl.Reset();
            DControl.LoadValues();
        }

        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        public override void Reset()
        {
            DControl.Reset();
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        /// <summary>
        /// Reading asks the inner control for its text, but writing goes to the base property, so a
        /// set value is not passed down to the control.
        /// </summary>
        public override string GuiValue { get => DControl.GuiValue(); set => base.GuiValue = value; }

        public TranscoderSetup():base ()
        {
            m_control = new TranscoderSetupControl(this);
        }
    }
}
