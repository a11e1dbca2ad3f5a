using System;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    /// <summary>
    /// Get query string value from HTTP request as model field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class QueryParamAttribute : Attribute
    {
        /// <summary>
        /// Query string key read for the marked property, kept exactly as passed, including null.
        /// </summary>
        public string Name { get; }

        /// <param name="name">Name of the query string parameter to map.</param>
        public QueryParamAttribute(string name)
        {
            Name = name;
        }
    }
}
