/*
 * Holds the behaviour shared by desktop and web dynamic buttons, with the generic T choosing the
 * concrete control that the constructor creates. GetClassInfo registers both variants under the
 * "button" class name, and SetAttribute stores the label, the value to send and the help reference
 * for later use. OnClick first opens a help file if one is set, then either saves the configured
 * value to the targets and runs the OnSave script, or, with no value configured, marks the control
 * loaded and raises a value-changed event.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

using IxdalinControl = Britetec.Forms.ImageButton;
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynButtonControl : Controls.Web.Control
    {
    }

    public class DynButtonBase<T>
        : DynControl<Object>
        , IDynButton
        where T : class, IControl, new()
    {
        /// <summary>
        /// Static fields in a generic class are separate per closed type, so each
        /// DynButtonBase&lt;T&gt; variant caches its own ClassInfo.
        /// </summary>
        protected static ClassInfo m_classInfo;
        protected string m_valueToSend;
        private string m_help;

        /// <summary>
        /// Evaluates to null if m_control does not hold a T.
        /// </summary>
        public T DControl => m_control as T;

        /// <summary>
        /// classInfo for this kind of control
        /// </summary>
        public override ClassInfo ClassInfo => GetClassInfo();

        public override string ValueString
        {
            get { return DControl.Text; }
            set
            {
                DControl.Text = value;
                SetState(ControlState.Loaded);
            }
        }

        public override Padding DefaultMargin { get { return Padding.Empty; } }

        protected DynButtonBase()
        {
            m_control = Activator.CreateInstance<T>();
        }

        /// <summary>
        /// return unique classinfo object for this kind of controls :
        /// </summary>
        /// <returns></returns>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("button");
                m_classInfo.createControl = DynButton.CreateDynControl;
                // Both factories are registered here, so desktop and web layouts resolve "button"
                // to the matching variant.
                m_classInfo.createWebControl = WebDynButton.CreateDynControl;
            }

            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "name":
                    DControl.Text = DynLayoutTools.tr(Info.TranslationContext, val);
                    // The label mirrors the translated text rather than the raw attribute value.
                    Info.Label = DControl.Text;
                    break;
                case "valuetosend":
                    m_valueToSend = val;
                    break;
                case "enabled":
                    // Only a value that parses as true enables the button: "True" enables it,
                    // while "yes" or an empty value keeps it disabled.
                    AlwaysDisabled = !(bool.TryParse(val, out var b) && b);
                    break;
                case "help":
                    m_help = val;
                    break;
            }
        }

        public override void LoadValues()
        {
            SetState(ControlState.Loaded);
        }

        protected void This_KeyDown(object sender, KeyEventArgs e)
        {
            this.CheckControlKey(e.KeyCode, this);
        }

        #region button handling

        protected virtual void OnClick()
        {
            if (m_help != null)
            {
                var lang = Ut.GetLanguage();

                var binDir = Config.GetBinDirectory();
                var pluginHelp = false;
                var help = m_help;
                // A "VCA::" prefix selects plugin help, whose file lives under the plugin folder
                // and uses the plugin's own help name prefix.
                if (help.StartsWith("VCA::"))
                {
                    pluginHelp = true;
                    help = help.Substring("VCA::".Length);
                }


                var helpBase = pluginHelp ? Ut.GetPluginHelpBase(Info.IDynParentControl.IResourceView) : "Manager_";

                var helpNavigator = HelpNavigator.TopicId;
                object helpNavParam = 0;
                // A "Navigator=Param" value with exactly two parts clears help so the navigator
                // overload is used: "TopicId=123" opens TopicId with "123", while an unknown name
                // like "Foo=1" falls back to Topic with parameter 0.
                if (help.Contains("="))
                {
                    var p = help.Split('=');
                    if (p.Length == 2)
                    {
                        if (!Enum.TryParse(p[0], out helpNavigator))
                        {
                            helpNavigator = HelpNavigator.Topic;
                        }
                        else
                        {
                            helpNavParam = p[1];
                        }

                        help = null;
                    }
                }

                if (pluginHelp) binDir = binDir + @"\Ixdalin.VideoSDK5.Core\vca_plugins";


                var helpFile = helpBase + lang + ".chm";
                // The language-specific file is tried first, for example Manager_de.chm, then the
                // English one; if neither exists the method returns early, which also skips
                // sending any value.
                if (!File.Exists(binDir + @"\" + helpFile))
                {
                    helpFile = helpBase + "en.chm";
                }
                if (!File.Exists(binDir + @"\" + helpFile))
                {
                    return;
                }

                try
                {
                    if (help != null)
                        Help.ShowHelp(Control, binDir + @"\" + helpFile, help);
                    else
                    {
                        Help.ShowHelp(Control, binDir + @"\" + helpFile, helpNavigator, helpNavParam);
                    }
                }
                catch
                {
                }
            }

            // This runs after the help step, so a button with both help and a value to send does
            // both on one click.
            if (m_valueToSend != null)
            {
                var vts = m_valueToSend as Object;

                // A value with spaces is treated as hex bytes: spaces are removed and the string
                // is parsed, and a parse failure sends null.
                if (m_valueToSend.Contains(" "))
                {
                    byte[] b = null;
                    string s = new string(m_valueToSend.Where(ch => ch != ' ').ToArray());
                    try { b = Ut.ParseAsciiHexToByteArr(s, 0, 0); }
                    catch { }
                    vts = b;
                }

                // The expected number of responses is the camera count for video-input targets,
                // otherwise the device count, and SavedCount restarts at zero for this request.
                this.RequestCount = TargetMode == TargetMode.VideoInputs
                    ? Info.IDynParentControl.IResourceView.Targets.Cameras.Count()
                    : Info.IDynParentControl.IResourceView.Targets.Devices.Count();

                SavedCount = 0;
                this.SaveValue(this.Info.ID, vts, null);
                this.ExecuteScript(Methods.OnSave, null);
            }
            else
            {
                SetState(ControlState.Loaded);
                this.SendEventValueChanged();
            }
        }

        #endregion
    }

}
