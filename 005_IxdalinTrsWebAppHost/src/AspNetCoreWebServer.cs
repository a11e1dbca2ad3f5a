/*
 * Hosts bundled web apps and a reverse proxy to remote services on an ASP.NET Core Kestrel server
 * whose web root is a per-instance temporary folder. The constructor only stores collaborators and
 * picks the folder. InitializeAsync creates the folder, builds the host from CreateWebHostBuilder,
 * starts it, then records the bound addresses and the apps the web app manager unpacks into that
 * folder. The builder callbacks bind HTTP and HTTPS to chosen ports with TLS from ConfigureTLS,
 * register services and the API key authentication scheme, and arrange the middleware pipeline.
 * Dispose stops the host and deletes the folder with everything unpacked into it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Binders;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Middleware;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;
using Iqsight.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Iqsight.Config.Openface.Generated.Formatters;
using Ixdalin.Trs.WebApp.Host.Authentication;

namespace Ixdalin.Trs.WebApp.Host
{
    /// <summary>
    /// AspNetCore implementation of web server.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class AspNetCoreWebServer : IWebServer
    {
        /// <summary>
        /// The base path for service. Taken from the service OpenAPI file.
        /// </summary>
        public const string ServicesBasePath = "/api/v0/services";

        /// <summary>
        /// The folder where the web apps are located under web root folder.
        /// </summary>
        public const string AppsFolder = "apps";

        /// <summary>
        /// Folder for unpacked web applications.
        /// </summary>
        private readonly string webRoot;

        /// <summary>
        /// List of registered URIs.
        /// </summary>
        private readonly List<Uri> uris;

        /// <summary>
        /// Dictionary of mapping app names to credentials and names.
        /// </summary>
        private readonly Dictionary<string, IWebAppInfo> webApps;

        /// <summary>
        /// Web host for the app.
        /// </summary>
        private IWebHost webHost;

        /// <summary>
        /// Logger.
        /// </summary>
        private ILogger<AspNetCoreWebServer> logger;

        /// <summary>
        /// Options.
        /// </summary>
        private IOptions<HostOptions> options;

        /// <summary>
        /// Camera host service.
        /// </summary>
        private ICameraHostService cameraHostService;

        /// <summary>
        /// Service definitions.
        /// </summary>
        private IEnumerable<ServiceDefinition> serviceDefinitions;

        /// <summary>
        /// Web app manager.
        /// </summary>
        private IWebAppManager webAppManager;

        /// <summary>
        /// OAuth 2.0 provider.
        /// </summary>
        private IOAuth2Provider oAuth2Provider;

        /// <summary>
        /// Web socket wrapper.
        /// </summary>
        private IWebSocketWrapper webSocketWrapper;

        /// <summary>
        /// API key provider.
        /// </summary>
        private IApiKeyProvider apiKeyProvider;

        /// <summary>
        /// Security catalog service.
        /// </summary>
        private ISecurityCatalogService securityCatalogService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AspNetCoreWebServer"/> class.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="options">Internal hosting options.</param>
        /// <param name="cameraHostService">Camera host service.</param>
        /// <param name="serviceDefinitions">Service definitions.</param>
        public AspNetCoreWebServer(ILogger<AspNetCoreWebServer> logger, IOptions<HostOptions> options, ICameraHostService cameraHostService,
                                   IEnumerable<ServiceDefinition> serviceDefinitions, IWebAppManager webAppManager, IOAuth2Provider oAuth2Provider = null,
                                   IWebSocketWrapper webSocketWrapper = null, IApiKeyProvider apiKeyProvider = null, 
                                   ISecurityCatalogService securityCatalogService = null)
        {
            // The last four collaborators are optional and may be null here; the service
            // configuration callback later falls back to a default OAuth 2.0 provider or
            // ApiKeyProvider, or skips registration for a missing security catalog service.
            this.logger = logger;
            this.options = options;
            this.cameraHostService = cameraHostService;
            this.serviceDefinitions = serviceDefinitions;
            this.webAppManager = webAppManager;
            this.oAuth2Provider = oAuth2Provider;
            this.webSocketWrapper = webSocketWrapper;
            this.apiKeyProvider = apiKeyProvider;
            this.securityCatalogService = securityCatalogService;

            // A fresh GUID under the system temp path gives each instance its own web root, so two
            // servers in one process never unpack apps into the same folder, and Dispose can
            // delete it whole.
            webRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            uris = new List<Uri>();
            // Filled only by InitializeAsync, so until then TryGetManifest returns false for every
            // name.
            webApps = new Dictionary<string, IWebAppInfo>();
        }

        /// <summary>
        /// Mapping from app names to their start URLs.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once MemberCanBePrivate.Global
        public IReadOnlyDictionary<string, System.Security.SecureString> WebApps =>
            webApps.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Path);

        /// <summary>
        /// Hosting URIs.
        /// </summary>
        public IReadOnlyCollection<Uri> Uris => uris.AsReadOnly();

        /// <summary>
        /// Retrieves an application manifest for given name of the application.
        /// </summary>
        /// <param name="webAppName">Name of the web app.</param>
        /// <param name="manifest">Manifest of the web app.</param>
        /// <returns>True if manifest was found.</returns>
        public bool TryGetManifest(string webAppName, [NotNullWhen(true)] out IWebAppManifest manifest)
        {
            // Lookup uses the dictionary's default string comparer, so app names match ordinally
            // and case-sensitively.
            if (webApps.TryGetValue(webAppName, out var appInfo))
            {
                manifest = appInfo.Manifest;
                return true;
            }

            manifest = null;
            return false;
        }

        /// <summary>
        /// Creates the web root folder.
        /// </summary>
        private void CreateWebRoot()
        {
            // Creates the folder on first use; an existing folder is left as it is.
            if (!Directory.Exists(webRoot))
            {
                Directory.CreateDirectory(webRoot);
            }
        }

        /// <summary>
        /// Configures Transport Level Security for the server.
        /// </summary>
        /// <param name="listenOptions">Options for the server to listen to.</param>
        private void ConfigureTLS(Microsoft.AspNetCore.Server.Kestrel.Core.ListenOptions listenOptions)
        {
            var hasHttps = false;

            // KestrelConfig may be null, which leaves hostCertificateConfig null, skips both
            // branches and ends in the warning.
            var hostKestrelConfig = options.Value.KestrelConfig;
            var hostCertificateConfig = hostKestrelConfig?.GetCertificateConfig();
            // A certificate file takes priority: Path and Password must both be set and the file
            // must exist; otherwise the certificate store settings are tried.
            if (hostCertificateConfig != null && hostCertificateConfig.Path != null &&
                hostCertificateConfig.Password != null &&
                File.Exists(hostCertificateConfig.Path))
            {
                listenOptions.UseHttps(hostCertificateConfig.Path, hostCertificateConfig.Password);
                hasHttps = true;
            }
            else if (hostCertificateConfig != null && hostCertificateConfig.Location != null &&
                     hostCertificateConfig.Store != null && hostCertificateConfig.Subject != null &&
                     Enum.TryParse(hostCertificateConfig.Store, true,
                         out System.Security.Cryptography.X509Certificates.StoreName storeName) &&
                     Enum.TryParse(hostCertificateConfig.Location, true,
                         out System.Security.Cryptography.X509Certificates.StoreLocation storeLocation))
            {
                // Store and Location are parsed case-insensitively into the .NET enums, so for
                // example "my" gives StoreName.My and "currentuser" gives
                // StoreLocation.CurrentUser; an unknown name fails TryParse and skips this branch.
                using (var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName,
                    storeLocation))
                {
                    store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                    // validOnly is false, so matches are returned without checking chain trust or
                    // expiry; the first match is used for HTTPS.
                    var certCollection = store.Certificates.Find(
                        System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectDistinguishedName,
                        hostCertificateConfig.Subject, false);
                    if (certCollection.Count > 0)
                    {
                        listenOptions.UseHttps(certCollection[0]);
                        hasHttps = true;
                    }
                }
            }
            // Reached when neither source produced a certificate, in which case the endpoint is
            // configured without HTTPS.
            if (!hasHttps)
            {
                logger.LogWarning(
                    "HTTPS certificate path or password is not set, HTTPS will not be configured.");
            }
        }

        /// <summary>
        /// Creates web host builder based on internal options.
        /// </summary>
        /// <param name="webRoot">Path to the web root folder.</param>
        /// <returns>Builder for the web host.</returns>
        // ReSharper disable once UnusedMember.Global
        internal IWebHostBuilder CreateWebHostBuilder(string webRoot)
            => new WebHostBuilder()
               .UseContentRoot(options.Value.ContentRootPath!)
               .UseWebRoot(webRoot)
               .UseKestrel(kestrelConfig =>
               {
                   var hostKestrelConfig = options.Value.KestrelConfig;

                   // Each endpoint is bound only when its host is the literal "localhost" or
                   // parses as an IP address; any other host name adds no listener for that
                   // scheme.
                   var httpUri = hostKestrelConfig?.GetHttpUri();
                   var hasHTTP = false;
                   // The same port variable serves both endpoints, each getting its own value from
                   // PortHelper.
                   var port = 0;

                   if (httpUri != null)
                   {
                       port = PortHelper.GetFreePortInRange();
                       if (httpUri.Host == "localhost")
                       {
                           kestrelConfig.ListenLocalhost(port);

                           hostKestrelConfig?.SetHttpUri(new UriBuilder(httpUri)
                                                         {
                                                             Port = port
                                                         }.Uri);

                           hasHTTP = true;
                       }
                       else if (System.Net.IPAddress.TryParse(httpUri.Host, out var ipAddress))
                       {
                           kestrelConfig.Listen(ipAddress, port);

                           hostKestrelConfig?.SetHttpUri(new UriBuilder(httpUri)
                                                         {
                                                             Port = port
                                                         }.Uri);

                           hasHTTP = true;
                       }
                   }

                   var httpsUri = hostKestrelConfig?.GetHttpsUri();
                   if (httpsUri != null)
                   {
                       port = PortHelper.GetFreePortInRange();
                       if (httpsUri.Host == "localhost")
                       {
                           // ConfigureTLS is passed as the listen options callback, so the
                           // certificate choice is made per HTTPS endpoint when Kestrel configures
                           // it.
                           kestrelConfig.ListenLocalhost(port, ConfigureTLS);

                           hostKestrelConfig?.SetHttpsUri(new UriBuilder(httpsUri)
                                                          {
                                                              Port = port
                                                          }.Uri);

                           hasHTTP = true;
                       }
                       else if (System.Net.IPAddress.TryParse(httpsUri.Host, out var ipAddress))
                       {
                           kestrelConfig.Listen(ipAddress, port, ConfigureTLS);

                           hostKestrelConfig?.SetHttpsUri(new UriBuilder(httpsUri)
                                                          {
                                                              Port = port
                                                          }.Uri);

                           hasHTTP = true;
                       }
                   }

                   if (hasHTTP)
                   {
                       // Once any endpoint was added explicitly, Kestrel's configuration loader is
                       // cleared so only the endpoints added above are used, not any loaded from
                       // configuration.
                       kestrelConfig.ConfigurationLoader = null;
                   }
               })
               .ConfigureServices((_, services) =>
               {
                   // The existing instance is registered as a singleton, so everything resolving
                   // ICameraHostService shares the object passed to the constructor.
                   services.AddSingleton(cameraHostService);
                   services.Configure<SecurityHeadersOptions>(opts =>
                   {
                       opts.CopyFrom(options.Value.SecurityHeaders);
                   });

                   // The default provider is stored in the field, so it is created at most once
                   // and reused if this callback runs again.
                   if (oAuth2Provider == null && options.Value.UseDefaultOAuth2Configuration)
                   {
                       oAuth2Provider = new DefaultOAuth2Provider();
                   }

                   // Null when no provider is available; that null is then passed into each added
                   // service definition.
                   var oAuth2ProviderData = oAuth2Provider?.GetOAuth2Provider(options.Value.Browser);

                   // Three stage-specific definitions are appended to the injected ones and the
                   // field is replaced, so the reverse proxy below receives the combined list.
                   serviceDefinitions = serviceDefinitions.Concat(
                       new[]
                       {
                           new ServiceDefinition("custom-ai-dev", "Custom AI Dev",
                                                 "Development instance of Custom AI Service",
                                                 Stage.Dev,
                                                 ServicesBasePath, new Uri("https://config.dev-custom-ai.example"),
                                                 oAuth2ProviderData),
                           new ServiceDefinition("custom-ai-qa", "Custom AI QA",
                                                 "Quality assurance instance of Custom AI Service",
                                                 Stage.QA,
                                                 ServicesBasePath, new Uri("https://config.qa-custom-ai.example"),
                                                 oAuth2ProviderData),
                           new ServiceDefinition("custom-ai", "Custom AI", "Production instance of Custom AI Service",
                                                 Stage.Production,
                                                 ServicesBasePath, new Uri("https://config.custom-ai.example"),
                                                 oAuth2ProviderData)
                       });

                   // The proxy gets the combined definitions plus the optional HTTP client hooks
                   // and certificate validation callback from the host options.
                   services.AddReverseProxy(serviceDefinitions, webSocketWrapper,
                                            options.Value.ConfigureHttpClientBuilder, options.Value.ConfigureHttpClient, 
                                            options.Value.RemoteCertificateValidationCallback);

                   // Logging uses the default setup unless a configuration delegate was supplied
                   // in the options.
                   if (options.Value.ConfigureLogging == null)
                   {
                       services.AddLogging();
                   }
                   else
                   {
                       services.AddLogging(options.Value.ConfigureLogging);
                   }

                   
                   services.AddMvc(opts =>
                           {
                               // Inserting at index 0 places the stream formatter and binder ahead
                               // of MVC's defaults, so they are tried first for stream bodies and
                               // parameters.
                               opts.InputFormatters.Insert(0, new InputFormatterStream());
                               opts.ModelBinderProviders.Insert(0, new StreamBinderProvider());
                           }).SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Version_2_1)
                           .AddJsonOptions(opts =>
                           {
                               // JSON uses camelCase property names and writes enums as camelCase
                               // strings, so Stage.Dev is written as "dev" rather than a number.
                               opts.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                               opts.SerializerSettings.Converters.Add(new StringEnumConverter
                               {
                                   NamingStrategy = new CamelCaseNamingStrategy()
                               });
                           });

                   // Without an injected provider the ApiKeyProvider type is registered and
                   // created by the container.
                   if (apiKeyProvider == null)
                   {
                       services.AddSingleton<IApiKeyProvider, ApiKeyProvider>();
                   }
                   else
                   {
                       services.AddSingleton(apiKeyProvider);
                   }

                   // Registered only when supplied, so consumers of ISecurityCatalogService must
                   // cope with it being absent.
                   if (securityCatalogService != null)
                   {
                       services.AddSingleton(securityCatalogService);
                   }

                   // "ApiKey" becomes the default authentication scheme, handled by
                   // ApiKeyAuthenticationHandler with default scheme options.
                   services.AddAuthentication("ApiKey")
                           .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>("ApiKey", _ =>
                           {

                           });
                   services.AddAuthorization(options =>
                   {
                       // Endpoints that opt into the "ApiKeyAuth" policy need a user authenticated
                       // through the "ApiKey" scheme.
                       options.AddPolicy("ApiKeyAuth", policy =>
                       {
                           policy.RequireAuthenticatedUser();
                           policy.AuthenticationSchemes.Add("ApiKey");
                       });
                   });
                   services.Configure<ApiKeyAuthOptions>(opts =>
                   {
                       // Copies the host's RequireApiKey flag into the options that the API key
                       // handling can read.
                       opts.RequireApiKey = options.Value.RequireApiKey;
                   });
               })
               .Configure((app) =>
               {
                   var env = app.ApplicationServices.GetRequiredService<IHostingEnvironment>();

                   // Added first, so it wraps every later middleware and also sees responses from
                   // the exception page and static files.
                   app.UseMiddleware<ContentSecurityPolicyMiddleware>();

                   // IsDevelopment depends on the hosting environment name; outside development,
                   // HSTS is added instead of detailed exception pages.
                   if (env.IsDevelopment())
                   {
                       app.UseDeveloperExceptionPage();
                   }
                   else
                   {
                       app.UseHsts();
                   }

                   app.UseWebSockets();
                   // Authentication runs before ContentProtectionMiddleware, so HttpContext.User
                   // is already populated when that middleware runs.
                   app.UseAuthentication();
                   app.UseMiddleware<ContentProtectionMiddleware>();

                   var contentTypeProvider = new FileExtensionContentTypeProvider();
                   // Adds or overrides the .wasm mapping so WebAssembly files are served as
                   // application/wasm, which browsers need for streaming compilation.
                   contentTypeProvider.Mappings[".wasm"] = "application/wasm";

                   // MVC comes before the fallback and static files, so API routes are answered
                   // first and only unhandled requests continue down the pipeline.
                   app.UseMvc();

                   // If there's a 404 and the URL doesn't have a file extension (like '.html') then serve default
                   // content 
                   app.Use(async (context, next) =>
                   {
                       // The rest of the pipeline runs first; only its outcome decides whether the
                       // fallback applies.
                       await next().ConfigureAwait(false);
                       if (context.Response.StatusCode == 404)
                       {
                           // Paths without an extension, such as client-side routes like
                           // /apps/x/settings, are rewritten to /index.html and the rest of the
                           // pipeline runs again; a missing /app.js keeps its 404.
                           if (!Path.HasExtension(context.Request.Path.Value))
                           {
                               context.Request.Path = "/index.html";
                               await next().ConfigureAwait(false);
                           }
                       }
                   });

                   // UseDefaultFiles must precede UseStaticFiles: it rewrites a folder request
                   // such as /apps/x/ to its default document, which the static file middleware
                   // then serves from the web root.
                   app.UseDefaultFiles()
                      .UseStaticFiles(new StaticFileOptions
                      {
                          ContentTypeProvider = contentTypeProvider
                      });
               });

        /// <inheritdoc />
        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            logger.LogDebug("Initializing AspNetCoreWebServer");
            // The folder must exist before the host is built, since it is passed in as the web
            // root.
            CreateWebRoot();
            logger.LogInformation("Serving web apps from {WebRootFolder}", webRoot);

            var webHostBuilder = CreateWebHostBuilder(webRoot);
            webHost = webHostBuilder.Build();
            // StartAsync binds the endpoints chosen in the Kestrel callback; server addresses are
            // read only afterwards.
            await webHost.StartAsync(cancellationToken).ConfigureAwait(true);

            // Called once StartAsync has returned, that is after Kestrel has bound the ports it
            // was given.
            PortHelper.ClearAllocatedPorts();

            var server = webHost?.ServerFeatures;
            if (server != null)
            {
                // Each bound address is turned into a Uri and exposed through Uris.
                var addressesFeature = server.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>();
                logger.LogDebug("Using addresses: {Addresses}", string.Join(", ", addressesFeature.Addresses));
                foreach (var address in addressesFeature.Addresses)
                {
                    uris.Add(new Uri(address));
                }

                // Apps are unpacked into the same web root the static file middleware serves from,
                // and only when server features were available.
                var initializedApps = await webAppManager.InitializeWebAppsAsync(webRoot, cancellationToken)
                                                         .ConfigureAwait(true);
                foreach (var app in initializedApps)
                {
                    // Dictionary.Add throws on a name that is already present, so each app name
                    // must be unique within webApps.
                    webApps.Add(app.Key, app.Value);
                }
            }
            else
            {
                // In this branch neither Uris nor the web app list is filled, and the method still
                // completes without throwing.
                logger.LogError("Could not obtain server features!");
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            uris.Clear();
            // Disposing the host stops the server before its folder is removed below.
            webHost?.Dispose();
            if (Directory.Exists(webRoot))
            {
                // Recursive delete removes the temporary web root together with all unpacked apps.
                Directory.Delete(webRoot, true);
            }
        }
    }
}
