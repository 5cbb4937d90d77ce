/*
 * Feeds a statistics display from one report run. RefreshStatistics sorts the incoming statistics
 * by runtime type into five observable collections, splits the calculation statistics by pass and
 * sums each pass's elapsed time. When the run has no calculation statistics, it fills the two pass
 * lists with name-only entries built from the report's calculated members in order. ExportToExcel
 * turns the current collections into one worksheet each, or only the errors sheet when the
 * errors-only flag is set. It exports them under a wait cursor, and any failure is logged and
 * shown to the user.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using QuasaRia.Core.Engine.Statistics;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Statistics;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Excel;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Calculations;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.ViewModels
{
	/// <summary>
	/// Contains information about the collection of statistics being displayed.
	/// </summary>
	public class ReportStatusViewModel : QuasaRiaViewModel
	{
		#region Public members

		/// <summary>
		/// Holds the engine (non-data) statistics.
		/// </summary>
		public ObservableCollection<Statistic> EngineStatistics { get; } = new ObservableCollection<Statistic>();

		/// <summary>
		/// Holds the statistics about the data being displayed.
		/// </summary>
		public ObservableCollection<CountStatistic> DataStatistics { get; } = new ObservableCollection<CountStatistic>();

		/// <summary>
		/// Holds the statistics about the first set of calculations.
		/// </summary>
		public ObservableCollection<CalculationStatistic> CalculationPass1Statistics { get; }
			= new ObservableCollection<CalculationStatistic>();

		/// <summary>
		/// Holds the statistics about the second set of calculations.
		/// </summary>
		public ObservableCollection<CalculationStatistic> CalculationPass2Statistics { get; }
			= new ObservableCollection<CalculationStatistic>();

		/// <summary>
		/// Holds the statistics about the calculation errors.
		/// </summary>
		public ObservableCollection<CalculationErrorStatistic> CalculationErrors { get; }
			= new ObservableCollection<CalculationErrorStatistic>();

		/// <summary>
		/// Assigned in the constructor to call ExportToExcel.
		/// </summary>
		public RelayCommand ExportToExcelCommand { get; set; }

		/// <summary>
		/// Sum of the durations of the first pass calcs.
		/// </summary>
		public TimeSpan FirstPassDuration { get; private set; }

		/// <summary>
		/// Sum of the durations of the second pass calcs.
		/// </summary>
		public TimeSpan SecondPassDuration { get; private set; }

		private bool showCalculationErrorsOnly;
		/// <summary>
		/// Indicates that only the calculation errors should be shown.
		/// </summary>
		public bool ShowCalculationErrorsOnly
		{
			get { return showCalculationErrorsOnly; }
			set
			{
				// Notification and the tab switch happen only on a real change.
				if (showCalculationErrorsOnly != value)
				{
					showCalculationErrorsOnly = value;
					RaisePropertyChanged("ShowCalculationErrorsOnly");
					if (showCalculationErrorsOnly)
					{
						// Turning the flag on moves the selection to tab index 4. Turning it off
						// leaves the selected tab where it is.
						SelectedTabIndex = 4;
					}
				}
			}
		}

		private int selectedTabIndex;
		/// <summary>
		/// Indicates the index of the tab that the user has selected.
		/// </summary>
		public int SelectedTabIndex
		{
			get { return selectedTabIndex; }
			set
			{
				if (selectedTabIndex != value)
				{
					selectedTabIndex = value;
					RaisePropertyChanged("SelectedTabIndex");
				}
			}
		}
		#endregion

		public ReportStatusViewModel()
		{
			string unsecureClaimType = new ClaimTypes().Unsecured;
			// The anonymous delegate ignores the command parameter and always exports the current
			// collections.
			ExportToExcelCommand = new RelayCommand("Export", unsecureClaimType, delegate { ExportToExcel(); }, null);
		}

		/// <summary>
		/// Refresh all the collections of statistics based upon the report and the statistics collection supplied.
		/// </summary>
		public void RefreshStatistics(OlapReport report, IEnumerable<IResultStatistic> statistics)
		{
			// All five collections are cleared first so nothing from a previous report survives.
			// Durations are reset further down for the same reason.
			EngineStatistics.Clear();
			DataStatistics.Clear();
			CalculationErrors.Clear();
			CalculationPass1Statistics.Clear();
			CalculationPass2Statistics.Clear();
			// OfType matches subclasses too, so one statistic can appear in more than one
			// collection if these statistic types derive from one another.
			EngineStatistics.AddRange(statistics.OfType<Statistic>());
			DataStatistics.AddRange(statistics.OfType<CountStatistic>());

			CalculationErrors.AddRange(statistics.OfType<CalculationErrorStatistic>());

			// This is a deferred query over statistics, and it is enumerated twice: once by Any
			// and once by foreach.
			IEnumerable<CalculationStatistic> engineCalcStats = statistics.OfType<CalculationStatistic>();
			FirstPassDuration = TimeSpan.Zero;
			SecondPassDuration = TimeSpan.Zero;
			// When calculation statistics exist, each is routed by ExecutionPass. For example,
			// first-pass entries of 2s, 3s and 5s give a FirstPassDuration of 10s.
			if (engineCalcStats.Any())
			{
				foreach (CalculationStatistic engineCalcStat in engineCalcStats)
				{
					if (engineCalcStat.ExecutionPass == CalculationStatistic.CalculationPass.First)
					{
						CalculationPass1Statistics.Add(engineCalcStat);
						FirstPassDuration = FirstPassDuration.Add(engineCalcStat.Elapsed);
					}
					else if (engineCalcStat.ExecutionPass == CalculationStatistic.CalculationPass.Second)
					{
						CalculationPass2Statistics.Add(engineCalcStat);
						SecondPassDuration = SecondPassDuration.Add(engineCalcStat.Elapsed);
					}
					else
					{
						// An unrecognised pass throws part-way through, so the entries added
						// before it stay in the pass collections.
						throw new NotImplementedException(String.Format("Unknown calculation pass: '{0}'.", engineCalcStat.ExecutionPass));
					}
				}
			}
			else
			{
				//Get all the calcs in order
				CalculationPlugin calculationPlugin = report.PluginManager.GetIfExists<CalculationPlugin>();
				// Without a calculation plugin, both pass lists stay empty and both durations stay
				// zero.
				if (calculationPlugin != null)
				{
					IEnumerable<CalculatedMember> allCalcsInOrder = calculationPlugin.CalculatedMembersInOrder();
					// Every calculated member gets a first-pass placeholder that carries only its
					// unique name, with no timing.
					allCalcsInOrder.ForEach(m => CalculationPass1Statistics.Add(new CalculationStatistic { CalculationUniqueName = m.UniqueName }));

					List<Core.Olap.Elements.Dimensions.Dimension> acrossDimensions = report.AcrossAxis.Dimensions;
					IEnumerable<CalculatedMember> postRollupCalcs = allCalcsInOrder.Where(cm => cm.IsPostRollupCalc());
					// The post-rollup subset is reordered against the full ordered list using the
					// across-axis dimensions.
					IEnumerable<CalculatedMember> postRollupCalcsInOrder = SortedCalculationCollection.CalculationsInOrder(postRollupCalcs, allCalcsInOrder, false, acrossDimensions).AsEnumerable<CalculatedMember>();
					// Intersect keeps the sorted order but drops anything that is not one of the
					// post-rollup calculations, and it removes duplicates.
					postRollupCalcsInOrder = postRollupCalcsInOrder.Intersect(postRollupCalcs);
					postRollupCalcsInOrder.ForEach(m => CalculationPass2Statistics.Add(new CalculationStatistic { CalculationUniqueName = m.UniqueName }));
				}
			}
		}

		public void ExportToExcel()
		{
			// Each tab pairs a worksheet name with a blank instance of its row type as header and
			// the live collection as rows.
			ReportStatisticsTab engineStatisticsTab = new ReportStatisticsTab
			{
				WorksheetName = "Engine Statistics",
				HeaderStatistic = new Statistic(),
				Statistics = EngineStatistics
			};

			ReportStatisticsTab dataStatisticsTab = new ReportStatisticsTab
			{
				WorksheetName = "Data Statistics",
				HeaderStatistic = new CountStatistic(),
				Statistics = DataStatistics
			};

			ReportStatisticsTab calcStatisticsTab1 = new ReportStatisticsTab
			{
				WorksheetName = "First Pass Calculations",
				HeaderStatistic = new CalculationStatistic(),
				Statistics = CalculationPass1Statistics
			};

			ReportStatisticsTab calcStatisticsTab2 = new ReportStatisticsTab
			{
				WorksheetName = "Second Pass Calculations",
				HeaderStatistic = new CalculationStatistic(),
				Statistics = CalculationPass2Statistics
			};

			ReportStatisticsTab calcErrorStatisticsTab = new ReportStatisticsTab
			{
				WorksheetName = "Calculation Errors",
				HeaderStatistic = new CalculationErrorStatistic(),
				Statistics = CalculationErrors
			};

			// In errors-only mode just the errors sheet is exported; otherwise all five sheets go
			// out in tab order.
			ReportStatisticsTab[] tabsToExport = ShowCalculationErrorsOnly
				? new [] { calcErrorStatisticsTab }
				: new[] { engineStatisticsTab, dataStatisticsTab, calcStatisticsTab1, calcStatisticsTab2, calcErrorStatisticsTab };

			// The using block restores the cursor whether the export succeeds or throws.
			using (new QuasaRiaWaitCursor())
			{
				try
				{
					// The progress callback does nothing, so no per-tab progress is shown.
					Action<int, string> setCurrentTabExportDelegate = delegate (int tabIndex, string tabName) { };
					ExcelHelpers.ExportToExcel(tabsToExport, setCurrentTabExportDelegate);
				}
				catch (Exception ex)
				{
					var errorMessage = "An unexpected error occurred while exporting the report statistics to Excel.";
					// The failure is logged as a warning, and then the same text plus the
					// exception message is shown in a message box.
					IocContainer.Instance.Get<IOldLogger>().Warn<ReportStatusViewModel>(errorMessage, ex);
					MessageBox.Show(string.Concat(errorMessage, " ", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}
