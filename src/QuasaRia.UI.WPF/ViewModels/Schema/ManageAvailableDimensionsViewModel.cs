/*
 * Backs a dialog that splits a report's dimensions into a shown list and a hidden list, then
 * writes the hidden list back to the report's schema plugin. SetReport must be called first. It
 * stores the report, fills the shown list with the report's data and lookup dimensions, and fills
 * the hidden list from the plugin if one exists. The two commands and the Hide/Unhide methods move
 * one selected dimension between the lists. Save pushes the hidden list to the plugin.
 */
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;

namespace QuasaRia.UI.WPF.ViewModels.Schema
{
    public class ManageAvailableDimensionsViewModel: QuasaRiaViewModel
    {
        public ObservableCollection<Dimension> ReportDimensions { get; } = new ObservableCollection<Dimension>();
        public ObservableCollection<Dimension> HiddenDimensions { get; } = new ObservableCollection<Dimension>();
        private OlapReport report;

        public bool HasSelectedHiddenDimension => SelectedHiddenDimension != null;

        private Dimension selectedHiddenDimension;
        public Dimension SelectedHiddenDimension
        {
            get { return selectedHiddenDimension; }
            set
            {
                // Setting the same dimension again raises nothing. A new value also raises
                // HasSelectedHiddenDimension, because that property is computed from this field
                // rather than stored.
                if (selectedHiddenDimension != value)
                {
                    selectedHiddenDimension = value;
                    RaisePropertyChanged(() => SelectedHiddenDimension);
                    RaisePropertyChanged(() => HasSelectedHiddenDimension);
                }
            }
        }

        public bool HasSelectedReportDimension => SelectedReportDimension != null;

        private Dimension selectedReportDimension;
        public Dimension SelectedReportDimension
        {
            get { return selectedReportDimension; }
            set
            {
                // Same pattern as the hidden selection: the Has flag is raised again because it is
                // computed from this field.
                if (selectedReportDimension != value)
                {
                    selectedReportDimension = value;
                    RaisePropertyChanged(() => SelectedReportDimension);
                    RaisePropertyChanged(() => HasSelectedReportDimension);
                }
            }
        }

        public RelayCommand UnhideDimensionCommand { get; private set; }
        public RelayCommand HideDimensionCommand { get; private set; }

        public ManageAvailableDimensionsViewModel()
        {
            // Both commands use the claim set from ClaimTypes().Unsecured. Each command can
            // execute only while its list has a selection, and the Hide/Unhide methods also ignore
            // a null dimension.
            var claims = new ClaimTypes().Unsecured;
            UnhideDimensionCommand = new RelayCommand("Unhide Dimension", claims, p => UnhideDimension(SelectedHiddenDimension),
                p => HasSelectedHiddenDimension);
            HideDimensionCommand = new RelayCommand("Hide Dimension", claims, p => HideDimension(SelectedReportDimension),
                p => HasSelectedReportDimension);
        }

        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));
            this.report = report;
            ReportDimensions.Clear();
            // Only DataDimension and LookupDimension instances are listed here. Any other kind
            // returned by AvailableDimensions ends up in neither list.
            foreach (var dimension in report.AvailableDimensions().Where(d=>d is DataDimension || d is QuasaRia.Core.Olap.Elements.Dimensions.Lookups.LookupDimension))
            {
                ReportDimensions.Add(dimension);
            }

            HiddenDimensions.Clear();
            // A report without a schema plugin starts with an empty hidden list, because the clear
            // above always runs.
            var schemaPlugin = report.PluginManager.GetIfExists<SchemaPlugin>();
            if (schemaPlugin != null)
            {
                schemaPlugin.HiddenDimensions.ForEach(HiddenDimensions.Add);
            }
        }

        public void Save()
        {
            // Get is used only when something is hidden; with an empty list GetIfExists is used,
            // and the null-conditional call then skips saving when no plugin exists. This requires
            // SetReport to have run first, because report is null until then.
            var schemaPlugin = HiddenDimensions.Any() ? report.PluginManager.Get<SchemaPlugin>() : report.PluginManager.GetIfExists<SchemaPlugin>();
            schemaPlugin?.HideDimensions(HiddenDimensions);
        }
        public void UnhideSelectedHiddenDimension() => UnhideDimension(SelectedHiddenDimension);
        public void HideSelectedAvailableDimension() => HideDimension(SelectedReportDimension);

        public void UnhideDimension(Dimension dimension)
        {
            if (dimension != null)
            {
                // The dimension is added to the shown list even when the remove below finds
                // nothing, so passing a dimension that is not in the hidden list adds it to the
                // shown list again.
                ReportDimensions.Add(dimension);
                HiddenDimensions.Remove(dimension);
            }
        }

        public void HideDimension(Dimension dimension)
        {
            if (dimension != null)
            {
                HiddenDimensions.Add(dimension);
                ReportDimensions.Remove(dimension);
            }
        }
    }
}
