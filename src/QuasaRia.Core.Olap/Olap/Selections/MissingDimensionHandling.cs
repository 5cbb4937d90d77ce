/*
 * Whether a missing dimension is allowed; Optional is zero and the ISelection default.
 */
namespace QuasaRia.Core.Olap.Selections
{
    public enum MissingDimensionHandling
    {
        Optional,
        Mandatory
    }
}
