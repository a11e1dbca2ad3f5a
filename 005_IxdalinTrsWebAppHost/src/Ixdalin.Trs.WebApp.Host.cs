/*
 * Defines the host settings with their defaults and registers the services the web app host needs.
 * AddWebAppHost post-configures HostOptions, so the host type and the caller's delegate apply
 * after any ordinary Configure calls. It then builds a provider to read the finished options and
 * uses them to point the update API's HTTP clients at the update source and its certificate check.
 * Last, it registers the file system, catalog, updater, manager, camera host, web server and API
 * key provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Ixdalin.Trs.WebApp.Host
{
	public record HostOptions
	{
		private const string WebRootFolder = "wwwroot";

		private const string WebAppsFolder = "WebApps";

		public required Ixdalin.Trs.WebApp.Host.Models.HostType HostType { get; set; }

		public System.Action<Microsoft.Extensions.Logging.ILoggingBuilder> ConfigureLogging { get; set; }

		/// <summary>
		/// The base directory usually ends with a separator, so GetDirectoryName returns that
		/// folder itself. For example, "C:\app\" becomes "C:\app\wwwroot"; a null result gives the
		/// relative path "wwwroot".
		/// </summary>
		public string ContentRootPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory) ?? string.Empty, WebRootFolder);

		public bool WebAppAutoUpdateEnabled { get; set; } = true;

		/// <summary>
		/// Resolves to a per-process folder such as LocalApplicationData\MyHost\WebApps.
		/// </summary>
		public string WebAppAutoUpdateDownloadPath { get; set; } = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), System.Diagnostics.Process.GetCurrentProcess().ProcessName, WebAppsFolder);

		public System.Uri WebAppAutoUpdateSource { get; set; } = new System.Uri("https://config.releases.example/releases/v1");

		public bool WebAppAutoUpdateAllowPrereleases { get; set; }

		public bool UseDefaultOAuth2Configuration { get; set; } = true;

		public System.Action<System.Net.Http.HttpClient> ConfigureHttpClient { get; set; }

		public System.Action<Microsoft.Extensions.DependencyInjection.IHttpClientBuilder> ConfigureHttpClientBuilder { get; set; }

		public System.Net.Security.RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

		public Microsoft.Extensions.Configuration.IConfigurationRoot KestrelConfig { get; set; }

		public bool RequireApiKey { get; set; } = true;

		public Ixdalin.Trs.WebApp.Host.Services.ICallbackBrowser Browser { get; set; } = new Ixdalin.Trs.WebApp.Host.Services.SystemBrowser();

		public Ixdalin.Trs.WebApp.Host.Models.SecurityHeadersOptions SecurityHeaders { get; set; } = new Ixdalin.Trs.WebApp.Host.Models.SecurityHeadersOptions();
	}
}
namespace Ixdalin.Trs.WebApp.Host
{
	public static class ServiceCollectionExtensions
	{
		public static Microsoft.Extensions.DependencyInjection.IServiceCollection AddWebAppHost<T>(this Microsoft.Extensions.DependencyInjection.IServiceCollection services, Ixdalin.Trs.WebApp.Host.Models.HostType hostType, System.Action<HostOptions> configureOptions = null) where T : class, Ixdalin.Trs.WebApp.Host.Interfaces.ICameraHostService
		{
			services.PostConfigure<HostOptions>(options =>
			{
				options.HostType = hostType;
				// This default is set before the caller's delegate runs, so a client action the
				// caller supplies replaces it.
				options.ConfigureHttpClient ??= _ => { };
				configureOptions?.Invoke(options);
				// Runs after the caller's delegate, so the caller's callback, or null, is passed
				// to the helper and its result replaces it.
				options.RemoteCertificateValidationCallback = Ixdalin.Trs.WebApp.Host.Helpers.CertificateHelper.CreateRemoteCertificateValidationCallback(options.RemoteCertificateValidationCallback);
				options.ConfigureHttpClientBuilder ??= builder =>
				{
					// The handler reads the options callback at validation time, so it uses the
					// wrapped callback from the line above.
					builder.ConfigurePrimaryHttpMessageHandler(() => new System.Net.Http.HttpClientHandler
					{
						ServerCertificateCustomValidationCallback = (request, certificate, chain, sslPolicyErrors) =>
							options.RemoteCertificateValidationCallback(request, certificate, chain, sslPolicyErrors)
					});
				};
			});

			// This separate provider sees only the registrations made so far. The options resolved
			// here are captured by the HTTP client setup below.
			var provider = services.BuildServiceProvider();
			var hostOptions = provider.GetRequiredService<IOptions<HostOptions>>().Value;

			Iqsight.CloudUpdate.Generated.Extensions.IServiceCollectionExtensions.AddApi(services, config =>
			{
				config.AddApiHttpClients(client =>
				{
					client.BaseAddress = hostOptions.WebAppAutoUpdateSource;
					hostOptions.ConfigureHttpClient?.Invoke(client);
				}, hostOptions.ConfigureHttpClientBuilder);
			});

			services.AddSingleton<System.IO.Abstractions.IFileSystem, System.IO.Abstractions.FileSystem>();
			services.AddSingleton<Ixdalin.Trs.WebApp.Host.Services.ISecurityCatalogService, Ixdalin.Trs.WebApp.Host.Services.SecurityCatalogService>();
			// The updater is transient, so each resolve gives a new instance; the other services
			// here are singletons.
			services.AddTransient<Ixdalin.Trs.WebApp.Host.Services.IWebAppUpdater, Ixdalin.Trs.WebApp.Host.Services.CloudWebAppUpdater>();
			services.AddSingleton<Ixdalin.Trs.WebApp.Host.Services.IWebAppManager, Ixdalin.Trs.WebApp.Host.Services.WebAppManager>();
			// The caller's type T serves as the camera host.
			services.AddSingleton<Ixdalin.Trs.WebApp.Host.Interfaces.ICameraHostService, T>();
			services.AddSingleton<IWebServer, AspNetCoreWebServer>();
			services.AddSingleton<Ixdalin.Trs.WebApp.Host.Authentication.IApiKeyProvider, Ixdalin.Trs.WebApp.Host.Authentication.ApiKeyProvider>();
			return services;
		}
	}
}
