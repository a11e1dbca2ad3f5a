using System;
using System.Net.Http;

namespace Britetec.VidosLite.ConfigManager.Components.Telemetry;

/// <summary>
/// Defines endpoints and request type.
/// </summary>
public class TelemetryApiRequests
{
    /// <summary>
    /// Name to call for information from server.
    /// </summary>
    public const string Info = "/api/config-manager/v1/info";

    /// <summary>
    /// String to call for sending a json message manager.
    /// </summary>
    public const string Send = "/api/config-manager/v1/audit-trail";

    /// <summary>
    /// Name to delete all audits from API.
    /// </summary>
    public const string Delete = "/api/config-manager/v1/";
}
