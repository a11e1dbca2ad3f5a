/*
 * Extension methods for acting on the current device selection; each one forwards to DeviceTools,
 * RcppUtil or CMSecurity with its arguments unchanged. The dialogs and checks extend the untyped
 * ArrayList, while the actions extend IEnumerable<IDevice>. ArrayList implements only the
 * non-generic IEnumerable, so the IEnumerable<IDevice> methods cannot be called on it, and the
 * caller must hold the collection type that matches the method. The class is declared outside any
 * namespace, so the methods are in scope without a using directive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

/// <summary>
/// The device actions of the tree's context menu, called on the selected devices; each hands on
/// to the static method of DeviceTools, CMSecurity or RcppUtil of the same name.
/// </summary>
public static class DeviceListExtensions
{
    /// <summary>
    /// The owner control is passed on for the dialogs; the same pattern holds for the other three
    /// upload and download methods below.
    /// </summary>
    public static void ShowUploadCertificatesDialog(this ArrayList devices, Control owner)
    {
        DeviceTools.ShowUploadCertificatesDialog(devices, owner);
    }

    public static void ShowUploadStampingBitmap(this ArrayList devices, Control owner)
    {
        DeviceTools.ShowUploadStampingBitmap(devices, owner);
    }

    public static void ShowUploadLLM(this ArrayList devices, Control owner)
    {
        DeviceTools.ShowUploadLLM(devices, owner);
    }

    public static void Download(this ArrayList devices, Control owner)
    {
        DeviceTools.Download(devices, owner);
    }

    /// <summary>
    /// currentDatabaseID defaults to null and is passed on exactly as given.
    /// </summary>
    public static void ShowNetworkSettingsDialog(this ArrayList devices, string currentDatabaseID = null)
    {
        DeviceTools.ShowNetworkSettingsDialog(devices, currentDatabaseID);
    }

    /// <summary>
    /// showMessages is passed through, so whether the user sees a message about an offline device
    /// depends on the caller; AllDevicesUnlocked works the same way.
    /// </summary>
    public static bool AllDevicesOnline(this ArrayList devices, bool showMessages)
    {
        return DeviceTools.AllDevicesOnline(devices, showMessages);
    }

    public static bool AllDevicesUnlocked(this ArrayList devices, bool showMessages)
    {
        return DeviceTools.AllDevicesUnlocked(devices, showMessages);
    }

    /// <summary>
    /// The boolean checks from here down return the called method's result without change, so they
    /// can gate menu items directly.
    /// </summary>
    public static bool DeviceIsInForcePwdMode(this ArrayList devices)
    {
        return DeviceTools.DeviceIsInForcePwdMode(devices);
    }

    public static bool DeviceIsManagedByVRM(this ArrayList devices)
    {
        return DeviceTools.DeviceIsManagedByVRM(devices);
    }

    public static bool IsPossibleDownloadMaintenanceLog(this ArrayList devices)
    {
        return DeviceTools.IsPossibleDownloadMaintenanceLog(devices);
    }

    public static bool IsPossibleUploadCertificate(this ArrayList devices)
    {
        return DeviceTools.IsPossibleUploadCertificate(devices);
    }

    public static bool IsPossibleUploadStampingBitmap(this ArrayList devices)
    {
        return DeviceTools.IsPossibleUploadStampingBitmap(devices);
    }

    /// <summary>
    /// The firmware helpers below come from RcppUtil rather than DeviceTools.
    /// </summary>
    public static uint GetMinimalFirmwareVersion(this ArrayList devices)
    {
        return RcppUtil.GetMinimalFirmwareVersion(devices);
    }

    /// <summary>
    /// params lets callers list the device types inline; a call with no types passes an empty
    /// array.
    /// </summary>
    public static bool ContainsDevice(this ArrayList devices, params DeviceType[] types)
    {
        return RcppUtil.ContainsDevice(devices, types);
    }

    /// <summary>
    /// The comparison operator is a string that RcppUtil interprets; it is passed on without any
    /// checking here.
    /// </summary>
    public static bool IsDeviceFirmwareVersion(this ArrayList devices, string versionOperator, uint version)
    {
        return RcppUtil.IsDeviceFirmwareVersion(devices, versionOperator, version);
    }

    /// <summary>
    /// This single-device overload sits with the list helpers and shares its name with the list
    /// version above.
    /// </summary>
    public static bool IsDeviceFirmwareVersion(this IDevice device, string versionOperator, uint version)
    {
        return RcppUtil.IsDeviceFirmwareVersion(device, versionOperator, version);
    }

    /// <summary>
    /// From here on, the methods take any IEnumerable&lt;IDevice&gt;, such as a LINQ query, instead
    /// of an ArrayList.
    /// </summary>
    public static bool HasFamily(this IEnumerable<IDevice> devices, DTPlatform family)
    {
        return DeviceTools.HasFamily(devices, family);
    }

    public static void BlinkPowerLed(this IEnumerable<IDevice> devices)
    {
        DeviceTools.BlinkPowerLed(devices);
    }

    public static void ReloadInitialValues(this IEnumerable<IDevice> devices)
    {
        DeviceTools.ReloadInitialValues(devices);
    }

    public static void SetHardwareToDefaults(this IEnumerable<IDevice> devices)
    {
        DeviceTools.SetHardwareToDefaults(devices);
    }

    public static void SetHardwareToFactoryDefaults(this IEnumerable<IDevice> devices)
    {
        DeviceTools.SetHardwareToFactoryDefaults(devices);
    }

    public static void StartDeviceConsole(this IEnumerable<IDevice> devices, ISystemConfig systemConfig)
    {
        DeviceTools.StartDeviceConsole(devices, systemConfig);
    }

    public static void WriteURLsToFile(this IEnumerable<IDevice> devices)
    {
        DeviceTools.WriteURLsToFile(devices);
    }

    /// <summary>
    /// The native window handle becomes the owner of the certificate view opened by CMSecurity; the
    /// client certificate variant below works the same way.
    /// </summary>
    public static void ShowServerCerts(this IEnumerable<IDevice> devices, IntPtr hwndParent)
    {
        CMSecurity.ShowServerCerts(devices, hwndParent);
    }

    public static void ShowClinetCerts(this IEnumerable<IDevice> devices, IntPtr hwndParent)
    {
        CMSecurity.ShowClinetCerts(devices, hwndParent);
    }
}
