using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Base entry rating panel
    /// </summary>
    public abstract class Entry
    {
        /// <summary>
        /// name/caption text of the row
        /// </summary>
        protected string m_name = string.Empty;
        /// <summary>
        /// description of the security/implication of the row
        /// </summary>
        protected string m_description = string.Empty;
        /// <summary>
        /// In case there is warning dependent on the feature state, the warning message is accumulated here
        /// </summary>
        protected List<string> m_warnings = new List<string>();
       /// <summary>
        /// Backup label
        /// </summary>
        private string m_label = string.Empty;
        /// <summary>
        /// Backup key
        /// </summary>
        private string m_key = string.Empty;

        /// <summary>
        /// Backup representation of the data
        /// </summary>
        public string LabelTranslated = string.Empty;
        /// <summary>
        /// List of machines that have this ButtonUsage
        /// </summary>
        public IEnumerable<IDevice> Devices = new List<IDevice>();
        /// <summary>
        /// Support for accumulation of the information
        /// </summary>
        protected IInfo m_info;
        protected string m_configureON;

        /// <summary>
        /// Used to access service list
        /// </summary>
        public ServiceList ServiceList;
        /// <summary>
        /// Backup caption representation of the data
        /// </summary>
        public string Label
        {
            get { return m_label; }
            set
            {
                m_label = value;
                // The key is derived from the label on every set, so the two always match.
                m_key = ControlManagerTools.GetSafeKey(m_label);
            }
        }
        /// <summary>
        /// Key/symbol representation of the data
        /// </summary>
        public string Key => m_key;
        /// <summary>
        /// Info backup
        /// </summary>
        public IInfo InfoBase => m_info;
        /// <summary>
        /// handle of information storage
        /// </summary>
        public string Name { get => m_name; }
        /// <summary>
        /// warning associated with the device's current state of the feature
        /// </summary>
        public string WarningMessage
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var warning in m_warnings)
                {
                    // Warnings are joined with CRLF with no trailing separator; no warnings gives
                    // an empty string.
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append(warning);
                }
                return sb.ToString();
            }
        }
        public string ConfigPage => m_configureON;



        /// <summary>
        /// Reset the data
        /// </summary>
        public void Reset()
        {
            m_info?.Reset();
            m_warnings.Clear();
        }
        /// <summary>
        /// virtual message
        /// </summary>
        public virtual string DecriptionMessage
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(m_description))
                {
                    sb.Append(m_description);
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Add warning
        /// </summary>
        /// <param name="warning"></param>
        public void AddWarning(string warning)
        {
            // Duplicate warnings are dropped, so repeated checks over several devices show a
            // message only once.
            if (m_warnings.Any(w => w == warning))
            {
                return;
            }
            m_warnings.Add(warning);
        }
        /// <summary>
        /// Remove warning
        /// </summary>
        public void ClearWarning()
        {
            m_warnings.Clear();
        }

        public Entry(string name,
            string label,
            string labelTranslated,
            IEnumerable<IDevice> devices,
            string description,
            string configureON)
        {
            m_name = name;
            // Concat keeps a lazy sequence over the passed devices, so later changes to that
            // collection show up in Devices; a null argument throws on enumeration.
            this.Devices = this.Devices.Concat(devices);
            Label = label;
            this.LabelTranslated = labelTranslated;
            m_description = description;
            m_configureON = configureON;
        }
    }

    /// <summary>
    /// Generic entru with info capsle stroading item of generic type implementing IInfo
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericEntry<T> : Entry where T : class, IInfo, new()
    {
        /// <summary>
        /// Typed stored information
        /// </summary>
        public T Info => m_info as T;

        /// <summary>
        /// Entry constructor
        /// </summary>
        public GenericEntry(string name, string label, string labelTranslated, 
            IEnumerable<IDevice> devices,
            string description,
            Func<Entry, DeviceRating> ratingMethod = null,
            Func<Entry, string> displayMethod = null,
              string configureON = null
            ) : base(name, label, labelTranslated, devices, description, configureON)
        {
            // T must implement IInfo with a parameterless constructor; the info gets a
            // back-reference to this entry so its rating delegate can receive it.
            m_info = new T();
            m_info.Entry = this;
            m_info.RatingMethod = ratingMethod;
            m_info.DisplayMethod = displayMethod;
        }

    }
    public class Entry2 : GenericEntry<Info>
    {
        public Entry2(string name, string label, string labelTranslated, 
            IEnumerable<IDevice> devices,
            string description,
            Func<Entry, DeviceRating> ratingMethod = null,
            Func<Entry, string> displayMethod = null,
              string configureON = null
            ) : base(name, label, labelTranslated, devices, description, ratingMethod, displayMethod, configureON)
        {
        }
    }
    /// <summary>
    /// Entry holding service related information
    /// </summary>
    public class ServiceEntry : GenericEntry<NetServiceInfo>
    {
        
        /// <summary>
        /// List of ProtocolType associated with the entry
        /// </summary>
        public List<System.Net.Sockets.ProtocolType> ProtocolTypes = new List<System.Net.Sockets.ProtocolType>();
        /// <summary>
        /// List of ports associated with the entry
        /// </summary>
        public List<ushort> Ports = new List<ushort>();
        /// <summary>
        /// Rating depending on the place serivice is stilkl considered safe if active
        /// </summary>
        public SeciuritySettings.NetworkType SafeIn = SeciuritySettings.NetworkType.dedicated;



        /// <summary>
        /// Constructor, 
        /// </summary>
        public ServiceEntry(string name, string label, string labelTranslated,
            IEnumerable<IDevice> devcies,
            string description,
            System.Net.Sockets.ProtocolType[] protocolTypes,
            ushort[] ports,
            SeciuritySettings.NetworkType safeIn,
            Func<Entry, DeviceRating> ratingMethod,
            string configPage = null)

            : base(name, label, labelTranslated, devcies, description, ratingMethod, null, configPage)
        {
            // Sets the same delegate the base constructor already stored.
            Info.RatingMethod = ratingMethod;
            ProtocolTypes.AddRange(protocolTypes);
            Ports.AddRange(ports);
            SafeIn = safeIn;
        }
        /// <summary>
        /// Constructor, 
        /// </summary>
        public ServiceEntry(string name, string label, string labelTranslated, 
            IEnumerable<IDevice> devcies,
            string description,
            bool @readonly,
            System.Net.Sockets.ProtocolType[] protocolTypes,
            ushort[] ports,
            SeciuritySettings.NetworkType safeIn, 
            Func<Entry, DeviceRating> ratingMethod, 
            string configPage = null)
             : this(name, label, labelTranslated, devcies, description, protocolTypes, ports, safeIn, ratingMethod, configPage)
        {
            Info.ReadOnly = @readonly;
        }
    }
}
