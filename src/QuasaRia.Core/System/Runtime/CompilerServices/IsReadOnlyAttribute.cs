/*
 * Declares an empty, sealed, assembly-internal attribute in the System.Runtime.CompilerServices
 * namespace.
 */
using System;

namespace System.Runtime.CompilerServices;

internal sealed class IsReadOnlyAttribute : Attribute
{
}
