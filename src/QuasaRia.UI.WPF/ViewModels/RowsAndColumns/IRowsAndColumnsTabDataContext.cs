namespace QuasaRia.UI.WPF.ViewModels.RowsAndColumns
{
    /// <summary>
    /// Marks the view models shown as tabs of the rows and columns editor.
    /// </summary>
    public interface IRowsAndColumnsTabDataContext
    {
    }
}
