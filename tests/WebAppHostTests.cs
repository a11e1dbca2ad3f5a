using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Iqsight.Config.Openface.Generated.Models;
using Ixdalin.Trs.WebApp.Host;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Xunit;
using IDevice = Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The embedded web-app host (004/005). The program's own resource view and devices (003) do
    /// not compile yet, so the host gets the small doubles at the end of this file.
    /// </summary>
    public class WebAppHostTests
    {
        private static readonly Guid CameraId = Guid.NewGuid();

        [Fact]
        public async Task HostStartsOnLoopbackListsCamerasAndSendsRcpThroughTheDevice()
        {
            var device = new TestDevice();
            using var host = await Start(NewBuilder(NewFolder(), device).WithRequireApiKey(false));
            using var http = new HttpClient { BaseAddress = host.Uris.First() };

            Assert.Equal(WebServerStatus.Running, host.Status);
            Assert.Equal("127.0.0.1", host.Uris.First().Host);

            var groups = JArray.Parse(await http.GetStringAsync("api/v0/cameras"));
            var camera = groups[0]["groups"][0]["cameras"][0];
            Assert.Equal("Entrance", (string)camera["name"]);
            Assert.Equal(CameraId, (Guid)camera["id"]);

            // Without rcpNum the command goes to the camera's video line.
            var reply = await http.PostAsync($"api/v0/cameras/{CameraId}/rcp?rcpOpcode=0x0a1b", new ByteArrayContent(new byte[] { 1, 2 }));
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            Assert.Equal(new byte[] { 0xCA, 0xFE }, await reply.Content.ReadAsByteArrayAsync());
            Assert.Equal((0x0a1bu, 2), (device.Opcode, device.Num));
            Assert.Equal(new byte[] { 1, 2 }, device.Body);

            Assert.Equal(HttpStatusCode.NotFound, (await http.PostAsync($"api/v0/cameras/{Guid.NewGuid()}/rcp?rcpOpcode=0x0a1b", new ByteArrayContent(new byte[0]))).StatusCode);
        }

#if DEVICES_IN_BUILD
        /// <summary>
        /// What the camera API asks of a device of My Devices (credentials in its URL, not connected
        /// by a page): the snapshot in the size the host picks, the device photo, and the RCP+ read of the unit name.
        /// </summary>
        [Fact]
        public async Task UnconnectedDeviceWithUrlCredentialsAnswersSnapshotInTheAskedSizeAndTheRcpPassThrough()
        {
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            }
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Init(new Sanford.Threading.DelegateQueue());
            Britetec.VidosLite.ConfigManager.Utility.CMSecurity.EncryptConnection = Britetec.VidosLite.ConfigManager.Utility.CMSecurity.EncryptionEn.Optional;
            var data = string.Join(",", new[] { "device.txt", "camera.txt" }.Select(f => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)));
            using (var standIn = DeviceStandIn.Device.Start(new[] { "--user", "service", "--password", "pw", "--data", data }))
            {
                IDevice device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(
                    Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.GetDeviceType(0xF0009100, 0, 0, null), "",
                    new Britetec.VidosLite.ConfigManager.RcppTools.Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                // The host asks for S (176 pixels) when the web app wants at most 176.
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(await device.GetSnapshot(1, "S", CancellationToken.None))))
                {
                    Assert.Equal(176, image.Width);
                }
                // The device photo (/image, Device Info): the picture the device names, the stand-in's 320 pixel placeholder.
                using (var photo = await device.GetDeviceImage(CancellationToken.None))
                {
                    Assert.Equal(320, photo.Width);
                }
                // The unit name (0x0024, unicode string) as the stand-in holds it.
                Assert.Equal("FakeCam", Encoding.BigEndianUnicode.GetString(await device.DoRcppRequest(0x00241430, 0, null)).TrimEnd('\0'));
            }
        }
#endif

        [Fact]
        public async Task ApiKeyIsRefusedWhenMissingOrWrongAndAcceptedFromTheWebAppStartUrl()
        {
            var root = NewFolder();
            File.WriteAllText(Path.Combine(root, "manifest.json"), Manifest("root", "1.0.0", "{ \"apiKey\": \"\" }"));
            File.WriteAllText(Path.Combine(root, "index.html"), "root app");
            using var host = await Start(NewBuilder(root, new TestDevice()));
            using var http = new HttpClient { BaseAddress = host.Uris.First() };

            // The root web app's start URL carries the host's key, e.g. "?apiKey=...".
            var startUrl = Plain(host.WebApps["root"]);
            var key = startUrl.Substring(startUrl.IndexOf("apiKey=") + 7);

            Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("api/v0/cameras")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("api/v0/cameras?apiKey=wrong")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("api/v0/cameras?apiKey=" + key)).StatusCode);
            http.DefaultRequestHeaders.Add("X-Api-Key", key);
            Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("api/v0/host")).StatusCode);
            Assert.Equal("root app", await http.GetStringAsync("/"));
        }

        [Fact]
        public async Task OAuth2CallbackRouteAnswersOnlyTheProgramsProvider()
        {
            using var host = await Start(NewBuilder(NewFolder(), new TestDevice()).WithOAuth2(new TestOAuth2()));
            using var http = new HttpClient { BaseAddress = host.Uris.First() };

            var reply = await http.GetAsync("oauth2/TestId?code=abc&state=1");
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            Assert.Contains("return to the application", await reply.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("oauth2/OtherId?code=abc")).StatusCode);
        }

        /// <summary>
        /// A cloud service's sign-in (discovery and token calls) goes through the provider's named HttpClient with the
        /// host's client settings, as the service's own calls do (here a header that ConfigureHttpClient adds).
        /// </summary>
        [Fact]
        public async Task TheTokenCallsOfACloudServiceTakeTheHostsHttpClientSettings()
        {
            var port = FreePort();
            var requests = new List<string>();
            using var server = TokenServer(port, "first", requests);
            var (provider, web) = await OAuth2Host(port);
            using (provider)
            {
                var reply = await web.GetRequiredService<IHttpClientFactory>().CreateClient("custom-ai").GetAsync($"http://127.0.0.1:{port}/data");
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                Assert.Contains(requests, r => r.StartsWith("/token 1"));
            }
        }

        /// <summary>
        /// A token that the service rejects before it expires (401, e.g. revoked) is refreshed for the one retry, which
        /// then carries the new token.
        /// </summary>
        [Fact]
        public async Task ACloudServiceRequestWhoseTokenIsRejectedIsRetriedWithARefreshedToken()
        {
            var port = FreePort();
            using var server = TokenServer(port, "second", new List<string>());
            var (provider, web) = await OAuth2Host(port);
            using (provider)
            {
                var reply = await web.GetRequiredService<IHttpClientFactory>().CreateClient("custom-ai").GetAsync($"http://127.0.0.1:{port}/data");
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            }
        }

        [Fact]
        public async Task WebAppInTheAppsFolderIsServedOnlyWhenItsSignedCatalogMatches()
        {
            var (cert, key) = NewSigner();
            var root = NewFolder();
            var demo = Directory.CreateDirectory(Path.Combine(root, "apps", "demo")).FullName;
            File.WriteAllText(Path.Combine(demo, "manifest.json"), Manifest("demo", "1.0.0", "{}"));
            File.WriteAllText(Path.Combine(demo, "index.html"), "demo app");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(demo, "js")).FullName, "app.js"), "app code");
            SignCatalog(demo, cert, key);
            var changed = Directory.CreateDirectory(Path.Combine(root, "apps", "changed")).FullName;
            File.WriteAllText(Path.Combine(changed, "manifest.json"), Manifest("changed", "1.0.0", "{}"));
            File.WriteAllText(Path.Combine(changed, "index.html"), "signed text");
            SignCatalog(changed, cert, key);
            File.WriteAllText(Path.Combine(changed, "index.html"), "changed text");

            using var provider = HostServices(root, cert);
            var server = provider.GetRequiredService<IWebServer>();
            await server.InitializeAsync(CancellationToken.None);
            using var http = new HttpClient { BaseAddress = server.Uris.First() };

            Assert.Equal(new[] { "demo" }, server.WebApps.Keys.ToArray());
            Assert.Equal("apps/demo", Plain(server.WebApps["demo"]));
            Assert.Equal("demo app", await http.GetStringAsync("apps/demo/index.html"));
            Assert.Equal("app code", await http.GetStringAsync("apps/demo/js/app.js"));
            Assert.NotEqual(HttpStatusCode.OK, (await http.GetAsync("apps/changed/index.html")).StatusCode);
        }

        [Fact]
        public async Task AppsSubfolderWithoutManifestIsSkippedAndTheOtherAppsAreServed()
        {
            var (cert, key) = NewSigner();
            var root = NewFolder();
            var demo = Directory.CreateDirectory(Path.Combine(root, "apps", "demo")).FullName;
            File.WriteAllText(Path.Combine(demo, "manifest.json"), Manifest("demo", "1.0.0", "{}"));
            SignCatalog(demo, cert, key);
            Directory.CreateDirectory(Path.Combine(root, "apps", "notes"));

            using var provider = HostServices(root, cert);
            var server = provider.GetRequiredService<IWebServer>();
            await server.InitializeAsync(CancellationToken.None);

            Assert.Equal(new[] { "demo" }, server.WebApps.Keys.ToArray());
        }

        [Fact]
        public async Task AutoUpdateAsksTheSourceAndUnpacksTheNewestCompatibleRelease()
        {
            var root = NewFolder();
            var demo = Directory.CreateDirectory(Path.Combine(root, "apps", "demo")).FullName;
            File.WriteAllText(Path.Combine(demo, "manifest.json"), Manifest("demo", "1.0.0", "{}"));
            var zip = Zip(("manifest.json", Manifest("demo", "1.2.0", "{}")), ("index.html", "updated"));

            // The releases: 1.2.0 fits; 1.5.0 needs another Openface major, 1.4.0 another host.
            var port = FreePort();
            var requests = new List<string>();
            using var source = new HttpListener();
            source.Prefixes.Add($"http://127.0.0.1:{port}/releases/v1/");
            source.Start();
            var serving = Task.Run(async () =>
            {
                while (source.IsListening)
                {
                    var context = await source.GetContextAsync();
                    requests.Add(context.Request.Url.PathAndQuery);
                    byte[] body;
                    if (context.Request.Url.AbsolutePath.EndsWith("/demo"))
                    {
                        body = Encoding.UTF8.GetBytes("[" +
                            "{\"openfaceVersion\":\"1.0.0\",\"webAppVersion\":\"1.2.0\",\"artifactFilename\":\"demo-1.2.0.zip\",\"supportedHosts\":[\"configurationManager\"]}," +
                            "{\"openfaceVersion\":\"2.0.0\",\"webAppVersion\":\"1.5.0\",\"artifactFilename\":\"demo-1.5.0.zip\",\"supportedHosts\":[\"configurationManager\"]}," +
                            "{\"openfaceVersion\":\"1.0.0\",\"webAppVersion\":\"1.4.0\",\"artifactFilename\":\"demo-1.4.0.zip\",\"supportedHosts\":[\"otherHost\"]}]");
                    }
                    else
                    {
                        body = zip;
                        context.Response.AddHeader("ETag", "\"" + BitConverter.ToString(SHA256.Create().ComputeHash(zip)).Replace("-", "") + "\"");
                    }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            var download = Path.Combine(root, "download");
            using (await Start(NewBuilder(root, new TestDevice(), download).WithAutoUpdateEnabled(true)
                .WithAppsUpdateSource(new Uri($"http://127.0.0.1:{port}/releases/v1"))))
            {
            }
            source.Stop();

            Assert.Equal("/releases/v1/demo?openfaceVersion=1.0.0&webAppVersion=1.0.0&hostType=configurationManager", requests[0]);
            Assert.Equal("/releases/v1/demo/download/demo-1.2.0.zip", requests[1]);
            Assert.Equal("updated", File.ReadAllText(Path.Combine(download, "demo", "index.html")));
        }

        private static Builder NewBuilder(string contentRoot, TestDevice device, string downloadPath = null)
        {
            return new Builder()
                .WithContentRootPath(contentRoot)
                .WithDownloadPath(downloadPath ?? Path.Combine(contentRoot, "download"))
                .WithLoggerProvider(NullLoggerProvider.Instance)
                .WithResourceView(new TestView(device))
                .WithAutoUpdateEnabled(false);
        }

        private static async Task<HostHandle> Start(Builder builder)
        {
            var host = builder.Build();
            await host.Start(CancellationToken.None);
            return new HostHandle(host);
        }

        private sealed class HostHandle(IWebAppsHostRunnable host) : IDisposable
        {
            public WebServerStatus Status => host.Status;
            public IReadOnlyCollection<Uri> Uris => host.Uris;
            public IReadOnlyDictionary<string, System.Security.SecureString> WebApps => host.WebApps;
            public void Dispose() => ((IDisposable)host).Dispose();
        }

        private static string Manifest(string id, string version, string hostParams)
            => $"{{ \"webAppId\": \"{id}\", \"webAppVersion\": \"{version}\", \"openfaceVersion\": \"1.0.0\", \"hostInitialization\": {{ \"configurationManager\": {hostParams} }} }}";

        private static string Plain(System.Security.SecureString value) => new NetworkCredential(string.Empty, value).Password;

        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webhost-" + Guid.NewGuid().ToString("N"))).FullName;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static byte[] Zip(params (string Name, string Text)[] files)
        {
            using var ms = new MemoryStream();
            using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in files)
                {
                    using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            return ms.ToArray();
        }

        // The host's own services for the content root, on a free loopback port, with the test signer as the trusted one.
        private static ServiceProvider HostServices(string root, X509Certificate cert)
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<ISignatureVerifier>(new TrustedSigner(cert));
            var kestrel = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>()).Build();
            kestrel.SetHttpUri(new Uri("http://127.0.0.1:0"));
            services.AddWebAppHost<NoCameras>(HostType.FromString("configurationManager"), o =>
            {
                o.ContentRootPath = root;
                o.KestrelConfig = kestrel;
                o.WebAppAutoUpdateEnabled = false;
                o.UseDefaultOAuth2Configuration = false;
            });
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// The web host (on a free loopback port) whose built-in cloud services sign in with the test provider at the
        /// token server on <paramref name="port"/>; its clients add the header X-Host: 1. Gives the outer services and
        /// the web host's own (its named HttpClients).
        /// </summary>
        private static async Task<(ServiceProvider, IServiceProvider)> OAuth2Host(int port)
        {
            var services = new ServiceCollection().AddLogging().AddSingleton<IOAuth2Provider>(new CodeProvider(port));
            var kestrel = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>()).Build();
            kestrel.SetHttpUri(new Uri("http://127.0.0.1:0"));
            services.AddWebAppHost<NoCameras>(HostType.FromString("configurationManager"), o =>
            {
                o.ContentRootPath = NewFolder();
                o.KestrelConfig = kestrel;
                o.WebAppAutoUpdateEnabled = false;
                o.ConfigureHttpClient = client => client.DefaultRequestHeaders.Add("X-Host", "1");
            });
            var provider = services.BuildServiceProvider();
            var server = provider.GetRequiredService<IWebServer>();
            await server.InitializeAsync(CancellationToken.None);
            var webHost = (Microsoft.AspNetCore.Hosting.IWebHost)server.GetType().GetField("webHost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(server);
            return (provider, webHost.Services);
        }

        /// <summary>
        /// A sign-in server on 127.0.0.1: discovery, an empty key set, the token endpoint (the code gives the token
        /// "first", a refresh "second") and /data, which answers 401 to any token but <paramref name="accepted"/>. Each
        /// request is noted as its path and X-Host header.
        /// </summary>
        private static HttpListener TokenServer(int port, string accepted, List<string> requests)
        {
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    var path = context.Request.Url.AbsolutePath;
                    lock (requests)
                        requests.Add(path + " " + context.Request.Headers["X-Host"]);
                    var form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var authority = $"http://127.0.0.1:{port}";
                    var body = Encoding.UTF8.GetBytes(path == "/.well-known/openid-configuration"
                        ? $"{{\"issuer\":\"{authority}\",\"authorization_endpoint\":\"{authority}/authorize\",\"token_endpoint\":\"{authority}/token\",\"jwks_uri\":\"{authority}/jwks\"}}"
                        : path == "/jwks" ? "{\"keys\":[]}"
                        : path == "/token" ? $"{{\"access_token\":\"{(form.Contains("grant_type=refresh_token") ? "second" : "first")}\",\"refresh_token\":\"r\",\"token_type\":\"Bearer\",\"expires_in\":3600}}"
                        : "data");
                    if (path == "/data" && context.Request.Headers["Authorization"] != "Bearer " + accepted)
                        context.Response.StatusCode = 401;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return server;
        }

        private static (X509Certificate, AsymmetricKeyParameter) NewSigner()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var keys = generator.GenerateKeyPair();
            var name = new X509Name("CN=Web app test signer");
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.One);
            certificate.SetIssuerDN(name);
            certificate.SetSubjectDN(name);
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certificate.SetPublicKey(keys.Public);
            return (certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private)), keys.Private);
        }

        /// <summary>
        /// Writes signature.cat: a signed certificate trust list with the SHA-256 of each file of
        /// the folder, in the layout SecurityCatalogService reads.
        /// </summary>
        private static void SignCatalog(string folder, X509Certificate cert, AsymmetricKeyParameter key)
        {
            const string ctlOid = "1.3.6.1.4.1.311.10.1";
            var entries = new Asn1EncodableVector();
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                // Catalog paths are relative with Windows separators, e.g. "js\app.js".
                var relative = file.Substring(folder.Length + 1).Replace('/', '\\');
                var hash = SHA256.Create().ComputeHash(File.ReadAllBytes(file));
                var name = new DerSequence(new DerObjectIdentifier("1.3.6.1.4.1.311.12.2.1"), new DerSet(new Asn1Encodable[] { new DerSequence(
                    new DerBmpString("FilePath"), new DerInteger(0x10010001), new DerOctetString(Encoding.Unicode.GetBytes(relative + "\0"))) }));
                var digest = new DerSequence(new DerObjectIdentifier("1.3.6.1.4.1.311.2.1.4"), new DerSet(new Asn1Encodable[] { new DerSequence(
                    new DerSequence(new DerObjectIdentifier("1.3.6.1.4.1.311.2.1.25"), DerNull.Instance),
                    new DerSequence(new DerSequence(new DerObjectIdentifier("2.16.840.1.101.3.4.2.1"), DerNull.Instance), new DerOctetString(hash))) }));
                entries.Add(new DerSequence(new DerOctetString(hash), new DerSet(name, digest)));
            }
            var ctl = new DerSequence(
                new DerSequence(new DerObjectIdentifier("1.3.6.1.4.1.311.12.1.1")),
                new DerOctetString(new byte[16]),
                new DerUtcTime(DateTime.UtcNow, 2049),
                new DerSequence(new DerObjectIdentifier("1.3.6.1.4.1.311.12.1.3"), DerNull.Instance),
                new DerSequence(entries));

            // The list is signed as PKCS#7 content: the digest covers the sequence's contents.
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(key, cert, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { cert }));
            var contents = ctl.Cast<Asn1Encodable>().SelectMany(e => e.GetDerEncoded()).ToArray();
            var detached = generator.Generate(ctlOid, new CmsProcessableByteArray(contents), false).SignedData;
            var signedData = new SignedData(detached.DigestAlgorithms, new ContentInfo(new DerObjectIdentifier(ctlOid), ctl),
                detached.Certificates, detached.CRLs, detached.SignerInfos);
            File.WriteAllBytes(Path.Combine(folder, "signature.cat"), new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded());
        }

        private sealed class TrustedSigner(X509Certificate trusted) : ISignatureVerifier
        {
            public bool Verify(SignerInformation signer, X509Certificate cert) => cert.Equals(trusted) && signer.Verify(cert);
        }

        private sealed class NoCameras : ICameraHostService
        {
            public Task<Iqsight.Config.Openface.Generated.Models.Camera> GetCameraAsync(Guid cameraId, CancellationToken ct) => Task.FromResult<Iqsight.Config.Openface.Generated.Models.Camera>(null);
            public Task<List<CameraGroup>> GetGroupedCamerasAsync(CancellationToken ct) => Task.FromResult(new List<CameraGroup>());
            public Task<byte[]> GetSnapshotAsync(Guid cameraId, int maxWidth, CancellationToken ct) => Task.FromResult<byte[]>(null);
            public Task<IDisposable> GetStreamAsync(Guid cameraId, Func<byte[], Task> onRtpPacket, CancellationToken ct) => Task.FromResult<IDisposable>(null);
            public Task<WebSocket> GetRtspWebSocket(Guid cameraId, CancellationToken ct) => Task.FromResult<WebSocket>(null);
            public Task<byte[]> SendRcpCommandAsync(Guid cameraId, uint opcode, int? num, Stream body, CancellationToken ct) => Task.FromResult<byte[]>(null);
            public Task<byte[]> GetDeviceImageAsync(Guid cameraId, CancellationToken ct) => Task.FromResult<byte[]>(null);
            public Task<HostInfo> GetHostInfoAsync(CancellationToken ct) => Task.FromResult(new HostInfo());
        }

        /// <summary>
        /// Stands in for 003's ResourceView: one site group with one camera on video line 2.
        /// </summary>
        private sealed class TestView(IDevice device) : Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IResourceView
        {
            public event Action<IGroup> OnDeviceListChanged;
            public event Action OnViewChanged;

            public Task<IGroup> CurrentDeviceView()
            {
                var site = new TestGroup { Id = Guid.NewGuid(), Name = "Site" };
                site.Cameras.Add(new TestCamera { Id = CameraId, GroupId = site.Id, Name = "Entrance", VideoLine = 2, Device = device });
                var root = new TestGroup { Name = string.Empty };
                root.Groups.Add(site);
                return Task.FromResult<IGroup>(root);
            }
        }

        private sealed class TestGroup : IGroup
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public List<IGroup> Groups { get; } = new List<IGroup>();
            public List<ICamera> Cameras { get; } = new List<ICamera>();
        }

        private sealed class TestCamera : ICamera
        {
            public Guid Id { get; set; }
            public Guid GroupId { get; set; }
            public string Name { get; set; }
            public int VideoLine { get; set; }
            public bool VirtualLine { get; set; }
            public IDevice Device { get; set; }
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// Stands in for 003's device: records the RCP+ request and answers 0xCAFE.
        /// </summary>
        private sealed class TestDevice : IDevice
        {
            public uint Opcode;
            public int Num;
            public byte[] Body;

            public string UuidHashBase => "test";
            public T GetDeviceValue<T>(ushort tagCode, ushort numDescr) => default;

            public Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, Stream body, CancellationToken cancellationToken = default)
            {
                var ms = new MemoryStream();
                body?.CopyTo(ms);
                (Opcode, Num, Body) = (opcode, numericDescriptor, ms.ToArray());
                return Task.FromResult(new byte[] { 0xCA, 0xFE });
            }

            public Task<byte[]> GetSnapshot(int line, string size, CancellationToken cancellationToken) => Task.FromResult<byte[]>(null);
            public Task<System.Drawing.Image> GetDeviceImage(CancellationToken cancellationToken) => Task.FromResult<System.Drawing.Image>(null);
            public Task<IDisposable> Stream(int line, Action<byte[]> receiveFrame, CancellationToken cancellationToken) => Task.FromResult<IDisposable>(null);
            public Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken) => Task.FromResult<WebSocket>(null);
        }

        /// <summary>The sign-in of the token server on the port: the browser step answers with a code at once.</summary>
        private sealed class CodeProvider(int port) : IOAuth2Provider
        {
            public OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser) =>
                new OAuth2Provider("TestId", $"http://127.0.0.1:{port}", "config-manager", "api offline_access", new CodeBrowser(), new Uri("http://127.0.0.1/oauth2/TestId"));
        }

        private sealed class CodeBrowser : ICallbackBrowser
        {
            public Task<Duende.IdentityModel.OidcClient.Browser.BrowserResult> InvokeAsync(Duende.IdentityModel.OidcClient.Browser.BrowserOptions options, CancellationToken cancellationToken = default) =>
                Task.FromResult(new Duende.IdentityModel.OidcClient.Browser.BrowserResult
                {
                    ResultType = Duende.IdentityModel.OidcClient.Browser.BrowserResultType.Success,
                    Response = options.EndUrl + "?code=c&state=" + System.Text.RegularExpressions.Regex.Match(options.StartUrl, "[?&]state=([^&]+)").Groups[1].Value
                });

            public void SetCallbackResult(string result) { }
        }

        private sealed class TestOAuth2 : IOAuth2
        {
            public string ProviderId => "TestId";
            public string Authority => "https://id.invalid";
            public string ClientID => "config-manager";
            public string Scopes => "openid";
            public string RedirectUri => "http://127.0.0.1/oauth2/TestId";
            public event EventHandler<string> OnResponse;
        }
    }
}
