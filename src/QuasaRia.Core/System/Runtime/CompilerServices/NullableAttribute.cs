/*
 * Internal attribute holding a byte array of nullability flags, which can be set from a single
 * byte or from a whole array.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable CS0436
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, the same shape the array constructor
        /// stores.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            // Stores the caller's array reference as it is, without copying it.
            NullableFlags = flags;
        }
    }
}
