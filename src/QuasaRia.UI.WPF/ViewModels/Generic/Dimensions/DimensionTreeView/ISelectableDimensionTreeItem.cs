/*
 * A tree item over a read-only Dimension, with settable selection and expansion state.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
    public interface ISelectableDimensionTreeItem
    {
        Dimension Dimension { get; }
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
    }
}
