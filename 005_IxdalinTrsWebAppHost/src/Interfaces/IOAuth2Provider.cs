/*
 * Supplies an OAuth2Provider for a given ICallbackBrowser.
 */
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;

namespace Ixdalin.Trs.WebApp.Host.Interfaces
{
    public interface IOAuth2Provider
    {
        OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser);
    }
}
