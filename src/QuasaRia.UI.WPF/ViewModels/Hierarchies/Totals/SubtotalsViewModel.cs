/*
 * Hosts the subtotal editors for both report axes around one shared SubtotalHierarchy. SetReport
 * must run first. It takes the hierarchy from the report's HierarchiesPlugin, or makes a new one
 * if the plugin or its hierarchy is missing. It then builds a row (down-axis) editor with the
 * default caption "Grand Total" and a column (across-axis) editor with "All {0}", and both write
 * into that one hierarchy. Each Save method turns one axis's definitions into levels, refreshes
 * the hierarchy against both axes' dimensions and hands it back to the plugin.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Validation;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals
{
    public class SubtotalsViewModel : QuasaRiaViewModel
    {
        public AxisSubtotalsViewModel DownAxisSubtotals { get; private set; }

        public AxisSubtotalsViewModel AcrossAxisSubtotals { get; private set; }
		
        /// <summary>
        /// Stays null until SetReport runs, and the expand/collapse properties below read it
        /// directly.
        /// </summary>
        private SubtotalHierarchy subtotalHierarchy;

		private OlapReport report;
        public SubtotalHierarchy SubtotalHierarchy
        {
            get { return subtotalHierarchy; }
        }

        /// <summary>
        /// Reads and writes the hierarchy with no copy of its own, so changes take effect on it at
        /// once.
        /// </summary>
        public bool ExpandCollapseEnabled
        {
            get { return subtotalHierarchy.ExpandCollapseEnabled; }
            set
            {
                if (ExpandCollapseEnabled != value)
                {
                    subtotalHierarchy.ExpandCollapseEnabled = value;
                    RaisePropertyChanged(() => ExpandCollapseEnabled);
                }
            }
        }

        public DefaultExpandCollapseBehavior DefaultExpandCollapseBehavior
        {
            get { return subtotalHierarchy.DefaultExpandCollapseBehavior; }
            set
            {
                if (DefaultExpandCollapseBehavior != value)
                {
                    subtotalHierarchy.DefaultExpandCollapseBehavior = value;
                    RaisePropertyChanged(() => DefaultExpandCollapseBehavior);
                }
            }
        }

        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, "report");

            this.report = report;

            // GetIfExists may return null, and the plugin's hierarchy may also be null; the next
            // check covers both cases.
            var plugin = report.PluginManager.GetIfExists<HierarchiesPlugin>();
            if (plugin != null)
            {
                subtotalHierarchy = plugin.SubtotalsHierarchy;
            }

            if (subtotalHierarchy == null)
            {
                subtotalHierarchy = new SubtotalHierarchy();
            }

            // The same hierarchy goes to both editors, so each one's generated level names come
            // from one source.
            DownAxisSubtotals = new AxisSubtotalsViewModel(report, subtotalHierarchy, subtotalHierarchy.DownAxisLevels, subtotalHierarchy.DownAxisAllMember, report.DownAxis.Dimensions, "Grand Total", false);

            DownAxisSubtotals.PropertyChanged += OnPropertyChanged;

            AcrossAxisSubtotals = new AxisSubtotalsViewModel(report, subtotalHierarchy, subtotalHierarchy.AcrossAxisLevels, subtotalHierarchy.AcrossAxisAllMember, report.AcrossAxis.Dimensions, "All {0}", true);

            AcrossAxisSubtotals.PropertyChanged += OnPropertyChanged;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// AssembleHierarchy updates DownAxisAllMember in place and returns the new row levels,
        /// which replace the stored ones before UpdateLevels runs against the report's current
        /// axes.
        /// </summary>
        public void SaveRowSubtotals()
        {
            var levels = DownAxisSubtotals.AssembleHierarchy(subtotalHierarchy.DownAxisAllMember);

            subtotalHierarchy.DownAxisLevels = levels;

            subtotalHierarchy.UpdateLevels(report.DownAxis.Dimensions, report.AcrossAxis.Dimensions);

            // Get is used here rather than GetIfExists, because the plugin must receive the saved
            // hierarchy.
            var hierarchiesPlugin = report.PluginManager.Get<HierarchiesPlugin>();

            // Saving row subtotals also makes subtotals the report's active hierarchy type.
            hierarchiesPlugin.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.Subtotals;
            hierarchiesPlugin.SetSubtotalHierarchy(subtotalHierarchy);
        }

        /// <summary>
        /// Mirrors SaveRowSubtotals for the across axis, but leaves the plugin's active hierarchy
        /// type unchanged.
        /// </summary>
        public void SaveColumnSubtotals()
        {
            var levels = AcrossAxisSubtotals.AssembleHierarchy(subtotalHierarchy.AcrossAxisAllMember);

            subtotalHierarchy.AcrossAxisLevels = levels;

            subtotalHierarchy.UpdateLevels(report.DownAxis.Dimensions, report.AcrossAxis.Dimensions);
            
            report.PluginManager.Get<HierarchiesPlugin>().SetSubtotalHierarchy(subtotalHierarchy);
        }

        /// <summary>
        /// Returns only the row editor's messages; column validation is separate.
        /// </summary>
        public IEnumerable<ValidationMessage> ValidateRowSubtotals()
        {
            var results = new List<ValidationMessage>();
            results.AddRange(DownAxisSubtotals.Validate());
            return results.AsEnumerable();
        }

        public IEnumerable<ValidationMessage> ValidateColumnSubtotals()
        {
            var results = new List<ValidationMessage>();
            results.AddRange(AcrossAxisSubtotals.Validate());
            return results.AsEnumerable();
        }
    }
}
