/*
 * Abstract base that wraps a ValueSelection model and requires a readable Description. Its static
 * helpers go between models and view models: ValueSelectionTypes lists the concrete view-model
 * types for a type picker, and Create wraps an existing model in the matching view model.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Selections.ValueSelections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    public abstract class ValueSelectionViewModel : QuasaRiaViewModel
    {
        protected ValueSelection selection;

        public ValueSelectionViewModel(ValueSelection selection)
        {
            Contract.RequiresNotNull(selection, nameof(selection));

            this.selection = selection;
        }

        public abstract string Description
        {
            get;
        }
        public ValueSelection ValueSelection { get { return this.selection; } }

        /// <summary>
        /// Returns an empty list when isValueColumn is false; otherwise it returns one entry per
        /// concrete subclass, in the order reflection reports them.
        /// </summary>
        public static IEnumerable<AvailableValueSelectionTypeViewModel> ValueSelectionTypes(bool isValueColumn)
        {
            var types = new List<AvailableValueSelectionTypeViewModel>();

            if (isValueColumn)
            {
                Type baseClassType = typeof(ValueSelectionViewModel);
                // Any new non-abstract subclass in this assembly is offered automatically, with
                // its caption from GetClassDescription.
                foreach (Type type in baseClassType.Assembly.GetTypes().Where(t => { return !t.IsAbstract && baseClassType.IsAssignableFrom(t); }))
                {
                    types.Add(new AvailableValueSelectionTypeViewModel(type, type.GetClassDescription()));
                }
            }

            return types;
        }

        public static ValueSelectionViewModel Create(ValueSelection valueSelection)
        {
            // Tests run from most specific to least: NotBetweenValueSelection is also a
            // BetweenValueSelection, so checking Between first would give it the plain between
            // view model.
            var notBetween = valueSelection as NotBetweenValueSelection;
            if (notBetween != null)
            {
                return new NotBetweenValueSelectionViewModel(notBetween);
            }

            var between = valueSelection as BetweenValueSelection;
            if (between != null)
            {
                return new BetweenValueSelectionViewModel(between);
            }

            var notEqualTo = valueSelection as NotEqualToValueSelection;
            if (notEqualTo != null)
            {
                return new NotEqualToValueSelectionViewModel(notEqualTo);
            }

            var equalTo = valueSelection as EqualToValueSelection;
            if (equalTo != null)
            {
                return new EqualToValueSelectionViewModel(equalTo);
            }

            var greaterThanOrEqualTo = valueSelection as GreaterThanOrEqualToValueSelection;
            if (greaterThanOrEqualTo != null)
            {
                return new GreaterThanOrEqualToValueSelectionViewModel(greaterThanOrEqualTo);
            }

            var greaterThan = valueSelection as GreaterThanValueSelection;
            if (greaterThan != null)
            {
                return new GreaterThanValueSelectionViewModel(greaterThan);
            }

            var lessThanOrEqualTo = valueSelection as LessThanOrEqualToValueSelection;
            if (lessThanOrEqualTo != null)
            {
                return new LessThanOrEqualToValueSelectionViewModel(lessThanOrEqualTo);
            }

            var lessThan = valueSelection as LessThanValueSelection;
            if (lessThan != null)
            {
                return new LessThanValueSelectionViewModel(lessThan);
            }

            // Unmatched model types throw here; a null argument fails every cast and then throws
            // when GetType is called.
            throw new NotImplementedException("Unknown value selection type: " + valueSelection.GetType().Name);
        }
    }
}
