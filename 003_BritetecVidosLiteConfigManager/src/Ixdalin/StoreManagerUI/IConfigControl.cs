/*
 * Declares the contract between a configuration host and its device configuration control. The
 * host pushes filters, access rights, colors, device lists and a certificate-validation callback
 * in. It also calls setters that send names, passwords, addresses and values to devices. It
 * listens on cc-prefixed events for changes, save requests, received settings, connection status
 * and audit entries. MainViewConfig and ConfigView hand back the objects the host embeds. Database
 * and WebAppsHost are host-supplied services, and the iSCSI members select pages and pools and
 * report supported storage types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;
using IxdalinStyle2018=Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using IscsiInfo = Britetec.VidosLite.ConfigManager.Resources.Devices.IscsiDbInfo;

namespace Ixdalin.StoreManagerUI;

/// <summary>
/// Summary description for IConfigControl
/// </summary>
public interface IConfigControl
{
    /// <summary>
    /// Write-only: the host hands in the callback, and the control has no getter to read it back.
    /// </summary>
    CertificateValidation CertificateValidationCallback { set; }

    Britetec.VidosLite.ConfigManager.Controls.MainViewConfig MainViewConfig();
    System.Windows.Forms.Control ConfigView();
    /// <summary>
    /// Takes the disposing flag of the standard dispose pattern and is public through this
    /// interface, so the host can call it directly.
    /// </summary>
    void Dispose(bool disposing);

    // Used by controls but set by host, IVidosHostToControl
    //----------------------------
    String ExcludeFilter { get; set; }
    String ConfigurationFilter { get; set; }

    // Set by ConfigManager view, used by controls, IVidosHostToControl
    //----------------------------
    int MonitorEncoder { get; set; }

    // Used by controls, IVidosHostToControl
    //----------------------------
    bool ActiveView { get; set; }
    /// <summary>
    /// Combines one global switch with an array of category IDs to leave out of it.
    /// </summary>
    void SetPageAccess(bool enableAll, DCCategoryID[] excludedControlCategoryID);
    /// <summary>
    /// Privileges arrive as an unsigned bit mask for a single control category.
    /// </summary>
    void SetControlUserPrivileges(DCCategoryID controlCategoryID, uint userPrivileges);
    void ClearControlUserPrivileges();
    void SetColor(CSColorItem item, Color color);
    void SetControlStatusColor(IxdalinStyle2018.ControlStatus status, Color color);
    void SetControlColor(CSObjectItem oi, IxdalinStyle2018.IxdalinStyle.ControlStateFlags state, Color color);
    void SetButtonColor(CSButtonType bType, CSObjectItem oi, IxdalinStyle2018.IxdalinStyle.ControlStateFlags state, Color color);
    void SetPageColor(CSPageItem pi, Color color);
    void SetGroupColor(CSGroupItem gi, Color color);
    void SetTabColor(CSTabItem ti, CSTabState state, Color color);
    void SetVTabColor(CSObjectItem oi, IxdalinStyle2018.IxdalinStyle.ControlStateFlags state, Color color);
    void SetTrackBarColor(IxdalinStyle2018.IxdalinStyle.TrackBarItem item, Color color);
    void SetCheckBoxColor(CSCheckBoxItem item, Color color);
    void SetImageControlColor(CSImageControlColorState state, Color color);
    void SetIconColor(CSIconColor iconColor, Color color);
    void SetLinkLabelColor(CSLinkLabelStateColor state, Color color);
    void SetDropDownListColor(CSDropDownListColor item, Color color);

    string GetValueChangedEventValue(string device, string id, object val);
    void SetUnitName(string device, string val);
    /// <summary>
    /// Identifies the device by its current address and supplies the new address, mask and gateway
    /// in one call.
    /// </summary>
    void SetIPAddress(string curIpAddress, string newIpAddress, string subnetMask, string gatewayIp);
    void SetCameraName(string device, UInt16 id, string val);
    void SetMonitorName(string device, UInt16 id, string val);
    void SetUnitPassword(string device, UInt16 level, string val);

    /// <summary>
    /// The CHAP password arrives as a SecureString, not a plain string.
    /// </summary>
    void SetChapPassword(IscsiInfo info, System.Security.SecureString password);
    void SetDeviceValue(string device, string cmd, object val);
    void SetLogKeywords(string keywords);

    /// <summary>
    /// Write-only: the host assigns device names as a string array, while DeviceList is read back
    /// as an untyped ArrayList.
    /// </summary>
    String[] Devices { set; }
    ArrayList DeviceList { get; }
    Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IWebAppsHost WebAppsHost { get; set; }

    /// <summary>
    /// Both version lookups are keyed by the same device string the setters above use.
    /// </summary>
    String HardwareVersion(String device);
    String FirmwareVersion(String device);
    bool DeviceAuthenticationValid(string device);

    IResourceView ResourceView { get; }
    /// <summary>
    /// Host-replaceable store of raw per-device configuration bytes; see IDeviceConfigDatabase.
    /// </summary>
    IDeviceConfigDatabase Database { get; set; }

    event CcUnitNameChangedEvent ccUnitNameChanged;
    event CcUnitIPAddressChangedEvent ccUnitIPAddressChanged;
    event CcNameChangedEvent ccMonitorNameChanged;
    event CcNameChangedEvent ccCameraNameChanged;
    event CcUnitPasswordChangedEvent ccUnitPasswordChanged;
    event CcValueChangedEvent ccValueChanged;

    event CcRequireSaveEvent ccRequireSave;
    event CcSettingsReceivedEvent ccSettingsReceived;
    event CcConnectionStatusChangedEvent ccConnectionStatusChanged;

    event CcLongActivityChangedEvent ccLongActivityChangedEvent;

    event System.Action ccPageCreated;

    event CcAuditTrailEvent ccAuditTrail;

    bool WorkOffline { get; set; }

    void SaveDeviceSettings();

    void ShowFirmwareUploadDialog(string[] devices);
    /// <summary>
    /// Marked Obsolete, so every call site compiles with a warning; the same holds for
    /// UploadDeviceConfiguration.
    /// </summary>
    [Obsolete]
    void DownloadDeviceConfiguration(string[] devices);
    void ShowDownloadMaintenanceLogDialog(string[] devices);
    [Obsolete]
    void UploadDeviceConfiguration(string[] devices);

    /// <summary>
    /// PageType picks the page, and IscsiInfo, an alias of IscsiDbInfo, gives the storage context.
    /// </summary>
    void SelectPage(PageType page, IscsiInfo info);
    void SelectPool(int poolID);
    Dictionary<ISCSIDeviceType, Britetec.VidosLite.ConfigManager.Resources.Iscsi.TypeInfo> SupportedIscsiTypes { get; }

    void ConnectVRM(string url);
    void DisonnectVRM();
    void Reload();
}
