/*
 * Binds the start and end decimals of a BetweenValueSelection and builds a readable description
 * from them. NotBetweenValueSelectionViewModel derives from it, reusing both properties and only
 * changing the description text.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    [Description("Between")]
    public class BetweenValueSelectionViewModel : ValueSelectionViewModel
    {
        /// <summary>
        /// Same object as the base selection field, typed so StartValue and EndValue can reach it
        /// without casting.
        /// </summary>
        protected BetweenValueSelection betweenValue;
        private const string ClassDescription = "Between";

        public BetweenValueSelectionViewModel(BetweenValueSelection selection) : base(selection)
        {
            this.betweenValue = selection;
        }

        public BetweenValueSelectionViewModel()
            : base(new BetweenValueSelection())
        {
            // The base constructor created the selection, so it is read back from the base field
            // and cast.
            this.betweenValue = (BetweenValueSelection)this.selection;
        }

        public override string Description
        {
            // With StartValue 1 and EndValue 5 this gives "Between 1 and 5"; the two bounds are
            // not checked for order.
            get { return string.Format("{0} {1} and {2}", ClassDescription, this.StartValue, this.EndValue); }
        }

        public decimal StartValue
        {
            get { return this.betweenValue.StartValue; }
            set
            {
                // Description is raised as well because its text is built from this value.
                if (this.StartValue != value)
                {
                    this.betweenValue.StartValue = value;
                    this.RaisePropertyChanged(() => this.StartValue);
                    this.RaisePropertyChanged(() => this.Description);
                }
            }
        }

        public decimal EndValue
        {
            get { return this.betweenValue.EndValue; }
            set
            {
                if (this.EndValue != value)
                {
                    // Written straight into the shared model, so the report's selection sees the
                    // new bound at once.
                    this.betweenValue.EndValue = value;
                    this.RaisePropertyChanged(() => this.EndValue);
                    this.RaisePropertyChanged(() => this.Description);
                }
            }
        }
    }
}
