#if !MICROSOFT_CODEANALYSIS_EMBEDDEDATTRIBUTE
using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Embedded represents a type that is included in the calling assembly by the compiler using the <see cref="Attribute"/> this class wraps.
    /// This allows the type to be available in the assembly is several downlevel scenarios.
    /// </summary>
    [AttributeUsage(AttributeTargets.All ^ AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
#endif
