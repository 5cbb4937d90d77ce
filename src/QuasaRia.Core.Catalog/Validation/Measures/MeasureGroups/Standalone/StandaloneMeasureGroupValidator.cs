/*
 * Abstract base for non-table measure-group validators; adds no checks.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Standalone
{
    using QuasaRia.Core.Validation;

    internal abstract class StandaloneMeasureGroupValidator : MeasureGroupValidator
    {
    }
}
