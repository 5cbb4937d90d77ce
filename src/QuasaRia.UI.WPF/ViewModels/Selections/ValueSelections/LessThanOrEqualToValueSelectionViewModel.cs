/*
 * Binds a single decimal as a less-than-or-equal filter. The parameterless constructor starts from
 * a new LessThanOrEqualToValueSelection, and the value lives in the shared SingleValueSelection
 * model.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Less Than or Equal To")]
    public class LessThanOrEqualToValueSelectionViewModel : SingleValueSelectionViewModel
    {
        private const string ClassDescription = "Less Than or Equal To";

        public LessThanOrEqualToValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
        }

        public LessThanOrEqualToValueSelectionViewModel() : base(new LessThanOrEqualToValueSelection())
        {
        }

        public override string Description
        {
            get
            {
                // For Value 10 this gives "Less Than or Equal To 10".
                return string.Format("{0} {1}", ClassDescription, this.Value);
            }
        }
    }
}
