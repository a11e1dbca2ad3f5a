using System.Text;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

// This controller is required to receive OAuth2 callbacks from the browser.
[Route(Route)]
public class OAuth2Controller : Controller
{
    /// <summary>
    /// The route prefix is public so other code can build callback URLs that match it.
    /// </summary>
    public const string Route = "oauth2";

    // Handle GET callback (query string)
    [HttpGet]
    [Route("{providerId}")]
    public IActionResult CallbackGet([FromRoute] string providerId)
    {
        // Get raw query string (without leading '?')
        string queryString = HttpContext.Request.QueryString.Value!;

        // providerId is used as the DI service key, so only providers registered under that key
        // are accepted; any other value gets 400.
        OAuth2Provider? provider = HttpContext.RequestServices.GetKeyedService<OAuth2Provider>(providerId);
        if (provider == null) { return this.BadRequest(); }
        // The raw query string, which is either empty or starts with '?', is passed on without
        // parsing.
        provider.Browser.SetCallbackResult(queryString);

        return this.Content("<h1>You can now return to the application.</h1>", "text/html");
    }

    // Handle POST callback (form data)
    [HttpPost]
    [Route("{providerId}")]
    public async Task<IActionResult> CallbackPost([FromRoute] string providerId)
    {
        // Read raw form body
        using StreamReader reader = new(HttpContext.Request.Body, Encoding.UTF8);
        // Form data is passed on raw, without form binding, in the same way the GET handler passes
        // the query string.
        string formData = await reader.ReadToEndAsync().ConfigureAwait(false);

        OAuth2Provider? provider = HttpContext.RequestServices.GetKeyedService<OAuth2Provider>(providerId);
        if (provider == null) { return this.BadRequest(); }
        provider!.Browser.SetCallbackResult(formData);

        return this.Content("<h1>You can now return to the application.</h1>", "text/html");
    }
}
