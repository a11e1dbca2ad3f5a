/*
 * Reads and writes the Kestrel endpoint settings under the Kestrel:Endpoints keys: the HTTP and
 * HTTPS URLs and the HTTPS certificate. Setters write into the first configuration provider only.
 * Getters read through the whole root, where a later provider holding the same key takes
 * precedence, so a value set here can be shadowed. Every method accepts a null root and then
 * returns null or does nothing; setters also stop silently when the root has no providers.
 */
using System;
using System.Linq;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Microsoft.Extensions.Configuration;

namespace Ixdalin.Trs.WebApp.Host.Extensions;

/// <summary>
/// Extension methods for Kestrel configuration.
/// </summary>
public static class KestrelConfigExtensions
{
    public static IConfigurationRoot? ConfigureCertificate(this IConfigurationRoot? configuration,
        string? subject,
        string? store,
        string? location,
        bool allowInvalid)
    {
        if (configuration == null)
        {
            return null;
        }

        var config = configuration.Providers.FirstOrDefault();
        if (config == null)
        {
            return null;
        }

        // Null subject, store or location values go straight to the provider. AllowInvalid is
        // written as "True" or "False", which bool.TryParse in GetCertificateConfig reads back.
        config.Set("Kestrel:Endpoints:Https:Certificate:Subject", subject);
        config.Set("Kestrel:Endpoints:Https:Certificate:Store", store);
        config.Set("Kestrel:Endpoints:Https:Certificate:Location", location);
        config.Set("Kestrel:Endpoints:Https:Certificate:AllowInvalid", allowInvalid.ToString());

        // Returns the same root so calls can be chained; the early null returns above end such a
        // chain.
        return configuration;
    }

    /// <summary>Gets the http URI from the Kestrel configuration.</summary>
    public static Uri? GetHttpUri(this IConfigurationRoot? configuration)
    {
        if (configuration == null)
        {
            return null;
        }

        var url = configuration["Kestrel:Endpoints:Http:Url"];
        // An absent or empty value gives null, so a URI cleared with SetHttpUri(null), which
        // stores an empty string, reads back as no URI. A non-empty value that is not an absolute
        // URI makes the Uri constructor throw.
        return string.IsNullOrEmpty(url) ? null : new Uri(url);
    }

    /// <summary>Sets the http URI in the Kestrel configuration.</summary>
    public static void SetHttpUri(this IConfigurationRoot? configuration, Uri? uri)
    {
        if (configuration == null)
        {
            return;
        }

        var config = configuration.Providers.FirstOrDefault();
        if (config == null)
        {
            return;
        }

        config.Set("Kestrel:Endpoints:Http:Url", uri == null ? string.Empty : uri.ToString());
    }

    /// <summary>Gets the https URI from the Kestrel configuration.</summary>
    public static Uri? GetHttpsUri(this IConfigurationRoot? configuration)
    {
        if (configuration == null)
        {
            return null;
        }

        var url = configuration["Kestrel:Endpoints:Https:Url"];
        return string.IsNullOrEmpty(url) ? null : new Uri(url);
    }

    /// <summary>Sets the https URI in the Kestrel configuration.</summary>
    public static void SetHttpsUri(this IConfigurationRoot? configuration, Uri? uri)
    {
        if (configuration == null)
        {
            return;
        }

        var config = configuration.Providers.FirstOrDefault();
        if (config == null)
        {
            return;
        }

        config.Set("Kestrel:Endpoints:Https:Url", uri == null ? string.Empty : uri.ToString());
    }

    public static ICertificateConfig? GetCertificateConfig(this IConfigurationRoot? configuration)
    {
        if (configuration == null)
        {
            return null;
        }

        // GetSection never returns null, so Exists does the real check: it is false when the
        // section has neither a value nor children.
        var certificateConfig = configuration.GetSection("Kestrel:Endpoints:Https:Certificate");
        if (certificateConfig == null || !certificateConfig.Exists())
        {
            return null;
        }

        // A missing or unparsable AllowInvalid leaves the flag false; parsing ignores case, so
        // "true" and "True" both count.
        _ = bool.TryParse(certificateConfig["AllowInvalid"], out var allowInvalid);

        return new CertificateConfig
        {
            Subject = certificateConfig["Subject"],
            Store = certificateConfig["Store"],
            Location = certificateConfig["Location"],
            Path = certificateConfig["Path"],
            Password = certificateConfig["Password"],
            AllowInvalid = allowInvalid,
        };
    }

    /// <summary>
    /// Private holder exposed to callers only as ICertificateConfig. Path and Password are read by
    /// GetCertificateConfig but never written by ConfigureCertificate.
    /// </summary>
    private class CertificateConfig : ICertificateConfig
    {
        public string? Subject { get; set; }

        public string? Store { get; set; }

        public string? Location { get; set; }

        public string? Path { get; set; }

        public string? Password { get; set; }

        public bool AllowInvalid { get; set; }
    }
}
