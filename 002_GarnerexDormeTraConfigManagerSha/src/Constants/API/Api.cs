/*
 * Groups the string constants of the HTTP API: JSON property names of the camera data model, error
 * texts, parameter names for RCP commands, and route templates. Several error texts are composite
 * format strings whose {0} and {1} placeholders are filled by string.Format in the order the text
 * reads.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Constants.API
{
    public static class Api
    {
        public static class DataModel
        {
            public const string CameraCtnJson = "ctn";
            public const string CameraIdJson = "id";
            public const string CameraMacJson = "mac";
            public const string CameraNameJson = "name";
            public const string DeviceNameJson = "deviceName";
            public const string VideoLineJson = "videoLine";
        }

        public static class Error
        {
            public const string BadRequest = "Bad Request";
            public const string InternalServerError = "Internal server error";
            public const string MethodNotAllowed = "Method not allowed";
            public const string NoResourceViewSelected = "No resource view selected!";
            public const string FailedToGetSnapshot = "Failed to get snapshot! Image stream is empty.";
            public const string CameraSnapshotUrlUndefined = "Camera snapshot URL is undefined! Camera ID: {0}";
            public const string CameraNotFound = "Camera missing or not selected! Camera ID: {0}";
            /// <summary>
            /// Takes the parameter name first, then its value.
            /// </summary>
            public const string BadParameter = "Bad parameter: {0} = {1}";
            public const string InvalidResponseValueDataType = "Invalid response data type.";
            public const string InvlidCameraType = "Camera type not supported";
            public const string CameraCommunicaitonError = "Camera communication error";
        }

        public static class RcppCommand
        {
            public const string CameraId = "cameraId";
            public const string RcpOpcode = "rcpOpcode";
            public const string RcpNum = "rcpNum";
            public const string ImageSize = "size";
        }

        /// <summary>
        /// In Base, ASP.NET Core replaces [controller] with the controller name minus its
        /// Controller suffix. {cameraId} and {serviceId} bind to action parameters of those names,
        /// and the relative templates below combine with a controller's base route.
        /// </summary>
        public static class Route
        {
            // V1
            public const string Base = "/api/v1/[controller]";
            public const string ServicesController = "/api/v1/services";
            public const string CameraCommand = "{cameraId}";
            public const string ReadRcpCommand = "{cameraId}/rcp";
            public const string GetSnapshot = "{cameraId}/snapshot";
            public const string Stream = "{cameraId}/stream";
            /// <summary>
            /// Uses the same template as ReadRcpCommand, so changing that path moves both, and the
            /// two can only be told apart by something other than the path.
            /// </summary>
            public const string WriteRcpCommand = ReadRcpCommand;
            public const string ServiceId = "{serviceId}";
        }
    }
}
