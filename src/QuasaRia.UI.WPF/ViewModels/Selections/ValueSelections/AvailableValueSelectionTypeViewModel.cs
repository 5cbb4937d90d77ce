/*
 * Pairs a selection view-model type with its display caption for the list built by
 * ValueSelectionViewModel.ValueSelectionTypes; the caption must be non-empty, but the type is not
 * checked.
 */
using QuasaRia.Core.Contracts;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections
{
    public class AvailableValueSelectionTypeViewModel : QuasaRiaViewModel
    {
        public AvailableValueSelectionTypeViewModel(Type type, string caption)
        {
            Contract.RequiresNotNullOrEmpty(caption, nameof(caption));

            Type = type;
            Caption = caption;
        }

        public Type Type { get; private set; }
        public string Caption { get; private set; }
    }
}
