/*
 * Holds one network-scanned device's type, URL, identity strings and optional XML details, and
 * derives protocol ports and a refined device type from those details.
 */
using System;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class NsDevice
{
  public DeviceType DeviceType;
  public Ixdalin.StoreManagerUI.ISCSIDeviceType IscsiDeviceType;
  public DeviceClassType DeviceClassType;
  
  public Url URL = new();
  
  public string Name;
  public string Manufacturer;
  public string Hardware;
  public string SWVersion;
  public string SerialNumber;
  public string ProgID;
  public ConfCapabilityList DeviceCapability;
  public string MacAddress = "";

  public XmlDeviceDetails XmlDevDet;

  public NsDevice() { }

  public NsDevice(DeviceType deviceType)
  {
    DeviceType = deviceType;
  }

  /// <summary>
  /// Starts from the URL's port. With XML details, an enabled http, https or rcpp port replaces it,
  /// while a disabled one returns false with port still holding the URL's port. Other protocol
  /// names, or no details at all, keep the URL's port and return true.
  /// </summary>
  public bool TryGetPortByProtocol(string protocol, out ushort port)
  {
    port = URL.Port;
    if (XmlDevDet != null)
    switch (protocol)
    {
      case "http":  if (!XmlDevDet.HTTPPortEnabled)  return false; port = XmlDevDet.HTTPPort; break;
      case "https": if (!XmlDevDet.HTTPSPortEnabled) return false; port = XmlDevDet.HTTPSPort; break;
      case "rcpp":  if (!XmlDevDet.RCPPortEnabled)   return false; port = XmlDevDet.RCPPort; break;
    }
    return true;
  }

  /// <summary>
  /// XmlDevDet must be set. HWVersion must be eight characters that pass IsHexNumber, otherwise
  /// false is returned and DeviceType is left unchanged; a parse failure leaves hwVers at 0.
  /// </summary>
  public bool SetTypes()
  {
    DeviceType type;

    if (XmlDevDet.HWVersion == null || XmlDevDet.HWVersion.Length != 8) return false;
    if (!StringTools.IsHexNumber(XmlDevDet.HWVersion)) return false;

    uint hwVers = 0;
    try { hwVers = Convert.ToUInt32(XmlDevDet.HWVersion, 16); } catch { }
    type = DeviceTypes.GetDeviceType(hwVers, XmlDevDet.ProductID, XmlDevDet.VariantID, XmlDevDet.DeviceTypeGUI);

    DeviceType = type;
    switch (type)
    {
      case DeviceType.AUTODOME_7000_SD:
      case DeviceType.AUTODOME_IP_starlight_7000_HD:
      case DeviceType.DINION_IP_starlight_7000_HD:
        // These hardware types are handled as GARTEVO, so the protocol and default user are forced to
        // match and a missing name falls back to the URL ID.
        DeviceType = DeviceType.GARTEVO;
        if (URL.Protocol != "gartevo") URL.Protocol = "gartevo";
        if (URL.Username.Length == 0) URL.Username = "Admin";
        if ((Name == null) && (URL.ID.Length > 0)) Name = URL.ID;
        break;
    }
    return true;
  }
}
