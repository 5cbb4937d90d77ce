namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    /// <summary>
    /// Provides extension methods on the <see cref="CalculationOwner"/> enum.
    /// </summary>
    public static class CalculationOwnerExtensions
    {
        /// <summary>
        /// Indicates whether the given <paramref name="owner"/> is one of the system-owned hierarchies.
        /// </summary>
        /// <param name="owner">The owner to check.</param>
        /// <returns>True if the <paramref name="owner"/> is any of the system owned
        /// hierarchy enum values.</returns>
        public static bool IsOwnedByHierarchy(this CalculationOwner owner)
        {
            // Only these two enum values count as hierarchy owned; a new hierarchy owner must be
            // added here.
            return owner == CalculationOwner.SystemHierarchy ||
                owner == CalculationOwner.SystemBillOfMaterialHierarchy;
        }
    }
}
