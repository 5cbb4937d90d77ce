/*
 * Immutable pairing of a per-dimension ID key with a decimal value and a flag marking aggregated
 * values. The key array is stored by reference, not copied. The debugger shows the value, an
 * Aggregated tag when set, and the comma-joined key.
 */
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Engine.InMemory
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public readonly struct StorageValue
    {
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public int[] StorageKey { get; }
        public decimal Value { get; }
        public bool Aggregated { get; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global

        public StorageValue(int[] storageKey, decimal value, bool aggregated)
        {
            StorageKey = storageKey;
            Value = value;
            Aggregated = aggregated;
        }

        // ReSharper disable once UnusedMember.Local
        private string DebuggerDisplay =>
            $"StorageValue: {Value} {(Aggregated ? "Aggregated " : string.Empty)}for {string.Join(",", StorageKey)}";
    }
}
