namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
    /// <summary>
    /// Marks the view models shown at the top level of the dimension tree view.
    /// </summary>
    public interface IDimensionTreeViewTopLevelViewModel
    {
    }
}
