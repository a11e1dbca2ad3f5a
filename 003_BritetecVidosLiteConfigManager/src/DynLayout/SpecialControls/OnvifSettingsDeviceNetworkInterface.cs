/*
 * Reads and edits the ONVIF network interface settings of one or several selected devices:
 * interface addressing, default gateway, hostname, DNS, NTP, protocol ports, zero configuration
 * and discovery mode. LoadValues builds the list of ONVIF Get operations and the base control
 * fetches them. OnValuesReceived then fills every slave control through SetReceivedValues,
 * SetIPv6AddressAndPrefixLength and SetReceivedValuesGroupMisc, and CheckEnableControls finally
 * decides which controls stay locked. SaveValues turns only changed controls into Set requests and
 * skips any section whose leading control holds multiple values. OnValuesSaved resets devices that
 * need a reboot and records them, so the next LoadValues shows a reset message and starts queued
 * address replacements instead of querying. Errors reported through RWError are gathered and shown
 * when a load or save fails.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Net;
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Xml;
using Britetec;

#region SpecialControl

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Provides access to the onvif settings of the device network interface
    /// </summary>
    public class OnvifSettingsDeviceNetworkInterface : OnvifSettings
    {
        /// <summary>
        /// Cross reference ids of the dynamic controls used in this control
        /// </summary>
        public class CIDs
        {
            /// <summary>
            /// Each constant is both the key passed to GetSlave and the value compared with
            /// Info.ControlID in OnValueChanged, so a control is only reached if its id equals one
            /// of these strings.
            /// </summary>
            public const string DHCP_IPv4 = "DHCP_IPv4";
            public const string IPv4Address = "IPv4Address";
            public const string PrefixLengthIPv4 = "PrefixLengthIPv4";
            public const string DefaultGatewayIPv4 = "DefaultGatewayIPv4";
            public const string DHCP_IPv6 = "DHCP_IPv6";
            public const string IPv6Address = "IPv6Address";
            public const string PrefixLengthIPv6 = "PrefixLengthIPv6";
            public const string DefaultGatewayIPv6 = "DefaultGatewayIPv6";
            public const string HostnameFromDHCP = "HostnameFromDHCP";
            public const string HostnameName = "HostnameName";
            public const string DNSFromDHCP = "DNSFromDHCP";
            public const string DNSIPAddress = "DNSIPAddress";
            public const string NTPFromDHCP = "NTPFromDHCP";
            public const string NTPURL = "NTPURL";
            /// <summary>
            /// The six port ids follow the pattern protocol name plus "PortsEnabled" or "Ports",
            /// because SetReceivedValues builds them from the Name element of each NetworkProtocols
            /// entry; e.g. Name "RTSP" yields "RTSPPortsEnabled" and "RTSPPorts".
            /// </summary>
            public const string HTTPPortsEnabled = "HTTPPortsEnabled";
            public const string HTTPPorts = "HTTPPorts";
            public const string HTTPSPortsEnabled = "HTTPSPortsEnabled";
            public const string HTTPSPorts = "HTTPSPorts";
            public const string RTSPPortsEnabled = "RTSPPortsEnabled";
            public const string RTSPPorts = "RTSPPorts";
            public const string ZeroConfigurationEnabled = "ZeroConfigurationEnabled";
            public const string ZeroConfigurationAddresses = "ZeroConfigurationAddresses";
            /// <summary>
            /// Filled for every device without a support check, and written back as a single value
            /// through the Set counterpart of GetDiscoveryMode.
            /// </summary>
            public const string DiscoveryMode = "DiscoveryMode";
        }

        /// <summary>
        /// The identifier of the settings (see IOnvifSettings.SettingsID)
        /// </summary>
        public static string SettingsID { get { return "device.network.interface"; } }

        // translates the given text
        private string tr(string text) { return Translator.Translate("OnvifSettingsDeviceNetworkInterface", text); }

        /// <summary>
        /// Method calls after value of certain dynamic control has been changed
        /// </summary>
        /// <param name="iDynControl">dynamic control that has triggered the event</param>
        /// <param name="key">own key</param>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            // Without a control there is no ControlID to dispatch on, so nothing happens, not even
            // the base handling.
            if (iDynControl == null)
            {
                return;
            }

            // The base handler is called without forwarding the key argument.
            base.OnValueChanged(iDynControl);

            switch (iDynControl.Info.ControlID)
            {
                case CIDs.DHCP_IPv4:
                case CIDs.DHCP_IPv6:
                    // Both DHCP selectors share this branch, but only the IPv6 one refreshes the
                    // address and prefix, because SetIPv6AddressAndPrefixLength picks manual or
                    // automatically found values from the selector's current "Off" value.
                    if (iDynControl.Info.ControlID == CIDs.DHCP_IPv6)
                    {
                        SetIPv6AddressAndPrefixLength();
                    }
                    // A DHCP change rebuilds the hostname, DNS and NTP controls, since
                    // SetReceivedValuesGroupMisc forces their FromDHCP selectors to "false"
                    // depending on the IPv4 DHCP value. Every enable state is then recomputed.
                    SetReceivedValuesGroupMisc();
                    CheckEnableControls(CheckEnableControlsEn.All);
                    break;
                // Each FromDHCP or PortsEnabled toggle reevaluates only its own group in
                // CheckEnableControls and leaves the other controls as they are.
                case CIDs.HostnameFromDHCP:
                    CheckEnableControls(CheckEnableControlsEn.HostName);
                    break;
                case CIDs.DNSFromDHCP:
                    CheckEnableControls(CheckEnableControlsEn.DNS);
                    break;
                case CIDs.NTPFromDHCP:
                    CheckEnableControls(CheckEnableControlsEn.NTP);
                    break;
                case CIDs.HTTPPortsEnabled:
                    CheckEnableControls(CheckEnableControlsEn.HTTPPort);
                    break;
                case CIDs.HTTPSPortsEnabled:
                    CheckEnableControls(CheckEnableControlsEn.HTTPSPort);
                    break;
                case CIDs.RTSPPortsEnabled:
                    CheckEnableControls(CheckEnableControlsEn.RTSPPort);
                    break;
            }
        }

        #region Private members

        /// <summary>
        /// These hold whether IPv4 and IPv6 are enabled, across all selected devices. They are
        /// filled in SetReceivedValues and read by CheckEnableControls and
        /// SetIPv6AddressAndPrefixLength, which both treat a multiple or false result as disabled.
        /// </summary>
        private BoolValueContainer m_bvcIPv4Enabled = new BoolValueContainer();
        private BoolValueContainer m_bvcIPv6Enabled = new BoolValueContainer();
        /// <summary>
        /// Set in LoadValues only when the support container holds no multiple values and is true;
        /// cleared by Reset. It decides whether GetZeroConfiguration is requested and whether the
        /// zero configuration controls are filled from the devices.
        /// </summary>
        private bool m_zeroConfiguration;
        private bool m_dynDNSSupported;
        /// <summary>
        /// Same rule as the zero configuration flag; it decides whether GetNTP is requested and
        /// whether SetReceivedValuesGroupMisc reads NTP values.
        /// </summary>
        private bool m_ntpSupported;
        /// <summary>
        /// Devices reset by OnValuesSaved. A non-empty list turns the next LoadValues into a
        /// notification step that clears it.
        /// </summary>
        private ArrayList m_devicesToReboot = new ArrayList();
        /// <summary>
        /// Distinct error texts collected by RWError. A HashSet keeps a message reported by several
        /// controls or devices from appearing twice.
        /// </summary>
        private HashSet<String> m_errorMessage = new HashSet<string>();

        /// <summary>
        /// Enumeration for method CheckEnableControls()
        /// </summary>
        private enum CheckEnableControlsEn
        {
            /// <summary>
            /// All is used after a DHCP change and at the end of SetReceivedValues. Each other
            /// member selects a single region in CheckEnableControls.
            /// </summary>
            All = 0,
            DHCPv4 = 1,
            DHCPv6 = 2,
            HostName = 3,
            DNS = 4,
            NTP = 5,
            HTTPPort = 6,
            HTTPSPort = 7,
            RTSPPort = 8,
        }
    
        #endregion

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="parent">The dynamic onvif control</param>
        public OnvifSettingsDeviceNetworkInterface(OnvifBaseControl parent) : base(parent) { }

        /// <summary>
        /// Create new settings on demand, during runtime
        /// </summary>
        /// <param name="parent">using OnvifBaseControl to show where to place it</param>
        /// <returns>new settings, what ever they are</returns>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            // Each call returns a new instance bound to the given parent, with its own empty
            // reboot list and error set.
            return new OnvifSettingsDeviceNetworkInterface(parent);
        }

        /// <summary>
        /// Reset/clear the controls in the control
        /// </summary>
        public override void Reset()
        {
            // Reset clears the shown errors, the two enabled aggregates, the zero configuration
            // flag and the collected messages. m_devicesToReboot, m_dynDNSSupported and
            // m_ntpSupported keep their values, so a pending reboot notice survives a reset.
            this.ResetErrorMessageInAllGroups();

            this.m_bvcIPv4Enabled.Reset();
            this.m_bvcIPv6Enabled.Reset();

            this.m_zeroConfiguration = false;

            this.m_errorMessage.Clear();
        }

        /// <summary>
        /// Loads the values from the devices.
        /// </summary>
        public override void LoadValues()
        {
            // After a save that reset devices, this load does not query anything. It clears the
            // list, raises the value-received event and shows the reset-devices message, then
            // returns.
            if (m_devicesToReboot.Count > 0)
            {
                m_devicesToReboot.Clear();
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                m_onvifBaseControl.IDynControl.Info.IDynParentControl.ShowResetDevicesMessage(null);
                // Replacements are queued in SaveValues when the one selected device gets a new
                // address in the same IP family it is reached by. They start only here, after the
                // reset notice.
                if (SCReplaceDeviceItemCollection.Instance.Items > 0)
                {
                    SCReplaceDeviceItemCollection.Instance.StartReplace();
                }
                return;
            }

            // Each container receives one value per device. Devices without an OnvifDeviceClass
            // add nothing.
            BoolValueContainer bvcDynDNSSupported = new BoolValueContainer();
            BoolValueContainer bvcNtpSupported = new BoolValueContainer();
            BoolValueContainer bvcZeroConfigurationSupported = new BoolValueContainer();

            foreach (IDevice device in Devices)
            {
                if (device.OnvifDeviceClass != null)
                {
                    bvcDynDNSSupported.Value = device.OnvifDeviceClass.OnvifDeviceInfo.DynDNS;
                    bvcNtpSupported.Value = device.OnvifDeviceClass.OnvifDeviceInfo.NTP;
                    bvcZeroConfigurationSupported.Value = device.OnvifDeviceClass.OnvifDeviceInfo.ZeroConfiguration;
                }
            }

            // A feature counts as supported only when the container shows no multiple values and
            // its value is true. For example, one camera reporting NTP and one not gives a
            // multiple value, so m_ntpSupported is false.
            this.m_dynDNSSupported = !bvcDynDNSSupported.MultipleValue && bvcDynDNSSupported.Value;
            this.m_ntpSupported = !bvcNtpSupported.MultipleValue && bvcNtpSupported.Value;
            this.m_zeroConfiguration = !bvcZeroConfigurationSupported.MultipleValue && bvcZeroConfigurationSupported.Value;

            // The base control fetches these operations. Each Get path here is also the prefix of
            // the value paths read with GetOnvifValue in SetReceivedValues, and SaveValues derives
            // its Set counterpart from it.
            List<string> serviceOperations = new List<string>();
            serviceOperations.Add("onvif:/Device/GetNetworkInterfaces");
            serviceOperations.Add("onvif:/Device/GetNetworkDefaultGateway");
            serviceOperations.Add("onvif:/Device/GetHostname");
            serviceOperations.Add("onvif:/Device/GetDNS");
            // GetNTP and GetZeroConfiguration are requested only when supported. The matching "Not
            // supported" branches in SetReceivedValuesGroupMisc and SetReceivedValues then read no
            // values from them.
            if (m_ntpSupported)
            {
                serviceOperations.Add("onvif:/Device/GetNTP");
            }
            serviceOperations.Add("onvif:/Device/GetNetworkProtocols");
            if (m_zeroConfiguration)
            {
                serviceOperations.Add("onvif:/Device/GetZeroConfiguration");
            }
            serviceOperations.Add("onvif:/Device/GetDiscoveryMode");
            m_onvifBaseControl.LoadValues(serviceOperations);
        }

        /// <summary>
        /// Saving the values to the devices.
        /// </summary>
        public override void SaveValues()
        {
            // Requests are collected in this order and handed to the base control in one
            // SaveValues call at the end. When nothing changed, the list passed is empty.
            List<DeviceValueRequest> dvrs = new List<DeviceValueRequest>();
            DeviceValueRequest.Parameters methodParameters;

            #region IPv4 interface configuration
            // As in every section below, nothing is written while the leading control holds
            // multiple values, so differing settings across devices are not overwritten by the one
            // shown value.
            if (!GetSlave(CIDs.DHCP_IPv4).MultipleValue)
            {
                // SetReceivedValues fills the selector with the lowercase text of a bool, so
                // exactly "true" means DHCP on.
                bool bDHCPv4 = GetSlave(CIDs.DHCP_IPv4).ValueString == "true";
                bool bDHCPv4Changed = GetSlave(CIDs.DHCP_IPv4).IsValueChanged;
                // "<tds:DHCP>false</tds:DHCP>"
                if (bDHCPv4Changed)
                {
                    // The Set operation is derived from the Get operation name, and the XML
                    // element path is appended. The bool is written as lowercase "true" or
                    // "false".
                    dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkInterfaces") + "/NetworkInterfaces/IPv4/Config/DHCP", bDHCPv4.ToString().ToLower()));
                }
                // Manual fields are sent when edited or when DHCP itself changed. For example,
                // switching DHCP from true to false without touching the address still sends
                // Address, PrefixLength and the gateway with their shown values.
                if (!bDHCPv4)
                {
                    if (GetSlave(CIDs.IPv4Address).IsValueChanged || bDHCPv4Changed)
                    {
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkInterfaces") + "/NetworkInterfaces/IPv4/Config/Manual/Address", GetSlave(CIDs.IPv4Address).ValueString));
                    }
                    // "<tds:PrefixLength>0</tds:PrefixLength>"
                    if (GetSlave(CIDs.PrefixLengthIPv4).IsValueChanged || bDHCPv4Changed)
                    {
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkInterfaces") + "/NetworkInterfaces/IPv4/Config/Manual/PrefixLength", GetSlave(CIDs.PrefixLengthIPv4).ValueString));
                    }
                    // "<tds:IPv4Address>192.168.1.1</tds:IPv4Address>"
                    if (GetSlave(CIDs.DefaultGatewayIPv4).IsValueChanged || bDHCPv4Changed)
                    {
                        // The gateway belongs to a different Get operation than the interface, so
                        // its Set path is built from GetNetworkDefaultGateway.
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkDefaultGateway") + "/NetworkGateway/IPv4Address", GetSlave(CIDs.DefaultGatewayIPv4).ValueString));
                    }

                    // This applies only with exactly one selected device. If the device is reached
                    // over IPv4 and its address differs from the entered one, a replacement to the
                    // new address is queued, and LoadValues starts it when it handles pending
                    // resets.
                    if(Devices.Count() == 1)
                    {
                        var device = Devices.First();
                        if (device.URL.IPVersion == Url.IPVersionEn.IPv4 && device.URL.IpAddress != GetSlave(CIDs.IPv4Address).ValueString)
                        {
                            SCReplaceDeviceItemCollection.Instance.Add(device, GetSlave(CIDs.IPv4Address).ValueString, true);
                        }
                    }
                }
            }
            #endregion

            #region IPv6 interface configuration
            if (!GetSlave(CIDs.DHCP_IPv6).MultipleValue)
            {
                // IPv6 DHCP is a mode string, not a bool. It is sent exactly as shown, and only
                // "Off" counts as manual configuration.
                string strDHCPv6 = GetSlave(CIDs.DHCP_IPv6).ValueString;
                bool bDHCPv6Changed = GetSlave(CIDs.DHCP_IPv6).IsValueChanged;

                if (bDHCPv6Changed)
                {
                    dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkInterfaces") + "/NetworkInterfaces/IPv6/Config/DHCP", strDHCPv6));
                }
                if (strDHCPv6 == "Off")
                {
                    if (GetSlave(CIDs.IPv6Address).IsValueChanged || bDHCPv6Changed)
                    {
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkInterfaces") + "/NetworkInterfaces/IPv6/Config/Manual/Address", GetSlave(CIDs.IPv6Address).ValueString));
                    }
                    // "<tds:PrefixLength>0</tds:PrefixLength>"
                    if (GetSlave(CIDs.PrefixLengthIPv6).IsValueChanged || bDHCPv6Changed)
                    {
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkInterfaces") + "/NetworkInterfaces/IPv6/Config/Manual/PrefixLength", GetSlave(CIDs.PrefixLengthIPv6).ValueString));
                    }
                    if (GetSlave(CIDs.DefaultGatewayIPv6).IsValueChanged || bDHCPv6Changed)
                    {
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkDefaultGateway") + "/NetworkGateway/IPv6Address", GetSlave(CIDs.DefaultGatewayIPv6).ValueString));
                    }

                    // The single-device replacement rule of the IPv4 section, here for a device
                    // whose URL is IPv6.
                    if (Devices.Count() == 1 && Devices.First().URL.IPVersion == Url.IPVersionEn.IPv6 && Devices.First().URL.IpAddress != GetSlave(CIDs.IPv6Address).ValueString)
                    {
                        SCReplaceDeviceItemCollection.Instance.Add(Devices.First(), GetSlave(CIDs.IPv6Address).ValueString, true);
                    }
                }
            }
            #endregion

            #region Hostname configuration
            if (!GetSlave(CIDs.HostnameFromDHCP).MultipleValue)
            {
                // These two requests name SetHostnameFromDHCP and SetHostname directly, with
                // hand-built tds XML bodies, instead of deriving a path from a Get operation. The
                // name is sent only while FromDHCP is off and the name was edited.
                bool hostnameFromDHCP = GuardedConvert.ToBoolean(GetSlave(CIDs.HostnameFromDHCP).ValueString);
                if (GetSlave(CIDs.HostnameFromDHCP).IsValueChanged)
                {
                    dvrs.Add(new DeviceValueRequest("onvif:/Device/SetHostnameFromDHCP", "<tds:FromDHCP>" + (hostnameFromDHCP ? "true" : "false") + "</tds:FromDHCP>"));
                }
                if (!hostnameFromDHCP && GetSlave(CIDs.HostnameName).IsValueChanged)
                {
                    dvrs.Add(new DeviceValueRequest("onvif:/Device/SetHostname", "<tds:Name>" + GetSlave(CIDs.HostnameName).ValueString + "</tds:Name>"));
                }
            }
            #endregion

            #region DNS configuration
            if (!GetSlave(CIDs.DNSFromDHCP).MultipleValue)
            {
                bool dnsFromDHCP = GuardedConvert.ToBoolean(GetSlave(CIDs.DNSFromDHCP).ValueString);
                
                // FromDHCP is resent whenever the DNS address is edited, so a manual address is
                // always accompanied by the mode flag.
                if (GetSlave(CIDs.DNSFromDHCP).IsValueChanged || GetSlave(CIDs.DNSIPAddress).IsValueChanged)
                {
                    dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetDNS") + "/DNSInformation/FromDHCP", GetSlave(CIDs.DNSFromDHCP).ValueString));
                }

                if (!dnsFromDHCP && GetSlave(CIDs.DNSIPAddress).IsValueChanged)
                {
                    string strType = "";
                    Url url = new Url(NetUtil.GetFormattedIPv4IPv6Address(GetSlave(CIDs.DNSIPAddress).ValueString));
                    switch (url.IPVersion)
                    {
                        case Url.IPVersionEn.IPv4:
                            strType = "IPv4";
                            break;
                        case Url.IPVersionEn.IPv6:
                            strType = "IPv6";
                            break;
                    }
                    if (strType.Length > 0)
                    {
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetDNS") + "/DNSInformation/DNSManual/Type", strType));
                        dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetDNS") + "/DNSInformation/DNSManual/" + strType + "Address", GetSlave(CIDs.DNSIPAddress).ValueString));
                    }
                }
            }
            #endregion

            #region NTP configuration
            if (!GetSlave(CIDs.NTPFromDHCP).MultipleValue)
            {
                bool ntpFromDHCP = GuardedConvert.ToBoolean(GetSlave(CIDs.NTPFromDHCP).ValueString);
                // As with DNS, editing the server alone also resends the FromDHCP flag.
                if (GetSlave(CIDs.NTPFromDHCP).IsValueChanged || GetSlave(CIDs.NTPURL).IsValueChanged)
                {
                    dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/FromDHCP", GetSlave(CIDs.NTPFromDHCP).ValueString));
                }
                
                // NTP also accepts a domain name, sent with Type "DNS" and element "DNSname". Any
                // other parse result adds no manual entries.
                if (!ntpFromDHCP && GetSlave(CIDs.NTPURL).IsValueChanged)
                {
                    Url url = new Url(NetUtil.GetFormattedIPv4IPv6Address(GetSlave(CIDs.NTPURL).ValueString));
                    switch (url.IPVersion)
                    {
                        case Url.IPVersionEn.IPv4:
                            dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/NTPManual/Type", "IPv4"));
                            dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/NTPManual/IPv4Address", GetSlave(CIDs.NTPURL).ValueString));
                            break;
                        case Url.IPVersionEn.IPv6:
                            dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/NTPManual/Type", "IPv6"));
                            dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/NTPManual/IPv6Address", GetSlave(CIDs.NTPURL).ValueString));
                            break;
                        case Url.IPVersionEn.DomainName:
                            dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/NTPManual/Type", "DNS"));
                            dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNTP") + "/NTPInformation/NTPManual/DNSname", GetSlave(CIDs.NTPURL).ValueString));
                            break;
                    }
                }
            }
            #endregion


            // All three protocols share one parameter set, so at most one NetworkProtocols request
            // is sent. A protocol contributes its Enabled flag and first port when either of its
            // controls changed; e.g. HTTP enabled "true" with ports "80;8080" adds
            // HTTP-Enabled=true and HTTP-Port=80.
            methodParameters = new DeviceValueRequest.Parameters();
            #region Enable HTTP Port configuration
            if (!GetSlave(CIDs.HTTPPortsEnabled).MultipleValue)
            {
                if (GetSlave(CIDs.HTTPPortsEnabled).IsValueChanged || GetSlave(CIDs.HTTPPorts).IsValueChanged)
                {
                    methodParameters.Add("HTTP-Enabled", GetSlave(CIDs.HTTPPortsEnabled).ValueString);
                    methodParameters.Add("HTTP-Port", this.ParsePorts(GetSlave(CIDs.HTTPPorts).ValueString));
                }
            }
            #endregion
            #region Enable HTTPS Port configuration
            if (!GetSlave(CIDs.HTTPSPortsEnabled).MultipleValue)
            {
                if (GetSlave(CIDs.HTTPSPortsEnabled).IsValueChanged || GetSlave(CIDs.HTTPSPorts).IsValueChanged)
                {
                    methodParameters.Add("HTTPS-Enabled", GetSlave(CIDs.HTTPSPortsEnabled).ValueString);
                    methodParameters.Add("HTTPS-Port", this.ParsePorts(GetSlave(CIDs.HTTPSPorts).ValueString));
                }
            }
            #endregion
            #region Enable RTSP Port configuration
            if (!GetSlave(CIDs.RTSPPortsEnabled).MultipleValue)
            {
                if (GetSlave(CIDs.RTSPPortsEnabled).IsValueChanged || GetSlave(CIDs.RTSPPorts).IsValueChanged)
                {
                    methodParameters.Add("RTSP-Enabled", GetSlave(CIDs.RTSPPortsEnabled).ValueString);
                    methodParameters.Add("RTSP-Port", this.ParsePorts(GetSlave(CIDs.RTSPPorts).ValueString));
                }
            }
            #endregion
            // If no protocol changed, no request is added and the devices' protocol settings are
            // not written.
            if(methodParameters.Count > 0)
            {
                dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetNetworkProtocols") + "/NetworkProtocols", methodParameters));
            }
            #region ZeroConfiguration configuration

            if (!GetSlave(CIDs.ZeroConfigurationEnabled).MultipleValue)
            {
                // Only the Enabled flag is written; the addresses control is never sent.
                if (GetSlave(CIDs.ZeroConfigurationEnabled).IsValueChanged)
                {
                    // "<tds:Enabled>true</tds:Enabled>"
                    dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetZeroConfiguration") + "/ZeroConfiguration/Enabled", GetSlave(CIDs.ZeroConfigurationEnabled).ValueString));

                }
            }
            #endregion

            #region DiscoveryMode configuration

            if (!GetSlave(CIDs.DiscoveryMode).MultipleValue)
            {
                if (GetSlave(CIDs.DiscoveryMode).IsValueChanged)
                {
                    // "<tds:DiscoveryMode>Discoverable</tds:DiscoveryMode>"
                    dvrs.Add(new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation("onvif:/Device/GetDiscoveryMode") + "/DiscoveryMode", GetSlave(CIDs.DiscoveryMode).ValueString));
                }
            }
            #endregion

            // The base control reports completion back through OnValuesSaved.
            m_onvifBaseControl.SaveValues(dvrs);
        }

        /// <summary>
        /// Called from OnValuesReceived after a successful load, it fills every slave control from
        /// each device's ONVIF answers. The slaves are reset first, so the AddValue calls below
        /// start from an empty state for this load.
        /// </summary>
        private void SetReceivedValues()
        {
            ResetSlaveControls();

            #region IPv4/IPv6 interface configuration
            foreach (Device device in Devices)
            {
                // Every device is visited, so the aggregates reflect all selected devices. A
                // multiple or false result skips filling that family below.
                m_bvcIPv4Enabled.Value = GuardedConvert.ToBoolean(device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv4/Enabled"));
                m_bvcIPv6Enabled.Value = GuardedConvert.ToBoolean(device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv6/Enabled"));
            }

            if (!m_bvcIPv4Enabled.MultipleValue && m_bvcIPv4Enabled.Value)
            {
                string strNode;
                foreach (Device device in Devices)
                {
                    bool bDHCPv4 = GuardedConvert.ToBoolean(device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv4/Config/DHCP"));
                    // The device's DHCP setting picks the subtree holding the address. For
                    // example, DHCP true reads ".../IPv4/Config/FromDHCP/Address" and false reads
                    // ".../Manual/Address".
                    if (bDHCPv4)
                    {
                        strNode = "FromDHCP";
                    }
                    else
                    {
                        strNode = "Manual";
                    }

                    // Lowercasing gives exactly "true" or "false", the strings SaveValues and
                    // CheckEnableControls compare with.
                    GetSlave(CIDs.DHCP_IPv4).AddValue(null, bDHCPv4.ToString().ToLower());
                    GetSlave(CIDs.IPv4Address).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv4/Config/" + strNode + "/Address"));
                    GetSlave(CIDs.PrefixLengthIPv4).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv4/Config/" + strNode + "/PrefixLength"));
                    GetSlave(CIDs.DefaultGatewayIPv4).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkDefaultGateway" + "/NetworkGateway/IPv4Address"));
                }
            }

            if (!m_bvcIPv6Enabled.MultipleValue && m_bvcIPv6Enabled.Value)
            {
                foreach (Device device in Devices)
                {
                    // Address and prefix are not read here. SetIPv6AddressAndPrefixLength fills
                    // them after this loop, because their source depends on the DHCP mode now held
                    // by the selector.
                    GetSlave(CIDs.DHCP_IPv6).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv6/Config/DHCP"));
                    GetSlave(CIDs.DefaultGatewayIPv6).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkDefaultGateway" + "/NetworkGateway/IPv6Address"));
                }
            }

            // handle, druing detection of values, false selection of combo
            if (GetSlave(CIDs.DHCP_IPv6).State == ControlState.Loading)
            {
                // A control still in the Loading state here was not filled above, for example when
                // the IPv6 loop was skipped. Its text is set to empty.
                GetSlave(CIDs.DHCP_IPv6).ValueString = "";
            }
            if (GetSlave(CIDs.DefaultGatewayIPv6).State == ControlState.Loading)
            {
                GetSlave(CIDs.DefaultGatewayIPv6).ValueString = "";
            }
            #endregion

            // Order matters: this reads the DHCP_IPv6 value set just above, and the following call
            // reads the DHCP_IPv4 value set earlier.
            SetIPv6AddressAndPrefixLength();

            SetReceivedValuesGroupMisc();

            #region Network service configuration

            foreach (Device device in Devices)
            {
                // The raw response node is read instead of single value paths, because the
                // response holds a repeated list of NetworkProtocols entries.
                XmlNode xmlNetworkProtocols = device.OnvifDeviceClass.GetServiceOperationNode("Device/GetNetworkProtocols", false, true);
                if (xmlNetworkProtocols != null)
                {
                    foreach (XmlNode xmlNetworkProtocol in xmlNetworkProtocols.ChildNodes)
                    {
                        if (xmlNetworkProtocol.LocalName == "NetworkProtocols")
                        {
                            string name = "";
                            string port = "";

                            // Children are read in document order, and Name must come before
                            // Enabled, since the enabled control id is built from the name seen so
                            // far. For example, Name "HTTPS" followed by Enabled "true" adds
                            // "true" to HTTPSPortsEnabled.
                            foreach (XmlNode xmlNetProtocol in xmlNetworkProtocol.ChildNodes)
                            {
                                switch (xmlNetProtocol.LocalName)
                                {
                                    case "Name":
                                        name = xmlNetProtocol.InnerText;
                                        break;
                                    case "Enabled":
                                        GetSlave(name + "PortsEnabled").AddValue(null, xmlNetProtocol.InnerText);
                                        break;
                                    case "Port":
                                        // Only the first Port element of a protocol is kept.
                                        // ParsePorts likewise sends one port when saving.
                                        if (port.Length <= 0)
                                        {
                                            port = port + xmlNetProtocol.InnerText;
                                        }
                                        break;
                                }
                            }
                            // The port is added after all children have been read, keyed by the
                            // protocol name plus "Ports".
                            GetSlave(name + "Ports").AddValue(null, port);
                        }
                    }
                }
            }

            // handle, druing detection of values, false selection of combo
            if (GetSlave(CIDs.HTTPPortsEnabled).State == ControlState.Loading)
            {
                // A toggle left empty makes CheckEnableControls lock both the toggle and its port
                // box, since it tests for an empty value.
                GetSlave(CIDs.HTTPPortsEnabled).ValueString = "";
            }
            if (GetSlave(CIDs.HTTPSPortsEnabled).State == ControlState.Loading)
            {
                GetSlave(CIDs.HTTPSPortsEnabled).ValueString = "";
            }
            if (GetSlave(CIDs.RTSPPortsEnabled).State == ControlState.Loading)
            {
                GetSlave(CIDs.RTSPPortsEnabled).ValueString = "";
            }
            #endregion

            #region Zero Configuration
            if (!this.m_zeroConfiguration)
            {
                GetSlave(CIDs.ZeroConfigurationEnabled).AlwaysDisabled = true;
                // When zero configuration is unsupported, the toggle is locked for good and the
                // addresses control shows the translated "Not supported" text instead of device
                // values.
                GetSlave(CIDs.ZeroConfigurationAddresses).AddValue(null, this.tr("Not supported"));
            }
            else
            {
                foreach (Device device in Devices)
                {
                    // Both values are collected per device, so devices with different settings
                    // show as multiple values.
                    GetSlave(CIDs.ZeroConfigurationEnabled).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetZeroConfiguration" + "/ZeroConfiguration/Enabled"));
                    GetSlave(CIDs.ZeroConfigurationAddresses).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetZeroConfiguration" + "/ZeroConfiguration/Addresses"));
                }
            }
            #endregion

            #region DiscoveryMode
            foreach (Device device in Devices)
            {
                // Discovery mode has no support check here; its Get is always requested in
                // LoadValues.
                GetSlave(CIDs.DiscoveryMode).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetDiscoveryMode" + "/DiscoveryMode"));
            }
            #endregion

            // handle, druing detection of values, false selection of combo
            if (GetSlave(CIDs.HostnameFromDHCP).State == ControlState.Loading)
            {
                GetSlave(CIDs.HostnameFromDHCP).ValueString = "";
            }
            if (GetSlave(CIDs.DNSFromDHCP).State == ControlState.Loading)
            {
                GetSlave(CIDs.DNSFromDHCP).ValueString = "";
            }
            if (GetSlave(CIDs.NTPFromDHCP).State == ControlState.Loading)
            {
                GetSlave(CIDs.NTPFromDHCP).ValueString = "";
            }
            if (GetSlave(CIDs.ZeroConfigurationEnabled).State == ControlState.Loading)
            {
                GetSlave(CIDs.ZeroConfigurationEnabled).ValueString = "";
            }
            if (GetSlave(CIDs.ZeroConfigurationAddresses).State == ControlState.Loading)
            {
                GetSlave(CIDs.ZeroConfigurationAddresses).ValueString = "";
            }
            // Enable states are computed last, once every value they depend on has been set.
            CheckEnableControls(CheckEnableControlsEn.All);
        }

        /// <summary>
        /// Refreshes only the IPv6 address and prefix controls. It therefore also runs on a
        /// DHCP_IPv6 change, to switch between manual values and an address found by
        /// GetAnyIPv6Address.
        /// </summary>
        private void SetIPv6AddressAndPrefixLength()
        {
            ResetSlaveControls(new string[] { CIDs.IPv6Address, CIDs.PrefixLengthIPv6 });
            #region IPv6 interface configuration
            if (!m_bvcIPv6Enabled.MultipleValue && m_bvcIPv6Enabled.Value)
            {
                foreach (Device device in Devices)
                {
                    // The choice uses the selector's shown value, not each device's own mode.
                    // After the user picks "Off", the devices' stored manual values appear.
                    if (GetSlave(CIDs.DHCP_IPv6).ValueString == "Off")
                    {
                        GetSlave(CIDs.IPv6Address).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv6/Config/Manual/Address"));
                        GetSlave(CIDs.PrefixLengthIPv6).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNetworkInterfaces" + "/NetworkInterfaces/IPv6/Config/Manual/PrefixLength"));
                    }
                    else
                    {
                        string address = "";
                        string prefixLength = "";
                        // GetAnyIPv6Address fills the two ref strings. When it returns false,
                        // nothing is added for that device.
                        if (OnvifTools.GetAnyIPv6Address(device.OnvifDeviceClass, ref address, ref prefixLength))
                        {
                            GetSlave(CIDs.IPv6Address).AddValue(null, address);
                            GetSlave(CIDs.PrefixLengthIPv6).AddValue(null, prefixLength);
                        }
                    }
                }
            }
            // handle, druing detection of values, false selection of combo
            if (GetSlave(CIDs.IPv6Address).State == ControlState.Loading)
            {
                // If nothing was added, for instance because IPv6 is disabled or differs across
                // devices, the Loading text is cleared.
                GetSlave(CIDs.IPv6Address).ValueString = "";
            }
            if (GetSlave(CIDs.PrefixLengthIPv6).State == ControlState.Loading)
            {
                GetSlave(CIDs.PrefixLengthIPv6).ValueString = "";
            }
            #endregion
        }

        /// <summary>
        /// Rebuilds the hostname, DNS and NTP controls. It runs both on load and on DHCP changes,
        /// so it first resets these six controls.
        /// </summary>
        private void SetReceivedValuesGroupMisc()
        {
            ResetSlaveControls(new string[] {
                CIDs.HostnameFromDHCP, CIDs.HostnameName,
                CIDs.DNSFromDHCP, CIDs.DNSIPAddress,
                CIDs.NTPFromDHCP, CIDs.NTPURL
            });

            string strNode = "";
            // True when IPv4 DHCP shows "false" or holds multiple values. Every FromDHCP selector
            // in this method is then filled with "false", whatever the device reports; e.g. one
            // device with static IPv4 and hostname FromDHCP true still shows "false".
            bool bDebugFixDHCP = (GetSlave(CIDs.DHCP_IPv4).ValueString == "false" || GetSlave(CIDs.DHCP_IPv4).MultipleValue);
            #region Hostname configuration
            foreach (Device device in Devices)
            {
                if (bDebugFixDHCP)
                {
                    GetSlave(CIDs.HostnameFromDHCP).AddValue(null, "false");
                }
                else
                {
                    GetSlave(CIDs.HostnameFromDHCP).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetHostname" + "/HostnameInformation/FromDHCP"));
                }
                // The hostname is always read, even when the FromDHCP selector is forced to
                // "false".
                GetSlave(CIDs.HostnameName).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetHostname" + "/HostnameInformation/Name"));
            }
            #endregion

            #region DNS configuration
            foreach (Device device in Devices)
            {
                // The device's own DNS mode still selects the subtree holding the address, even
                // when the selector shows the forced "false".
                bool bFromDHCP = GuardedConvert.ToBoolean(device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetDNS" + "/DNSInformation/FromDHCP"));
                if (bFromDHCP)
                {
                    strNode = "DNSFromDHCP";
                }
                else
                {
                    strNode = "DNSManual";
                }
                if (bDebugFixDHCP)
                {
                    GetSlave(CIDs.DNSFromDHCP).AddValue(null, "false");
                }
                else
                {
                    GetSlave(CIDs.DNSFromDHCP).AddValue(null, bFromDHCP.ToString().ToLower());
                }
                // The type names the address element. For example, Type "IPv6" reads
                // ".../DNSManual/IPv6Address".
                string type = device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetDNS" + "/DNSInformation/" + strNode + "/Type");
                GetSlave(CIDs.DNSIPAddress).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetDNS" + "/DNSInformation/" + strNode + "/" + type + "Address"));
            }
            #endregion

            if (!this.m_ntpSupported)
            {
                GetSlave(CIDs.NTPFromDHCP).AlwaysDisabled = true;
                // When NTP is unsupported, the selector is locked and the URL box shows "Not
                // supported". No NTP value is read, since GetNTP was not requested.
                GetSlave(CIDs.NTPURL).AddValue(null, this.tr("Not supported"));
            }
            else
            {
                #region NTP configuration
                foreach (Device device in Devices)
                {
                    bool bFromDHCP = GuardedConvert.ToBoolean(device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNTP" + "/NTPInformation/FromDHCP"));
                    if (bFromDHCP)
                    {
                        strNode = "NTPFromDHCP";
                    }
                    else
                    {
                        strNode = "NTPManual";
                    }
                    if (bDebugFixDHCP)
                    {
                        GetSlave(CIDs.NTPFromDHCP).AddValue(null, "false");
                    }
                    else
                    {
                        GetSlave(CIDs.NTPFromDHCP).AddValue(null, bFromDHCP.ToString().ToLower());
                    }
                    string ntpManualType = "";
                    // Maps the reported type to the element holding the server. An unknown or
                    // missing type leaves the name empty, so the path read ends in "/".
                    switch (device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNTP" + "/NTPInformation/" + strNode + "/Type"))
                    {
                        case "IPv4":
                            ntpManualType = "IPv4Address";
                            break;
                        case "IPv6":
                            ntpManualType = "IPv6Address";
                            break;
                        case "DNS":
                            ntpManualType = "DNSname";
                            break;
                    }
                    GetSlave(CIDs.NTPURL).AddValue(null, device.OnvifDeviceClass.GetOnvifValue("onvif:/Device/GetNTP" + "/NTPInformation/" + strNode + "/" + ntpManualType));
                }
                #endregion
            }
        }

        /// <summary>
        /// Sets AlwaysDisabled for the selected region, or all regions, from the controls' current
        /// values. The three flags are computed once, before any region is handled.
        /// </summary>
        private void CheckEnableControls(CheckEnableControlsEn controls)
        {
            // True when IPv4 DHCP is on or holds multiple values. Manual IPv4 fields are then
            // locked, while the FromDHCP selectors stay usable.
            bool bFixDHCPv4Invalid = GetSlave(CIDs.DHCP_IPv4).MultipleValue || GetSlave(CIDs.DHCP_IPv4).ValueString == "true";
            // True for any IPv6 mode other than "Off", including an empty or multiple value.
            bool bFixDHCPv6Invalid = GetSlave(CIDs.DHCP_IPv6).MultipleValue || GetSlave(CIDs.DHCP_IPv6).ValueString != "Off";
            // False only when the IPv4 selector holds multiple values and does not read "false".
            // The hostname, DNS and NTP text boxes are then locked whatever their selectors show.
            bool bFixDHCPv4Valid = !GetSlave(CIDs.DHCP_IPv4).MultipleValue || GetSlave(CIDs.DHCP_IPv4).ValueString == "false";
            #region Enable IPv4 ControlMode buttons
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.DHCPv4)
            {
                // The DHCP selector itself is locked unless IPv4 is enabled on all devices alike.
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.DHCP_IPv4 }, this.m_bvcIPv4Enabled.MultipleValue || !this.m_bvcIPv4Enabled.Value, false);
                // Manual IPv4 fields are editable only when IPv4 is uniformly enabled and DHCP
                // shows "false". For example, a single device with DHCP "true" keeps address,
                // prefix and gateway locked.
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.IPv4Address, CIDs.PrefixLengthIPv4, CIDs.DefaultGatewayIPv4 }, (this.m_bvcIPv4Enabled.MultipleValue || !this.m_bvcIPv4Enabled.Value) || bFixDHCPv4Invalid, false);

                if(Devices.Count() > 1)
                {
                    // With several devices, the address stays locked while prefix and gateway can
                    // still be edited for all of them, so one address cannot be entered for
                    // several devices at once.
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.IPv4Address }, true, false);
                }
            }
            #endregion

            #region Enable IPv6 ControlMode buttons
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.DHCPv6)
            {
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.DHCP_IPv6 }, this.m_bvcIPv6Enabled.MultipleValue || !this.m_bvcIPv6Enabled.Value, false);
                // Manual IPv6 fields unlock only when IPv6 is uniformly enabled and the mode is
                // exactly "Off".
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.IPv6Address, CIDs.PrefixLengthIPv6, CIDs.DefaultGatewayIPv6 }, (this.m_bvcIPv6Enabled.MultipleValue || !this.m_bvcIPv6Enabled.Value) || bFixDHCPv6Invalid, false);
            }
            #endregion

            #region Enable HTTP TextBoxes
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.HTTPPort)
            {
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.HTTPPortsEnabled }, GetSlave(CIDs.HTTPPortsEnabled).ValueString.Length == 0, false);
                // An empty toggle value means no protocol entry was loaded, so both toggle and
                // port box are locked. A "false" toggle locks only the port box.
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.HTTPPorts }, GetSlave(CIDs.HTTPPortsEnabled).ValueString.Length == 0 || GetSlave(CIDs.HTTPPortsEnabled).ValueString == "false", false);
            }
            #endregion
            #region Enable HTTPS TextBoxes
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.HTTPSPort)
            {
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.HTTPSPortsEnabled }, GetSlave(CIDs.HTTPSPortsEnabled).ValueString.Length == 0, false);
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.HTTPSPorts }, GetSlave(CIDs.HTTPSPortsEnabled).ValueString.Length == 0 || GetSlave(CIDs.HTTPSPortsEnabled).ValueString == "false", false);
            }
            #endregion
            #region Enable RTSP TextBoxes
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.RTSPPort)
            {
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.RTSPPortsEnabled }, GetSlave(CIDs.RTSPPortsEnabled).ValueString.Length == 0, false);
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.RTSPPorts }, GetSlave(CIDs.RTSPPortsEnabled).ValueString.Length == 0 || GetSlave(CIDs.RTSPPortsEnabled).ValueString == "false", false);
            }
            #endregion

            #region Hostname TextBox
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.HostName)
            {
                // The selector is locked unless IPv4 DHCP shows "true" or differs. The name box is
                // locked when bFixDHCPv4Valid is false or the selector shows "true" or differs;
                // e.g. DHCP "false" with the forced selector "false" leaves the name editable.
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.HostnameFromDHCP }, !bFixDHCPv4Invalid, false);
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.HostnameName }, !bFixDHCPv4Valid || (GetSlave(CIDs.HostnameFromDHCP).MultipleValue || GetSlave(CIDs.HostnameFromDHCP).ValueString == "true"), false);
            }
            #endregion
            #region DNS TextBox
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.DNS)
            {
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.DNSFromDHCP }, !bFixDHCPv4Invalid, false);
                // Same rule as the hostname: the DNS address is editable only when its selector
                // reads exactly "false".
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.DNSIPAddress }, !bFixDHCPv4Valid || (GetSlave(CIDs.DNSFromDHCP).MultipleValue || GetSlave(CIDs.DNSFromDHCP).ValueString == "true"), false);
            }
            #endregion
            #region NTP TextBox
            if (controls == CheckEnableControlsEn.All || controls == CheckEnableControlsEn.NTP)
            {
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.NTPFromDHCP }, !bFixDHCPv4Invalid, false);
                // Same rule again for NTP. When NTP is unsupported, the selector was already
                // locked for good in SetReceivedValuesGroupMisc.
                SetSlaveControlsAlwaysDisabled(new string[] { CIDs.NTPURL }, !bFixDHCPv4Valid || (GetSlave(CIDs.NTPFromDHCP).MultipleValue || GetSlave(CIDs.NTPFromDHCP).ValueString == "true"), false);
            }
            #endregion
        }

        /// <summary>
        /// Check if all provided data are valide, for example IP-adresses.
        /// </summary>
        public override bool IsValidData(ref string message)
        {
            // Only changed fields are checked, in a fixed order. The first failure sets a
            // translated message and returns false, so later fields are not examined in that call.
            string value = "";
            Url url = null;

            if (GetSlave(CIDs.IPv4Address).IsValueChanged)
            {
                value = GetSlave(CIDs.IPv4Address).ValueString;
                if (value.Length == 0)
                {
                    message = this.tr("Ethernet IPv4: IP address is missing.");
                    return false;
                }
                // The all-zero address is rejected before any parsing, with the same message as an
                // unparsable one.
                if (value == "0.0.0.0")
                {
                    message = this.tr("Ethernet IPv4: IP address is invalid.");
                    return false;
                }
                url = new Url(value);
                if (url.IPVersion != Url.IPVersionEn.IPv4)
                {
                    message = this.tr("Ethernet IPv4: IP address is invalid.");
                    return false;
                }
            }

            if (GetSlave(CIDs.DefaultGatewayIPv4).IsValueChanged)
            {
                // The gateway must parse as IPv4. Unlike the address, it has no separate message
                // for an empty value.
                url = new Url(GetSlave(CIDs.DefaultGatewayIPv4).ValueString);
                if (url.IPVersion != Url.IPVersionEn.IPv4)
                {
                    message = this.tr("Ethernet IPv4: default gateway is invalid.");
                    return false;
                }
            }

            if (GetSlave(CIDs.HostnameName).IsValueChanged)
            {
                value = GetSlave(CIDs.HostnameName).ValueString;
                // An empty hostname is accepted. A non-empty one must not be classified as Unknown
                // by Uri.CheckHostName, which also lets IPv4 and IPv6 literals through.
                if (value.Length > 0)
                {
                    if (Uri.CheckHostName(value) == UriHostNameType.Unknown)
                    {
                        message = this.tr("Host name is invalid.");
                        return false;
                    }
                }
            }

            if (GetSlave(CIDs.DNSIPAddress).IsValueChanged)
            {
                value = GetSlave(CIDs.DNSIPAddress).ValueString;
                if (value.Length > 0)
                {
                    // The DNS server must be an IPv4 or IPv6 literal; empty input skips the check.
                    url = new Url(value);
                    switch (url.IPVersion)
                    {
                        case Url.IPVersionEn.IPv4:
                        case Url.IPVersionEn.IPv6:
                            break;
                        default:
                            message = this.tr("DNS address is invalid.");
                            return false;
                    }
                }
            }

            if (GetSlave(CIDs.NTPURL).IsValueChanged)
            {
                value = GetSlave(CIDs.NTPURL).ValueString;
                if (value.Length > 0)
                {
                    // NTP additionally accepts a domain name, matching the "DNS" type SaveValues
                    // writes for it.
                    url = new Url(value);
                    switch (url.IPVersion)
                    {
                        case Url.IPVersionEn.IPv4:
                        case Url.IPVersionEn.IPv6:
                        case Url.IPVersionEn.DomainName:
                            break;
                        default:
                            message = this.tr("NTP server address is invalid.");
                            return false;
                    }
                }
            }
            // Reached only when every changed field passed, and message is left untouched in that
            // case.
            return true;
        }

        /// <summary>
        /// Returns a valid port number in a string.
        /// </summary>
        /// <param name="val">port number or list of numbers</param>
        private string ParsePorts(string val)
        {
            // Returns only the first ";"-separated entry as a number, e.g. "80;8080" gives "80"; a
            // value that does not convert to UInt16 (such as "70000" or text) gives "0", and empty
            // input gives "".
            if (val.Length == 0)
            {
                return "";
            }
            string[] ports = val.Split(";".ToCharArray());
            if (ports == null || ports.Length == 0)
            {
                return "";
            }
            int port = 0;
            try
            {
                // An empty first entry, e.g. ";80", also fails conversion and yields "0".
                port = Convert.ToUInt16(ports[0]);
            }
            catch { }
            return port.ToString();
        }

        /// <summary>
        /// Method validates values on the way up (from devices).
        /// </summary>
        /// <param name="successful">
        /// true = each onvif service operation was successful.
        /// false = at least one onvif service operation failed.
        /// </param>
        public override bool OnValuesReceived(bool successful)
        {
            // On success the controls are filled and true is returned. On failure nothing is
            // filled, the collected RWError messages are shown in all groups, and false is
            // returned.
            if (successful)
            {
                this.SetReceivedValues();
                return true;
            }
            else
            {
                this.SetErrorMessageInAllGroups(this.m_errorMessage);
            }
            return false;
        }

        /// <summary>
        /// Method is called after method SaveValues has been completed.
        /// After successful onvif SET-Methods the devices that need a reboot are reset.
        /// </summary>
        /// <param name="successful">
        /// true = each onvif service operation was successful.
        /// false = at least one onvif service operation failed.
        /// </param>
        public override void OnValuesSaved(bool successful)
        {
            // Only a fully successful save triggers resets. The list is rebuilt from the devices
            // flagged RebootNeeded, each of them is reset with ResetHardware(true), and the next
            // LoadValues reports them.
            if (successful)
            {
                this.m_devicesToReboot.Clear();
                foreach (IDevice device in Devices)
                {
                    if (device.RebootNeeded)
                    {
                        this.m_devicesToReboot.Add(device);
                        device.ResetHardware(true);
                    }
                }
            }
            else
            {
                // After a failed save, no device is reset and the collected messages are shown
                // instead.
                this.SetErrorMessageInAllGroups(this.m_errorMessage);
            }
        }

        /// <summary>
        /// Collects value error messages.
        /// </summary>
        /// <param name="id">id of control</param>
        /// <param name="vo">The vo with the error message</param>
        /// <returns>true = continue, false = abort subsequential handling</returns>
        public override bool RWError(string id, ValueOptions vo)
        {
            // Empty messages are ignored. Messages appear only later, when OnValuesReceived or
            // OnValuesSaved gets a failure, and false is returned for every error.
            if (!string.IsNullOrEmpty(vo.ErrorMessage))
            {
                this.m_errorMessage.Add(vo.ErrorMessage);
            }
            return false;
        }
    }
}

#endregion
