/*
 * Binds a single decimal as a greater-than filter. The parameterless constructor starts from a new
 * GreaterThanValueSelection, and the value lives in the shared SingleValueSelection model.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Greater Than")]
    public class GreaterThanValueSelectionViewModel : SingleValueSelectionViewModel
    {
        private const string ClassDescription = "Greater Than";

        public GreaterThanValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
        }

        public GreaterThanValueSelectionViewModel() : base(new GreaterThanValueSelection())
        {
        }

        public override string Description
        {
            get
            {
                // For Value 10 this gives "Greater Than 10".
                return string.Format("{0} {1}", ClassDescription, this.Value);
            }
        }
    }
}
