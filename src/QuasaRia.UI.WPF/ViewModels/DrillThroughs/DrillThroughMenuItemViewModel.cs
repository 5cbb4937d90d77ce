/*
 * Holds one drill-through entry for a menu: the drill-through itself, the short code of its
 * report, that report's module and a small icon. The icon is loaded from a packed application
 * resource each time it is read.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Schema.Modules;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs
{
    public class DrillThroughMenuItemViewModel : QuasaRiaViewModel
    {
        public DrillThroughBase DrillThrough { get; }
        public string ReportShortCode { get; }
        public Module ReportModule { get; set; }
        public Image IconImage
        {
            get
            {
                // Every read builds a new 16 by 16 Image element, so each caller gets its own
                // element and none is shared between callers.
                ImageSource icon = new ImageSourceConverter().ConvertFromInvariantString("pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/DrillThrough/drill-24.png") as ImageSource;
                return new Image { Source = icon, Height = 16, Width = 16 };
            }
        }

        public DrillThroughMenuItemViewModel(DrillThroughBase drillThrough, string shortCode, Module reportModule)
        {
            // Only the drill-through and the short code are checked. The reportModule argument may
            // be null, and ReportModule can still be reassigned after construction.
            Contract.RequiresNotNull(drillThrough, "drillThrough");
            Contract.RequiresNotNullOrEmpty(shortCode, "shortCode");

            DrillThrough = drillThrough;
            ReportShortCode = shortCode;
            ReportModule = reportModule;
        }
    }
}
