using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Events;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.Core.Olap.Reports.Results.Grouping.Builders;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Collections;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
    /// <summary>
    /// The hierarchies plugin. Handles switching between <see cref="Hierarchy">hierarchies</see> and manages the generation of runtime data for them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [PluginPriority(HierarchiesPlugin.PluginPriorityValue)]
    [LibraryObjectProvider(LibraryObjectProvider.OlapReport)]
    public class HierarchiesPlugin : OlapPlugin, ILibraryClientPlugin
    {

        /// <summary>
        /// Plugin ordering value read through the PluginPriority attribute.
        /// </summary>
        private const double PluginPriorityValue = 50;
        private bool initialized;

        [JsonProperty]
        [Obsolete("The hierarchies are not being serialized in the 'hierarchies' dictionary")]
        private string preSerialisedPluginContent;
        private bool hierarchyRequriesImporting;
        private bool connectionSelectionChanged;

        /// <summary>
        /// Marks that Subtotal hierarchies have been handled now (i.e. migrated out of the parent child hierarchies dictionary into the Subtotal hierarchy and removed from the parent child dictionary)
        /// </summary>
        [JsonProperty]
        private bool subtotalsSplitFromParentChildHierarchies;

        /// <summary>
        /// Defines the behavior of the report with regards to hierarchies vs subtotals.
        /// </summary>
        public ReportActiveHierarchyType ActiveHierarchyType
        {
            get { return activeHierarchyType; }
            set
            {
                // The subtotal hierarchy is the one entered or left when the change involves
                // Subtotals, so its across totals decide the regeneration below.
                var subtotals = this.subtotalHierarchy;
                var oldType = activeHierarchyType;
                activeHierarchyType = value;

                // when given calcs, these calcs are added as calc members to the report. As such, the report prevents them 
                // being cleared/replaced accidentally (FPC-75970).
                ClearSubsystemCalcs();

                // A column regeneration is only considered when the change enters or leaves
                // Subtotals; a switch between None and Hierarchy never regenerates columns here.
                if (oldType is ReportActiveHierarchyType.Subtotals || value is ReportActiveHierarchyType.Subtotals)
                {
                    if (subtotals?.HasAcrossTotals ?? false)
                    {
                        // changing the active hierarchy will blow away the HorizontalAxis, which may or may not have
                        // been filled out, so we need to force the columns to be regenerated immediately
                        this.OlapReport.RegenerateColumns();
                    }
                }
            }
        }
        /// <inheritdoc />
        public IEnumerable<LibraryObjectProvider> LibraryProviders
        {
            get { return LibraryObjectProviderAttribute.GetLibraryObjectProviders(this.GetType()); }
        }

        /// <summary>
        /// Gets the subtotals hierarchy (a clone)
        /// </summary>
        public SubtotalHierarchy SubtotalsHierarchy
        {
            get { return (SubtotalHierarchy)this.subtotalHierarchy.Clone(); }
        }

        /// <summary>
        /// Returns true if report has parent child or Bill of Materials hierarchies
        /// </summary>
        public bool HasHierarchies
        {
            get { return this.hierarchies.Any(); }
        }

        [JsonProperty]
        private JsonSerializableDictionary<String, Hierarchy> hierarchies = new JsonSerializableDictionary<string, Hierarchy>();

        [JsonProperty]
        private JsonSerializableDictionary<String, String> activeHierarchyByDimension = new JsonSerializableDictionary<string, string>();

        /// <summary>
        /// Indicates if Hierarchies should be used in this report
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [Obsolete]
        private bool useHierarchies = true;

        /// <summary>
        /// Defines the behavior of the report with regards to hierarchies vs subtotals.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private ReportActiveHierarchyType activeHierarchyType;

        [JsonProperty]
        private JsonSerializableDictionary<string, HierarchyRuntimeDataCollection> hierarchyRuntimeDataByHierarchyUniqueName = new JsonSerializableDictionary<string, HierarchyRuntimeDataCollection>();

        [JsonProperty]
        private SubtotalHierarchy subtotalHierarchy = new SubtotalHierarchy();

        /// <summary>
        /// Creates a new instance of this plugin.
        /// </summary>
        /// <param name="report">The report this plugin is associated with.</param>
        /// <param name="securityInfo">The security info for the user viewing the report.</param>
        public HierarchiesPlugin(OlapReport report, ISecurityInfo securityInfo) : base(report, securityInfo)
        {
            // A new plugin keeps its subtotals in the new layout, so it has nothing to migrate on load.
            this.subtotalsSplitFromParentChildHierarchies = true;
            this.Initialize(report, securityInfo);
        }

        /// <summary>
        /// Used for json deserialization.
        /// </summary>
        public HierarchiesPlugin()
        {
        }
        /// <inheritdoc />
        public override void Initialize(Report report, ISecurityInfo securityInfo)
        {
            if (!this.initialized)
            {
                base.Initialize(report, securityInfo);

                // Every handler is registered at priority 0. Dispose removes each one by building
                // a new delegate over the same target and method, which matches the registered one
                // because delegate equality compares target and method.
                this.OlapReport.Schema.AfterGetMemberByCode.Add(new Action<object, GetMemberByCodeEventArgs>(this.GetMemberByCode), 0);
                this.OlapReport.Schema.AfterGetMembers.Add(new Action<object, GetMembersEventArgs>(this.GetMembers), 0);
                this.OlapReport.BeforeReportRun += new EventHandler<BeforeReportRunEventArgs>(this.BeforeReportRun);
                // keep track when new data is generated, so we know what to expand
                this.OlapReport.AfterReportRun += new EventHandler<AfterReportRunEventArgs>(this.AfterReportRun);
                this.OlapReport.SelectionChanged.Add(new Action<object, SelectionChangedEventArgs>(this.OnSelectionChanged), 0);
                this.OlapReport.PivotChanged.Add(new Action<object, PriorityEventHandlerEventArgs>(OnPivotChanged), 0);

                this.OlapReport.Schema.BeforeGetDimension.Add(new Action<object, GetDimensionEventArgs>(this.BeforeGetDimension), 0);
                this.OlapReport.Schema.AfterGetDimension.Add(new Action<object, GetDimensionEventArgs>(this.AfterGetDimension), 0);
                this.OlapReport.Schema.BeforeGetMember.Add(new Action<object, GetMemberEventArgs>(this.BeforeGetMember), 0);
                this.OlapReport.Schema.BeforeGetMemberByCode.Add(new Action<object, GetMemberByCodeEventArgs>(this.BeforeGetMemberByCode), 0);
                this.OlapReport.Schema.AfterGetDimensions.Add(new Action<object, GetDimensionsEventArgs>(this.AfterGetDimensions), 0);
                this.initialized = true;
            }
        }


        /// <inheritdoc />
        public override void Dispose()
        {
            if (!this.disposed)
            {
                // Local alias for the schema; the handlers removed through it are the same schema
                // handlers added in Initialize.
                var schemaInterceptor = this.OlapReport.Schema;

                this.OlapReport.Schema.AfterGetMemberByCode.Remove(new Action<object, GetMemberByCodeEventArgs>(this.GetMemberByCode));
                this.OlapReport.Schema.AfterGetMembers.Remove(new Action<object, GetMembersEventArgs>(this.GetMembers));
                this.OlapReport.BeforeReportRun -= new EventHandler<BeforeReportRunEventArgs>(this.BeforeReportRun);
                this.OlapReport.AfterReportRun -= new EventHandler<AfterReportRunEventArgs>(this.AfterReportRun);
                this.OlapReport.SelectionChanged.Remove(new Action<object, SelectionChangedEventArgs>(this.OnSelectionChanged));
                this.OlapReport.PivotChanged.Remove(new Action<object, PriorityEventHandlerEventArgs>(OnPivotChanged));

                schemaInterceptor.BeforeGetDimension.Remove(new Action<object, GetDimensionEventArgs>(this.BeforeGetDimension));
                schemaInterceptor.AfterGetDimension.Remove(new Action<object, GetDimensionEventArgs>(this.AfterGetDimension));
                schemaInterceptor.BeforeGetMember.Remove(new Action<object, GetMemberEventArgs>(this.BeforeGetMember));
                schemaInterceptor.BeforeGetMemberByCode.Remove(new Action<object, GetMemberByCodeEventArgs>(this.BeforeGetMemberByCode));
                schemaInterceptor.AfterGetDimensions.Remove(new Action<object, GetDimensionsEventArgs>(this.AfterGetDimensions));
                base.Dispose();
            }
        }

        /// <inheritdoc />
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;
            var retVal = base.ResetNonPersistables(args);

            if (retVal)
            {
                foreach (var hierarchy in olapArgs.UpdatedLibraryObjects.OfType<Hierarchy>())
                {
                    if (hierarchies.ContainsKey(hierarchy.UniqueName))
                    {
                        // A library-updated hierarchy only replaces an entry that already exists
                        // under the same unique name. Updated hierarchies the report never held
                        // are not added.
                        hierarchies[hierarchy.UniqueName] = hierarchy;
                    }
                }

                // The calculation plugin must hold the current report before SetAllHierarchyCalcs
                // runs further down, because that method sets subsystem calcs through it.
                this.Report.PluginManager.Get<CalculationPlugin>().OlapReport = this.OlapReport;

                // The Pre-Serialized Plugin Content cannot be deserialized until after dictonaries are resolved
                this.DeserializePluginContent();

                // Iterates over a snapshot because entries are removed inside the loop. Any
                // hierarchy whose own reset fails is dropped from the report.
                foreach (var item in hierarchies.ToList())
                {
                    if (!item.Value.ResetNonPersistables(args))
                    {
                        hierarchies.Remove(item.Key);
                    }
                }

                // it's possibile the subtotal hierarchy no longer has valid levels. Currently there is no logic around that
                if (subtotalsSplitFromParentChildHierarchies)
                {
                    subtotalHierarchy?.ResetNonPersistables(args);
                }

                // Drops every dimension-to-active mapping whose hierarchy did not survive the
                // reset, so ActiveHierarchy never points at a removed name.
                foreach (var activeHierarchyEntry in activeHierarchyByDimension.ToList())
                {
                    if (!hierarchies.TryGetValue(activeHierarchyEntry.Value, out _))
                    {
                        activeHierarchyByDimension.Remove(activeHierarchyEntry.Key);
                    }
                }
            }

            // This runs whether or not the base reset succeeded. Runtime data is kept only for a
            // hierarchy still in the dictionary or for the subtotal hierarchy; any other entry is
            // discarded.
            foreach (var item in hierarchyRuntimeDataByHierarchyUniqueName.ToList())
            {
                var hierarchyName = item.Key;
                var runtimeData = item.Value;

                if (hierarchies.TryGetValue(hierarchyName, out Hierarchy activeHierarchy))
                {
                    runtimeData.ResetNonPersistables(args, activeHierarchy);
                }
                else if (subtotalHierarchy != null && hierarchyName == subtotalHierarchy.UniqueName)
                {
                    runtimeData.ResetNonPersistables(args, subtotalHierarchy);
                }
                else
                {
                    hierarchyRuntimeDataByHierarchyUniqueName.Remove(hierarchyName);
                }
            }

            // Runs after hierarchies and runtime data have been reconciled, so calcs are built
            // only for an active hierarchy that survived the reset.
            var validationMessages = this.SetAllHierarchyCalcs();
            olapArgs.AddValidationMessages(validationMessages);

            // The migration runs before the subtotal split, while subtotal hierarchies from older
            // saved reports may still be in the dictionary. The split itself is guarded by a flag,
            // so it only ever does work once per report.
            MigrateObsoleteHierarchyExpansionPlugin(olapArgs);
            SplitSubtotalHierarchyFromParentChildHierarchies();

            // Only the parent-child and bill-of-materials dictionary is passed; the subtotal
            // hierarchy is not checked for duplicate ids here.
            LibraryPlugin.FixDuplicateIds(this.hierarchies.Values.OfType<ILibraryObject>(), olapArgs);

            return retVal;
        }

        /// <summary>
        /// Gets the collection of hierarchies associated with this report.
        /// </summary>
        /// <returns>The collection of hierarchies associated with this report.</returns>
        public IEnumerable<Hierarchy> Hierarchies()
        {
            var retVal = new List<Hierarchy>();

            foreach (var hierachy in this.hierarchies)
            {
                // Callers get clones, so changing a returned hierarchy does not touch the report;
                // changes have to go back through SetHierarchies.
                retVal.Add((Hierarchy)hierachy.Value.Clone());
            }

            return retVal;
        }

        /// <summary>
        /// Returns a boolean indicating if the supplied hierarchy is the active one.
        /// </summary>
        /// <param name="hierarchy">The hierarchy to check.</param>
        /// <returns>True if the hierarchy is active, otherwise false.</returns>
        public bool IsActive(Hierarchy hierarchy)
        {
            Contract.RequiresNotNull(hierarchy, "hierarchy");
            var isActive = false;

            if (activeHierarchyType == ReportActiveHierarchyType.Hierarchy)
            {
                // Checks the values across every dimension, so a hierarchy that is active on any
                // dimension counts as active.
                isActive = this.activeHierarchyByDimension.ContainsValue(hierarchy.UniqueName);
            }
            else if (activeHierarchyType == ReportActiveHierarchyType.Subtotals)
            {
                // In Subtotals mode the answer depends only on the runtime type, so any
                // SubtotalHierarchy instance is reported as active.
                isActive = hierarchy is SubtotalHierarchy;
            }

            return isActive;
        }

        /// <summary>
        /// Gets the currently active hierarchy.
        /// </summary>
        /// <returns>The active hierarchy or null if there is none.</returns>
        public Hierarchy ActiveHierarchy()
        {
            Hierarchy activeHierarchy = null;

            if (activeHierarchyType == ReportActiveHierarchyType.Hierarchy)
            {
                // When several dimensions have an active hierarchy, the first match in dictionary
                // enumeration order wins.
                activeHierarchy = this.hierarchies.Values.FirstOrDefault(h => this.activeHierarchyByDimension.ContainsValue(h.UniqueName));
            }
            else if (activeHierarchyType == ReportActiveHierarchyType.Subtotals)
            {
                activeHierarchy = this.subtotalHierarchy;
            }

            return activeHierarchy;
        }

        /// <summary>
        /// Updates the variables used by the parent child hierarchies.
        /// </summary>
        /// <param name="variables">The updated variables.</param>
        public void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            foreach (var hierarchy in this.hierarchies.Values.OfType<ParentChildHierarchy>())
            {
                hierarchy.UpdateVariables(variables);
            }
        }

        /// <summary>
        /// Updates the created dimensions used by the hierarchies, removing the hierarchies that can no longer be used.
        /// </summary>
        /// <typeparam name="T">The type of the created dimensions.</typeparam>
        /// <param name="dimensions">The updated dimensions.</param>
        public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
        {
            // The subtotal hierarchy is updated but never removed, whatever its update returns.
            // Only dictionary hierarchies can become invalid and be removed.
            this.subtotalHierarchy.UpdateQuasaRiaCreatedDimensions(dimensions);

            var invalidHierarchies = new List<Hierarchy>();

            foreach (var hierarchy in this.hierarchies.Values)
            {
                if (!hierarchy.UpdateQuasaRiaCreatedDimensions(dimensions))
                {
                    invalidHierarchies.Add(hierarchy);
                }
            }

            // Removal happens in a second pass because the dictionary cannot be changed while it
            // is being enumerated above.
            foreach (var hierarchy in invalidHierarchies)
            {
                this.hierarchies.Remove(hierarchy.UniqueName);

                var dimensionUniqueName = hierarchy.GetDimension().UniqueName;

                // The dimension's active mapping is removed only when it still names this
                // hierarchy; an active mapping that points at another hierarchy on the same
                // dimension is left alone.
                if (this.activeHierarchyByDimension.TryGetValue(hierarchy.GetDimension().UniqueName, out string activeHierarchyUniqueName) &&
                    activeHierarchyUniqueName == hierarchy.UniqueName)
                {
                    this.activeHierarchyByDimension.Remove(dimensionUniqueName);
                }
            }
        }

        /// <summary>
        /// Changes the subtotal hierarchy.
        /// </summary>
        /// <param name="subtotalHierarchy">The new subtotal hierarchy.</param>
        public void SetSubtotalHierarchy(SubtotalHierarchy subtotalHierarchy)
        {
            Contract.RequiresNotNull(subtotalHierarchy, "subtotalHierarchy");
            // The former active hierarchy is captured before the swap so OnActiveHierarchyChanged
            // can compare the old and new settings.
            var formerHierachy = ActiveHierarchy();

            var oldValue = this.subtotalHierarchy;

            this.subtotalHierarchy = subtotalHierarchy;

            // Columns are regenerated if either the old or the new subtotal hierarchy has across
            // totals, because both adding and removing across totals change the columns.
            if (oldValue.HasAcrossTotals || subtotalHierarchy.HasAcrossTotals)
            {
                this.OlapReport.RegenerateColumns();
            }

            OnActiveHierarchyChanged(formerHierachy);
        }

        /// <summary>
        /// Sets the hierarchies used by this report.
        /// </summary>
        /// <param name="hierarchies">The new list of hierarchies associated with this report.</param>
        /// <param name="activeHierarchy">The currently active hierarchy.</param>
        /// <returns>The list of hierarchy exceptions if any unexpected failures occurred setting a hierarchy.</returns>
        public IEnumerable<HierarchyException> SetHierarchies(IEnumerable<Hierarchy> hierarchies, Hierarchy activeHierarchy)
        {
            var exception = new List<HierarchyException>();

            var formerHierachy = ActiveHierarchy();

            // Bill-of-materials hierarchies are moved to the end and only the first one is kept.
            // For example, [BoM1, PC1, BoM2] becomes [PC1, BoM1].
            var newHierarchies = new List<Hierarchy>(hierarchies.Where(h => !(h is BillOfMaterialsHierarchy)));

            var existingBoMHierarchy = hierarchies.OfType<BillOfMaterialsHierarchy>().FirstOrDefault(); //who cares if there's more than one?

            if (existingBoMHierarchy != null)
            {
                newHierarchies.Add(existingBoMHierarchy);
            }

            // Safe to clear hierarchies here... If someone calls this, its explicitly setting
            // all the hierarchies for the report at one time.
            ClearHierarchies();

            var dimensionsToHierarchyUniqueNames = new Dictionary<string, string>();

            foreach (var h in newHierarchies)
            {
                try
                {
                    dimensionsToHierarchyUniqueNames[h.UniqueName.ToLowerInvariant()] = h.UniqueName;
                    // Reference comparison; the active hierarchy must be the same instance as one
                    // of the supplied hierarchies, not just share its name.
                    bool isActiveHierarchy = h == activeHierarchy;

                    this.hierarchies[h.UniqueName] = h;

                    var dimensionUniqueName = h.GetDimension().UniqueName;

                    if (isActiveHierarchy)
                    {
                        SetActiveHierarchy(h); // Make sure we set the active hierarchy before we _try_ to refresh the active hierarchy
                    }
                    else
                    {
                        // A non-active hierarchy clears the dimension's active mapping only if
                        // that mapping names it.
                        if (this.activeHierarchyByDimension.TryGetValue(dimensionUniqueName, out string temp) &&
                            temp == h.UniqueName)
                        {
                            this.activeHierarchyByDimension.Remove(dimensionUniqueName);
                        }
                    }
                }
                catch (HierarchyException ex)
                {
                    exception.Add(ex);
                }
            }

            // Called once after all hierarchies are set, so calcs and runtime data are reconciled
            // against the final active hierarchy.
            OnActiveHierarchyChanged(formerHierachy);

            return exception;
        }

        /// <inheritdoc />
        public IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(LibraryObjectProvider libraryObjectProvider)
        {
            var availableObjects = new List<AvailableLibraryObject>();

            foreach (var hierarchy in this.hierarchies.Values)
            {
                if (CanAddHierarchyToLibrary(hierarchy))
                {
                    availableObjects.Add(new AvailableLibraryObject((ParentChildHierarchy)hierarchy, libraryObjectProvider));
                }
            }

            return availableObjects;
        }

        /// <inheritdoc />
        public static LibraryObjectProvider HandlesObjectType(ILibraryObject libraryObject)
        {
            // the only library objects we currently support subscribing to are Parent-Child hierarchies
            return CanAddHierarchyToLibrary(libraryObject as Hierarchy)
                ? LibraryObjectProvider.OlapReport
                : LibraryObjectProvider.None;
        }

        /// <inheritdoc />
        public IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects)
        {
            var retVal = new List<ILibraryObject>();
            foreach (var libraryObject in libraryObjects)
            {
                // The cast assumes only parent-child hierarchies reach this method, in line with
                // HandlesObjectType.
                var hierarchy = (ParentChildHierarchy)libraryObject;

                // Only a hierarchy that resets against this report is added. It then becomes the
                // only active hierarchy, because every dimension mapping is cleared first.
                if (hierarchy.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(this.OlapReport, this.securityInfo)))
                {
                    var oldHierarchy = ActiveHierarchy();
                    this.hierarchies[hierarchy.UniqueName] = hierarchy;
                    this.activeHierarchyByDimension.Clear();
                    SetActiveHierarchy(hierarchy);
                    OnActiveHierarchyChanged(oldHierarchy);
                }
                else
                {
                    // The returned list holds the objects that could not be subscribed; an empty
                    // list means all of them were.
                    retVal.Add(libraryObject);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns a boolean indicating if the supplied hierarchy can be added to the library
        /// </summary>
        /// <param name="hierarchy">The hierarchy to check against</param>
        /// <returns></returns>
        public static bool CanAddHierarchyToLibrary(Hierarchy hierarchy)
        {
            // A BillOfMaterialsHierarchy is excluded even when it also passes the
            // ParentChildHierarchy check.
            return hierarchy != null
                       && hierarchy is ParentChildHierarchy
                       && !(hierarchy is BillOfMaterialsHierarchy);
        }

        /// <summary>
        /// Gets the active hierarchy runtime data for the specified <see cref="Hierarchy"/>.
        /// </summary>
        /// <param name="hierarchy">The <see cref="Hierarchy"/> to get the runtime data for.</param>
        /// <returns>The runtime data for the specified hierarchy or null if there is no runtime data for it.</returns>
        public HierarchyRuntimeDataCollection HierarchyRuntimeData(Hierarchy hierarchy)
        {
            // Returns null when the hierarchy has no runtime data, for example after its last run
            // produced none.
            this.hierarchyRuntimeDataByHierarchyUniqueName.TryGetValue(hierarchy.UniqueName, out HierarchyRuntimeDataCollection retVal);
            return retVal;
        }


        /// <summary>
        /// Returns a boolean indicating if the user should be prevented from expanding/collapsing the active hierarchy
        /// because columns have been pivoted down onto the right hand (or bottom) axis. Since we have cells for every
        /// column, we'd have to regenerate the data for every column when you expand and collapsed otherwise. This means
        /// you can't expand/collapse a report with columns on the right of the grid.
        /// 
        /// That's covered as FPC-60169.
        /// </summary>
        /// <returns></returns>
        public bool ExpandCollapseDisabledDueToColumnsOnRight()
        {
            var disabled = false;

            // Only a parent-child hierarchy that has expand/collapse enabled and is on the down
            // axis can be disabled; in every other case the result is false.
            if (this.ActiveHierarchy() is ParentChildHierarchy activeHierarchy && activeHierarchy.ExpandCollapseEnabled
                && IsActiveHierarchyInGrid(activeHierarchy))
            {
                disabled = !ParentChildHierarchyRuntimeDataBuilder.ExpandCollapsePossible(
                    activeHierarchy, this.OlapReport.Schema, this.OlapReport.CubeUniqueName, this.OlapReport.ColumnDefinitions);
            }

            return disabled;
        }


        /// <summary>
        /// Returns a boolean indicating if there is an active hierarchy but it isn't present in the report
        /// </summary>
        /// <returns></returns>
        public bool IsHierarchyActiveButNotInGrid()
        {
            var hierarchy = ActiveHierarchy() as ParentChildHierarchy;

            return hierarchy != null && !IsActiveHierarchyInGrid(hierarchy);
        }

        /// <summary>
        /// Clears all the hierarchies.
        /// </summary>
        private void ClearHierarchies()
        {
            this.hierarchies.Clear();
            this.activeHierarchyByDimension.Clear();
            this.hierarchyRuntimeDataByHierarchyUniqueName.Clear();
        }

        /// <summary>
        /// Clears the hierarchy runtime data for the specified <see cref="Hierarchy"/>.
        /// </summary>
        /// <param name="activeHierarchy">The <see cref="Hierarchy"/> we want to clear the runtime data for.</param>
        /// <remarks>if <paramref name="activeHierarchy"/> is no <see cref="ISupportHierarchyExpansion"/> that
        /// will be the end result (no runtime data for that specific hierarchy anymore).</remarks>
        private void ClearHierarchyRuntimeData(Hierarchy activeHierarchy)
        {
            // Disposes the data before removing it; a null hierarchy or a hierarchy with no data
            // is a no-op.
            if (activeHierarchy != null && this.hierarchyRuntimeDataByHierarchyUniqueName.TryGetValue(activeHierarchy.UniqueName, out HierarchyRuntimeDataCollection runtimeData))
            {
                runtimeData.Dispose();
                this.hierarchyRuntimeDataByHierarchyUniqueName.Remove(activeHierarchy.UniqueName);
            }
        }

        /// <summary>
        /// Used to set injected attribute members for BOM attribute dimensions
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">Event args</param>
        private void GetMembers(object sender, GetMembersEventArgs args)
        {
            // NOTE: There is a case where none of the bom hierarchies are active and this isn't hit,
            // but in that case, the dims appear as a standard dim and it will inject anyway.
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy)
            {
                // Matched by equality with the requested element; only members that carry an
                // injected attribute for that dimension are added to the result.
                var injectedDimenion = bomHierarchy.InjectedAttributeDimensions.FirstOrDefault(d => d == args.Element);

                if (injectedDimenion != null)
                {
                    foreach (var memberWithAttributes in bomHierarchy.AllMembers.OfType<IHasInjectedAttributes>())
                    {
                        AttributeMember am = memberWithAttributes.InjectedAttributes.FirstOrDefault(a => a.Dimension == injectedDimenion);

                        if (am != null)
                        {
                            args.Result.Add(am);
                        }
                    }
                }
            }
        }

        private void GetMemberByCode(object sender, GetMemberByCodeEventArgs args)
        {
            // Nothing is done when an earlier handler already resolved the member.
            if (!args.Handled)
            {
                string dimensionUniqueName = args.Dimension.UniqueName;
                if (activeHierarchyType == ReportActiveHierarchyType.Subtotals)
                {
                    RowRollupMember member = null;
                    var name = args.CodeValue.GetValueAsString();

                    // The down- and across-axis all-members are checked before rollup names, so
                    // their code values take precedence.
                    if (this.subtotalHierarchy.DownAxisAllMember.CodeValue == args.CodeValue)
                    {
                        member = new RowRollupMember(this.subtotalHierarchy.DownAxisAllMember);
                    }

                    if (member == null && this.subtotalHierarchy.AcrossAxisAllMember.CodeValue == args.CodeValue)
                    {
                        member = new RowRollupMember(this.subtotalHierarchy.AcrossAxisAllMember);
                    }

                    if (member == null && RollupMember.IsRollupMember(name))
                    {
                        // Strips the subtotal suffix so the underlying member can be looked up by
                        // its own code. For example, "East|Subtotal" becomes "East".
                        name = name.Replace("|Subtotal", "");

                        // Down-axis levels are searched first, then across-axis levels.
                        var level = this.subtotalHierarchy.DownAxisLevels.FirstOrDefault(l => l.Dimension == args.Dimension);
                        if (level == null)
                        {
                            level = this.subtotalHierarchy.AcrossAxisLevels.FirstOrDefault(l => l.Dimension == args.Dimension);
                        }

                        member = new RowRollupMember(this.OlapReport.Schema.GetMemberByCode(this.OlapReport.CubeUniqueName
                            , level.Dimension, new Variant(name), true), level);
                    }

                    if (member != null)
                    {
                        args.Result = member;
                        args.Handled = true;

                        // Returns early so the Hierarchy branch is never evaluated in Subtotals
                        // mode.
                        return;
                    }
                }
                else if (activeHierarchyType == ReportActiveHierarchyType.Hierarchy)
                {
                    if (activeHierarchyByDimension.ContainsKey(dimensionUniqueName))
                    {
                        var hierarchyUniqueName = activeHierarchyByDimension[dimensionUniqueName];
                        if (hierarchies.ContainsKey(hierarchyUniqueName))
                        {
                            var activeHierarchy = this.hierarchies[hierarchyUniqueName];
                            // Only a bill-of-materials hierarchy answers these lookups; for
                            // parent-child hierarchies the code is left unhandled.
                            if (!(activeHierarchy is SubtotalHierarchy) && activeHierarchy is BillOfMaterialsHierarchy)
                            {
                                var injectedDimenion =  (activeHierarchy as BillOfMaterialsHierarchy).InjectedAttributeDimensions.FirstOrDefault(d => d == args.Dimension);
                                if (injectedDimenion != null)
                                {
                                    args.Result = injectedDimenion.CreateMember(args.CodeValue);
                                    args.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the injected attribute dimension of the BOM hierarchy with the given unique name
        /// </summary>
        /// <param name="dimensionUniqueName">The unique name of the dimension</param>
        /// <param name="hierarchy">The BOM hierarchy</param>
        /// <returns>The injected attribute for the hierarchy</returns>
        private InjectedAttributeDimension GetInjectedAttribute(string dimensionUniqueName, BillOfMaterialsHierarchy hierarchy)
        {
            // Dimension names are compared case-insensitively here, unlike the reference
            // comparisons used in GetMembers and GetMemberByCode.
            return hierarchy.InjectedAttributeDimensions.FirstOrDefault(d => d.UniqueName.Equals(dimensionUniqueName, StringComparison.OrdinalIgnoreCase));
        }

        private void BeforeGetDimension(object sender, GetDimensionEventArgs args)
        {
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy && !args.Handled)
            {
                InjectedAttributeDimension dim = this.GetInjectedAttribute(args.DimensionUniqueName, bomHierarchy);

                if (dim != null)
                {
                    args.Result = dim;
                    args.Handled = true;
                }
            }
        }

        private void BeforeGetMember(object sender, GetMemberEventArgs args)
        {
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy && !args.Handled)
            {
                // The member unique name carries its dimension, which is what selects the injected
                // attribute dimension.
                string dimensionUniqueName = args.MemberUniqueName.ToDimensionUniqueName();
                InjectedAttributeDimension dim = this.GetInjectedAttribute(dimensionUniqueName, bomHierarchy);

                if (dim != null)
                {
                    args.Result = dim.CreateMember(new Variant(args.MemberUniqueName.ToName()));
                    args.Handled = true;
                }
            }
        }

        private void BeforeGetMemberByCode(object sender, GetMemberByCodeEventArgs args)
        {
            // These interceptors act only while a bill-of-materials hierarchy is active and no
            // earlier handler has already produced a result.
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy && !args.Handled)
            {
                if (args.Dimension is InjectedAttributeDimension dim)
                {
                    //calling CreateMember will cause in property member lookup, which ends up aggregating the value so that the proper
                    //data is returned in the cells (after re-running and so forth).
                    args.Result = dim.CreateMember(args.CodeValue);
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Used to replaced the injected dimension on the bom hierarchy with the one from the axis. This will ensure
        /// that the dimension has a filter set.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">The event args</param>
        private void AfterGetDimension(object sender, GetDimensionEventArgs args)
        {
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy)
            {
                var existingDim = args.Result;

                // Only the hierarchy's own dimension gets the injected attributes; other
                // dimensions pass through unchanged.
                if (existingDim == bomHierarchy.Dimension)
                {
                    // This is a replace of the existing dimension in the result so that
                    // if the bom dimension has been filtered for example by a column member
                    // then we will also use the injected atts as filtered.

                    //injecting attributes is more of a "try and set" because it's likely the
                    //cube used in the view no longer has the attributes we're trying to inject.
                    (args.Result as DataDimension).InjectAttributes(bomHierarchy.InjectedAttributeDimensions);
                }
            }
        }

        /// <summary>
        /// Added a bom attribute dimension to the list of dimensions
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">The Event args</param>
        private void AfterGetDimensions(object sender, GetDimensionsEventArgs args)
        {
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy)
            {
                // The bill-of-materials dimension is found by equality among the returned data
                // dimensions.
                if (args.Result.OfType<DataDimension>().ToDictionary(d=>(Dimension)d).TryGetValue(bomHierarchy.Dimension, out DataDimension existingDim))
                {
                    //hierarchy.Dimension is a clone of the obj in cube, so we're fine to modify it and inject att dims
                    DataDimension dim = (DataDimension)existingDim.Clone();

                    dim.InjectAttributes(bomHierarchy.InjectedAttributeDimensions);

                    // The clone with injected attributes is appended next to the existing
                    // dimension, not put in its place.
                    args.Result.Add(dim);
                }
            }
        }

        /// <summary>
        /// Sets the calculated members of the active hierarchy as subsystem calculations.
        /// </summary>
        /// <returns>The validation messages for the calculations that failed to update.</returns>
        private List<ValidationMessage> SetAllHierarchyCalcs()
        {
            var validationMessages = new List<ValidationMessage>();
            var activeHierarchy = this.ActiveHierarchy() as ParentChildHierarchy;
            var calcPlugin = this.Report.PluginManager.Get<CalculationPlugin>();
            // Clear out existing subsystem calcs since we will set all of them here
            // There should only ever be one set here as well
            calcPlugin.ClearSubsystemCalcs(CalculationOwner.SystemBillOfMaterialHierarchy, CalculationOwner.SystemHierarchy);

            // Calcs are only set when the active parent-child hierarchy is on the down axis.
            if (activeHierarchy != null && IsActiveHierarchyInGrid(activeHierarchy))
            {
                var hierarchyCalcs = activeHierarchy.GetAllCalcs();

                if (hierarchyCalcs.Any())
                {
                    // The report's calculated members are read before the hierarchy calcs are
                    // registered. Dependencies are then resolved against the union of both sets.
                    var existingCalcs = calcPlugin.CalculatedMembers;
                    calcPlugin.SetSubsystemCalcs(CalculationOwner.SystemHierarchy, hierarchyCalcs);

                    foreach (var hierarchyCalc in hierarchyCalcs)
                    {
                        try
                        {
                            hierarchyCalc.UpdateDependentMembers(this.OlapReport, hierarchyCalcs.Union(existingCalcs));
                        }
                        catch (CalculationException ce)
                        {
                            var message = new ValidationMessage
                            {
                                Level = ValidationLevel.Error,
                                Message = $"Error in calculation '{hierarchyCalc.Name}' of hierarchy '{activeHierarchy.Name}': {ce.Message}",
                                Exception = ce,
                                ValidatedObject = hierarchyCalc,
                            };
                            validationMessages.Add(message);
                        }
                    }
                }
            }

            return validationMessages;
        }

        private void OnPivotChanged(object sender, PriorityEventHandlerEventArgs args)
        {
            var acrossDims = this.OlapReport.AcrossAxis.Dimensions;
            var downDims = this.OlapReport.DownAxis.Dimensions;
            // Keeps the subtotal levels matched to the dimensions currently on each axis after
            // every pivot.
            this.subtotalHierarchy.UpdateLevels(downDims, acrossDims);
        }

        private void OnSelectionChanged(object arg1, SelectionChangedEventArgs arg2)
        {
            if (this.ActiveHierarchy() is BillOfMaterialsHierarchy bomHierarchy)
            {
                // Accumulated over selection changes while a bill-of-materials hierarchy is
                // active. It is only consumed together with the import flag at the next run.
                this.connectionSelectionChanged |= arg2.Dimensions.OfType<ConnectionDimension>().Any();

                if (arg2.Dimensions.OfType<BOMPartVariableDimension>().Any() ||
                    this.connectionSelectionChanged)
                {
                    // Set here and cleared only after a run refreshes the hierarchy, so several
                    // selection changes lead to a single import.
                    this.hierarchyRequriesImporting = true;
                }
            }
        }

        /// <summary>
        /// Indicates before the report run if the active hierarchy should be expanded
        /// </summary>
        private void BeforeReportRun(object sender, BeforeReportRunEventArgs e)
        {
            OlapReportSpec reportSpec = (OlapReportSpec)e.ReportSpec;

            Hierarchy activeHierarchy = this.ActiveHierarchy();

            if (activeHierarchy != null)
            {
                if (activeHierarchy is BillOfMaterialsHierarchy activeHierarchyAsBoMHierarchy)
                {
                    if (IsActiveHierarchyInGrid(activeHierarchyAsBoMHierarchy))
                    {
                        reportSpec.ActiveHierarchy = activeHierarchyAsBoMHierarchy;

                        if (this.hierarchyRequriesImporting)
                        {
                            // Both flags are reset only after the refresh, so they still apply on
                            // the next run if this run never reaches the refresh.
                            activeHierarchyAsBoMHierarchy.Refresh(this.OlapReport, this.connectionSelectionChanged);

                            this.hierarchyRequriesImporting = false;
                            this.connectionSelectionChanged = false;
                        }

                        activeHierarchyAsBoMHierarchy.BeforeReportRun(reportSpec, this.OlapReport);
                    }
                }

                // set the query expansion type, which is being handled after the fact in the hierarchy expansion plugins
                else if (activeHierarchy is ParentChildHierarchy activeHierarchyAsParentChildHierarchy)
                {
                    if (IsActiveHierarchyInGrid(activeHierarchy))
                    {
                        reportSpec.ActiveHierarchy = activeHierarchy;
                    }
                }
                else if (activeHierarchy is SubtotalHierarchy activeHierarchyAsSubtotalHierarchy)
                {
                    // A clone is given levels from the spec's axes, so the stored subtotal
                    // hierarchy keeps its own levels.
                    var hierarchy = (SubtotalHierarchy)activeHierarchy.Clone();
                    hierarchy.UpdateLevels(reportSpec.DownAxisDimensions, reportSpec.AcrossAxisDimensions);
                    reportSpec.ActiveHierarchy = hierarchy;
                }
                else
                {
                    // Any hierarchy type other than the three handled ones stops the run.
                    throw new NotImplementedException($"Hierarchy type {activeHierarchy.GetType().Name} is not implemented yet.");
                }
            }

            // Column subtotals are always passed on, whatever the active hierarchy type.
            reportSpec.ColumnSubtotals = this.subtotalHierarchy;
            // Calcs are rebuilt on every run, so they follow pivots that moved the hierarchy
            // dimension into or out of the grid.
            var validationMessages = SetAllHierarchyCalcs();
            e.AddValidationMessages(validationMessages);
        }

        private void AfterReportRun(object sender, AfterReportRunEventArgs args)
        {
            OlapReportSpec reportSpec = (OlapReportSpec)args.ReportSpec;
            OlapQueryResult queryResult = (OlapQueryResult)args.QueryResult;

            // we only run the hierarchy expansion if we have data and a set hierarchy since we now may be running results where no hierarchy is set
            if (queryResult != null && queryResult.HasResult && reportSpec.ActiveHierarchy != null)
            {
                using (new StatisticStopwatch("Setting Hierarchy Expansion", queryResult.Statistics))
                {
                    var hierarchyName = reportSpec.ActiveHierarchy.UniqueName;
                    this.hierarchyRuntimeDataByHierarchyUniqueName.TryGetValue(hierarchyName, out HierarchyRuntimeDataCollection existingRuntimeData);

                    OlapQueryResult ourResult = (OlapQueryResult)args.QueryResult;
                    // The existing data is passed to the builder so expansion state can carry over
                    // from it into the new result.
                    HierarchyRuntimeDataCollection newData = HierarchyRuntimeDataBuilder.Create(reportSpec.ActiveHierarchy, this.OlapReport.Schema, this.OlapReport.CubeUniqueName).Build(ourResult, reportSpec, existingRuntimeData);
                    // An empty build removes the entry, which is why HierarchyRuntimeData can
                    // return null.
                    if (newData.All.Any())
                    {
                        this.hierarchyRuntimeDataByHierarchyUniqueName[hierarchyName] = newData;
                    }
                    else
                    {
                        this.hierarchyRuntimeDataByHierarchyUniqueName.Remove(hierarchyName);
                    }

                    // The old data is disposed only after the new data has been built from it.
                    if (existingRuntimeData != null)
                    {
                        existingRuntimeData.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the active hierarchy is part of the current selections
        /// </summary>
        /// <returns>True if the active hierarchy is part of the current selections, otherwise false</returns>
        private bool IsActiveHierarchyInGrid(Hierarchy activeHierarchy)
        {
            // Only the down axis counts; a hierarchy dimension placed on the across axis is
            // treated as not in the grid.
            return OlapReport.DownAxis.Dimensions.Contains(activeHierarchy.GetDimension());
        }

        /// <summary>
        /// Occurs after the active hierarchy changes
        /// </summary>
        private void OnActiveHierarchyChanged(Hierarchy formerActiveHierarchy)
        {
            // Calcs are synced first, before the runtime data is cleared or kept.
            this.SetAllHierarchyCalcs();

            var currentActiveHierarchy = ActiveHierarchy();
            if (currentActiveHierarchy == null)
            {
                // With no active hierarchy, all runtime data is dropped, the subtotal hierarchy's
                // included.
                this.hierarchyRuntimeDataByHierarchyUniqueName.Clear();
            }
            else if (formerActiveHierarchy != null && currentActiveHierarchy.UniqueName == formerActiveHierarchy.UniqueName)
            {
                // indicate values are new, let AfterQueryRun reset exceptions
                // this is because the presently displayed AoL will now be valid for a new result
                bool hierarchyExpansionSettingChanged = currentActiveHierarchy.DefaultExpandCollapseBehavior != formerActiveHierarchy.DefaultExpandCollapseBehavior;
                bool hierarchyExpansionEnabledChanged = currentActiveHierarchy.ExpandCollapseEnabled != formerActiveHierarchy.ExpandCollapseEnabled;

                // Runtime data for the same hierarchy survives unless its default expansion
                // behaviour or its enabled flag changed.
                if (hierarchyExpansionSettingChanged || hierarchyExpansionEnabledChanged)
                {
                    this.ClearHierarchyRuntimeData(currentActiveHierarchy);
                }
            }

            var oldSubtotalHierarchy = formerActiveHierarchy as SubtotalHierarchy;
            var newSubtotalHierarchy = currentActiveHierarchy as SubtotalHierarchy;
            if ((oldSubtotalHierarchy?.HasAcrossTotals ?? false) || (newSubtotalHierarchy?.HasAcrossTotals ?? false))
            {
                // changing the active hierarchy will blow away the HorizontalAxis, which may or may not have
                // been filled out, so we need to force the columns to be regenerated immediately
                this.OlapReport.RegenerateColumns();
            }
        }

        /// <summary>
        /// Sets the active hierarchy.
        /// </summary>
        /// <param name="hierarchy">The hierarchy.</param>
        private void SetActiveHierarchy(Hierarchy hierarchy)
        {
            // One active hierarchy per dimension; setting another hierarchy on the same dimension
            // replaces the earlier one.
            var key = hierarchy.GetDimension().UniqueName;
            this.activeHierarchyByDimension[key] = hierarchy.UniqueName;
        }

        /// <summary>
        /// Deserializes the plugin content.
        /// </summary>
        private void DeserializePluginContent()
        {
            // We have to deserialize the hierarchies here - if we try to deserialize the json fails at the top level
            // it turns out that in FPC-14442 a exception is being thrown because the bom hierarchy isn't valid and
            // it's being put into the data structures. ideally this->wouldn't be handled because the hierarchy isn't
            // valid and we can't inject it into the report.
            if (!String.IsNullOrWhiteSpace(this.preSerialisedPluginContent))
            {
                var jsonSettings = Serializer<object>.CreateDefaultSettings();
                // A shared serializer context is used with reference loops serialized, so the
                // obsolete string is read with the same settings the dictionary content needs.
                jsonSettings.Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Other);
                jsonSettings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
                // Replaces the dictionary entirely and clears the string, so the old content is
                // only applied once.
                this.hierarchies = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonSerializableDictionary<String, Hierarchy>>(this.preSerialisedPluginContent, jsonSettings);
                this.preSerialisedPluginContent = null;
            }
        }

        /// <summary>
        /// Migrates the collapsed rows of the obsolete hierarchy expansion plugin to the new runtime data structures
        /// </summary>
        /// <param name="olapArgs">Olap serialization args</param>
        private void MigrateObsoleteHierarchyExpansionPlugin(OlapResetNonPersistablesEventArgs olapArgs)
        {
            HierarchyExpansionPlugin plugin = this.OlapReport.PluginManager.GetIfExists<HierarchyExpansionPlugin>();
            if (plugin != null && plugin.CollapsedRowsByHierarchy.Any())
            {
                foreach (KeyValuePair<string, List<HierarchyDataByRow>> kvp in plugin.CollapsedRowsByHierarchy)
                {
                    var hierarchyUniqueName = kvp.Key;
                    
                    if (hierarchies.TryGetValue(hierarchyUniqueName, out Hierarchy hierarchy))
                    {
                        // The cast assumes every legacy collapsed-row entry belongs to a
                        // parent-child hierarchy.
                        ParentChildHierarchy pcHierarchy = (ParentChildHierarchy)hierarchy;
                        var hierarchyRuntimeData = new HierarchyRuntimeDataCollection();

                        foreach (var legacyHierarchyData in kvp.Value)
                        {
                            // Rows that cannot be converted come back as null and are skipped.
                            var phd = legacyHierarchyData.ToParentChildHiearchyData(pcHierarchy);
                            if (phd != null)
                            {
                                phd.ResetNonPersistables(olapArgs, pcHierarchy);
                                hierarchyRuntimeData.Add(phd);
                            }
                        }

                        // Overwrites any runtime data already stored under that hierarchy name.
                        this.hierarchyRuntimeDataByHierarchyUniqueName[hierarchyUniqueName] = hierarchyRuntimeData;
                    }
                }

                // The legacy plugin is emptied and removed, so this migration does nothing on
                // later resets.
                plugin.CollapsedRowsByHierarchy.Clear();
                this.OlapReport.PluginManager.Remove<HierarchyExpansionPlugin>();
            }
        }

        private void SplitSubtotalHierarchyFromParentChildHierarchies()
        {
            if (!subtotalsSplitFromParentChildHierarchies)
            {
                // Starts from None and only moves to Subtotals or Hierarchy based on which
                // hierarchy was active in the older format.
                this.activeHierarchyType = ReportActiveHierarchyType.None;

                if (this.activeHierarchyByDimension.Any())
                {
                    var currentActiveHierarchy = this.hierarchies.Values.FirstOrDefault(h => this.activeHierarchyByDimension.ContainsValue(h.UniqueName));

                    var activeHierarchy = currentActiveHierarchy as SubtotalHierarchy;

                    // When the active hierarchy was not a subtotal one, the first subtotal
                    // hierarchy found is still moved out so its settings are kept, but the type is
                    // not switched to Subtotals.
                    if (activeHierarchy == null)
                    {
                        activeHierarchy = this.hierarchies.Values.OfType<SubtotalHierarchy>().FirstOrDefault();
                    }
                    else
                    {
                        this.activeHierarchyType = ReportActiveHierarchyType.Subtotals;
                    }

                    if (activeHierarchy != null)
                    {
                        this.subtotalHierarchy = activeHierarchy;
                    }

                    // All subtotal hierarchies are removed from the dictionary, not only the one
                    // that was kept.
                    var subtotalKeys =
                        this.hierarchies.Where(kvp => kvp.Value is SubtotalHierarchy).ToList();

                    foreach (var subtotalKey in subtotalKeys)
                    {
                        this.hierarchies.Remove(subtotalKey.Key);
                    }

                    // A parent-child hierarchy that was active makes the type Hierarchy.
                    if (currentActiveHierarchy as ParentChildHierarchy != null)
                    {
                        this.activeHierarchyType = ReportActiveHierarchyType.Hierarchy;
                    }
                }

                // The obsolete useHierarchies flag overrides everything above, turning hierarchies
                // off for reports saved with it false.
                if (!this.useHierarchies)
                {
                    this.activeHierarchyType = ReportActiveHierarchyType.None;
                }

                // Marks the migration as done and is persisted, so later resets and subtotal
                // resets use the new layout.
                this.subtotalsSplitFromParentChildHierarchies = true;
            }
        }

        private void ClearSubsystemCalcs()
        {
            // Subtotals has no case, so entering Subtotals leaves the subsystem calcs as they
            // were.
            switch (activeHierarchyType)
            {
                case ReportActiveHierarchyType.None:
                    this.Report.PluginManager.GetIfExists<CalculationPlugin>()
                        ?.ClearSubsystemCalcs(CalculationOwner.SystemBillOfMaterialHierarchy,
                            CalculationOwner.SystemHierarchy);
                    break;
                case ReportActiveHierarchyType.Hierarchy:
                    // In Hierarchy mode without an active parent-child hierarchy, nothing is
                    // cleared or set.
                    if (this.ActiveHierarchy() is ParentChildHierarchy activeHierarchy)
                    {
                        var hierarchyCalcs = activeHierarchy.GetAllCalcs();
                        if (hierarchyCalcs.Any())
                        {
                            // Every calc is registered under the owner of the first one.
                            this.Report.PluginManager.Get<CalculationPlugin>()
                                .SetSubsystemCalcs(hierarchyCalcs.First().Owner, hierarchyCalcs);
                        }
                        else
                        {
                            this.Report.PluginManager.GetIfExists<CalculationPlugin>()
                                ?.ClearSubsystemCalcs(CalculationOwner.SystemBillOfMaterialHierarchy,
                                    CalculationOwner.SystemHierarchy);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Represents the type of expansion behavior this report will have.
        /// </summary>
        public enum ReportActiveHierarchyType
        {
            /// <summary>
            /// None of the hierarchies/expansion types are active.
            /// </summary>
            [Description("None")]
            None = 0,

            /// <summary>
            /// Subtotal hierarchy is active.
            /// </summary>
            [Description("Totals")]
            Subtotals = 1,

            /// <summary>
            /// Parent child hierarchy is active.
            /// </summary>
            [Description("Hierarchy")]
            Hierarchy = 2
        }
    }
}
