namespace QuasaRia.WebReader.Components.DrillThrough
{
    /// <summary>
    /// View Model object for the drill through button group used on SpreadSheet report view toolbar
    /// </summary>
    public class DrillThroughButtonViewModel
    {
        /// <summary>
        /// Is the Drillthrough button a showable item based on design mode, embedded mode, and
        /// has at least one valid drill through
        /// </summary>
        public bool IsButtonVisible { get; set; }

        /// <summary>
        /// DrillThrough button visible but the contents of the drop menu list of drill throughs enabled
        ///
        /// Possible to not be enabled even with valid drillthroughs as your selected cell may not
        /// meet any of the tuple cell filters for any of your drill through definitions
        /// </summary>
        public bool IsButtonEnabled { get; set; }

        /// <summary>
        /// Empty, never null, when no single cell is selected.
        /// </summary>
        public IEnumerable<DrillThroughItemViewModel> ValidDrillThroughsForSelectedCell { get; set; } = null!;
    }
}
