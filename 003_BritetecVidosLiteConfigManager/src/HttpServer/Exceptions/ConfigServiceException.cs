using System;

namespace Britetec.VidosLite.ConfigManager.HttpServer.Exceptions
{
    /// <summary>
    /// A page script or special control refuses a configuration request. The type numbers are
    /// the HTTP status the configuration service answers with; a device error number is cast to it.
    /// </summary>
    public class ConfigServiceException : Exception
    {
        public enum ExceptionType
        {
            BadRequestParameters = 400,
            NodeNotFound = 404,
            OperationNotAllowed = 405,
            BadRequestContent = 422,
            InternalServerError = 500,
            MethodNotYetImplemented = 501
        }

        public ExceptionType Type { get; }

        public ConfigServiceException(ExceptionType type)
            : this(type, type.ToString())
        {
        }

        public ConfigServiceException(ExceptionType type, string message)
            : base(message)
        {
            Type = type;
        }
    }
}
