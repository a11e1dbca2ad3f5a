/*
 * Implements an IP address input field for dynamic layouts. A generic base holds the value logic,
 * and a desktop text box supplies the editing surface. Incoming values arrive through AddValue or
 * ValueString and are stored in one of three forms: a dotted string, a prefix length or a decimal
 * 32-bit number. They are converted to normalized dotted text through GetDottedQuadIpText and
 * written to the control's Address, and ValueString converts them back the same way. The m_init
 * flag is set around every programmatic write so this_TextChanged can tell user edits from loads.
 * Layout attributes choose the stored form, port and URL acceptance, a pop-up device list and an
 * optional device life check whose timer subclasses create.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Timers;
using System.Net;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  /// <summary>
  /// textbox for IP addresses
  /// </summary>
  public class DynIPBoxBase<T> : DynControl<T> where T : class, IIPBoxControl, new()
  {
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each T gets its own lazily
    /// built ClassInfo.
    /// </summary>
    static ClassInfo m_classInfo;
    protected bool m_devIpAddr;
    /// <summary>
    /// When set, the bound value is a subnet prefix length such as "24" rather than an address; it
    /// is only consulted when m_inputAddressIsDottedQuadString is false.
    /// </summary>
    protected bool m_inputSubnetmaskIsPrefixLength;
    protected bool m_allowPort;
    protected bool m_allowURL;

    /// <summary>
    /// See DynLayout.xml
    /// </summary>
    public enum PopUpListTypeEn
    {
      None,
      Transmitter,
      Receiver,
      All
    }

    protected PopUpListTypeEn m_popUpListType = PopUpListTypeEn.None;

    /// <summary>
    /// do not show devices that belong to device families which appear only in this list
    /// </summary>
    protected string[] m_popUpListDeviceFamily;
    /// <summary>
    /// If not null or empty only devices with given type appear in pop up list.
    /// </summary>
    protected string[] m_popUpListDeviceType;

    /// <summary>
    /// If not null or empty only devices with URLs meeting all filter conditions
    /// appear in pop up list.
    /// </summary>
    protected string[] m_popUpListFilter;
    /// <summary>
    /// if true popup filter evaluation is enabled
    /// </summary>
    protected bool m_popUpFilterEnabled;

    /// <summary>
    /// if true only url.ipaddr() of device will be returned from
    /// pop up list.
    /// </summary>
    protected bool m_popUpIpAddrOnly;

    protected bool m_lifeCheck;

    /// <summary>
    /// See DynLayout.xml
    /// </summary>
    protected string[] m_lifeCheckDeviceFamily;
    /// <summary>
    /// See DynLayout.xml
    /// </summary>
    protected string[] m_lifeCheckDeviceType;
    /// <summary>
    /// VRM version check state: the first flag enables the check, the second caches its result, and
    /// the third stops it from repeating until the user edits the text again.
    /// </summary>
    protected bool m_liveCheckVRMVersion;
    protected bool m_liveCheckVRMVersionOk;
    protected bool m_liveCheckVRMVersionChecked;

    /// <summary>
    /// Probe device created by the web life check for an address not found in DeviceManager; it is
    /// reused while the address is unchanged and shut down when replaced.
    /// </summary>
    protected IDevice m_lifeCheckDevice;
    /// <summary>
    /// Counts life-check ticks on the probe device; at 10 it is reset to zero and a version read is
    /// issued.
    /// </summary>
    protected int m_lifeCheckDeviceUpdateCount;
    protected System.Timers.Timer m_lifeCheckTimer;
    /// <summary>
    /// True while code, not the user, changes the text; this_TextChanged ignores events while it is
    /// set.
    /// </summary>
    bool m_init;

    //=================================================================
    protected DynIPBoxBase()
    //=================================================================
    {
      // T's parameterless constructor, required by the new() constraint, builds the concrete
      // control; subclasses attach their events to it afterwards.
      m_control = new T();
    }

    public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

    public override string ValueString
    {
      get
      {
        if (m_inputAddressIsDottedQuadString)
          return DottedQuadGUIText;
        else if (m_inputSubnetmaskIsPrefixLength)
          return NetUtil.GetPrefixLength(DottedQuadGUIText).ToString();
        else
        {
          IPAddress addr = IPAddress.Parse(DottedQuadGUIText);
          byte[] addrBytes = addr.GetAddressBytes();
          UInt32 ipAddr = 0;
          for (int i = 0; i < addrBytes.Length; ++i)
          {
            ipAddr <<= 8;
            ipAddr |= (UInt32)addrBytes[i];
          }
          return ipAddr.ToString();
        }
      }

      set
      {
        // The raw value is kept in m_value before conversion, so later AddValue comparisons use
        // the unconverted string.
        m_value = value;
        SetValueInternal(value);
      }
    }

    /// <summary>
    /// Adds a value to the dynamic control.
    /// </summary>
    public override void AddValue(string id, object val, ValueOptions vo = null)
    {
      // Values for several selected items arrive one by one; the first is stored, and any later
      // one that differs marks the control as showing multiple values.
      string sval = val.ToString();
      if (++ReceivedCount == 1)
        m_value = sval;
      else
      {
        if (m_value != sval)
          MultipleValue = true;
      }
      // The text is written only once every requested value has arrived and all matched. With
      // three requests reading "10", "10", "10", the third call shows the value; a mismatch leaves
      // the multiple marker in place.
      if (!m_multipleValue)
      {
        if (ReceivedCount == RequestCount)
        {
          SetValueInternal(m_value);
        }
      }
    }

    //=================================================================
    void SetValueInternal(string value)
    //=================================================================
    {
      // m_init is saved and forced true so the TextChanged raised by writing the text is not taken
      // as a user edit. The previous value is restored rather than cleared because callers such as
      // Reset already hold it.
      bool tmp_init = m_init;
      m_init = true;
      string val = "";
      if (m_inputAddressIsDottedQuadString)
        val = GetDottedQuadIpText(value, m_allowPort, m_allowURL);
      else if (m_inputSubnetmaskIsPrefixLength)
      {
        string str = value;
        int bits = 0;

        if (str.Length > 0)
        {
          try
          {
            bits = System.Convert.ToInt32(str);
          }
          catch
          {
          }
        }

        if (bits > 0)
        {
          val = NetUtil.GetSubnetMaskString(bits);
        }
        else
        {
          val = "0.0.0.0";
        }
      }
      else
      {
        // Otherwise the value is a decimal UInt32 address, e.g. "3232235786", formatted by
        // GetDottedQuadIpTextFromUInt32.
        val = GetDottedQuadIpTextFromUInt32(value);
      }

      DottedQuadGUIText = val;
      m_init = tmp_init;
      SetState(ControlState.Loaded);
    }

    public override bool MultipleValue
    {
      get { return m_multipleValue; }
      // Shows the multiple-values marker text instead of an address. m_init suppresses the
      // resulting TextChanged so the marker is not handled as a user edit, which would clear the
      // flag again.
      set
      {
        bool tmp_init = m_init;
        m_init = m_multipleValue = true;
        DControl.Address = DynLayoutTools.MultipleText_tr;
        SetState(ControlState.Loaded);
        m_init = tmp_init;
      }
    }

    public override bool IsValidData()
    {
      // Validity is judged on the raw control text; SetStatus is called in both cases, with a null
      // message when the text is valid.
      bool valid = IsValid();
      string newMessage = null, newMessageRaw = null;
      if (!valid)
      {
        newMessage = tr("Invalid IP address.");
      }
      SetStatus(ControlStatus.Error, newMessage, newMessageRaw);
      return valid;
    }

    /// <summary>
    /// Built once on first use; it registers the control under "ipbox" with both the desktop and
    /// the web factory, so either variant can be created from the same class info.
    /// </summary>
    public static ClassInfo GetClassInfo()
    {
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName("ipbox");
        m_classInfo.SetProperties(DCProperties.ValueString);
        m_classInfo.createControl = DynIPBox.CreateDynControl;
        m_classInfo.createWebControl = WebDynIPBox.CreateDynControl;
      }
      return m_classInfo;
    }

    /// <summary>
    /// interprets a display text for IP address of current control state
    /// </summary>
    public override string GuiValue
    {
      get
      {
        string sAddress;
        // The stored value is first converted to dotted text according to its stored form; the
        // second pass below then applies the port and URL rules.
        if (m_inputAddressIsDottedQuadString)
          sAddress = GetDottedQuadIpText(ValueString, m_allowPort, m_allowURL);
        else
          sAddress = GetDottedQuadIpTextFromUInt32(ValueString);

        // check for valid IP4/IP6 address and returns "0.0.0.0" for error

        sAddress = GetDottedQuadIpText(sAddress, m_allowPort, m_allowURL);

        return sAddress;
      }
      set
      {
        ValueString = GetDottedQuadIpText(value, m_allowPort, m_allowURL);
      }
    }

    /// <summary>
    /// interprets dynamic layout xml attributes
    /// </summary>
    public override void SetAttribute(string key, string val)
    {
      // Base attributes are applied first; the keys below are specific to IP boxes, and unknown
      // keys are ignored.
      base.SetAttribute(key, val);
      switch (key)
      {
        case "id":
          // An rcpp: id of at least 15 characters whose 11th character is '8' switches the stored
          // form to a decimal UInt32 number; other ids keep the current form.
          if (val.StartsWith("rcpp:") && val.Length >= 15 && val[10] == '8')
          {
            InputAddressIsDottedQuadString = false;
          }
          break;
        case "devipaddr":
          DevIpAddr = DynLayoutTools.ToBool(val);
          break;

        case "popuplist":
          // Only the three listed values create the pop-up button; any other value leaves the type
          // at None with no button.
          switch (val)
          {
            case "transmitter":
              m_popUpListType = PopUpListTypeEn.Transmitter;
              DControl.CreatePopUpListIcon();
              break;
            case "receiver":
              m_popUpListType = PopUpListTypeEn.Receiver;
              DControl.CreatePopUpListIcon();
              break;
            case "all":
              m_popUpListType = PopUpListTypeEn.All;
              DControl.CreatePopUpListIcon();
              break;
          }
          break;
        case "popuplistdevfamily":
          // multiple device family restrictions seperated by ','
          m_popUpListDeviceFamily = val.Split(',');
          break;
        case "popuplistdevtype":
          // multiple device type restrictions seperated by ','
          m_popUpListDeviceType = val.Split(',');
          break;
        case "popuplistfilter":
          // An empty value only disables filtering; an earlier filter array is kept but no longer
          // evaluated.
          m_popUpFilterEnabled = !string.IsNullOrEmpty(val);
          if (m_popUpFilterEnabled)
          {
            // multiple restrictions separated by ','
            m_popUpListFilter = val.Split(',');
          }
          break;
        case "popuplistipaddronly":
          m_popUpIpAddrOnly = DynLayoutTools.ToBool(val);
          break;
        case "lifecheck":
          m_lifeCheck = DynLayoutTools.ToBool(val);
          // Enabling asks the subclass to create its timer through InitLifeCheckTimer, whose base
          // implementation does nothing.
          if (m_lifeCheck)
          {
            InitLifeCheckTimer();
          }
          break;
        case "lifecheckdevtype":
          m_lifeCheckDeviceType = val.Split(',');
          break;
        case "livecheckvrmversion":
          m_liveCheckVRMVersion = DynLayoutTools.ToBool(val);
          break;
        case "readonly":
          // Unlike the other flags, this uses bool.TryParse, so only "true" or "false" in any case
          // take effect; other text leaves the read-only state unchanged.
          bool readOnly = false;
          if (bool.TryParse(val, out readOnly))
          {
            DControl.ReadOnly = readOnly;
          }
          break;
        case "allowport":
          m_allowPort = DynLayoutTools.ToBool(val);
          break;
        case "allowurl":
          m_allowURL = DynLayoutTools.ToBool(val);
          break;
        // These two keys select how ValueString is read and written; the dotted-string form takes
        // precedence when both are set.
        case "input_address_is_dotted_quad_string":
          m_inputAddressIsDottedQuadString = DynLayoutTools.ToBool(val);
          break;
        case "input_subnetmask_is_prefix_length":
          m_inputSubnetmaskIsPrefixLength = DynLayoutTools.ToBool(val);
          break;
      }
    }

    public override void Reset()
    {
      // m_init stays true for the whole reset so clearing the text raises no user-edit handling;
      // the empty text still passes through GetDottedQuadIpText like any other write.
      m_init = true;
      m_value = "";
      base.Reset();
      DottedQuadGUIText = "";
      m_init = false;
    }

    public bool InputAddressIsDottedQuadString { get { return m_inputAddressIsDottedQuadString; } set { m_inputAddressIsDottedQuadString = value; } }
    protected string m_value = "";
    /// <summary>
    /// Dotted text is the default stored form; the id and input_address_is_dotted_quad_string
    /// attributes can turn it off.
    /// </summary>
    protected bool m_inputAddressIsDottedQuadString = true;

    /// <summary>
    /// Text written through this property and text read from it are both normalized with the
    /// current port and URL flags.
    /// </summary>
    string DottedQuadGUIText
    {
      get { return GetDottedQuadIpText(DControl.Address, m_allowPort, m_allowURL); }
      set { DControl.Address = GetDottedQuadIpText(value, m_allowPort, m_allowURL); }
    }
    public bool DevIpAddr
    {
      get { return m_devIpAddr; }
      set { m_devIpAddr = value; }
    }

    //================================================================

    /// <summary>
    /// translate
    /// </summary>
    protected string tr(string text)
    {
      return Translator.Translate("DynIPBox", text);
    }

    //================================================================

    /// <summary>
    /// if aText is empty an IP address "0.0.0.0" will be returned 
    /// By default the user screen will display the IP address as displayed in "aText".
    /// Use "allow_port" to allow IP address with port
    /// </summary>
    public static string GetDottedQuadIpText(
            string aText)
    {
      // Convenience overload that accepts neither a port nor a URL.
      return GetDottedQuadIpText(aText, false, false);
    }

    /// <summary>
    /// if aText is empty an IP address "0.0.0.0" will be returned 
    /// By default the user screen will display the IP address as displayed in "aText".
    /// </summary>
    public static string GetDottedQuadIpText(
            string aText,
            bool allowPort,
            bool allowURL = false)
    {
      // Order matters: null is rejected first, then allowURL returns the text unchecked, and only
      // then is the address validated.
      if (aText is null)
        return "0.0.0.0";

      if (allowURL)
        return aText;

      if (!NetUtil.IsValidIpAddress(aText, false, false, allowPort))
        return "0.0.0.0";

      string port = "";
      IPAddress ipAddress;
      string ipAddressString;

      if (allowPort)
      {
        // IP address seperated by ':'

        int idx = aText.IndexOf(":");
        if (idx > 0)
        {
          port = aText.Substring(idx + 1);
          if (port.Length == 0)
            return "0.0.0.0";

          try
          {
            // check for valid port number
            UInt16 p = System.Convert.ToUInt16(port);
          }
          catch
          {
            return "0.0.0.0";
          }
          aText = aText.Substring(0, idx);
        }
      }
      try
      {
        // remove leading zeroes in IPv4-Strings 
        ipAddress = IPAddress.Parse(Regex.Replace(aText, "0*([0-9]+)", "${1}"));
      }
      catch
      {
        return "0.0.0.0";
      }

      ipAddressString = ipAddress.ToString();

      if (port.Length > 0)
        ipAddressString = ipAddressString + ":" + port;

      return ipAddressString;
    }

    public string GetDottedQuadIpTextFromUInt32(
            string sAddress)
    {
      UInt32 addr = 0;

      try
      {
        addr = Convert.ToUInt32(sAddress);
      }
      catch
      {
        return "0.0.0.0";
      }

      return NetUtil.GetIpAddressString(addr);
    }

    //===============================================================
    protected virtual void InitLifeCheckTimer()
    //===============================================================
    {
    }

    //================================================================
    protected void this_TextChanged(object sender, EventArgs e)
    //================================================================
    {
      // Programmatic updates set m_init and are ignored here. A real edit clears the
      // multiple-values state, revalidates, marks the value changed and forces a fresh VRM version
      // check on the next life check.
      if (m_init)
        return;
      if (m_multipleValue)
        m_multipleValue = false;
      IsValidData();
      IsValueChanged = true;
      m_liveCheckVRMVersionChecked = false;
    }

    //================================================================
    protected Color DeviceLifeCheck(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device)
    //================================================================
    {
      // Returns Red for the first failed condition and Black when all pass; the checks run in
      // order and end with the optional version comparison.
      if (device == null) return Color.Red;
      if (!device.StatusAvailable)
        return Color.Red;
      if (m_lifeCheckDeviceFamily != null && !RcppUtil.AllDeviceFamilyMatch(device, m_lifeCheckDeviceFamily))
        return Color.Red;
      if (m_lifeCheckDeviceType != null && !RcppUtil.AllDeviceTypesMatch(device, m_lifeCheckDeviceType))
        return Color.Red;

      if (m_liveCheckVRMVersion)
      {
        // The version comparison and its message box run once per edit; later calls reuse
        // m_liveCheckVRMVersionOk until this_TextChanged clears the checked flag.
        if (!m_liveCheckVRMVersionChecked)
        {
          m_liveCheckVRMVersionChecked = true;
          m_liveCheckVRMVersionOk = CheckVRMVersion(device);
          if (m_liveCheckVRMVersionOk == false)
          {
            TopMostMessageBox.Show(tr("VRM master server and failover server have different versions."), tr("Version Check"),
                                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
          }

        }

        if (!m_liveCheckVRMVersionOk)
        {
          return Color.Red;
        }
      }
      return Color.Black;
    }

    //================================================================
    private bool CheckVRMVersion(IDevice device)
    //================================================================
    {
      // Compares the device's numeric software version with that of the first target device of the
      // parent resource view; an empty version string or a missing parent counts as a mismatch.
      if (device.SWVersion.Length == 0) return false;
      if (m_info.IDynParentControl == null || m_info.IDynParentControl.IResourceView.Targets.Devices.First() == null) return false;
      if (device.SWVersionInt != m_info.IDynParentControl.IResourceView.Targets.Devices.First().SWVersionInt)
        return false;
      return true;
    }

    //================================================================
    public bool IsValid()
    //================================================================
    {
      // Checks the raw text, not the normalized form, using the current port and URL flags.
      return NetUtil.IsValidIpAddress(DControl.Address, false, false, m_allowPort, m_allowURL);
    }
  }

  /// <summary>
  /// Desktop editing surface: a text box whose text is the address, with an optional button for the
  /// pop-up device list.
  /// </summary>
  public class DynIPBoxControl : DynTextBoxControl, IIPBoxControl
  {
    public event Action showPopUpList;

    public string Address
    {
      get { return this.Text; }
      set { this.Text = value; }
    }
    public DynTextBoxControl TextBox
    {
      get { return this; }
    }

    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);
      if (this.Text.Length == 0)
      {
        this.Text = "0.0.0.0";
      }
    }

    public void CreatePopUpListIcon()
    {
      // Added by SetAttribute when the popuplist key names a list type.
      AddButton(new ButtonInfo("\uE181", null));
    }

    protected override void OnButtonDown(uint index)
    {
      base.OnButtonDown(index);
      // Button index 0 raises showPopUpList for whoever handles the pop-up list.
      if (index == 0)
      {
        showPopUpList();
      }
    }
  }
}
