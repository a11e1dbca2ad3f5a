/*
 * A contract for an OAuth2 sign-in: Connect accepts an optional CancellationToken, and
 * accessTokenResponse delivers an error string and a SecureString token, while AccessToken and
 * EmailAddress can be read from properties.
 */
using Duende.IdentityModel.OidcClient;
using System.Net.Http;
using System.Security;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;
using System.Security.Claims;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public delegate void AccessTokenResponseDelegate( string error, SecureString accessToken );

    public interface IOAuth2
    {
        event AccessTokenResponseDelegate accessTokenResponse;

        string EmailAddress { get; }
        SecureString AccessToken { get; }

        void Connect( CancellationToken cancellationToken = default( CancellationToken ) );
        void Disconnect();
    }
}
