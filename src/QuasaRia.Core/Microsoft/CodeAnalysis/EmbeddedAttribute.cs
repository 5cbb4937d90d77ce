/*
 * Declares an empty, sealed marker attribute that only this assembly can use.
 */
using System;

namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : Attribute
{
}
