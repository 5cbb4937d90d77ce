/*
 * Wraps a security item that applies to the report so its single selection is shown through the
 * report's selections view model, with variable editing and selection reordering turned off.
 */
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.ViewModels.DimensionSecurity
{
    public class AppliedDimensionSecurityItemViewModel : DimensionSecurityItemViewModel
    {
        public SelectionsViewModel Selections { get; private set; }

        public AppliedDimensionSecurityItemViewModel(DimensionSecurityItem item, OlapReport report) : base(item)
        {
            this.item = item;
            Selections = new SelectionsViewModel
                (report)
            {
                CanEditVariables = false,
                CanModifySelectionOrder = false,
            };
            // SetSelections takes a sequence, so the item's one selection is wrapped in a
            // one-element array.
            Selections.SetSelections(new[] { item.Selection });
        }
    }
}
