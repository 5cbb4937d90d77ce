/*
 * Base for filters that compare against one decimal. It keeps a typed reference to the shared
 * model and raises Description whenever Value changes, so the comparison subclasses only supply
 * their text.
 */
using QuasaRia.Core.Olap.Selections.ValueSelections;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    public abstract class SingleValueSelectionViewModel : ValueSelectionViewModel
    {
        /// <summary>
        /// The same object the base class holds, so writes through Value update the report's
        /// selection directly.
        /// </summary>
        protected SingleValueSelection singleValueSelection;

        public SingleValueSelectionViewModel(SingleValueSelection selection) : base(selection)
        {
            this.singleValueSelection = selection;
        }

        public decimal Value
        {
            get { return this.singleValueSelection.Value; }
            set
            {
                // An equal value raises nothing, which avoids redundant notifications.
                if (this.Value != value)
                {
                    this.singleValueSelection.Value = value;
                    this.RaisePropertyChanged(() => this.Value);
                    this.RaisePropertyChanged(() => this.Description);
                }
            }
        }
    }
}
