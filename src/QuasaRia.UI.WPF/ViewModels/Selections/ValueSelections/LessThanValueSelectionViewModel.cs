/*
 * Binds a single decimal as a less-than filter. The parameterless constructor starts from a new
 * LessThanValueSelection, and the value lives in the shared SingleValueSelection model.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Less Than")]
    public class LessThanValueSelectionViewModel : SingleValueSelectionViewModel
    {
        private const string ClassDescription = "Less Than";

        public LessThanValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
        }

        public LessThanValueSelectionViewModel() : base(new LessThanValueSelection())
        {
        }

        public override string Description
        {
            get
            {
                // For Value 10 this gives "Less Than 10".
                return string.Format("{0} {1}", ClassDescription, this.Value);
            }
        }
    }
}
