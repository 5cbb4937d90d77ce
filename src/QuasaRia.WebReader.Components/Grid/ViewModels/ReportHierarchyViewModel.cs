/*
 * Hierarchy flags; TableRow uses ParentFirst to pick its collapse chevron.
 */
namespace QuasaRia.WebReader.Components.Grid.ViewModels
{
    public class ReportHierarchyViewModel
    {
        public bool HierarchiesEnabled { get; set; }
        public bool ParentFirst { get; set; }
    }
}
