/*
 * Holds an OLAP report definition and turns it into an OlapReportSpec for a run. The definition
 * covers the cube, the module, the compatible catalogs, the down and across axes, the selections
 * and the plugins. Initialize builds a ConnectionDimension from the provider connections that
 * match the compatible catalogs, and wraps their schemas in a SchemaInterceptor whose Before*
 * events are stamped with the connections currently selected. Editing methods such as Pivot,
 * RemoveColumn, AddDimension and the Update* family change the axes, selections and plugins, carry
 * column settings over to regenerated columns, and raise the PivotChanged or SelectionChanged
 * queues. Only JsonProperty members persist, so a report made by the parameterless constructor has
 * no schema, connection dimension or event queues until ResetNonPersistables rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Collections;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Events;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.FieldExplorer;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Selections;
using QuasaRia.Core.Reports.Plugins.Settings;
using QuasaRia.Core.Reports.Settings;
using QuasaRia.Core.Repository.ObjectProperties;
using QuasaRia.Core.Repository.Relationships;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using LibrarySubscription = QuasaRia.Core.Library.LibrarySubscription;
using BucketingDimension = QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.BucketingDimension;

namespace QuasaRia.Core.Reports.Olap {
    /// <summary>
    /// Opt-in serialization means only members marked JsonProperty are written. Schema,
    /// ConnectionDimension, Module, DataProviderCollection and the event queues are rebuilt after
    /// loading instead.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Report")]
    public class OlapReport : Report, ICanHaveRepositoryRelationships {
        /// <summary>
        /// Read only by UpgradeOldReports, which hands the resolved dimensions to the SchemaPlugin
        /// and then sets this field to null so the migration does not repeat.
        /// </summary>
        [JsonProperty]
        private UniqueList<Dimension> hiddenDimensions = new UniqueList<Dimension>();

        /// <summary>
        /// Backing field for ModuleName. UpgradeOldReports writes it directly, which skips the
        /// setter's catalog lookup, and ResetNonPersistables then calls FetchModuleFromCatalog
        /// itself.
        /// </summary>
        [JsonProperty]
        protected string moduleName;

        [JsonProperty]
        private ReportFormatting formatting = new ReportFormatting();

        [JsonProperty]
        private FieldExplorerSettings fieldExplorerSettings = new FieldExplorerSettings();

        /// <summary>
        /// Set in OnSerializing to the running assembly's version, so a saved report records which
        /// build wrote it. It stays null on a report that has never been serialized.
        /// </summary>
        [JsonProperty]
        private string quasaRiaVersion;

        /// <summary>
        /// Сreating report by user
        /// </summary>
        /// <param name="cubeUniqueName">Cube unique name</param>
        /// <param name="dataProviderCollection">IDataProvider instances mapped by ConnectionMember</param>
        public OlapReport(string cubeUniqueName,
                          string moduleName,
                          IEnumerable<SchemaIdentifier> compatibleCatalogs,
                          IDataProviderCollection dataProviderCollection,
                          ISecurityInfo securityInfo) : base(securityInfo) {
            // The cube and module names must be non-empty. The provider collection is required
            // because Initialize enumerates its connection members.
            Contract.RequiresNotNullOrEmpty(cubeUniqueName, "cubeUniqueName");
            Contract.RequiresNotNullOrEmpty(moduleName, "moduleName");
            Contract.RequiresNotNull(dataProviderCollection, "dataProviderCollection");

            // These three must be assigned before Initialize, because
            // InitializeConnectionDimensionAndSchema filters the provider's connections by
            // CompatibleCatalogs.
            CubeUniqueName = cubeUniqueName;
            CompatibleCatalogs.AddRange(compatibleCatalogs);
            DataProviderCollection = dataProviderCollection;

            // Builds ConnectionDimension and Schema before the axes and selections are created,
            // since they are constructed against this report.
            Initialize();

            AcrossAxis = new AcrossAxis(this);
            DownAxis = new DownAxis(this);

            Selections = new SelectionCollection(this);

            // A default connection selection is stored straight away, because every schema Before*
            // handler reads Selections.ConnectionSelection().
            var selection = Selections.DefaultSelection(ConnectionDimension);
            Selections.SetSelection(selection);

            // Done last because assigning ModuleName looks the module up through Schema and throws
            // ModuleNotFoundException when no module has that name.
            SetModule(moduleName);
        }

        /// <summary>
        /// Derived reports can override how the module is assigned. The base version goes through
        /// the ModuleName setter, so it triggers the catalog lookup only when the name actually
        /// changes.
        /// </summary>
        protected virtual void SetModule(string moduleName) {
            ModuleName = moduleName;
        }

        /// <summary>
        /// Leaves everything without a field initializer unset. ResetNonPersistables must run
        /// before the schema-dependent members are usable.
        /// </summary>
        public OlapReport() {
        }

        /// <summary>
        /// Not serialized. ResetNonPersistables falls back to the IoC container when this is null
        /// after loading.
        /// </summary>
        internal IDataProviderCollection DataProviderCollection { get; private set; }

        /// <summary>
        /// Each read builds a new Lazy, so MeasuresDimension calls Schema.GetMeasuresDimension on
        /// every access rather than caching the result.
        /// </summary>
        private Lazy<MeasuresDimension> measuresDimension {
            get {
                return
                        new Lazy<MeasuresDimension>(
                                () => {
                                    return Schema.GetMeasuresDimension(CubeUniqueName);
                                });
            }
        }

        /// <summary>
        /// UpgradeOldReports strips square brackets from this name when a report is reset.
        /// </summary>
        [RepositoryProperty("OlapReport.CubeUniqueName")]
        [JsonProperty]
        public string CubeUniqueName { get; protected set; }

        [JsonProperty]
        public AcrossAxis AcrossAxis { get; protected set; }

        [JsonProperty]
        public DownAxis DownAxis { get; protected set; }

        /// <summary>
        /// Ordered ascendingly by ordinal.
        /// </summary>
        public IEnumerable<ColumnDefinition> ColumnDefinitions {
            // Recomputed on every enumeration from both axes; Union drops duplicates and the
            // result is sorted by Ordinal. Callers that change the axes take a snapshot with
            // ToList or new List first, as RegenerateColumns and Pivot do.
            get {
                return DownAxis.ColumnDefinitions.AllColumns.Union(AcrossAxis.ColumnDefinitions.AllColumns).OrderBy(c => c.Ordinal);
            }
        }

        [JsonProperty]
        public SelectionCollection Selections { get; protected set; }

        public SchemaInterceptor Schema { get; protected set; }

        public ConnectionDimension ConnectionDimension { get; protected set; }

        public MeasuresDimension MeasuresDimension => measuresDimension.Value;

        public Module Module { get; protected set; }

        /// <summary>
        /// e.g. Financial Performance
        /// </summary>
        [RepositoryProperty("OlapReport.Module")]
        public string ModuleName {
            // The setter refetches Module only when the name actually changes. An unknown name
            // makes FetchModuleFromCatalog throw after the new name has already been stored.
            get { return moduleName; }
            set {
                if (moduleName != value) {
                    moduleName = value;
                    FetchModuleFromCatalog();
                }
            }
        }

        /// <summary>
        /// 1-2 letter unique code to represent a report for disambiguation in the task pane and other contexts
        /// </summary>
        [JsonProperty]
        [RepositoryProperty("OlapReport.ShortCode")]
        public string ShortCode { get; set; }

        public FieldExplorerSettings FieldExplorerSettings { get { return fieldExplorerSettings; } }

        [EnumerableRepositoryProperty("OlapReport.CompatibleCatalog")]
        [JsonProperty]
        public UniqueList<SchemaIdentifier> CompatibleCatalogs { get; protected set; } = new UniqueList<SchemaIdentifier>();

        [EnumerableRepositoryProperty("OlapReport.DimensionInUse")]
        public IEnumerable<string> DimensionsInUseRepositoryProperty {
            // Exposes the unique names of DimensionsInUse as a repository property.
            get {
                return DimensionsInUse.Select(d => d.UniqueName);
            }
        }

        public IEnumerable<Dimension> DimensionsInUse {
            get {
                // Union yields each dimension once, even if it is on an axis and also has a
                // selection.
                return DownAxis.Dimensions.Union(AcrossAxis.Dimensions).Union(Selections.SelectionDimensions());
            }
        }

        [EnumerableRepositoryRelationship(RelationshipType.DrillThrough)]
        public IEnumerable<Guid> DrillThroughTargetReportIds {
            // Lists only drill-throughs that target another report. The list is empty when no
            // DrillThroughPlugin exists.
            get {
                var ids = new List<Guid>();

                var drillThroughPlugin = PluginManager.GetIfExists<DrillThroughPlugin>();
                if (drillThroughPlugin != null) {
                    ids.AddRange(drillThroughPlugin.DrillThroughCollection.OfType<DrillThroughToReport>().Select(dt => dt.TargetReportId));
                }

                return ids.AsEnumerable();
            }
        }

        [EnumerableRepositoryRelationship(RelationshipType.SubscribedLibraryItem)]
        public IEnumerable<Guid> RelatedLibraryObjectIds {
            // Repository object ids of the library subscriptions, or an empty list when no
            // LibraryPlugin exists.
            get {
                var ids = new List<Guid>();

                var libraryPlugin = PluginManager.GetIfExists<LibraryPlugin>();
                if (libraryPlugin != null) {
                    ids.AddRange(libraryPlugin.Subscriptions.Select(s => s.RepositoryObjectId));
                }

                return ids.AsEnumerable();
            }
        }

        public ReportFormatting Formatting {
            get { return formatting; }
        }

        [RepositoryProperty("OlapReport.QuasaRiaVersion")]
        public string QuasaRiaVersion {
            get { return quasaRiaVersion; }
        }

        public bool HasTitle {
            // False when the report has no ReportTitlePlugin.
            get {
                var plugin = PluginManager.GetIfExists<ReportTitlePlugin>();
                return plugin != null ? plugin.HasTitle : false;
            }
        }

        [RepositoryProperty("OlapReport.IsPlanningEnabled")]
        public bool IsPlanningEnabled {
            // False when no PlanningPlugin exists, even if the providers support planning.
            get {
                var plugin = PluginManager.GetIfExists<PlanningPlugin>();
                return plugin != null ? plugin.IsEnabled : false;
            }
        }

        public ReportDimensionSecurity DimensionSecurity { get; } = new ReportDimensionSecurity();

        /// <summary>
        /// All four queues are replaced each time Initialize runs, including during
        /// ResetNonPersistables, so handlers added before a reset are not kept.
        /// </summary>
        public PriorityEventHandlerQueue<SelectionChangedEventArgs> SelectionChanged { get; private set; }

        public PriorityEventHandlerQueue<PriorityEventHandlerEventArgs> PivotChanged { get; private set; }

        public PriorityEventHandlerQueue<ColumnsRemovedEventArgs> ColumnsRemoved { get; private set; }

        public PriorityEventHandlerQueue<CaptionsChangedEventArgs> CaptionsChanged { get; private set; }

        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Up to the caller to order these as desired.
        /// </summary>
        public IEnumerable<Dimension> AvailableDimensions() {
            // Builds the list in three parts. Measures dimensions come first, in schema order and
            // whether or not they are visible. Next come the visible dimensions other than
            // measures and as-of-date variables, sorted by caption. ConnectionDimension is always
            // last. Example: a schema holding Measures, Region, Product, a hidden Cost and an
            // AsOfDate variable yields Measures, Product, Region, Connection.
            var usedDimensions = new UniqueList<Dimension>();

            var dimensions = Schema.GetDimensions(CubeUniqueName);
            usedDimensions.AddRange(dimensions.Where(d => d.Visible));

            var availableDimensions = new UniqueList<Dimension>();

            var measuresDimensions = dimensions.OfType<MeasuresDimension>();
            var asOfDates = dimensions.OfType<AsOfDateVariableDimension>();
            var dims = usedDimensions.Except(measuresDimensions).Except(asOfDates);

            availableDimensions.AddRange(measuresDimensions);
            availableDimensions.AddRange(dims.OrderBy(d => d.Caption));
            availableDimensions.Add(ConnectionDimension);

            return availableDimensions;
        }

        public void RegenerateColumns() {
            // The snapshot is taken before the axes rebuild, so whitespace columns can be put back
            // next to the column they followed.
            var previousColumnDefinitions = new List<ColumnDefinition>(ColumnDefinitions);

            // Each axis is rebuilt from its own current dimensions and settings, so the pivot
            // itself does not change.
            AcrossAxis.Update(AcrossAxis.Dimensions, AcrossAxis.DimensionsAllowingNullColumns, AcrossAxis.AllowedColumns);
            DownAxis.Update(DownAxis.Dimensions);

            RestoreWhitespaceColumnOrder(previousColumnDefinitions);
        }

        public void OnSelectionChanged(object sender,
                                              SelectionChangedEventArgs args) {
            // The snapshot must precede the handlers and axis updates, which may regenerate the
            // columns.
            var previousColumnDefinitions = new List<ColumnDefinition>(ColumnDefinitions);

            // The report's own subscribers run before the axes react to the change.
            SelectionChanged?.Invoke(sender, args);

            AcrossAxis.OnSelectionChanged(sender, args);
            DownAxis.OnSelectionChanged(sender, args);

            RestoreWhitespaceColumnOrder(previousColumnDefinitions);
        }

        public void OnCaptionsChanged(object sender, CaptionsChangedEventArgs args) {
            // Axes and selections update their own captions first. The connection and measures
            // dimensions are then renamed directly if ChangedElements holds an entry for them.
            CaptionsChanged.Invoke(sender, args);

            AcrossAxis.OnCaptionsChanged(sender, args);
            DownAxis.OnCaptionsChanged(sender, args);

            Selections.OnCaptionsChanged(sender, args);

            string connectionDimensionCaption;
            if (args.ChangedElements.TryGetValue(ConnectionDimension, out connectionDimensionCaption)) {
                ConnectionDimension.Caption = connectionDimensionCaption;
            }

            string measuresDimensionCaption;
            if (args.ChangedElements.TryGetValue(MeasuresDimension, out measuresDimensionCaption)) {
                MeasuresDimension.Caption = measuresDimensionCaption;
            }
        }

        public void OnPivotChanged(object sender) {
            // Raises PivotChanged with empty priority args. Pivot, RemoveColumn,
            // RemoveAllColumnsButThis and UpdateBucketingDimensions all route through here.
            var args = new PriorityEventHandlerEventArgs();
            PivotChanged.Invoke(sender, args);
        }

        public void Pivot(IEnumerable<Dimension> across,
                          IEnumerable<Dimension> down,
                          IEnumerable<Dimension> dimensionsAllowingNullColumns,
                          CompoundSelection allowableColumns) {
            // Every element of across and down must be non-null. The other two arguments must
            // themselves be non-null.
            Contract.Requires<ArgumentException>(!across.Any(e => e == null), "across element is null");
            Contract.Requires<ArgumentException>(!down.Any(e => e == null), "down element is null");
            Contract.RequiresNotNull(dimensionsAllowingNullColumns, "dimensionsAllowingNullColumns");
            Contract.RequiresNotNull(allowableColumns, "allowableColumns");

            // SequenceEqual is order-sensitive, so reordering the same dimensions still counts as
            // a change. The across axis also updates when only its null-column dimensions or its
            // allowed columns differ.
            var updateDownAxis = !down.SequenceEqual(DownAxis.Dimensions);
            var updateAcross =
                    !across.SequenceEqual(AcrossAxis.Dimensions)
                    || !dimensionsAllowingNullColumns.SequenceEqual(AcrossAxis.DimensionsAllowingNullColumns)
                    || !allowableColumns.AreEquivalent(AcrossAxis.AllowedColumns);
            if (updateDownAxis || updateAcross) {
                // The old columns are captured so that SetColumnProperties can copy their settings
                // onto the regenerated columns that match them.
                var columnPropertiesToSave = ColumnDefinitions.ToList();

                if (updateDownAxis)
                    DownAxis.Update(down);

                if (updateAcross)
                    AcrossAxis.Update(across, dimensionsAllowingNullColumns, allowableColumns);

                SetColumnProperties(columnPropertiesToSave);

                // Raised only when at least one axis changed. An identical pivot does nothing and
                // raises no event.
                OnPivotChanged(this);
            }
        }

        /// <summary>
        /// The visible flag defaults to false, so a call with only a tuple hides the column. The
        /// down axis is searched first. Returns false when no column on either axis matches the
        /// tuple.
        /// </summary>
        public bool SetColumnVisibility(OlapTuple tuple, bool visible = false) {
            Contract.RequiresNotNull(tuple, "tuple");
            Contract.Requires<ArgumentException>(tuple.Any(), "Tuple must contain at least one element.");

            var result = false;

            var column = DownAxis.ColumnDefinitions.GetColumn(tuple);
            if (column != null) {
                DownAxis.ColumnDefinitions.SetColumnVisibility(column, visible);
                result = true;
            } else {
                column = AcrossAxis.ColumnDefinitions.GetColumn(tuple);
                if (column != null) {
                    AcrossAxis.ColumnDefinitions.SetColumnVisibility(column, visible);
                    // Across-axis subtotals are regenerated after a visibility change on that
                    // axis.
                    AcrossAxis.RegenerateSubtotalColumns();
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks on the down axis first. A match there removes the column and also takes every
        /// Dimension in the tuple off the down axis. Failing that, the across axis is tried.
        /// </summary>
        public bool RemoveColumn(OlapTuple tuple) {
            Contract.RequiresNotNull(tuple, "tuple");
            Contract.Requires<ArgumentException>(tuple.Any(), "Tuple must contain at least one element.");

            var result = false;

            var dimensionsRemoved = new List<Dimension>();

            var column = DownAxis.ColumnDefinitions.GetColumn(tuple);
            if (column != null) {
                result = DownAxis.ColumnDefinitions.RemoveColumn(column);

                //Remove the dimension from the down axis
                foreach (var dimension in tuple.OfType<Dimension>()) {
                    DownAxis.Dimensions.Remove(dimension);
                    dimensionsRemoved.Add(dimension);
                }
            } else {
                column = AcrossAxis.ColumnDefinitions.GetColumn(tuple);
                if (column != null) {
                    result = AcrossAxis.ColumnDefinitions.RemoveColumn(column);

                    // With exactly one across dimension, each member in the tuple is also removed
                    // from its dimension's selection. That selection is cast to
                    // SingleDimensionSelection and is written back only when Remove reports a
                    // change.
                    if (AcrossAxis.Dimensions.Count == 1) {
                        foreach (
                                var selectedMember in
                                        tuple.OfType<Member>()) {
                            var selection = (SingleDimensionSelection)Selections.GetSelection(selectedMember.Dimension);

                            if (selection.Remove(selectedMember)) {
                                Selections.SetSelection(selection);
                            }
                        }
                    }
                }
            }

            // PivotChanged fires only when down-axis dimensions were removed. Removing an across
            // column, or a down column whose tuple holds no Dimension, raises nothing.
            if (dimensionsRemoved.Any()) {
                OnPivotChanged(this);
            }

            return result;
        }

        public bool RemoveAllColumnsButThis(OlapTuple tuple) {
            Contract.RequiresNotNull(tuple, "tuple");
            Contract.Requires<ArgumentException>(tuple.Any(), "Tuple must contain at least one element.");

            // Only the down axis takes part. PivotChanged fires only when it reports a change.
            var result = DownAxis.RemoveAllColumnsButThis(tuple);

            if (result) {
                OnPivotChanged(this);
            }

            return result;
        }

        public void UpdateColumnIndexes(Dictionary<OlapTuple, int> newIndexes) {
            // The same index map is handed to both axes.
            DownAxis.UpdateColumnIndexes(newIndexes);
            AcrossAxis.UpdateColumnIndexes(newIndexes);
        }

        /// <summary>
        /// Handled by DownAxis and AcrossAxis as 2 sorting strategies (RowSort and ColumnSort)
        /// </summary>
        public void SetColumnSort(OlapTuple tuple, SortOrder sortOrder) {
            AcrossAxis.SetColumnSort(tuple, sortOrder);
            DownAxis.SetColumnSort(tuple, sortOrder);
        }

        /// <summary>
        /// Handled by DownAxis and AcrossAxis as 2 sorting strategies (RowSort and ColumnSort)
        /// </summary>
        public void ClearAllColumnSorts() {
            AcrossAxis.ClearAllColumnSorts();
            DownAxis.ClearAllColumnSorts();
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args) {
            // A deserialized report has no provider collection, so one is taken from the IoC
            // container.
            if (DataProviderCollection == null) {
                //reset provider from IoC container
                DataProviderCollection = IocContainer.Instance.Get<IDataProviderCollection>();
            }
            Initialize();

            // Restored before anything queries the schema, because every Before* handler reads the
            // connection selection.
            Selections.ResetConnectionSelectionNonPersistables(args);

            AcrossAxis.Initialize(this);
            DownAxis.Initialize(this);

            // The cube must exist in the schemas of the compatible connections, otherwise
            // CubeNotFoundException names it.
            var cube = Schema.GetCube(CubeUniqueName);
            if (cube == null) {
                throw new CubeNotFoundException { CubeName = CubeUniqueName };
            }

            base.ResetNonPersistables(args);
            Selections.ResetNonPersistables(args);
            AcrossAxis.ResetNonPersistables(args);
            DownAxis.ResetNonPersistables(args);
            // Runs before FetchModuleFromCatalog so that the upgraded module name is the one
            // looked up.
            UpgradeOldReports();
            FetchModuleFromCatalog();

            // Plugins are created before the post-reset hooks below, so a newly created
            // VariablesPlugin also receives PostResetNonPersistables.
            CreateVariablesPluginIfNecessary();
            CreatePlanningPluginIfNecessary();

            Formatting.ResetNonPersistables(args);
            DimensionSecurity.ResetNonPersistables(args);

            var calculationsPlugin = PluginManager.GetIfExists<CalculationPlugin>();
            if (calculationsPlugin != null) {
                calculationsPlugin.PostResetNonPersistables();
            }

            var variablesPlugin = PluginManager.GetIfExists<VariablesPlugin>();
            if (variablesPlugin != null) {
                variablesPlugin.PostResetNonPersistables();
            }

            // Unlike the calculation and variables hooks, which run only if their plugins exist,
            // this hook is always called through PluginManager.Get.
            var curatedDimensionsPlugin = PluginManager.Get<CuratedDimensionsPlugin>();
            curatedDimensionsPlugin.PostResetNonPersistables(args);

            var formattingPlugin = PluginManager.Get<FormattingPlugin>();

            // Always returns true; failures surface as exceptions from the calls above.
            return true;
        }

        public bool UpdateCompatibleCatalogs(IEnumerable<SchemaIdentifier> compatibleCatalogs) {
            // At least one catalog is required.
            Contract.RequiresNotNull(compatibleCatalogs, "compatibleCatalogs");
            Contract.Requires<ArgumentException>(compatibleCatalogs.Any(), "There must be at least one compatible catalog.");

            var result = false;

            // Both lists are sorted by Name then Version, so the comparison ignores order.
            // Example: {B v1, A v2} against {A v2, B v1} is equal, and the method returns false
            // without changing anything.
            var original = CompatibleCatalogs
                    .OrderBy(c => c.Name).ThenBy(c => c.Version)
                    .ToList();
            var newestCatalogs = compatibleCatalogs.OrderBy(c => c.Name).ThenBy(c => c.Version).ToList();
            if (!original.SequenceEqual(newestCatalogs)) {

                CompatibleCatalogs.Clear();
                // The catalogs are stored in the caller's order, not the sorted order used for the
                // comparison.
                CompatibleCatalogs.AddRange(compatibleCatalogs);

                // Rebuilds ConnectionDimension and Schema for the new catalogs. The existing
                // schema subscriptions carry over, and NoAvailableSchemaException is thrown if no
                // provider connection matches.
                InitializeConnectionDimensionAndSchema();

                var connectionDimensionSelection = Selections.ConnectionSelection();
                // The selection is repointed because ConnectionDimension is now a new instance.
                connectionDimensionSelection.Dimension = ConnectionDimension;

                if (!connectionDimensionSelection.IsEmpty) {
                    //connectionDimension may not contain all members that are selected
                    var staleMembers =
                            connectionDimensionSelection.SelectedMembers.Except(ConnectionDimension.Members)
                                    .ToList();
                    if (staleMembers.Any()) {
                        //easiest to remove them after the ConnectionDimension has been renewed with the latest catalogs
                        staleMembers.ForEach(m => connectionDimensionSelection.Remove(m));
                    }
                }

                // The selection is stored even when it ends up empty. The method returns true
                // whenever the catalog set changed.
                Selections.SetSelection(connectionDimensionSelection);
                result = true;
            }

            return result;
        }

        public bool UpdateVariables(IEnumerable<IVariableMember> variables) {
            // Related-member variables go through the VariablesPlugin, which returns the ones it
            // added to selections; the remaining non-constant variables are appended to that same
            // list.
            var variablesPlugin = PluginManager.Get<VariablesPlugin>();
            var relatedMemberVariables = variables.OfType<RelatedMemberVariableMember>();
            var variablesAddedToSelections = variablesPlugin.UpdateRelatedMemberVariableMembers(relatedMemberVariables);

            //Get all non-RelatedMemberVariableMembers and add them to the collection.
            //A ConstantVariableMember doesn't need to be added to any of the default selections.
            var otherVariables = variables.Except(relatedMemberVariables).Where(v => !(v is ConstantVariableMember));
            variablesAddedToSelections.AddRange(otherVariables);

            //Update selections and collect dimensions we want to know were affected so we can update the
            //AcrossAxis Dimensions.
            IEnumerable<Dimension> selectionDimensionsUpdated = Selections.UpdateVariables(variablesAddedToSelections);

            DownAxis.ColumnDefinitions.UpdateVariables(variablesAddedToSelections);

            // The return value reflects only the across axis. Changes made by selections, down
            // columns, plugins or formatting do not affect it.
            var updated = AcrossAxis.UpdateVariables(variablesAddedToSelections, selectionDimensionsUpdated);

            var captionsPlugin = PluginManager.GetIfExists<CaptionsPlugin>();
            if (captionsPlugin != null) {
                captionsPlugin.UpdateVariables(variablesAddedToSelections);
            }

            var calculationsPlugin = PluginManager.GetIfExists<CalculationPlugin>();
            if (calculationsPlugin != null) {
                calculationsPlugin.UpdateVariables(variablesAddedToSelections);
            }

            var hierarchiesPlugin = PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin != null) {
                hierarchiesPlugin.UpdateVariables(variablesAddedToSelections);
            }

            var bucketingPlugin = PluginManager.GetIfExists<BucketingPlugin>();
            if(bucketingPlugin != null) {
                bucketingPlugin.UpdateVariables(variablesAddedToSelections);
            }

            Formatting.UpdateVariables(variablesAddedToSelections);

            return updated;
        }

        public void UpdateBucketingDimensions(IEnumerable<BucketingDimension> bucketingDimensions,
                bool updatePlugin = true) {
            IEnumerable<Dimension> selectionDimensionsUpdated;

            if (updatePlugin) {
                // An empty list removes the BucketingPlugin if it exists. A non-empty list
                // replaces the plugin's dimensions and synchronizes the fixed-date variable
                // selections.
                if (bucketingDimensions.Any()) {
                    var bucketingPlugin = PluginManager.Get<BucketingPlugin>();
                    
                    // Captured before SetDimensions replaces the plugin's list. Only common-date
                    // dimensions that are fixed and editable in selections count.
                    var oldDates = new List<ICommonDateBucketingDimension>(
                            bucketingPlugin.Dimensions.OfType<ICommonDateBucketingDimension>()
                                    .Where(c => c.FixedDateEditableInSelections && c.IsFixedDate));

                    bucketingPlugin.SetDimensions(bucketingDimensions);

                    var newCommonDates =
                            bucketingDimensions.OfType<ICommonDateBucketingDimension>()
                                    .Where(c => c.FixedDateEditableInSelections && c.IsFixedDate);

                    // Any common date that was fixed and editable but is missing from the new set
                    // loses its fixed-date variable selection. A wrapper built from the old
                    // dimension serves as the lookup key.
                    foreach (var commonDate in oldDates.Except(newCommonDates)) {
                        var fixedDateVariable = new BucketingFixedDateVariableDimension(commonDate);

                        var selection = Selections.GetSelection(fixedDateVariable);
                        if (selection != null) {
                            Selections.RemoveSelection(selection);
                        }
                    }

                    foreach (
                            var commonDateBucketingDimension in
                                    newCommonDates
                            ) {
                        var fixedDateVariable = new BucketingFixedDateVariableDimension(commonDateBucketingDimension);

                        // An existing selection is repointed at the new bucketing dimension.
                        // Otherwise the selection GetSelection returns for the wrapper is stored
                        // with SetSelection.
                        bool hasCommonDateSelection = Selections.HasSelection(fixedDateVariable);
                        var selection =
                                (BucketingFixedDateVariableSelection)Selections.GetSelection(fixedDateVariable);
                        if (hasCommonDateSelection) {
                            selection.UpdateBucketingDimension(commonDateBucketingDimension);
                        } else {
                            Selections.SetSelection(selection);
                        }
                    }
                } else {
                    if (PluginManager.GetIfExists<BucketingPlugin>() != null) {
                        PluginManager.Remove<BucketingPlugin>();
                    }
                }
            }

            // These updates run whether or not updatePlugin is set.
            AcrossAxis.UpdateQuasaRiaCreatedDimensions(bucketingDimensions);
            DownAxis.UpdateQuasaRiaCreatedDimensions(bucketingDimensions);
            Formatting.UpdateQuasaRiaCreatedDimensions(bucketingDimensions);
            selectionDimensionsUpdated = Selections.UpdateQuasaRiaCreatedDimensions(bucketingDimensions);

            if (selectionDimensionsUpdated.Any()) {
                // Raised only when selections actually changed a dimension.
                SelectionChanged?.Invoke(
                        this,
                        new SelectionChangedEventArgs(selectionDimensionsUpdated));
            }

            var calculationsPlugin = PluginManager.GetIfExists<CalculationPlugin>();
            if (calculationsPlugin != null) {
                calculationsPlugin.UpdateQuasaRiaCreatedDimensions(bucketingDimensions);
            }

            var hierarchiesPlugin = PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin != null) {
                hierarchiesPlugin.UpdateQuasaRiaCreatedDimensions(bucketingDimensions);
            }

            var availableDateBucketingDimensions = new List<BucketingDimension>();
            availableDateBucketingDimensions.AddRange(bucketingDimensions.OfType<DateBucketingDimension>());
            availableDateBucketingDimensions.AddRange(bucketingDimensions.OfType<AgingDateBucketingDimension>());

            // Fires only when exactly one date or aging bucketing dimension is present; having one
            // of each skips it. Example: across holds just Measures and the new
            // DateBucketingDimension D is not on the down axis, so across becomes D then Measures.
            if (availableDateBucketingDimensions.Count() == 1) {
                //we show base operational type by default on the column axis in the presence of the
                //new bucketing dimensions
                var acrossAxisDimensions = AcrossAxis.Dimensions.ToList();
                if (acrossAxisDimensions.Count == 1 && acrossAxisDimensions[0] is MeasuresDimension) {
                    var newDimension = availableDateBucketingDimensions.First();
                    if (!DownAxis.Dimensions.Contains(newDimension)) {
                        acrossAxisDimensions.Insert(
                                0,
                                newDimension);
                        // The down axis and across settings are passed back unchanged, so only the
                        // across dimensions differ. Pivot raises PivotChanged.
                        Pivot(acrossAxisDimensions,
                              DownAxis.Dimensions,
                              AcrossAxis.DimensionsAllowingNullColumns,
                              AcrossAxis.AllowedColumns
                        );
                    }
                }
            }
        }

        public void UpdateCalculatedDimensions(IEnumerable<CalculatedDimension> calculatedDimensions,
                bool updatePlugin = true) {
            IEnumerable<Dimension> selectionDimensionsUpdated;

            // The CalculationPlugin is removed as soon as it holds no calculations.
            if (updatePlugin) {
                var calculationsPlugin = PluginManager.Get<CalculationPlugin>();
                calculationsPlugin.SetCalculatedDimensions(calculatedDimensions);

                if (!calculationsPlugin.HasAnyCalculations) {
                    PluginManager.Remove<CalculationPlugin>();
                }
            }

            // The schema's member cache is cleared before the axes, formatting and selections
            // receive the new calculated dimensions.
            Schema.ClearMemberCache();

            AcrossAxis.UpdateQuasaRiaCreatedDimensions(calculatedDimensions);
            DownAxis.UpdateQuasaRiaCreatedDimensions(calculatedDimensions);
            Formatting.UpdateQuasaRiaCreatedDimensions(calculatedDimensions);
            selectionDimensionsUpdated = Selections.UpdateQuasaRiaCreatedDimensions(calculatedDimensions);

            if (selectionDimensionsUpdated.Any()) {
                SelectionChanged?.Invoke(
                        this,
                        new SelectionChangedEventArgs(selectionDimensionsUpdated));
            }

            var hierarchiesPlugin = PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin != null) {
                hierarchiesPlugin.UpdateQuasaRiaCreatedDimensions(calculatedDimensions);
            }
        }

        public bool UpdatePlanningScenarios(IEnumerable<PlanningScenario> scenarios) {
            var updated = false;

            var planningPlugin = PluginManager.GetIfExists<PlanningPlugin>();
            // Returns true only when a PlanningPlugin exists and is enabled; in that case the
            // scenario dimension is rebuilt from the schema. The scenarios argument itself is not
            // read here.
            if (planningPlugin != null && planningPlugin.IsEnabled) {

                UpdateScenarioDimension();

                updated = true;
            }

            return updated;
        }

        public void UpdateScenarioDimension() {
            // Takes the first PlanningScenarioDimension among the available dimensions and passes
            // it on as a one-item sequence, or as an empty one when none exists.
            var scenarioDimension =
                    AvailableDimensions().FirstOrDefault(d => d is PlanningScenarioDimension) as PlanningScenarioDimension;

            IEnumerable<PlanningScenarioDimension> planningScenarioDimensionEnumerable = scenarioDimension == null ? Enumerable.Empty<PlanningScenarioDimension>() : scenarioDimension.Yield();

            AcrossAxis.UpdateQuasaRiaCreatedDimensions(planningScenarioDimensionEnumerable);
            DownAxis.UpdateQuasaRiaCreatedDimensions(planningScenarioDimensionEnumerable);
            Formatting.UpdateQuasaRiaCreatedDimensions(planningScenarioDimensionEnumerable);

            var updatedDimensions = Selections.UpdateQuasaRiaCreatedDimensions(planningScenarioDimensionEnumerable);

            if (updatedDimensions.Any()) {
                SelectionChanged?.Invoke(
                        this,
                        new SelectionChangedEventArgs(updatedDimensions));
            }

            var calculationsPlugin = PluginManager.GetIfExists<CalculationPlugin>();
            if (calculationsPlugin != null) {
                calculationsPlugin.UpdateQuasaRiaCreatedDimensions(planningScenarioDimensionEnumerable);
            }

            var hierarchiesPlugin = PluginManager.GetIfExists<HierarchiesPlugin>();
            if (hierarchiesPlugin != null) {
                hierarchiesPlugin.UpdateQuasaRiaCreatedDimensions(planningScenarioDimensionEnumerable);
            }

            var curatedDimensionsPlugin = PluginManager.GetIfExists<CuratedDimensionsPlugin>();

            // The curated-dimensions plugin, if present, drops the scenario type when no scenario
            // dimension exists and adds it otherwise.
            if (scenarioDimension == null) {
                curatedDimensionsPlugin?.Remove(typeof(PlanningScenarioDimension));
            } else {
                curatedDimensionsPlugin?.Add(scenarioDimension);
            }
        }

        public void UpdateColumnMembers(IEnumerable<Member> members) {
            AcrossAxis.UpdateColumnMembers(members);
            DownAxis.UpdateColumnMembers(members);
        }

        public void AddWhitespaceColumn(int ordinal) {
            // Later columns on both axes are shifted first so the ordinal is free, then the
            // whitespace column is placed on the down axis.
            DownAxis.ShiftColumnsRight(ordinal);
            AcrossAxis.ShiftColumnsRight(ordinal);
            DownAxis.AddWhitespaceColumn(ordinal);
        }

        public void AddDimension(Dimension dimension, int ordinal = -1) {
            // A dimension already on the down axis is ignored. A negative ordinal appends after
            // the last non-value column; in either case later columns are first shifted right
            // on both axes.
            if (!DownAxis.Dimensions.Contains(dimension)) {
                if (ordinal < 0) {
                    // user is inserting in a new DownAxis position
                    // by default we put it all the way to the right of the
                    // last dimension on DownAxis
                    ordinal = OrdinalOfLastDownDimension() + 1;
                }
                // Shifting both axes before inserting keeps ordinals unique across the whole
                // report.
                DownAxis.ShiftColumnsRight(ordinal);
                AcrossAxis.ShiftColumnsRight(ordinal);
                DownAxis.AddDimension(dimension, ordinal);
            }
        }

        public int OrdinalOfLastDownDimension() {
            // Returns the highest ordinal among non-Value columns, or 0 when there are none.
            // Example: non-value columns at 0 and 1 with values at 2 and 3 give 1, so AddDimension
            // inserts at 2. With no such columns it inserts at 1.
            var measuresColumns = ColumnDefinitions.Where(c => c.ColumnType != ColumnType.Value);
            if (!measuresColumns.Any())
                return 0;
            return measuresColumns.Max(c => c.Ordinal);
        }

        private void Initialize() {
            // The schema must exist before anything can query it. The event queues are then
            // recreated, which drops earlier handlers.
            InitializeConnectionDimensionAndSchema();

            SelectionChanged = new PriorityEventHandlerQueue<SelectionChangedEventArgs>();
            PivotChanged = new PriorityEventHandlerQueue<PriorityEventHandlerEventArgs>();
            ColumnsRemoved = new PriorityEventHandlerQueue<ColumnsRemovedEventArgs>();
            CaptionsChanged = new PriorityEventHandlerQueue<CaptionsChangedEventArgs>();
        }

        private void CreatePlanningPluginIfNecessary() {
            // PlanningPlugin is requested only when at least one data provider has a planning data
            // provider.
            if (DataProviderCollection.GetAll().Any(dp => dp.PlanningDataProvider != null)) {
                var pp = PluginManager.Get<PlanningPlugin>();
            }
        }

        private void UpgradeOldReports() {
            // Converts names saved in older formats: strips brackets from the cube name and
            // upgrades the module name through UpgradeModuleName.
            CubeUniqueName = NameUtils.RemoveSquareBrackets(CubeUniqueName);

            moduleName = Module.UpgradeModuleName(ModuleName);

            // A missing short code becomes the first character of Name, or "R" when Name is blank.
            // Example: "Sales Summary" gives "S".
            if (string.IsNullOrWhiteSpace(ShortCode)) {
                ShortCode = string.IsNullOrWhiteSpace(Name) ? "R" : Name.Substring(0, 1);
            }

            if (hiddenDimensions?.Any() == true) {
                var dimensions = new List<Dimension>();

                // Each hidden dimension is resolved by unique name against the current schema, and
                // names it cannot find are skipped. The rest move into the SchemaPlugin, and the
                // field is set to null so this runs once.
                foreach (var dimension in hiddenDimensions) {
                    var theDimension = Schema.GetDimension(CubeUniqueName, dimension.UniqueName);
                    if (theDimension != null) {
                        dimensions.Add(theDimension);
                    }
                }
                PluginManager.Get<SchemaPlugin>().HideDimensions(dimensions);
                hiddenDimensions = null;
            }
        }

        protected override void CopyTo(ReportSpec reportSpec) {
            // Validation happens before anything is written to the spec. Each check throws a
            // specific exception.
            var selections = Selections.SelectionsInOrder();

            var mandatorySelectionsWithoutMembers = selections.Where(s => s.Mandatory && s.IsEmpty);

            if (mandatorySelectionsWithoutMembers.Any()) {
                throw new MandatorySelectionIsEmptyException(mandatorySelectionsWithoutMembers);
            }

            if (!DownAxis.Dimensions.Any()) {
                throw new NoDownAxisDimensionsException();
            }

            // All is true for an empty sequence, so a report with no columns at all also throws
            // NoVisibleColumnsException.
            if (ColumnDefinitions.All(c => !c.ColumnVisible)) {
                throw new NoVisibleColumnsException();
            }

            // The spec passed in must be an OlapReportSpec, or the cast throws.
            var olapReportSpec = (OlapReportSpec)reportSpec;

            olapReportSpec.CubeUniqueName = CubeUniqueName;
            olapReportSpec.ColumnDefinitions.AddRange(ColumnDefinitions);
            olapReportSpec.AcrossColumnDefinitions.AddRange(AcrossAxis.ColumnDefinitions.AllColumns);
            olapReportSpec.DownColumnDefinitions.AddRange(DownAxis.ColumnDefinitions.AllColumns);
            olapReportSpec.Selections.AddRange(selections);
            olapReportSpec.MeasuresDimension = Schema.GetMeasuresDimension(CubeUniqueName);
            olapReportSpec.SecurityInfo = securityInfo;

            var reportSettingsPlugin = PluginManager.GetIfExists<ReportSettingsPlugin>();

            // When there is no settings plugin or no stored setting, a freshly constructed setting
            // supplies its default.
            var hideRowsWithoutDataSetting = reportSettingsPlugin?.Get<HideRowsWithoutDataSetting>()
                                             ?? new HideRowsWithoutDataSetting();

            olapReportSpec.HideRowsWithoutValues = hideRowsWithoutDataSetting.HideRowsWithoutValues;

            var hideColumnsWithoutDataSetting = reportSettingsPlugin?.Get<HideColumnsWithoutDataSetting>()
                                                ?? new HideColumnsWithoutDataSetting();

            olapReportSpec.HideColumnsWithoutData = hideColumnsWithoutDataSetting.HideColumnsWithoutData;
        }

        private void SetColumnProperties(IEnumerable<ColumnDefinition> columns) {
            // Both axes copy settings from the supplied old columns onto their matching current
            // columns.
            AcrossAxis.ColumnDefinitions.SetPropertiesFromPreviousColumnDefinitions(columns, true);
            DownAxis.ColumnDefinitions.SetPropertiesFromPreviousColumnDefinitions(columns, true);
        }

        private void SchemaBeforeGetMembers(object arg1, GetMembersEventArgs arg2) {
            // Each Before* schema handler does the same thing: it stamps the current connection
            // selection onto the query args, so schema queries are scoped to the selected
            // connections.
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetDimensions(object arg1, GetDimensionsEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetDataDictionaryInfo(object arg1, GetDataDictionaryInfoEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetDimension(object arg1, GetDimensionEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetRelatedDimensions(object arg1, GetRelatedDimensionsEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetMember(object arg1, GetMemberEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetMemberByCode(object arg1, GetMemberByCodeEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetCube(object arg1, GetCubeEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetAllCubes(object arg1, GetCubesByModuleArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void SchemaBeforeGetFilterDimensions(object arg1, GetFilterDimensionsEventArgs arg2) {
            AddCurrentSelectionToArgs(arg2);
        }

        private void AddCurrentSelectionToArgs(SchemaInterceptorEventArgs args) {
            // OfType is deferred, so the connections are read when the consumer enumerates
            // SelectedConnections, not at this point.
            args.SelectedConnections = Selections.ConnectionSelection().SelectedMembers.OfType<ConnectionMember>();
        }

        private void FetchModuleFromCatalog() {
            // The name must be non-empty. The first module whose Name matches exactly
            // (case-sensitive) wins, and ModuleNotFoundException reports the name, report id and
            // report name.
            Contract.RequiresNotNullOrEmpty(ModuleName, "ModuleName");

            Module = Schema.GetAllModules().FirstOrDefault(m => m.Name == ModuleName);

            if (Module == null) {
                throw new ModuleNotFoundException(
                        string.Format(
                                "Module cannot be found in the catalog: '{0}'. ReportId: {1}, Report Name: '{2}'.",
                                ModuleName, Id, Name
                        ));
            }
        }

        private void RestoreWhitespaceColumnOrder(List<ColumnDefinition> previousColumnDefinitions) {
            // Whitespace columns are those whose tuple holds a WhitespaceDimension. Because the
            // previous list is ordered by ordinal, each one's predecessor is the entry just before
            // it.
            var whitespaceColumnDefinitions = previousColumnDefinitions.Where(c => c.Tuple.OfType<WhitespaceDimension>().Any());

            if (whitespaceColumnDefinitions.Any()) {
                var columnsAltered = false;
                var newColumns = ColumnDefinitions.ToList();

                foreach (var whitespaceColumn in whitespaceColumnDefinitions) {
                    // Tuples are matched with the == operator. A whitespace column that no longer
                    // exists, or that was first in the previous list, is left where it is.
                    var equivalentNewColumn = newColumns.FirstOrDefault(c => c.Tuple == whitespaceColumn.Tuple);

                    if (equivalentNewColumn != null) {
                        var indexInPreviousColumns = previousColumnDefinitions.IndexOf(whitespaceColumn);

                        if (indexInPreviousColumns > 0) {
                            var previousColumn = previousColumnDefinitions[indexInPreviousColumns - 1];

                            var columnDefinition = newColumns.FirstOrDefault(c => c.Tuple == previousColumn.Tuple);

                            if (columnDefinition != null) {
                                // The whitespace column goes right after its former predecessor.
                                // Example: previous A0, WS1, B2 and new A0, B1, WS2; the insertion
                                // point is 1, B becomes 2, WS is set to 1, giving A0, WS1, B2.
                                var ordinal = columnDefinition.Ordinal + 1;

                                //increment all columns after the insertion point
                                foreach (var column in newColumns) {
                                    if (column.Ordinal >= ordinal) {
                                        column.Ordinal++;
                                    }
                                }

                                equivalentNewColumn.Ordinal = ordinal;
                                columnsAltered = true;
                            }
                        }
                    }
                }

                if (columnsAltered) {
                    // Settings are reapplied to the axes only when at least one whitespace column
                    // moved.
                    SetColumnProperties(newColumns);
                }
            }
        }

        private void CreateVariablesPluginIfNecessary() {
            // Runs only when no VariablesPlugin exists yet and the cube defines variables.
            if (!PluginManager.Exists<VariablesPlugin>()) {
                if (Schema.GetCube(CubeUniqueName).Variables.Any()) {
                    var variablesPlugin = PluginManager.Get<VariablesPlugin>();
                }
            }
        }

        protected override BeforeReportRunEventArgs CreateBeforeReportRunEventArgs() {
            var beforeReportRunEventArgs = new BeforeReportRunEventArgs();

            // Before a run, handlers get a lightweight spec holding the report id and copied lists
            // of the axis dimensions, not the full spec CopyTo builds.
            beforeReportRunEventArgs.ReportSpec = new OlapReportSpec {
                ReportId = Id,
                DownAxisDimensions = new List<Dimension>(DownAxis.Dimensions),
                AcrossAxisDimensions = new List<Dimension>(AcrossAxis.Dimensions)
            };

            return beforeReportRunEventArgs;
        }

        protected virtual void InitializeConnectionDimensionAndSchema() {
            // A fresh ConnectionDimension is built on every call.
            ConnectionDimension = new ConnectionDimension();

            var connectionMemberDataProviderMap = new Dictionary<ConnectionMember, IDataProvider>();
            var connectionMemberSchemaMap = new Dictionary<ConnectionMember, ISchemaProvider>();
            var connectionMemberPlanningSchemaMap = new Dictionary<ConnectionMember, ISchemaProvider>();

            foreach (var memberInDataProvider in DataProviderCollection.ConnectionDimension.Members) {
                // Only provider connections whose SchemaIdentifier is listed in CompatibleCatalogs
                // are taken. Each is cloned, and the clone is both what ConnectionDimension holds
                // and the key in every map.
                if (CompatibleCatalogs.Contains(memberInDataProvider.SchemaIdentifier)) {
                    var clonedConnection = (ConnectionMember)memberInDataProvider.Clone();

                    var dataProvider = DataProviderCollection.Get(clonedConnection);

                    ConnectionDimension.Add(clonedConnection);
                    connectionMemberDataProviderMap[clonedConnection] = dataProvider;
                    connectionMemberSchemaMap[clonedConnection] = dataProvider.Schema;

                    // A planning schema is mapped only for connections whose provider supports
                    // planning.
                    if (dataProvider.PlanningDataProvider != null) {
                        connectionMemberPlanningSchemaMap[clonedConnection] = dataProvider.PlanningDataProvider.Schema;
                    }

                    // Member caches of both the regular and planning schemas are cleared for every
                    // included connection.
                    dataProvider.Schema.ClearMemberCache();
                    dataProvider.PlanningDataProvider?.Schema.ClearMemberCache();
                }
            }

            // When nothing matched, the exception lists the distinct identifiers the provider did
            // offer next to the compatible catalogs.
            if (!connectionMemberDataProviderMap.Any()) {
                var availableSchemaIdentifiers = new UniqueList<ISchemaIdentifier>();
                availableSchemaIdentifiers.AddRange(
                        DataProviderCollection.ConnectionDimension.Members.Select(s => s.SchemaIdentifier));

                throw new NoAvailableSchemaException(Id, CompatibleCatalogs, availableSchemaIdentifiers);
            }

            // The previous schema is null when none has been built on this instance yet. In that
            // case the report's handlers are subscribed; otherwise the subscriptions are copied
            // over from the old interceptor.
            SchemaInterceptor oldSchema = Schema;

            Schema = new SchemaInterceptor(connectionMemberSchemaMap, connectionMemberPlanningSchemaMap, ConnectionDimension);

            if (oldSchema == null) {
                SubscribeToSchemaEvents();
            } else {
                Schema.AddSubscriptions(oldSchema);
            } //we're replacing the schema  --  just reset the event subscriptions
        }

        protected void SubscribeToSchemaEvents() {
            // All ten Before* events receive a handler at priority 0, each of which adds the
            // selected connections to the args.
            Schema.BeforeGetCubesByModule.Add(SchemaBeforeGetAllCubes, 0);
            Schema.BeforeGetCube.Add(SchemaBeforeGetCube, 0);
            Schema.BeforeGetDimension.Add(SchemaBeforeGetDimension, 0);
            Schema.BeforeGetDimensions.Add(SchemaBeforeGetDimensions, 0);
            Schema.BeforeGetDataDictionaryInfo.Add(SchemaBeforeGetDataDictionaryInfo, 0);
            Schema.BeforeGetRelatedDimensions.Add(SchemaBeforeGetRelatedDimensions, 0);
            Schema.BeforeGetMember.Add(SchemaBeforeGetMember, 0);
            Schema.BeforeGetMemberByCode.Add(SchemaBeforeGetMemberByCode, 0);
            Schema.BeforeGetMembers.Add(SchemaBeforeGetMembers, 0);
            Schema.BeforeGetFilterDimensions.Add(SchemaBeforeGetFilterDimensions, 0);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context) {
            // Overwritten on every serialization, so the saved value is always the version of the
            // assembly doing the writing.
            quasaRiaVersion = this.GetType().Assembly.GetName().Version.ToString();
        }
    }
}
