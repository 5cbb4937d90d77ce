using QuasaRia.Core.Olap.Reports.DrillThroughs;

namespace QuasaRia.WebReader.Components.DrillThrough;

/// <summary>
/// View Model of the data used by the Drillthrough dropdown
///
/// Related to a each <see cref="DrillThroughBase"/> but contains additional info just for the UI
/// </summary>
public class DrillThroughItemViewModel
{
    /// <summary>
    /// Title of the drillthrough to show in the drop down list
    /// </summary>
    public string Title { get; set; } = null!;

    /// <summary>
    /// The actual DrillThrough that this view model represents
    /// </summary>
    public DrillThroughBase DrillThrough { get; set; } = null!;
}
