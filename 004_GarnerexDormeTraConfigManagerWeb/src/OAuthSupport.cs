/*
 * Adapts the application's IOAuth2 object to the host library's OAuth2 provider model.
 * OAuth2Provider builds one library provider in its constructor, gives it an
 * OAuth2CallbackBrowser, and returns that same instance on every request. The browser subscribes
 * to the IOAuth2 OnResponse event and passes each response string to its SystemBrowser base as the
 * callback result, until Dispose removes the subscription.
 */
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Services;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Microsoft.Extensions.Logging;
using System;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost
{
    internal class OAuth2Provider : IOAuth2Provider
    {
        ILogger m_logger;
        Ixdalin.Trs.WebApp.Host.Models.OAuth2Provider m_provider;

        /// <summary>
        /// loggerProvider must not be null, since CreateLogger is called on it first. Failures
        /// while building the model are logged and rethrown, so no half-built provider is returned;
        /// new Uri, for example, throws on a null or relative RedirectUri.
        /// </summary>
        public OAuth2Provider(IOAuth2 oauth2, ILoggerProvider loggerProvider)
        {
            m_logger = loggerProvider.CreateLogger(typeof(OAuth2Provider).FullName);
            m_logger.LogInformation("OAuth2Provider created - ProviderId: " + oauth2.ProviderId +
                ", Authority: " + oauth2.Authority + ", ClientID: " + oauth2.ClientID +
                ", Scopes: " + oauth2.Scopes + ", RedirectUri: " + oauth2.RedirectUri);

            try
            {
                m_provider = new Ixdalin.Trs.WebApp.Host.Models.OAuth2Provider(
                    oauth2.ProviderId,
                    oauth2.Authority,
                    oauth2.ClientID,
                    oauth2.Scopes,
                    new OAuth2CallbackBrowser(oauth2, m_logger),
                    new Uri(oauth2.RedirectUri));
                
                m_logger.LogInformation("OAuth2Provider initialized successfully for ProviderId: " + oauth2.ProviderId);
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "OAuth2Provider initialization failed for ProviderId: " + oauth2.ProviderId);
                throw;
            }
        }

        /// <summary>
        /// The browser argument is only logged; the returned model always uses the
        /// OAuth2CallbackBrowser built in the constructor.
        /// </summary>
        public Ixdalin.Trs.WebApp.Host.Models.OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser)
        {
            m_logger.LogDebug($"GetOAuth2Provider called - HasBrowser: {browser != null}, ProviderId: {m_provider?.ProviderId}");
            return m_provider;
        }
    }

    internal class OAuth2CallbackBrowser : SystemBrowser, IDisposable
    {
        IOAuth2 m_oauth2;
        ILogger m_logger;

        /// <summary>
        /// Null arguments throw before the event subscription, so a constructed browser is always
        /// subscribed.
        /// </summary>
        public OAuth2CallbackBrowser(IOAuth2 oauth2, ILogger logger)
        {
            m_oauth2 = oauth2 ?? throw new ArgumentNullException(nameof(oauth2));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            m_logger.LogInformation("OAuth2CallbackBrowser created for ProviderId: " + oauth2.ProviderId);
            
            oauth2.OnResponse += Oauth2_OnResponse;
            m_logger.LogDebug("OAuth2CallbackBrowser subscribed to OnResponse event");
        }

        /// <summary>
        /// Exceptions from SetCallbackResult are logged and rethrown to the code that raised
        /// OnResponse.
        /// </summary>
        void Oauth2_OnResponse(object sender, string e)
        {
            m_logger.LogDebug($"OAuth2CallbackBrowser received response - Sender: {sender?.GetType().Name}, ResponseLength: {e?.Length ?? 0}");
            
            try
            {
                base.SetCallbackResult(e);
                m_logger.LogInformation("OAuth2CallbackBrowser callback result set successfully");
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "OAuth2CallbackBrowser SetCallbackResult failed");
                throw;
            }
        }

        /// <summary>
        /// Only detaches the event handler; after this, responses from the IOAuth2 object no longer
        /// reach the base browser.
        /// </summary>
        public void Dispose()
        {
            m_logger.LogInformation("OAuth2CallbackBrowser disposing for ProviderId: " + m_oauth2?.ProviderId);
            if (m_oauth2 != null)
            {
                m_oauth2.OnResponse -= Oauth2_OnResponse;
                m_logger.LogDebug("OAuth2CallbackBrowser unsubscribed from OnResponse event");
            }
        }
    }
}
