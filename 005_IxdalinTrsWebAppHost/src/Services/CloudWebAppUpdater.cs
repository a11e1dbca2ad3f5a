/*
 * Looks up a newer release of a web app on a cloud update API, downloads it, checks it against the
 * response's ETag as a SHA-256 hex digest, and extracts it into a folder named after the web app
 * under the download base path. UpdateAsync drives the flow. It asks
 * GetLatestCompatibleReleaseVersionAsync for the best release and passes the artifact name to
 * DownloadReleaseAsync. It then reads manifest.json from the extracted folder. Exceptions thrown
 * anywhere in that path are logged and turned into a null result, because UpdateAsync catches what
 * DownloadReleaseAsync rethrows.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Models;
using Iqsight.CloudUpdate.Generated.Api;
using Iqsight.CloudUpdate.Generated.Client;
using Microsoft.Extensions.Logging;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Services
{
  internal class CloudWebAppUpdater : IWebAppUpdater
  {
    /// <summary>
    /// Each read from the response stream takes up to this many bytes. Every chunk is both written
    /// to the temporary file and fed to the hash.
    /// </summary>
    private const int FileReaderBufferSize = 8192;

    private readonly ILogger<CloudWebAppUpdater> logger;
    private readonly IDefaultApi    updateApi;

    public CloudWebAppUpdater(ILogger<CloudWebAppUpdater> logger, IDefaultApi cloudUpdateApi)
    {
      this.logger    = logger;
      updateApi = cloudUpdateApi;
    }

    /// <summary>
    /// Returns null when no newer release exists, when the download or its verification fails, or
    /// on any exception. Otherwise it returns the manifest parsed from the freshly extracted
    /// folder.
    /// </summary>
    public async Task<WebAppManifest?> UpdateAsync(string webAppName, SemVersion currentWebAppVersion, SemVersion hostOpenfaceVersion, HostType hostType, string downloadBasePath, bool allowPrereleases, CancellationToken cancellationToken)
    {
      try
      {
        if (!Directory.Exists(downloadBasePath))
        {
          Directory.CreateDirectory(downloadBasePath);
        }

        logger.LogInformation("Looking for updates for host {Host} with Openface version {HostVersion} and webapp version {WebAppVersion}", hostType, hostOpenfaceVersion, currentWebAppVersion);

        // Both values must be non-null to proceed; the tuple is (artifact filename, web app
        // version).
        var (artifactFilename, latestWebAppVersion) = await GetLatestCompatibleReleaseVersionAsync(webAppName, currentWebAppVersion, hostOpenfaceVersion, hostType, allowPrereleases).ConfigureAwait(false);
        if (artifactFilename == null || latestWebAppVersion == null)
        {
          logger.LogInformation("No newer release found for host {Host} with Openface version {HostVersion} and webapp version {WebAppVersion}", hostType, hostOpenfaceVersion, currentWebAppVersion);
          return null;
        }

        logger.LogInformation("Found newer release: {LatestCompatibleRelease}", artifactFilename);
        string? downloadPath = await DownloadReleaseAsync(webAppName, artifactFilename, downloadBasePath, cancellationToken).ConfigureAwait(false);
        // A null path means the response, the ETag or the hash check was rejected, and
        // DownloadReleaseAsync has already logged why.
        if (downloadPath == null) { return null; }

        logger.LogInformation("Downloaded new release to {DownloadPath}", downloadPath);
        return WebAppManifestHelper.ParseWebAppManifest(downloadPath, "manifest.json");
      }
      catch (Exception e)
      {
        logger.LogError(e, "Failed to update web app");
        return null;
      }
    }

    /// <summary>
    /// The API receives the current versions and host type, but the releases are still filtered
    /// here. A release must have an OpenFace version that VersionHelper.IsCompatible accepts, list
    /// the host in SupportedHosts (a missing list excludes it), be a prerelease only if allowed,
    /// and sort strictly after the current version. The highest remaining version wins. For
    /// example, with current 1.2.0 and candidates 1.2.0, 1.3.0-beta and 1.3.0 without prereleases,
    /// 1.3.0 is chosen. A malformed version string makes SemVersion.Parse throw, which UpdateAsync
    /// catches.
    /// </summary>
    private async Task<(string? ArtifactFilename, string? WebAppVersion)> GetLatestCompatibleReleaseVersionAsync(string webAppName, SemVersion currentWebAppVersion, SemVersion currentOpenfaceVersion, HostType hostType, bool allowPrereleases)
    {
      var releasesResponse = await updateApi.ListReleasesWebappnameGetAsync(webAppName, currentOpenfaceVersion.ToString(), currentWebAppVersion.ToString(), hostType.ToString()).ConfigureAwait(false);

      var isOk = releasesResponse.TryOk(out var releases);
      if (!isOk || releases == null)
      {
        logger.LogWarning("Did not receive a successful response from update API");
        return (null, null);
      }
      logger.LogDebug("Found {ReleaseCount} releases", releases.Count);

      // Find all releases that are compatible with the current OpenFace version
      // Find the release with the newest webapp version that matches the host
      var latestCompatibleRelease = releases
        .Where(r => VersionHelper.IsCompatible(SemVersion.Parse(r.OpenfaceVersion), currentOpenfaceVersion))
        .Where(r => r.SupportedHosts?.Contains((string)hostType) ?? false)
        .Where(r => allowPrereleases || !SemVersion.Parse(r.WebAppVersion).IsPrerelease)
        .Where(r => SemVersion.Parse(r.WebAppVersion).CompareSortOrderTo(currentWebAppVersion) == 1) // newer than current version
        .OrderByDescending(r => SemVersion.Parse(r.WebAppVersion), SemVersion.SortOrderComparer)
        .FirstOrDefault();

      // When no release matches, default yields (null, null), which UpdateAsync reads as "no
      // update".
      return latestCompatibleRelease?.WebAppVersion == null
        ? default
        : (latestCompatibleRelease.ArtifactFilename, latestCompatibleRelease.WebAppVersion);
    }

    /// <summary>
    /// Returns the extraction folder only after the body's SHA-256 equals the ETag. Any earlier
    /// rejection returns null, while I/O or extraction errors are logged and rethrown.
    /// </summary>
    private async Task<string?> DownloadReleaseAsync(string webAppName, string artifactName, string downloadBasePath, CancellationToken cancellationToken)
    {
      var response = await updateApi.DownloadReleaseWebappnameDownloadArtifactFilenameGetAsync(webAppName, artifactName, cancellationToken).ConfigureAwait(false);
      if (!response.IsOk || response.RawStreamContent == null)
      {
        logger.LogWarning("Did not receive a successful response from update API");
        return null;
      }

      var etag = response.Headers.ETag?.Tag;
      if (etag == null)
      {
        logger.LogWarning("ETag is required to verify web application consistency");
        return null;
      }

      // ETag values arrive quoted, so the quotes are stripped before the length check. A
      // 66-character "\"…\"" becomes the 64 hex characters of a SHA-256 digest.
      etag = etag.Trim('"');
      if (etag.Length != 64)
      {
        logger.LogWarning("ETag length is invalid. Expected 64 hex characters for SHA256, got {Length} content {Content}.", etag.Length, etag);
        return null;
      }

      // The temporary file sits in the download base path under a random name and is removed in
      // the finally block on every exit path.
      string tempFilePath = Path.Combine(downloadBasePath, Path.GetRandomFileName());
      string appDownloadPath = Path.Combine(downloadBasePath, webAppName);

      try
      {
        using var sha256 = SHA256.Create();

        // Setting Position requires a seekable stream; otherwise it throws, and the exception is
        // logged and rethrown below.
        response.RawStreamContent.Position = 0;
        using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          byte[] buffer = new byte[FileReaderBufferSize];
          int bytesRead;

          while ((bytesRead = await response.RawStreamContent.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
          {
            await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
            // The hash is updated chunk by chunk alongside the write, so the body is read only
            // once.
            sha256.TransformBlock(buffer, 0, bytesRead, buffer, 0);
          }

          // An empty final block completes the digest; Hash is only available after this call.
          // Closing the write stream here lets the file be reopened for reading below.
          sha256.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        }

        if (sha256.Hash == null)
        {
          logger.LogWarning("Failed to compute SHA256 hash of downloaded content");
          return null;
        }

        // BitConverter yields uppercase pairs joined by dashes, such as "AB-CD". Without the
        // dashes a SHA-256 gives 64 characters, and the case-insensitive compare lets a lowercase
        // ETag match.
        string downloadHash = BitConverter.ToString(sha256.Hash).Replace("-", string.Empty);
        logger.LogDebug("SHA256 hash of downloaded content: {Hash}", downloadHash);
        if (!etag.Equals(downloadHash, StringComparison.OrdinalIgnoreCase))
        {
          logger.LogWarning("Hashes do not match");
          return null;
        }

        // The previous extraction is removed only after verification succeeds, so a bad download
        // leaves it in place. Removing it also keeps ExtractToDirectory from meeting existing
        // files.
        if (Directory.Exists(appDownloadPath))
        {
          logger.LogDebug("Deleting old downloaded web app directory");
          Directory.Delete(appDownloadPath, true);
        }

        using var fileStreamRead = new FileStream(tempFilePath, FileMode.Open);
        using var archive = new ZipArchive(fileStreamRead);
        archive.ExtractToDirectory(appDownloadPath);
      }
      catch (Exception e)
      {
        logger.LogError(e, "Failed to download release from {DownloadUrl}", response.RequestUri);
        throw;
      }
      finally
      {
        // The using-declared read stream and archive are disposed when the try block ends, so the
        // temporary file is already closed when it is deleted here.
        response.RawStreamContent?.Dispose();
        File.Delete(tempFilePath);
      }

      logger.LogDebug("File saved to {AppDownloadPath}", appDownloadPath);
      return appDownloadPath;
    }
  }
}
