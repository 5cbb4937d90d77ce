/*
 * Supplies the report title banner: SetReport stores an OLAP report and installs a title format
 * built from the plugin default, then Update reads the title and format from the report's title
 * plugin and raises change notifications for every displayed property. Font, colour, alignment and
 * border properties read through TitleFormatViewModel on each access, so they follow whichever
 * format view model Update last installed. Both methods are virtual and the state is protected, so
 * derived views can change how the title is loaded.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Reports.Formatting.Title;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.Title;

namespace QuasaRia.UI.WPF.ViewModels.ReportTitle
{
    public class ReportTitleViewModel : QuasaRiaViewModel
    {
        protected const string NoTitlePlaceholder = "No Title";
        protected OlapReport report;
        protected string reportTitle;

        public string TextToDisplay
        {
            get
            {
                // Null, empty or whitespace-only titles show the placeholder instead.
                if (!string.IsNullOrWhiteSpace(reportTitle))
                {
                    return reportTitle;
                }

                return NoTitlePlaceholder;
            }
        }

        public string FontFamily => TitleFormatViewModel.FormatStyleViewModel.FormatStyle.Font.FontFace ?? "Global User Interface";
        public int? FontSize
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.FormatStyle.Font.FontSize; }
        }
        public string FontColorArgb
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.Font.FontColorArgb; }
        }
        public FontStyle? FontStyle
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.Font.FontStyle;}
        }

        public UnderlineType? UnderlineType
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.Font.UnderlineType;}
        }
        public HorizontalAlignment? HorizontalAlignment
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.HorizontalAlignment;}
        }

        public VerticalAlignment? VerticalAlignment
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.VerticalAlignment; }
        }

        public Border Borders
        {
            get { return TitleFormatViewModel.FormatStyleViewModel.BorderViewModel.Border; }
        }
        public string BackColorArgb => TitleFormatViewModel.FormatStyleViewModel.FillColorArgb ?? "#FFFFFFFF";

        public TitleFormatViewModel TitleFormatViewModel { get; protected set; }

        /// <summary>
        /// This is false when the report has no title plugin as well as when the plugin is
        /// disabled.
        /// </summary>
        public bool ShowReportTitle => report.PluginManager.GetIfExists<ReportTitlePlugin>()?.Enabled ?? false;
        public ReportTitleViewModel()
        {
        }

        public virtual void SetReport(OlapReport report)
        {
            QuasaRia.Core.Contracts.Contract.RequiresNotNull(report, "report");

            this.report = report;

            // The default format gives the title properties a value before Update runs and stays
            // in use when the plugin is missing or has no format.
            var defaultReportTitleFormat = ReportTitlePlugin.GetDefaultFormat();

            TitleFormatViewModel = (TitleFormatViewModel)FormatViewModel.Create(defaultReportTitleFormat,report);

            Update();
        }

        public virtual void Update()
        {
            var plugin = report.PluginManager.GetIfExists<ReportTitlePlugin>();

            // Without a plugin, the previous title and format stay as they are.
            if (plugin != null)
            {
                reportTitle = plugin.CurrentReportTitle;
                
                // The cast throws if the plugin's cloned format is not a TitleFormat; a null
                // format skips the replacement.
                var format = (TitleFormat) plugin.Format?.Clone();
                if(format != null) TitleFormatViewModel = (TitleFormatViewModel) FormatViewModel.Create(format,report);
            }

            // Every dependent property is raised, since the title format view model may have been
            // swapped and any of them could have changed.
            RaisePropertyChanged(() => TextToDisplay);
            RaisePropertyChanged(() => FontFamily);
            RaisePropertyChanged(() => FontSize);
            RaisePropertyChanged(() => FontStyle);
            RaisePropertyChanged(() => FontColorArgb);
            RaisePropertyChanged(() => BackColorArgb);
            RaisePropertyChanged(() => UnderlineType);
            RaisePropertyChanged(() => HorizontalAlignment);
            RaisePropertyChanged(() => VerticalAlignment);
            RaisePropertyChanged(() => Borders);
            RaisePropertyChanged(() => ShowReportTitle);
        }
    }
}
