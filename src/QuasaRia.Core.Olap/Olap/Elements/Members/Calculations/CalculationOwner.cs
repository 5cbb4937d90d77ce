/*
 * Names whether a user, a system hierarchy kind or planning owns a calculation.
 */
namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    public enum CalculationOwner
    {
        User,
        SystemHierarchy,
        SystemBillOfMaterialHierarchy,
        Planning
    }
}
