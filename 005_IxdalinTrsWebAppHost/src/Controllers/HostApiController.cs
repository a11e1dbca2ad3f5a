/*
 * Returns the camera host service's host information as a 200 response, passing a null result
 * through.
 */
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Iqsight.Config.Openface.Generated.Controllers;
using Iqsight.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Mvc;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

public class HostApiController(ICameraHostService cameraHostService) : Iqsight.Config.Openface.Generated.Controllers.HostApiController
{
    private readonly ICameraHostService _cameraHostService = cameraHostService;

    public override async Task<IActionResult> GetHostInfo()
    {
        HostInfo? hostInfo = await _cameraHostService.GetHostInfoAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return Ok(hostInfo);
    }
}
