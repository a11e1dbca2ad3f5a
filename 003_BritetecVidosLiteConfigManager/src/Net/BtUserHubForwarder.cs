/*
 * Extends BtUserHub with remember set to true. On construction it starts a background loop that
 * listens on a named pipe named after the redirect URI's path and raises OnResponse with each
 * message received. Failed receives are reported through the same event with the exception text.
 * Dispose cancels the token, which ends the loop, and the loop's finally block then disposes the
 * pipe.
 */
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class BtUserHubForwarder : BtUserHub, Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IOAuth2, IDisposable
    {
        /// <summary>
        /// Its token controls the listening loop, and Dispose cancels it.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();

        /// <summary>
        /// Subscribers receive either the pipe message or an exception message; the string alone
        /// doesn't tell them which.
        /// </summary>
        public event EventHandler<string> OnResponse;

        public BtUserHubForwarder() : base(true)
        {
            CmLog.Log(LoggingCategory.Oauth2, "Init BtUserHubForwarder with redirect URI: " + RedirectUri);

            m_cts = new CancellationTokenSource();
            StartCallbackHandlerNamedPipeInBackground(m_cts.Token);
        }
        
        private void StartCallbackHandlerNamedPipeInBackground(CancellationToken cancellationToken)
        {
            CmLog.Log(LoggingCategory.Oauth2, "StartCallbackHandlerNamedPipeInBackground with redirect URI: " + RedirectUri);
            var uri = new Uri(m_redirectUri);
            var path = uri.AbsolutePath.Trim('/');
            var pipe = new NamedPipe(path, cancellationToken);
            CmLog.Log(LoggingCategory.Oauth2, "Create named pipie: " + path);
            _ = Task.Run(async () =>
            {
                try
                {
                    // pipe.Start is awaited again after each message, so several responses can
                    // arrive over the pipe's lifetime.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            var response = await pipe.Start();
                            OnResponse?.Invoke(this, response.Message);
                        }
                        catch (OperationCanceledException e)
                        {
                            CmLog.Log(LoggingCategory.Oauth2, "Background action error OperationCanceledException: " + e.Message);
                            // Cancellation ends the loop, while any other exception is reported
                            // and the loop goes on listening.
                            break;
                        }
                        catch (Exception e)
                        {
                            CmLog.Log(LoggingCategory.Oauth2, "Background action error: " + e.Message);
                            OnResponse?.Invoke(this, e.Message);
                        }
                    }
                }
                finally
                {
                    CmLog.Log(LoggingCategory.Oauth2, "Close named pipe");
                    // The pipe is disposed whenever the loop exits, whether by cancellation or by
                    // an escaping exception.
                    pipe.Dispose();
                }
            }, cancellationToken);
        }
        public void Dispose()
        {
            CmLog.Log(LoggingCategory.Oauth2, "BtUserHubForwarder Dispose");
            // Only signals cancellation; the background loop stops once pipe.Start observes the
            // token or the current pass ends.
            m_cts.Cancel();
        }
    }
}
