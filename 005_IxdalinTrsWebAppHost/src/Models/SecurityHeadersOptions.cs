using System;
using System.Collections.Generic;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    /// <summary>
    /// Configuration Option: HTTP security headers.
    /// </summary>
    public class SecurityHeadersOptions
    {
        /// <summary>
        /// Content Security Policy.
        /// </summary>
        public string ContentSecurityPolicy { get; set; } = DefaultCSP;
        /// <summary>
        /// Rebuilt on each read, with entries joined by ';' and no trailing separator. connect-src
        /// permits ws and wss to any port on localhost or 127.0.0.1.
        /// </summary>
        public static string DefaultCSP => string.Join(";", new[]
        {
            "default-src 'none'",
            "script-src 'self' 'report-sample' 'unsafe-eval'",
            "style-src 'self' 'unsafe-inline'",
            "connect-src 'self' blob: ws://localhost:* wss://localhost:* ws://127.0.0.1:* wss://127.0.0.1:*",
            "img-src 'self' blob:",
            "font-src 'self'",
            "frame-ancestors 'none'",
            "base-uri 'self'",
            "upgrade-insecure-requests",
        });

        /// <summary>
        /// Domain to be exempted from CORS policy.
        /// </summary>
        public string AccessControlAllowOrigin { get; set; }

        /// <summary>
        /// See <see cref="CopyFrom(SecurityHeadersOptions)"/>
        /// </summary>
        public Dictionary<string, string> CustomHeaders { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Configuration Option: HTTP message headers.
        /// </summary>
        public SecurityHeadersOptions()
        {
        }

        /// <summary>
        /// Mutate current instance with values from the other instance.
        /// </summary>
        public void CopyFrom(SecurityHeadersOptions other)
        {
            // Checked before any assignment, so a null argument leaves this instance unchanged.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            ContentSecurityPolicy = other.ContentSecurityPolicy;
            AccessControlAllowOrigin = other.AccessControlAllowOrigin;
            // Clearing first drops keys missing from other and stops Add throwing on shared keys.
            // Entries are copied because the dictionary itself cannot be reassigned.
            CustomHeaders.Clear();
            foreach (var pair in other.CustomHeaders)
            {
                CustomHeaders.Add(pair.Key, pair.Value);
            }
        }
    }
}
