// https://www.iana.org/assignments/media-types/media-types.xhtml

namespace Garnerex.DormeTra.ConfigManager.Shared.Constants.API
{
    /// <summary>
    /// Standard media type strings for application payloads. ProblemJson marks an error body in the
    /// problem-details JSON form.
    /// </summary>
    public static class ApplicationExt
    {
        public const string Json = "application/json";
        public const string ProblemJson = "application/problem+json";
    }

    /// <summary>
    /// Multipart media types. A Content-Type built from these also needs a boundary parameter.
    /// </summary>
    public static class Multipart
    {
        public const string ByteRanges = "multipart/byteranges";
        public const string FormData = "multipart/form-data";
        public const string Mixed = "multipart/mixed";
        public const string Related = "multipart/related";
    }
}
