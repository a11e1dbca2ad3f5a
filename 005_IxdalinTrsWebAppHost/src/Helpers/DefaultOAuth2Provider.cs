/*
 * Returns a fixed OAuth2 provider setup, named from an OAuth2ProviderName member, with a constant
 * realm address, client id and scope list, bound to the given callback browser.
 */
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public class DefaultOAuth2Provider : IOAuth2Provider
{
    public OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser) =>
        new(
            OAuth2ProviderName.GarnerexId.ToString(),
            "https://account.identity.example/realms/REALM-01",
            "<client-id>",
            "openid profile email offline_access",
            browser,
            null);
}
