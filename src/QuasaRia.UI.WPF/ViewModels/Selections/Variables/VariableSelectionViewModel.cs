/*
 * Empty abstract layer between SelectionViewModel and variable-based selections; it adds no
 * members.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Selections.Variables
{
    public abstract class VariableSelectionViewModel : SelectionViewModel
    {
        protected VariableSelectionViewModel()
        {
        }
    }
}
