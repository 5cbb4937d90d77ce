using System;

namespace QuasaRia.Core.Annotations
{
    /// <summary>
    /// Marks a parameter, field or return value that must never be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
