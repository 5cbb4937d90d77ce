/*
 * Reuses the equals view model's Value handling and only replaces the description text.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Not Equal To")]
    public class NotEqualToValueSelectionViewModel : EqualToValueSelectionViewModel
    {
        private const string ClassDescription = "Not Equal To";

        public NotEqualToValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
        }

        /// <summary>
        /// Goes through the constructor that takes any SingleValueSelection, so the model need not
        /// be an EqualToValueSelection.
        /// </summary>
        public NotEqualToValueSelectionViewModel() : base(new NotEqualToValueSelection())
        {
        }

        public override string Description
        {
            get
            {
                // For Value 10 this gives "Not Equal To 10".
                return string.Format("{0} {1}", ClassDescription, this.Value);
            }
        }
    }
}
