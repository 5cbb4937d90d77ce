/*
 * Builds drill-through menu entries for an OLAP report and narrows them to the ones that apply to
 * a chosen cell. CreateDrillThroughMenuItems reads the report's drill-through plugin, gets
 * repository objects through the server API from the IoC container, and wraps each valid
 * drill-through with its short code and module. VisibleDrillThroughs takes that list and the
 * selected cell, and keeps the items whose drill-through the helper accepts for that cell.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.SharedClientServices.DrillThrough;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs
{
	public static class DrillThroughMenuItemViewModelHelper
	{
		public static List<DrillThroughMenuItemViewModel> CreateDrillThroughMenuItems(OlapReport report, ILogger logger)
		{
			var mis = new List<DrillThroughMenuItemViewModel>();
			DrillThroughPlugin plugin = report.PluginManager.GetIfExists<DrillThroughPlugin>();
			// If the report has no drill-through plugin, or the plugin holds none, an empty list
			// is returned and the server API is never resolved.
			if (plugin != null && plugin.HasDrillThroughs)
			{
				var fcServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();
				var repoHelper = new ReportDrillThroughHelper(plugin, fcServerApi.RepositoryObjects, logger);
				var availableDrillThroughs = repoHelper.GetAllValidDrillThroughsForReport();

				foreach (var item in availableDrillThroughs)
				{
					var mi = new DrillThroughMenuItemViewModel(item.DrillThrough, item.ShortCode, item.Module);
					mis.Add(mi);
				}
			}
			return mis;
		}

		public static IEnumerable<DrillThroughMenuItemViewModel> VisibleDrillThroughs(IEnumerable<DrillThroughMenuItemViewModel> allDrillThroughs, BaseCellView selectedCell)
		{
			var visibleMenuItems = Enumerable.Empty<DrillThroughMenuItemViewModel>();
			// A null cell gives an empty sequence. Otherwise the result is a deferred Where over
			// allDrillThroughs, so it is filtered when enumerated.
			if (selectedCell != null)
			{
				IEnumerable<DrillThroughBase> validDrillsForSelectedTuple = ReportDrillThroughHelper.GetValidDrillThroughsForUserSelectedCell(allDrillThroughs.Select(x => x.DrillThrough), selectedCell);
				visibleMenuItems = allDrillThroughs.Where(x => validDrillsForSelectedTuple.Contains(x.DrillThrough));
			}
			return visibleMenuItems;
		}
	}
}
