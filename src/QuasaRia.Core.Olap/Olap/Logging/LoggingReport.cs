/*
 * Builds a ready-made OLAP report over the log cube. Get creates one connection member, loads the
 * catalog from an embedded XML resource, asks the IoC container's data provider factory for a
 * provider and wraps it in a private collection that serves that single provider. It then shapes
 * the report in a fixed order: pivot the log attributes onto rows, pin the connection, set default
 * filters, narrow the date filter to today, and apply captions, sorting and the date format. The
 * schema and its attributes are read only after ResetNonPersistables has run on the new report.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes;
using QuasaRia.Core.Olap.Reports.Logging;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Logging
{
    public class LoggingReport
    {
        private const string LoggingReportName = "QuasaRia Event Log";
        private const string QuasaRiaLogCubeUniqueName = "QuasaRia Log";
        private const string QuasaRiaLogModuleName = "Log";
        private const string CatalogLocation = "QuasaRia.Core.Olap.Logging.LoggingCatalog.xml";

        public void Refresh()
        {
        }

        /// <summary>
        /// Only databaseConnection is checked; securityInfo is passed on to the report unchecked.
        /// Throws InvalidOperationException when the measures dimension has no attributes, or when
        /// any expected attribute name is absent, because First finds no match.
        /// </summary>
        public static OlapReport Get(DatabaseConnection databaseConnection, ISecurityInfo securityInfo)
        {
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            OlapReport report = null;
            // This one SchemaIdentifier instance is given to the connection member and to the
            // report, so both carry the same name and version.
            SchemaIdentifier schemaIdentifier = new SchemaIdentifier { Name = QuasaRiaLogCubeUniqueName, Version = 1 };
            ConnectionDimension connectionsDimension = new ConnectionDimension();
            ConnectionMember connection = new ConnectionMember(databaseConnection.Name, connectionsDimension, schemaIdentifier) { SchemaIdentifier = schemaIdentifier };
            connectionsDimension.Add(connection);

            // The single navigator built from the resource text feeds both the catalog provider
            // and the data dictionary element passed to the factory.
            string catalogText = typeof(LoggingReport).Assembly.EmbeddedResourceAsString(CatalogLocation);
            CatalogXmlNavigator catalogXmlNavigator = new CatalogXmlNavigator(catalogText);
            CatalogProvider catalogProvider = new CatalogProvider(databaseConnection, catalogXmlNavigator, null);
            IDataProvider dataProvider = IocContainer.Instance.Get<IDataProviderFactory>().CreateDataProvider(databaseConnection, connection, databaseConnection.Name, catalogProvider, catalogXmlNavigator.DataDictionaryProviderElement());
            // Every lookup through this collection yields the one provider created above, whatever
            // connection or selections are asked about.
            IDataProviderCollection dataProviders = new LoggingDataProviderCollection(connectionsDimension, dataProvider);
            report = new LoggingOlapReport(QuasaRiaLogCubeUniqueName, QuasaRiaLogModuleName, new[] { schemaIdentifier }, dataProviders, securityInfo) { Id = Core.Logging.LoggingReportId.Value, Name = LoggingReportName };
            report.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(report, securityInfo));

            // First throws if the log cube exposes no MeasuresDimension.
            MeasuresDimension quasaRiaLog = report.Schema.GetDimensions(QuasaRiaLogCubeUniqueName).OfType<MeasuresDimension>().First();
            var attributes = quasaRiaLog.Attributes;
            // An empty attribute list is the only case reported with the repository upgrade
            // message.
            if (!attributes.Any())
            {
                throw new InvalidOperationException($"The [dbo].[LogView] view cannot be found in the QuasaRia repository, please click the \"Upgrade Repository\" button in QuasaRia Server to recreate it.");
            }

            // The order of this array is the order in which attributes are placed; ReportId and
            // Thread are left out and are never placed.
            var placementMembers = new[] { LoggingAttributes.Id, LoggingAttributes.Level, LoggingAttributes.Date, LoggingAttributes.User, LoggingAttributes.Application, LoggingAttributes.MachineName, LoggingAttributes.BuildNumber, LoggingAttributes.ReportName, LoggingAttributes.ReportFolder, LoggingAttributes.Message, LoggingAttributes.Exception, LoggingAttributes.Logger };
            Dimension date = null;
            var rowMembers = new List<Dimension>();
            foreach (var attributeName in placementMembers)
            {
                // Attribute names are the prefix plus the constant, for example
                // "Measures.QuasaRiaLog." + "Date" gives "Measures.QuasaRiaLog.Date".
                var attribute = attributes.First(a => a.Name == "Measures.QuasaRiaLog." + attributeName);
                rowMembers.Add(attribute);

                // Date is in the placement list, so date is always set once the loop ends and can
                // be used below without a null check.
                if (attributeName == LoggingAttributes.Date)
                {
                    date = attribute;
                }
            }

            // The placed attributes go in the second argument, with empty sequences for the other
            // two and a new, empty compound selection.
            report.Pivot(Enumerable.Empty<Dimension>(), rowMembers, Enumerable.Empty<Dimension>(), new CompoundSelection());

            // The filter list differs from the placement list: it leaves out Logger, and it starts
            // with Date instead of Id.
            var filterMemberNames = new[] { LoggingAttributes.Date, LoggingAttributes.Level, LoggingAttributes.User, LoggingAttributes.Application, LoggingAttributes.MachineName, LoggingAttributes.ReportName, LoggingAttributes.ReportFolder, LoggingAttributes.BuildNumber, LoggingAttributes.Id, LoggingAttributes.Message, LoggingAttributes.Exception };
            var filterMembers = new List<Dimension>();
            foreach (var attributeName in filterMemberNames)
            {
                var attribute = attributes.First(a => a.Name == "Measures.QuasaRiaLog." + attributeName);
                filterMembers.Add(attribute);
            }

            // Repository connection
            SingleDimensionSelection connectionSelection = (SingleDimensionSelection)report.Selections.DefaultSelection(report.ConnectionDimension);
            // The connection filter is hidden and pinned to the single connection member with an
            // exact comparison.
            connectionSelection.Visible = false;
            connectionSelection.Add(connection, RelatedMemberVariableComparison.Exact);
            report.Selections.SetSelection(connectionSelection);

            // Runs after the connection selection is set and before the date selection is read, so
            // the date range below goes into the date attribute's default selection.
            report.Selections.SetDefaultSelections(filterMembers);

            // Date filter
            Variant fromDate = new Variant(DateTime.Today.Date);
            // The range runs from midnight today to midnight tomorrow, so a report built at any
            // time of day covers exactly the current calendar day.
            Variant toDate = new Variant(DateTime.Today.AddDays(1).Date);
            Member fromDateMember = date.CreateNonDatabaseMember(fromDate, fromDate);
            Member toDateMember = date.CreateNonDatabaseMember(toDate, toDate);
            var dateRange = new RangeMember(fromDateMember, toDateMember);
            SingleDimensionSelection dateSelection = (SingleDimensionSelection)report.Selections.GetSelection(date);
            dateSelection.Add(dateRange, RelatedMemberVariableComparison.Exact);
            report.Selections.SetSelection(dateSelection);

            report.PluginManager.Get<CaptionsPlugin>().SetMemberCaption(new OlapTuple { quasaRiaLog }, MemberCaption.Code);
            // Sorts descending on the tuple of the first column definition; this relies on the
            // pivot above having produced at least one column definition, or First throws.
            report.SetColumnSort(report.ColumnDefinitions.First().Tuple, Olap.Reports.SortOrder.Descending);
            report.ShortCode = QuasaRiaLogModuleName;

            ColumnFormat dateFormat = new ColumnFormat();
            dateFormat.PlacementTuple = new OlapTuple
                                        {
                                            attributes.First(a => a.Name == "Measures.QuasaRiaLog." + LoggingAttributes.Date)
                                        };

            // "s" is the .NET sortable pattern yyyy-MM-ddTHH:mm:ss, and the Excel string gives the
            // same layout in Excel notation.
            dateFormat.DefaultFormat.FormatStyle.DataFormat = new DateDataFormat { DotNetDateTimeFormatString = "s", ExcelDateTimeFormatString = "yyyy-mm-ddThh:mm:ss" };
            // Every existing format on the report is replaced, so this date format is the only one
            // left.
            report.Formatting.ReplaceAllFormats(new[] { dateFormat });

            return report;
        }

        /// <summary>
        /// Serves exactly one data provider that is fixed at construction; the connection dimension
        /// is kept only so it can be returned from ConnectionDimension.
        /// </summary>
        private class LoggingDataProviderCollection : IDataProviderCollection
        {
            readonly IDataProvider dataProvider;

            /// <summary>
            /// Each read returns a new empty dictionary, so nothing added to it by a caller is
            /// kept.
            /// </summary>
            public Dictionary<Connection, Exception> CatalogValidationExceptions => new Dictionary<Connection, Exception>();

            public ConnectionDimension ConnectionDimension { get; private set; }

            /// <summary>
            /// The log report has no planning provider, so callers receive null here.
            /// </summary>
            public IDataProvider PlanningDataProvider => null;

            public RefreshDataProvidersResult Refresh()
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// The member argument is ignored; the single provider is returned for any member.
            /// </summary>
            public IDataProvider Get(ConnectionMember member)
            {
                return dataProvider;
            }

            public IEnumerable<IDataProvider> GetAll()
            {
                return new[] { dataProvider };
            }

            public LoggingDataProviderCollection(ConnectionDimension connectionDimension, IDataProvider dataProvider)
            {
                ConnectionDimension = connectionDimension;
                this.dataProvider = dataProvider;
            }

            public IDataProvider ActiveDataProvider(List<ISelection> selections)
            {
                return dataProvider;
            }

            public IDataProvider CreateDataProvider(Connection connection, Data.Connections.DataSources.DataSource dataSource, Catalog.CatalogXmlNavigator catalogXmlNavigator, Catalog.CatalogXmlNavigator customerOverridesXmlNavigator)
            {
                throw new NotImplementedException();
            }

            public IDataProvider CreateTemporaryDataProvider(Data.Connections.DataSources.DataSource erpDataSource, Data.Connections.Catalogs.Catalog catalog, Data.Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseConnection planningDataSource = null)
            {
                throw new NotImplementedException();
            }

            public void ClearDataProviders()
            {
                throw new NotImplementedException("Not expected to be called for LoggingDataProviderCollection.");
            }
        }
    }
}
