/*
 * Binds a single decimal as a greater-than-or-equal filter. The parameterless constructor starts
 * from a new GreaterThanOrEqualToValueSelection, and the value lives in the shared
 * SingleValueSelection model.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Greater Than or Equal To")]
    public class GreaterThanOrEqualToValueSelectionViewModel : SingleValueSelectionViewModel
    {
        private const string ClassDescription = "Greater Than or Equal To";

        public GreaterThanOrEqualToValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
        }

        public GreaterThanOrEqualToValueSelectionViewModel() : base(new GreaterThanOrEqualToValueSelection())
        {
        }

        public override string Description
        {
            get
            {
                // For Value 10 this gives "Greater Than or Equal To 10".
                return string.Format("{0} {1}", ClassDescription, this.Value);
            }
        }
    }
}
