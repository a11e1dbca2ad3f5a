using System;

namespace Britetec.VidosLite.ConfigManager.Annotations
{
    /// <summary>
    /// Marks a parameter, field or return value that is never null (code analysis only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
