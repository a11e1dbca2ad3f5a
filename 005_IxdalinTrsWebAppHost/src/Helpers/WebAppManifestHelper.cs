/*
 * Loads a web app's manifest.json into a WebAppManifest, and flattens HostInitializationParams
 * into query parameters. The manifest is read with System.Text.Json using the shared options
 * below. Query parameters come, through reflection, from the properties marked with
 * QueryParamAttribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Helpers
{
    /// <summary>
    /// Web app manifest helper.
    /// </summary>
    internal static class WebAppManifestHelper
    {
        /// <summary>
        /// Property names match regardless of case, and SemVersion values are read and written as
        /// strings through SemVersionJsonConverter.
        /// </summary>
        internal static readonly JsonSerializerOptions JsonSerializerOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new SemVersionJsonConverter() },
        };

        public const string ManifestFileName = "manifest.json";

        public const string ApiKeyParam = "apiKey";

        public static WebAppManifest ParseWebAppManifest(string webAppPath, string manifestFileName = ManifestFileName)
        {
            var manifestFilePath = Path.Combine(webAppPath, manifestFileName);
            if (!File.Exists(manifestFilePath))
            {
                throw new InvalidOperationException($"Manifest file not found at {manifestFilePath}");
            }

            // Any failure inside the try, including the null-result exception thrown just below,
            // is rewrapped as an InvalidOperationException naming the file, with the original as
            // inner exception. Only the missing-file case above escapes unwrapped.
            try
            {
                var manifest = JsonSerializer.Deserialize<WebAppManifest>(File.ReadAllText(manifestFilePath), JsonSerializerOptions);
                return manifest ?? throw new InvalidOperationException($"Manifest at {manifestFilePath} deserialized to null");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Could not deserialize web app manifest from {manifestFilePath}", e);
            }
        }

        /// <summary>Converts the host initialization params into query params dictionary.</summary>
        /// <param name="hostInitializationParams">The host initialization params object.</param>
        public static IDictionary<string, string[]> ConvertToQueryParamsDictionary(HostInitializationParams hostInitializationParams)
        {
            var queryParams = new Dictionary<string, string[]>();
            // All public properties are inspected. Only those with QueryParamAttribute contribute,
            // null values are skipped, and a repeated attribute Name makes Dictionary.Add throw.
            var properties = hostInitializationParams.GetType().GetProperties();
            foreach (var property in properties)
            {
                var attr = (QueryParamAttribute?)Attribute.GetCustomAttribute(property, typeof(QueryParamAttribute));
                if (attr == null)
                {
                    continue;
                }

                var value = property.GetValue(hostInitializationParams);
                if (value == null)
                {
                    continue;
                }

                // Collections of reference types match IEnumerable<object> and give one entry per
                // element, e.g. ["a","b"] under name x gives x => ["a","b"]. A collection of value
                // types such as int[] does not match and falls through to a single ToString entry.
                if (value is IEnumerable<object> values && value is not string)
                {
                    // If the value is a collection (like an array or list), add each value as a separate query parameter
                    queryParams.Add(attr.Name, values.Select(o => o.ToString() !).ToArray());
                    continue;
                }

                // A single value becomes a one-element array, e.g. 5 gives ["5"].
                queryParams.Add(attr.Name, new[] { value.ToString() ! });
            }

            return queryParams;
        }
    }
}
