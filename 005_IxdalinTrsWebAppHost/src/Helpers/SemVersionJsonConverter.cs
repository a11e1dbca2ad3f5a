using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Helpers
{
    /// <summary>
    /// SemVersion JSON converter.
    /// </summary>
    internal class SemVersionJsonConverter : JsonConverter<SemVersion>
    {
        /// <summary>
        /// Read JSON.
        /// </summary>
        /// <param name="reader">Reader.</param>
        /// <param name="typeToConvert">Type to convert.</param>
        /// <param name="options">Options.</param>
        /// <returns>Semantic version.</returns>
        public override SemVersion? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A null or empty JSON string becomes a null version instead of a parse error.
            var str = reader.GetString();
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // A string that is not a valid version makes Parse throw. Strings over 1024 characters
            // are also rejected.
            return SemVersion.Parse(str, maxLength: 1024);
        }

        /// <summary>
        /// Write JSON.
        /// </summary>
        /// <param name="writer">Writer.</param>
        /// <param name="value">Value.</param>
        /// <param name="options">Options.</param>
        public override void Write(Utf8JsonWriter writer, SemVersion value, JsonSerializerOptions options)
        {
            // Writing uses the library's string form, which Read can parse back.
            writer.WriteStringValue(value.ToString());
        }
    }
}
