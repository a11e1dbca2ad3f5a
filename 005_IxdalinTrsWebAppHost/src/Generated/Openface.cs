// The Openface camera API: the controller bases with their routes and the models they exchange.
// The assembly version is the host's Openface version, which web apps and their releases must
// be compatible with (VersionHelper).
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

namespace Iqsight.Config.Openface.Generated.Controllers
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Iqsight.Config.Openface.Generated.Models;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Camera API under api/v0/cameras; every action needs the API key (policy "ApiKeyAuth").
    /// </summary>
    [Authorize(Policy = "ApiKeyAuth")]
    public abstract class CameraApiController : ControllerBase
    {
        public const string Route = "api/v0/cameras";

        [HttpGet, Route(Route + "/{cameraId:guid}")]
        public abstract Task<IActionResult> GetCamera(Guid cameraId);

        [HttpGet, Route(Route)]
        public abstract Task<IActionResult> GetCameras();

        [HttpGet, Route(Route + "/{cameraId:guid}/config")]
        public abstract Task<IActionResult> GetConfig(Guid cameraId);

        [HttpPut, Route(Route + "/{cameraId:guid}/config")]
        public abstract Task<IActionResult> UpdateConfig(Guid cameraId, CameraConfig cameraConfig);

        [HttpDelete, Route(Route + "/{cameraId:guid}/config")]
        public abstract Task<IActionResult> ResetConfig(Guid cameraId);

        [HttpGet, Route(Route + "/{cameraId:guid}/snapshot")]
        public abstract Task<IActionResult> GetSnapshot(Guid cameraId, int? width);

        [HttpGet, Route(Route + "/{cameraId:guid}/image")]
        public abstract Task<IActionResult> GetDeviceImage(Guid cameraId);

        [HttpGet, Route(Route + "/{cameraId:guid}/stream")]
        public abstract Task<IActionResult> GetStream(Guid cameraId);

        [HttpGet, Route(Route + "/{cameraId:guid}/rtsp")]
        public abstract Task<IActionResult> EstablishRtspWebSocket(Guid cameraId, string upgrade, string connection);

        [HttpPost, Route(Route + "/{cameraId:guid}/rcp")]
        public abstract Task<IActionResult> SendRcp(Guid cameraId, string rcpOpcode, int? rcpNum, Stream body);
    }

    [Authorize(Policy = "ApiKeyAuth")]
    public abstract class HostApiController : ControllerBase
    {
        [HttpGet, Route("api/v0/host")]
        public abstract Task<IActionResult> GetHostInfo();
    }
}

namespace Iqsight.Config.Openface.Generated.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Body of an application/problem+json answer.
    /// </summary>
    public class Problem
    {
        public string Title { get; set; }

        public long? Status { get; set; }
    }

    public enum Stage
    {
        Dev,
        QA,
        Production
    }

    public enum SelectionMode
    {
        Single,
        Multiple
    }

    public class HostInfo
    {
        /// <summary>
        /// Whether a web app may work on one or on several cameras at once.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }
    }

    public class CameraConfig
    {
    }

    public class Camera
    {
        public Guid Id { get; set; }

        public Guid GroupId { get; set; }

        public string Name { get; set; }

        public int VideoLine { get; set; }

        public bool VirtualLine { get; set; }

        public bool IsSelected { get; set; }
    }

    public class CameraGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<CameraGroup> Groups { get; set; } = new List<CameraGroup>();

        public List<Camera> Cameras { get; set; } = new List<Camera>();
    }
}

namespace Iqsight.Config.Openface.Generated.AsyncApiModels
{
    /// <summary>
    /// Stream kinds a camera stream socket announces in its first text message.
    /// </summary>
    public enum StreamCapability
    {
        srtp999
    }

    public static class StreamCapabilityExtensions
    {
        public static string GetValue(this StreamCapability value) => value switch
        {
            StreamCapability.srtp999 => "srtp999",
            _ => null
        };
    }
}

namespace Iqsight.Config.Openface.Generated.Formatters
{
    using System.IO;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.Formatters;

    /// <summary>
    /// Hands an octet-stream request body to a Stream parameter unread.
    /// </summary>
    public class InputFormatterStream : InputFormatter
    {
        public InputFormatterStream()
        {
            SupportedMediaTypes.Add("application/octet-stream");
        }

        protected override bool CanReadType(System.Type type) => type == typeof(Stream);

        public override Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
            => InputFormatterResult.SuccessAsync(context.HttpContext.Request.Body);
    }
}
