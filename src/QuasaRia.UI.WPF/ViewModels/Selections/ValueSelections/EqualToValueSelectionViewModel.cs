/*
 * Binds a single decimal as an equals filter. The parameterless constructor starts from a new
 * EqualToValueSelection, and Description reads "Equals 10" when Value is 10.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Equals")]
    public class EqualToValueSelectionViewModel : SingleValueSelectionViewModel
    {
        private const string ClassDescription = "Equals";

        public EqualToValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
        }

        public EqualToValueSelectionViewModel() : base(new EqualToValueSelection())
        {
        }

        public override string Description
        {
            get { return string.Format("{0} {1}", ClassDescription, this.Value); }
        }
    }
}
