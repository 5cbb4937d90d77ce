/*
 * Inherits the bounds and change notifications of the between view model, so only the description
 * text differs.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Not Between")]
    public class NotBetweenValueSelectionViewModel : BetweenValueSelectionViewModel
    {
        private const string ClassDescription = "Not Between";

        public NotBetweenValueSelectionViewModel(BetweenValueSelection selection) : base(selection)
        {
        }

        /// <summary>
        /// Passing the new model to the between constructor means NotBetweenValueSelection is a
        /// BetweenValueSelection.
        /// </summary>
        public NotBetweenValueSelectionViewModel() : base(new NotBetweenValueSelection())
        {
        }

        public override string Description
        {
            get
            {
                // With StartValue 1 and EndValue 5 this gives "Not Between 1 and 5".
                return string.Format("{0} {1} and {2}", ClassDescription, this.StartValue, this.EndValue);
            }
        }
    }
}
