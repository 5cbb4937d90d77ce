/*
 * Builds one ConnectionSqlViewModel for each connection that the report runner generates debug SQL
 * for. SetReport gathers every data provider from the collection and appends each one's planning
 * data provider where one exists. It then asks the runner for the report's debug queries, keyed by
 * connection name. For each key it picks the provider whose connection name equals the normalized
 * key, and appends a new entry to Connections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.DebuggingTools.Reports.DebugSql
{
    public class DebugSqlViewModel : QuasaRiaViewModel
    {
        private readonly OlapReportRunner olapReportRunner;
        private readonly IDataProviderCollection dataProviderCollection;

        public DebugSqlViewModel(OlapReportRunner olapReportRunner, IDataProviderCollection dataProviderCollection)
        {
            this.olapReportRunner = olapReportRunner;
            this.dataProviderCollection = dataProviderCollection;
        }

        public ObservableCollection<ConnectionSqlViewModel> Connections { get; } = new ObservableCollection<ConnectionSqlViewModel>();

        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));

            IEnumerable<IDataProvider> dataProviders = dataProviderCollection.GetAll();
            // Materialized with ToList so the planning providers are collected once. After the
            // concatenation they can be matched by connection name just like ordinary providers.
            IEnumerable<IPlanningDataProvider> planningDataProviders = dataProviders
                .Where(dp => dp.PlanningDataProvider != null)
                .Select(dp => dp.PlanningDataProvider)
                .ToList();
            dataProviders = dataProviders.Concat(planningDataProviders);

            var debugSql = olapReportRunner.GenerateDebugSql(report);

            foreach (KeyValuePair<string, IEnumerable<GeneratedQueryForDebug>> kvp in debugSql)
            {
                string connectionName = NameUtils.ToName(kvp.Key);
                IEnumerable<GeneratedQueryForDebug> queries = kvp.Value;

                // The key is normalized with NameUtils.ToName before comparing. First throws
                // InvalidOperationException when no provider has a matching connection name.
                IDataProvider dataProvider = dataProviders
                    .First(ds => ds.ConnectionName == connectionName);

                // The raw key is passed rather than the normalized name, because
                // ConnectionSqlViewModel normalizes it for display itself.
                ConnectionSqlViewModel connectionSql = new ConnectionSqlViewModel(kvp.Key, queries, dataProvider, report);
                Connections.Add(connectionSql);
            }
        }
    }
}
