/*
 * Defines the program's command-line options on top of the web-app host's options, parsed with the
 * CommandLine library. PreprocessCommandLineArgs rewrites the raw arguments before parsing: "/"
 * style option names become "--" style, and every --device occurrence is merged into one
 * comma-separated value, which the ',' Separator on Devices splits again. ParseExternalUrl turns
 * an external link into a page selection and a device entry appended to Devices.
 * ConfigureWebAppHost passes this instance to a new WebAppHost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CommandLine;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager {
    public class CommandLineOptions : Settings.WebAppHost.CommandLineOptions {
        [Option("lang", Required = false, HelpText = "UI Language")]
        public string Language { get; set; } = "";
        [Option("configLibsOutputPath", Required = false, HelpText = "Output path for configuration libraries.")]
        public string ConfigLibsOutputPath { get; set; } = "";
        [Option("referencedAssemblyPath", Required = false, HelpText = "Path to referenced assemblies.")]
        public string ReferencedAssemblyPath { get; set; } = "";
        [Option("buildConfigLibs", Required = false, HelpText = "Build configuration libraries.")]
        public bool BuildConfigLibs { get; set; } = false;
        [Option("url", Required = false, HelpText = "External URL to open.")]
        public string Url { get; set; } = "";
        /// <summary>
        /// Several devices in one value are split on commas, so PreprocessCommandLineArgs can join
        /// all --device values into a single argument.
        /// </summary>
        [Option("device", Required = false, Separator = ',', HelpText = "Device URL(s) to restore. Multiple devices can be specified separated by commas or by using the option multiple times.")]
        public IEnumerable<string> Devices { get; set; } = Enumerable.Empty<string>();
        [Option("dump", Required = false, HelpText = "Enable mini dump creation on crash.")]
        public bool WriteMiniDump { get; set; } = false;
        [Option("httpacl", Required = false, HelpText = "Register HTTP ACL.")]
        public bool HttpACL { get; set; } = false;
        [Option("cert", Required = false, HelpText = "Certificate management.")]
        public bool Cert { get; set; } = false;
        [Option("page", Required = false, HelpText = "Page to select.")]
        public string Page { get; set; } = "";
        [Option("dontCheckConcurrentApp", Required = false, HelpText = "Skip concurrent application check.")]
        public bool DontCheckConcurrentApp { get; set; } = false;
        [Option("wait", Required = false, Default = 0, HelpText = "Wait time in seconds before starting.")]
        public int Wait { get; set; } = -1;
        [Option("TestAut", Required = false, HelpText = "Enable test automation mode.")]
        public bool TestAut { get; set; } = false;

        public WebAppHost WebAppHost { get; set; }

        public void ConfigureWebAppHost() => WebAppHost = new WebAppHost(this);

        public void ParseExternalUrl(string urlText) {
            var uri = new Uri(urlText);
            var suffix = uri.AbsolutePath;
            // A bare root path counts as no suffix, so nothing extra is carried into the device
            // URL.
            if (suffix == "/") suffix = "";
            var qs = HttpUtility.ParseQueryString(uri.Query);
            Page = qs != null ? qs.Get("btcmPage") : null;
            var url = new Url(urlText);
            // The value must parse as true; a missing or malformed btcmInsecure keeps the original
            // protocol.
            if (bool.TryParse(qs.Get("btcmInsecure"), out var forceHttp) && forceHttp) url.Protocol = "http";
            // Only a path of exactly one slash and 32 letters or digits is moved into the
            // credentials; any other path stays in the suffix.
            if (!string.IsNullOrEmpty(suffix) && suffix.Length == 1 + 32 && suffix[0] == '/' && suffix.Skip(1).All(c => char.IsLetterOrDigit(c))) { url.Username = "cookie"; url.Password = suffix.Substring(1); suffix = ""; }
            var outQs = HttpUtility.ParseQueryString(string.Empty);
            if (qs != null) {
                foreach (string key in qs.Keys) {
                    // A null key comes from a query part without '='; "mac" is dropped from the
                    // forwarded query.
                    if (key == null || key == "mac") continue;
                    // btcmLine is the one btcm key carried over, renamed to "line"; the next line
                    // drops every other btcm-prefixed key.
                    if (key == "btcmLine") outQs["line"] = qs[key];
                    if (!key.StartsWith("btcm")) outQs[key] = qs[key];
                }
            }
            url.Suffix = suffix + (outQs.Count > 0 ? "?" + outQs.ToString() : string.Empty);
            url.UseUnsafe(u => {
                // Appends, so devices already given with --device are kept.
                if (Devices == null) Devices = new List<string>() { u };
                else Devices = Devices.Concat(new[] { u });
            });
            DontCheckConcurrentApp = true;
        }

        // The long names of the program's own options (those of the web-app host included).
        private static readonly HashSet<string> s_optionNames = new HashSet<string>(typeof(CommandLineOptions).GetProperties()
            .SelectMany(p => p.GetCustomAttributes(typeof(OptionAttribute), true)).Select(a => ((OptionAttribute)a).LongName));

        /// <summary>
        /// Example: "/device:a /wait=5 --device b /home/x" becomes "--device a --wait 5 --device b
        /// /home/x" after the first loop, then "--wait 5 /home/x --device a,b" after merging.
        /// </summary>
        public static string[] PreprocessCommandLineArgs(string[] args) {
            // https://github.com/commandlineparser/commandline/issues/399
            // Convert the program's options in "/" notation to "--" notation; any other value
            // that starts with "/" (a path such as /home/user) stays as it is.
            var tempArgs = new List<string>();
            for(var i = 0; i < args.Length; i++) {
                var arg = args[i];
                // The lookup uses the text before the first ':' or '=' and is case-sensitive, so
                // "/Wait" is left unchanged.
                if (arg.StartsWith("/") && arg.Length > 1 && s_optionNames.Contains(arg.Substring(1).Split(':', '=')[0])) {
                    // Convert /option or /option=value or /option:value to --option [value]
                    int delimIndex = -1;
                    for(int k = 1; k < arg.Length; k++) if (arg[k] == ':' || arg[k] == '=') { delimIndex = k; break; }
                    // The value after the delimiter becomes its own argument, even when it is
                    // empty.
                    if (delimIndex > 1) {
                        var key = arg.Substring(1, delimIndex - 1);
                        var value = arg.Substring(delimIndex + 1);
                        tempArgs.Add("--" + key);
                        tempArgs.Add(value);
                    } else {
                        var key = arg.Substring(1);
                        tempArgs.Add("--" + key);
                    }
                } else tempArgs.Add(arg);
            }
            // https://github.com/commandlineparser/commandline/discussions/648
            // Handle --device instances being duplicated
            var newArgs = new List<string>();
            var devicesList = new List<string>();
            for(var i = 0; i < tempArgs.Count; i++) {
                var arg = tempArgs[i];
                // Matching here ignores case, unlike the option-name lookup above.
                if (string.Equals(arg, "--device", StringComparison.OrdinalIgnoreCase)) {
                    // A trailing --device with no value is dropped.
                    if (i + 1 < tempArgs.Count) {
                        devicesList.Add(tempArgs[i + 1]);
                        i++;
                    }
                } else if (arg.StartsWith("--device=", StringComparison.OrdinalIgnoreCase)) {
                    devicesList.Add(arg.Substring("--device=".Length));
                } else newArgs.Add(arg);
            }
            // The merged devices keep their command-line order and go last.
            if (devicesList.Count > 0) {
                newArgs.Add("--device");
                newArgs.Add(string.Join(",", devicesList));
            }
            return newArgs.ToArray();
        }
    }
}
