/*
 * Answers the dynamic layout's read and write requests for two local stores: the "xpath:" manager
 * reads and writes settings elements, and the "winreg:" manager reads and writes registry values.
 * Each request first sets the operation kind and the command id on the ValueOptions. Every path
 * then ends with exactly one SendResponse or SendError, which is how the requesting control gets
 * its result or its error.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using ConfigFile = Britetec.VidosLite.Config.ConfigFile;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Values of the program's own settings: "xpath:/path db=appconfig" is an element of
    /// AppConfig.xml, "xpath:/path db=system" one of the current system configuration.
    /// </summary>
    public class XpathProtocolManager : ProtocolManager
    {
        public override string Protocol { get { return "xpath:"; } }

        public XpathProtocolManager(IResourceView resourceView)
            : base(resourceView)
        { }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            vo.IsReadOperation = true;
            vo.CommandID = id;
            ConfigFile cf = ConfigFile.AppConfig;
            // cf starts as AppConfig and is passed by ref, so the store is AppConfig unless
            // GetXpath changes cf.
            string xpath = SCUtil.GetXpath(id, ref cf);
            string value = cf == ConfigFile.AppConfig
                ? Britetec.VidosLite.Config.GetValue(cf, xpath, (string)null)
                : CurrentISystemConfig?.GetValue(xpath, null);
            if (value == null)
            {
                // A missing element is a read error; the control then shows its default value.
                vo.SendError(-1, "No value at " + xpath);
                return;
            }
            vo.SendResponse(value);
        }

        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            vo.IsReadOperation = false;
            vo.CommandID = id;
            ConfigFile cf = ConfigFile.AppConfig;
            string xpath = SCUtil.GetXpath(id, ref cf);
            if (cf == ConfigFile.AppConfig)
            {
                // Values are stored as strings, so Convert.ToString turns e.g. the int 5 into "5".
                Britetec.VidosLite.Config.SetValue(cf, xpath, System.Convert.ToString(val));
                // The handlers registered for this value (Settings.Add) act on the new value.
                Settings.Settings.SendMessage(xpath, System.Convert.ToString(val), Protocol);
            }
            else if (CurrentISystemConfig != null)
            {
                // Writes to the system configuration send no settings message; only AppConfig
                // writes reach the registered handlers.
                CurrentISystemConfig.SetValue(xpath, System.Convert.ToString(val));
            }
            else
            {
                vo.SendError(-1, "No system configuration");
                return;
            }
            // A null response marks a finished write.
            vo.SendResponse(null);
        }
    }

    /// <summary>
    /// Values of the Windows registry: "winreg:[(int)|(string)]HKEY_...\SubKey\Value".
    /// </summary>
    public class WinRegProtocolManager : ProtocolManager
    {
        /// <summary>
        /// This is passed as the default to GetValue. A result equal to it is reported as a read
        /// error instead of being shown.
        /// </summary>
        private const string ReadError = "__READ_ERROR__";

        public override string Protocol { get { return "winreg:"; } }

        public WinRegProtocolManager(IResourceView resourceView)
            : base(resourceView)
        { }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            vo.IsReadOperation = true;
            vo.CommandID = id;
            string value = RegistryAccess.GetValue(id, ReadError);
            if (value == ReadError)
            {
                vo.SendError(-1, "Registry value not readable");
                return;
            }
            vo.SendResponse(value);
        }

        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            vo.IsReadOperation = false;
            vo.CommandID = id;
            // The bool result decides between the error and the success response; val is passed on
            // without conversion.
            if (!RegistryAccess.SetValue(id, val))
            {
                vo.SendError(-1, "Registry value not writable");
                return;
            }
            vo.SendResponse(null);
        }
    }
}
