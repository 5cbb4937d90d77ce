namespace QuasaRia.UI.WPF.ViewModels.SidePanels
{
    /// <summary>
    /// A view model shown as a panel of the docking layout.
    /// </summary>
    public interface IDockableViewModel
    {
        string ContentId { get; }
    }
}
