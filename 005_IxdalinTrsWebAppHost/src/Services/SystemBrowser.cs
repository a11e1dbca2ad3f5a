/*
 * Opens the operating system's default browser at the start URL and waits until SetCallbackResult
 * hands over the redirect response, then turns the outcome into a BrowserResult for the OIDC
 * client.
 */
using Browser = Duende.IdentityModel.OidcClient.Browser;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Trs.WebApp.Host.Services;

/// <summary>
/// Invokes the system default browser.
/// </summary>
public class SystemBrowser : ICallbackBrowser, Browser.IBrowser
{
    /// <summary>
    /// Holds the pending wait of the current InvokeAsync call. It is null when no call is waiting,
    /// and then SetCallbackResult does nothing.
    /// </summary>
    private TaskCompletionSource<string> callbackSource;

    /// <inheritdoc />
    public void SetCallbackResult(string result) => callbackSource?.TrySetResult(result);

    /// <inheritdoc />
    public async Task<Browser.BrowserResult> InvokeAsync(Browser.BrowserOptions options, CancellationToken cancellationToken = default)
    {
        // A null argument throws, while every later failure is turned into a result.
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        try
        {
            OpenBrowser(new Uri(options.StartUrl));

            callbackSource = new TaskCompletionSource<string>();
            // Cancelling the token cancels the wait; this surfaces as TaskCanceledException and
            // yields a Timeout result.
            cancellationToken.Register(() => callbackSource?.TrySetCanceled());

            var result = await callbackSource.Task.ConfigureAwait(false);
            // Cleared after completion, so a late callback does not touch a finished call.
            callbackSource = null;

            // A null, empty or whitespace callback result is reported as a user cancel.
            if (string.IsNullOrWhiteSpace(result))
            {
                return new Browser.BrowserResult
                {
                    ResultType = Browser.BrowserResultType.UserCancel,
                    Error = "Response was empty."
                };
            }

            return new Browser.BrowserResult
            {
                Response = result, ResultType = Browser.BrowserResultType.Success
            };
        }
        catch (TaskCanceledException ex)
        {
            return new Browser.BrowserResult
            {
                ResultType = Browser.BrowserResultType.Timeout,
                Error = ex.Message
            };
        }
        catch (Exception ex)
        {
            // Any other failure, such as an unsupported scheme or platform from OpenBrowser, is
            // also reported as a user cancel, carrying the exception message.
            return new Browser.BrowserResult
            {
                ResultType = Browser.BrowserResultType.UserCancel,
                Error = ex.Message
            };
        }
    }

    private static void OpenBrowser(Uri uri)
    {
        // Only http and https start URLs are opened; any other scheme throws
        // InvalidOperationException.
        if (uri.Scheme != "http" && uri.Scheme != "https")
        {
            throw new InvalidOperationException("Only HTTP URIs can be used to open the system browser");
        }

        // Windows opens the URL through shell execution, Linux through xdg-open and macOS through
        // open; other platforms throw NotSupportedException.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.ToString(),
                UseShellExecute = true
            });
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            Process.Start("xdg-open", uri.ToString());
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            Process.Start("open", uri.ToString());
        }
        else
        {
            throw new NotSupportedException();
        }
    }
}
