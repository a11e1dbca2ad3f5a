/*
 * Lets callers write device.PingDevice() instead of DeviceTools.PingDevice(device). Each method
 * passes its arguments on unchanged and adds no checks of its own, so null handling, dialogs and
 * errors all belong to the called tool. The class is declared outside any namespace, so these
 * extensions are in scope wherever the assembly is referenced, with no using directive needed.
 */
using Britetec.VidosLite.ConfigManager.Components.CBSLicensing;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;

/// <summary>
/// The single-device actions of the tree's context menu, called on the selected device; each hands
/// on to the static method of DeviceTools or DynLayoutTools of the same name.
/// </summary>
public static class DeviceExtensions
{
    public static void StartDivarConfigTool(this IDevice device)
    {
        DeviceTools.StartDivarConfigTool(device);
    }

    public static void ShowInWebBrowser(this IDevice device)
    {
        DeviceTools.ShowInWebBrowser(device);
    }

    /// <summary>
    /// The overload with a path passes it to the browser tool, while the overload without one
    /// leaves the choice of page to DeviceTools.
    /// </summary>
    public static void ShowInWebBrowser(this IDevice device, string path)
    {
        DeviceTools.ShowInWebBrowser(device, path);
    }

    public static void ShowSettingsInWebBrowser(this IDevice device)
    {
        DeviceTools.ShowSettingsInWebBrowser(device);
    }

    public static void ShowLogExportInWebBrowser(this IDevice device)
    {
        DeviceTools.ShowLogExportInWebBrowser(device);
    }

    public static void ShowDebugInfoInWebBrowser(this IDevice device)
    {
        DeviceTools.ShowDebugInfoInWebBrowser(device);
    }

    /// <summary>
    /// The system configuration is passed through as given; the extension itself does not use it.
    /// </summary>
    public static void DeviceInfo(this IDevice device, ISystemConfig systemConfig)
    {
        DeviceTools.DeviceInfo(device, systemConfig);
    }

    public static void PingDevice(this IDevice device)
    {
        DeviceTools.PingDevice(device);
    }

    public static void WatchRcpPlusLogging(this IDevice device)
    {
        DeviceTools.WatchRcpPlusLogging(device);
    }

    public static void OpenRcpPlusLogFile(this IDevice device)
    {
        DeviceTools.OpenRcpPlusLogFile(device);
    }

    public static void OpenOnvifLogFile(this IDevice device)
    {
        DeviceTools.OpenOnvifLogFile(device);
    }

    public static void OpenRcpPlusLogFileConverted(this IDevice device)
    {
        DeviceTools.OpenRcpPlusLogFileConverted(device);
    }

    public static void StartTelnetSession(this IDevice device)
    {
        DeviceTools.StartTelnetSession(device);
    }

    public static void ShowDeviceValueViewer(this IDevice device)
    {
        DeviceTools.ShowDeviceValueViewer(device);
    }

    /// <summary>
    /// This one extends IIoTarget rather than IDevice, so it applies to any I/O target and not only
    /// to a device.
    /// </summary>
    public static void ShowLiveVideoDialog(this IIoTarget target)
    {
        DeviceTools.ShowLiveVideoDialog(target);
    }

    /// <summary>
    /// The result is exactly what DynLayoutTools.HasLicense returns for this device and license
    /// type.
    /// </summary>
    public static bool HasLicense(this IDevice device, CBSLicensing.CBSLicenseType license)
    {
        return DynLayoutTools.HasLicense(device, license);
    }
}
