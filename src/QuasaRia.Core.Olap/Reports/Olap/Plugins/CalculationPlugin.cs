/*
 * Keeps a report's calculated members and calculated dimensions, and makes the report's schema and
 * run pipeline see them. User calculations live in CalculatedMembers, and calculations from other
 * subsystems live in a separate list keyed by CalculationOwner. Initialize registers handlers on
 * the schema interceptor, so dimension and member lookups can return calculated objects before or
 * after the database is asked. BeforeReportRun copies the ordered calculations and calculated
 * dimensions into the report spec and adds the members they depend on to the across-axis
 * selections. After deserialization, ResetNonPersistables reloads everything, drops items that
 * fail to load with a warning, and then resolves dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Library;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;

// ReSharper disable FormatStringProblem

namespace QuasaRia.Core.Reports.Olap.Plugins
{
    /// <summary>
    /// Only fields marked JsonProperty are serialized: the user calculated members, the calculated
    /// dimensions and the legacy per-dimension map. Subsystem calculations are not serialized and
    /// must be set again at runtime.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [PluginPriority(PluginPriorityValue)]
    [LibraryObjectProvider(LibraryObjectProvider.CalculatedMember)]
    [LibraryObjectProvider(LibraryObjectProvider.CalculatedDimension)]
    public class CalculationPlugin : OlapPlugin, ILibraryClientPlugin
    {
        private const double PluginPriorityValue = 100;
        /// <summary>
        /// Calculations owned by subsystems, added and removed per CalculationOwner through
        /// SetSubsystemCalcs and ClearSubsystemCalcs.
        /// </summary>
        private readonly List<CalculatedMember> subsystemCalculatedMembers = new List<CalculatedMember>();
        [JsonProperty]
        private readonly List<CalculatedDimension> calculatedDimensions = new List<CalculatedDimension>();
        /// <summary>
        /// Guards Initialize so the interceptor and report handlers are registered only once per
        /// instance, even though both the constructor and ResetNonPersistables call it.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Legacy map of calculations per dimension. MigrateActiveCalcs reads it once, adds its
        /// entries to the matching selections and then sets it to null.
        /// </summary>
        [JsonProperty]
        [Obsolete("Determining which calcs are in use will be the job of the selections.")]
        private JsonSerializableDictionary<Dimension, List<CalculatedMember>> selectionsInDimensions;

        /// <summary>
        /// UniqueList holding the user calculations. SetCalculatedMembers replaces the whole
        /// instance instead of changing it in place.
        /// </summary>
        [JsonProperty]
        public UniqueList<CalculatedMember> CalculatedMembers { get; private set; }

        public IEnumerable<LibraryObjectProvider> LibraryProviders => LibraryObjectProviderAttribute.GetLibraryObjectProviders(GetType());

        public IEnumerable<CalculatedMember> SubsystemCalculatedMembers => subsystemCalculatedMembers;

        public IEnumerable<CalculatedDimension> CalculatedDimensions => calculatedDimensions;

        /// <summary>
        /// Counts subsystem calculations too, so a report that has only subsystem calcs still
        /// reports true.
        /// </summary>
        public bool HasAnyCalculations => CalculatedDimensions.Any() || CalculatedMembers.Any() || subsystemCalculatedMembers.Any();

        public CalculationPlugin(OlapReport report, ISecurityInfo securityInfo)
            : base(report, securityInfo)
        {
            CalculatedMembers = new UniqueList<CalculatedMember>();
            Initialize(report, securityInfo);
        }

        /// <summary>
        /// CalculatedMembers has no initializer, so after this constructor it stays null until the
        /// serializer fills it. Initialize runs later from ResetNonPersistables.
        /// </summary>
        public CalculationPlugin()
        {
            //for serialization
        }

        /// <summary>
        /// Replaces the whole list of calculated dimensions, recomputes their dependencies, and
        /// registers only the newly added ones with the report. Dimensions that are dropped from
        /// the list are not removed from the report here.
        /// </summary>
        public void SetCalculatedDimensions(IEnumerable<CalculatedDimension> newCalculatedDims)
        {
            Contract.RequiresNotNull(newCalculatedDims, "newCalculatedDims");
            // Copied before Clear so the Except below can tell which dimensions are new. For
            // example, old [A,B] and new [B,C] registers only C.
            var oldCalculatedDimensions = new List<CalculatedDimension>(calculatedDimensions);
            calculatedDimensions.Clear();
            calculatedDimensions.AddRange(newCalculatedDims);
            UpdateCalculatedDimensionDependencies();
            foreach (var dimension in newCalculatedDims.Except(oldCalculatedDimensions))
            {
                OlapReport.AddDimension(dimension);
            }
        }

        /// <summary>
        /// Replaces the user calculations and then brings the report in line with the change. Each
        /// added calc is made active in its dimension's selection. Each removed calc is taken out
        /// of a selection that holds it. Only when no calc was added or removed does it check for
        /// captions that changed under the same UniqueName.
        /// </summary>
        public void SetCalculatedMembers(IEnumerable<CalculatedMember> calculatedMembers)
        {
            var oldMembers = new List<CalculatedMember>(CalculatedMembers);
            CalculatedMembers = new UniqueList<CalculatedMember>(calculatedMembers);
            // Built after CalculatedMembers is reassigned, so dependencies resolve against the new
            // set plus the subsystem calcs.
            var allCalcs = AllCalculatedMembers();
            calculatedMembers.ForEach(c => c.UpdateDependentMembers(OlapReport, allCalcs));
            var selectionsToModify = new List<SingleDimensionSelection>();
            // ToDictionary needs each dimension to have at most one single-dimension selection, or
            // it throws.
            var selectionsInReportByDimension =
                OlapReport.Selections.SelectionsInOrder()
                    .OfType<SingleDimensionSelection>()
                    .ToDictionary(s => s.Dimension);
            // Membership uses the members' own equality, not UniqueName. A calc that is re-created
            // with the same name can therefore count as both removed and added.
            var added = calculatedMembers.Except(oldMembers);
            var removed = oldMembers.Except(calculatedMembers);
            // Collects the dimensions of both added and removed calcs. A non-empty list raises
            // SelectionChanged and also skips the caption check below.
            var addedOrRemovedDimensions = new List<Dimension>(added.Select(m => m.Dimension));
            addedOrRemovedDimensions.AddRange(removed.Select(m => m.Dimension));
            foreach (var calc in added)
            {
                SingleDimensionSelection selection;
                if (selectionsInReportByDimension.TryGetValue(calc.Dimension, out selection))
                {
                    SetActiveCalculation(selectionsToModify, selection, calc);
                }
            }
            foreach (var calc in removed)
            {
                SingleDimensionSelection selection;
                if (selectionsInReportByDimension.TryGetValue(calc.Dimension, out selection))
                {
                    var containsMembership = selection.SelectedMembers.Contains(calc);
                    if (containsMembership)
                    {
                        selection.Remove(calc);
                        if (!selectionsToModify.Contains(selection))
                            selectionsToModify.Add(selection);
                    }
                }
            }
            // Example: old {X with caption "Sales"} and new {X with caption "Revenue"} under the
            // same UniqueName means nothing was added or removed, so X lands in changedMembers and
            // only the column members are updated.
            var changedMembers = new List<CalculatedMember>();
            if (!addedOrRemovedDimensions.Any())
            {
                foreach (var calc in CalculatedMembers)
                {
                    var oldMember = oldMembers.FirstOrDefault(c => c.UniqueName == calc.UniqueName);
                    if (oldMember != null)
                    {
                        if (oldMember.Caption != calc.Caption)
                            changedMembers.Add(calc);
                    }
                }
            }
            // Selections are pushed once in a batch, and the selection-changed event follows, so
            // listeners see the updated selections.
            if (selectionsToModify.Any())
                OlapReport.Selections.SetSelections(selectionsToModify, false);
            if (addedOrRemovedDimensions.Any())
                OlapReport.OnSelectionChanged(this, new SelectionChangedEventArgs(addedOrRemovedDimensions));
            if (changedMembers.Any())
                OlapReport.UpdateColumnMembers(changedMembers);
        }

        /// <summary>
        /// Replaces every calculation of one owner: the owner's old entries are removed first, so
        /// calling twice with the same owner does not leave duplicates.
        /// </summary>
        public void SetSubsystemCalcs(CalculationOwner owner, IEnumerable<CalculatedMember> subsystemCalcs)
        {
            ClearSubsystemCalcs(new[] { owner });

            subsystemCalculatedMembers.AddRange(subsystemCalcs);
        }

        public void ClearSubsystemCalcs(params CalculationOwner[] owners)
        {
            // Copies the matches into a new list before removing, because the loop changes the
            // list it would otherwise be enumerating.
            foreach (var calc in new List<CalculatedMember>(subsystemCalculatedMembers.Where(c => owners.Contains(c.Owner))))
            {
                subsystemCalculatedMembers.Remove(calc);
            }
        }

        /// <summary>
        /// Subsystem calcs come first. Union is lazy and drops duplicates, so every enumeration
        /// reflects the lists as they are at that moment.
        /// </summary>
        public IEnumerable<CalculatedMember> AllCalculatedMembers()
        {
            return subsystemCalculatedMembers.Union(CalculatedMembers);
        }

        public IEnumerable<CalculatedMember> CalculatedMembersInDimension(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, "dimension");
            return AllCalculatedMembers().Where(c => c.Dimension == dimension);
        }

        /// <summary>
        /// A dimension with no single-dimension selection yields all of its calcs. Otherwise only
        /// the calcs its selection contains by effective member are returned.
        /// </summary>
        public IEnumerable<CalculatedMember> ActiveCalculatedMembersInDimension(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, "dimension");
            var selection = OlapReport.Selections.GetSelection(dimension) as SingleDimensionSelection;
            return CalculationsInSelection(dimension, selection);
        }

        /// <summary>
        /// Runs after deserialization. It hooks events, merges library objects that were updated
        /// since the report was saved, reloads members before migrating legacy selections, and only
        /// then reloads dimensions and fixes duplicate library ids.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            base.ResetNonPersistables(args);
            var olapArgs = (OlapResetNonPersistablesEventArgs)args;
            var report = olapArgs.Report;
            // A deserialized instance has initialized set to false, so this is where its handlers
            // get registered.
            Initialize(report, securityInfo);
            foreach (var calc in olapArgs.UpdatedLibraryObjects.OfType<CalculatedMember>())
            {
                // Added without replacing an existing calc with the same name. The UniqueList
                // decides how duplicates are handled.
                CalculatedMembers.Add(calc);
            }
            foreach (var calcDim in olapArgs.UpdatedLibraryObjects.OfType<CalculatedDimension>())
            {
                AddOrReplaceCalculatedDimension(calcDim);
            }
            ResetNonPersistablesForCalculatedMembers(args);
            MigrateActiveCalcs();
            ResetNonPersistablesForCalculatedDimensions(args);
            // Members and dimensions are passed together as a single sequence of library objects.
            LibraryPlugin.FixDuplicateIds(CalculatedMembers.Cast<ILibraryObject>().Concat(calculatedDimensions), olapArgs);
            return true;
        }

        /// <summary>
        /// Passes true as the last argument here, while the reload path passes false. Called before
        /// each report run and whenever the dimensions are replaced.
        /// </summary>
        private void UpdateCalculatedDimensionDependencies()
        {
            foreach (var calcDim in calculatedDimensions)
            {
                calcDim.UpdateDependentDimensions(OlapReport.Schema, OlapReport.CubeUniqueName, null, true);
            }
        }

        /// <summary>
        /// Pushes every variable value into every calculation, subsystem calcs included. An empty
        /// sequence changes nothing.
        /// </summary>
        public void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            Contract.RequiresNotNull(variables, "variables");
            if (variables.Any())
            {
                foreach (var calculatedMember in AllCalculatedMembers())
                {
                    foreach (var variable in variables)
                    {
                        calculatedMember.UpdateVariableValue(variable);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the cached dimension caption on each calc in step when the schema renames a
        /// dimension. Other changed elements that are not dimensions are ignored.
        /// </summary>
        private void OnCaptionsChanged(object sender, CaptionsChangedEventArgs args)
        {
            var allCalcs = AllCalculatedMembers();
            foreach (var changedDimension in args.ChangedElements.Keys.OfType<Dimension>())
            {
                foreach (var member in allCalcs.Where(c => c.Dimension == changedDimension))
                {
                    member.Dimension.Caption = changedDimension.Caption;
                }
            }
        }

        /// <summary>
        /// Hooks the schema interceptor so calculated dimensions and members are returned by
        /// dimension and member lookups, and hooks the report for run and caption events. Dispose
        /// removes the same handlers.
        /// </summary>
        public override void Initialize(Report report, ISecurityInfo securityInfo)
        {
            if (!initialized)
            {
                base.Initialize(report, securityInfo);
                var schemaInterceptor = OlapReport.Schema;
                schemaInterceptor.BeforeGetDimension.Add(OnBeforeGetDimension);
                schemaInterceptor.BeforeGetDimensions.Add(OnBeforeGetDimensions);
                schemaInterceptor.AfterGetMembers.Add(OnAfterGetMembers);
                schemaInterceptor.BeforeGetMember.Add(OnBeforeGetMember);
                schemaInterceptor.BeforeGetMemberByCode.Add(OnBeforeGetMemberByCode);
                OlapReport.BeforeReportRun += OnBeforeReportRun;
                OlapReport.CaptionsChanged.Add(OnCaptionsChanged);
                initialized = true;
            }
        }

        /// <summary>
        /// Removes every handler that Initialize added, and is skipped once disposed is set.
        /// </summary>
        public override void Dispose()
        {
            if (!disposed)
            {
                Report.BeforeReportRun -= OnBeforeReportRun;
                var schemaInterceptor = OlapReport.Schema;
                schemaInterceptor.BeforeGetDimension.Remove(OnBeforeGetDimension);
                schemaInterceptor.BeforeGetDimensions.Remove(OnBeforeGetDimensions);
                schemaInterceptor.AfterGetMembers.Remove(OnAfterGetMembers);
                schemaInterceptor.BeforeGetMember.Remove(OnBeforeGetMember);
                schemaInterceptor.BeforeGetMemberByCode.Remove(OnBeforeGetMemberByCode);
                OlapReport.BeforeReportRun -= OnBeforeReportRun;
                OlapReport.CaptionsChanged.Remove(OnCaptionsChanged);
                base.Dispose();
            }
        }
        
        /// <summary>
        /// Only items that are Dimension instances are forwarded. Each is applied to the user
        /// calculations only, not to the subsystem calcs.
        /// </summary>
        public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where  T : IQuasaRiaCreatedDimension
        {
            foreach (var dimension in dimensions)
            {
                if ((dimension as Dimension) != null)
                {
                    CalculatedMembers.ForEach(m => m.UpdateQuasaRiaCreatedDimension(dimension));
                }
            }
        }

        /// <summary>
        /// Runs in two passes. Pass one reloads each dimension and drops any that report false or
        /// throw. Pass two computes dependencies only among the dimensions that survived, then
        /// hands the final list to the report.
        /// </summary>
        private void ResetNonPersistablesForCalculatedDimensions(ResetNonPersistablesEventArgs args)
        {
            //First, update all dimensions
            foreach (var calcDim in CalculatedDimensions.ToList())
            {
                try
                {
                    if (!calcDim.ResetNonPersistables(args))
                    {
                        calculatedDimensions.Remove(calcDim);
                    }
                }
                catch (NotImplementedException ex)
                {
                    HandleCalculationLoadingError(args, calcDim, ex);
                }
                catch (CalculationException ex)
                {
                    HandleCalculationLoadingError(args, calcDim, ex);
                }
            }
            //Next update dependent dimensions.  This is done in it's own step because calc dept. dims must be fully updated first, so we instantiate
            //the calcs when determining the dependancies.
            foreach (var calcDim in CalculatedDimensions.ToList())
            {
                try
                {
                    // Passes false here, while UpdateCalculatedDimensionDependencies passes true.
                    calcDim.UpdateDependentDimensions(OlapReport.Schema, OlapReport.CubeUniqueName, null, false);
                }
                catch (CalculationException ex)
                {
                    HandleCalculationLoadingError(args, calcDim, ex);
                }
            }
            // Receives whatever is left after both passes.
            OlapReport.UpdateCalculatedDimensions(calculatedDimensions, false);
        }

        /// <summary>
        /// Runs the same two passes for user calcs: reload, then resolve dependencies. Dependency
        /// resolution sees only the members that survived, plus the subsystem calcs.
        /// </summary>
        private void ResetNonPersistablesForCalculatedMembers(ResetNonPersistablesEventArgs args)
        {
            // ToList takes a snapshot, because failures remove items from CalculatedMembers while
            // the loop is running.
            foreach (var member in CalculatedMembers.ToList())
            {
                try
                {
                    if (!member.PluginResetNonPersistables(args))
                    {
                        CalculatedMembers.Remove(member);
                    }
                }
                catch (NotImplementedException ex)
                {
                    HandleCalculationLoadingError(args, member, ex);
                }
                catch (CalculationException ex)
                {
                    HandleCalculationLoadingError(args, member, ex);
                }
            }
            var allMembers = AllCalculatedMembers();
            foreach (var member in CalculatedMembers.ToList())
            {
                try
                {
                    member.UpdateDependentMembers(OlapReport, allMembers);
                }
                catch (CalculationException ex)
                {
                    HandleCalculationLoadingError(args, member, ex);
                }
            }
        }



        /// <summary>
        /// Turns a load failure into a warning on the reset arguments instead of an exception, so
        /// one broken calc does not stop the report from loading.
        /// </summary>
        private void HandleCalculationLoadingError(ResetNonPersistablesEventArgs args, CalculatedMember member, Exception ex)
        {
            args.AddValidationMessage("The calculated member " + member.UniqueName + " could not be loaded.  Reason: " + ex.Message,
                                      ValidationLevel.Warning);
            CalculatedMembers.Remove(member);
        }

        private void HandleCalculationLoadingError(ResetNonPersistablesEventArgs args, CalculatedDimension dim, Exception ex)
        {
            args.AddValidationMessage("The calculated dimension " + dim.UniqueName + " could not be loaded.  Reason: " + ex.Message,
                                      ValidationLevel.Warning);
            calculatedDimensions.Remove(dim);
        }

        /// <summary>
        /// Lists the objects offered to the library for the requested provider. Any provider other
        /// than the two declared on the class throws.
        /// </summary>
        public IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(LibraryObjectProvider libraryObjectProvider)
        {
            var libraryObjects = new List<AvailableLibraryObject>();
            if (libraryObjectProvider == LibraryObjectProvider.CalculatedMember)
            {
                foreach (var m in CalculatedMembers)
                {
                    libraryObjects.Add(new AvailableLibraryObject(m, libraryObjectProvider));
                }
            }
            else if (libraryObjectProvider == LibraryObjectProvider.CalculatedDimension)
            {
                foreach (var d in CalculatedDimensions)
                {
                    libraryObjects.Add(new AvailableLibraryObject(d, libraryObjectProvider));
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("libraryObjectProvider");
            }
            return libraryObjects;
        }

        /// <summary>
        /// Maps an object to the provider that handles it, or None for any other type.
        /// </summary>
        public static LibraryObjectProvider HandlesObjectType(ILibraryObject libraryObject)
        {
            if (libraryObject is CalculatedMember)
                return LibraryObjectProvider.CalculatedMember;
            if (libraryObject is CalculatedDimension)
                return LibraryObjectProvider.CalculatedDimension;
            return LibraryObjectProvider.None;
        }

        /// <summary>
        /// Returns the objects that could not be loaded, members first and then dimensions.
        /// </summary>
        public IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects)
        {
            var missingCalcs = SubscribeCalculatedMembers(libraryObjects.OfType<CalculatedMember>()).ToList();
            missingCalcs.AddRange(SubscribeCalculatedDimensions(libraryObjects.OfType<CalculatedDimension>()));
            return missingCalcs;
        }

        private IEnumerable<ILibraryObject> SubscribeCalculatedDimensions(IEnumerable<CalculatedDimension> libraryObjects)
        {
            var missingDims = new List<ILibraryObject>();
            var calcsTriedWithoutDependencies = new List<CalculatedDimension>();
            foreach (var calc in libraryObjects)
            {
                AddOrReplaceCalculatedDimension(calc);
                // A dimension whose call returns true is collected for the report update below.
                // One that returns false goes into the returned list.
                var failed = calc.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(OlapReport, securityInfo));
                if (failed)
                {
                    calcsTriedWithoutDependencies.Add(calc);
                    continue;
                }
                missingDims.Add(calc);
            }
            // UpdateCalculatedDimensions is called only when at least one dimension went into that
            // list.
            if (calcsTriedWithoutDependencies.Any())
            {
                OlapReport.UpdateCalculatedDimensions(calcsTriedWithoutDependencies, false);
            }
            return missingDims;
        }

        /// <summary>
        /// Replaces by case-insensitive UniqueName and keeps the position. For example, with
        /// [A,B,C], replacing B removes it to give [A,C] and inserts at index 1 to give [A,B',C].
        /// Replacing C removes it from index 2; the count is now 2, so the new one is appended.
        /// </summary>
        private void AddOrReplaceCalculatedDimension(CalculatedDimension dimension)
        {
            var existingDimension = GetCalculatedDimension(dimension.UniqueName);
            if (existingDimension == null)
            {
                calculatedDimensions.Add(dimension);
                return;
            }
            var indexOf = calculatedDimensions.IndexOf(existingDimension);
            calculatedDimensions.Remove(existingDimension);
            if (indexOf >= calculatedDimensions.Count)
            {
                calculatedDimensions.Add(dimension);
                return;
            }
            calculatedDimensions.Insert(indexOf, dimension);
        }

        /// <summary>
        /// Loads each member, drops it into the returned list if it fails, and otherwise replaces
        /// any user calc in the same dimension with the same name ignoring case. Loaded calcs are
        /// then added to their dimension's selection, and one selection-changed event is raised for
        /// the affected dimensions.
        /// </summary>
        private IEnumerable<ILibraryObject> SubscribeCalculatedMembers(IEnumerable<CalculatedMember> libraryObjects)
        {
            var missingCalcs = new List<ILibraryObject>();
            // Built before the loop and evaluated lazily, so each dependency update sees the
            // members added so far.
            var allMembers = AllCalculatedMembers();
            var dimensions = new UniqueList<Dimension>();
            foreach (var calcMember in libraryObjects)
            {
                var loaded = calcMember.PluginResetNonPersistables(new OlapResetNonPersistablesEventArgs(OlapReport, securityInfo));
                if (!loaded)
                {
                    missingCalcs.Add(calcMember);
                    continue;
                }
                var existingCalcMember = CalculatedMembers.FirstOrDefault(c =>
                                                                          c.Dimension == calcMember.Dimension &&
                                                                          c.Name.Equals(calcMember.Name,
                                                                                        StringComparison.OrdinalIgnoreCase));
                if (existingCalcMember != null)
                {
                    CalculatedMembers.Remove(existingCalcMember);
                }
                calcMember.UpdateDependentMembers(OlapReport, allMembers);
                CalculatedMembers.Add(calcMember);
                dimensions.Add(calcMember.Dimension);
            }
            // The members that loaded. For a library object that is not a CalculatedMember, the
            // cast would throw, but only CalculatedMember objects are passed in from Subscribe.
            var memberScopedCalcs = libraryObjects.Except(missingCalcs).Cast<CalculatedMember>();
            if (memberScopedCalcs.Any())
            {
                var selectionsInReportByDimension =
                    OlapReport.Selections.SelectionsInOrder()
                        .OfType<SingleDimensionSelection>()
                        .ToDictionary(s => s.Dimension);
                var selectionsToModify = new List<ISelection>();
                
                foreach (var groupedByDimension in memberScopedCalcs.GroupBy(c => c.Dimension))
                {
                    SingleDimensionSelection selection;
                    if (selectionsInReportByDimension.TryGetValue(groupedByDimension.Key, out selection))
                    {
                        // An empty or negated selection gets no new calcs, yet it is still passed
                        // to SetSelections with the rest.
                        if (!selection.IsEmpty && !selection.Negate)
                            selection.AddRange(groupedByDimension);
                        selectionsToModify.Add(selection);
                    }
                }
                if (selectionsToModify.Any())
                    OlapReport.Selections.SetSelections(selectionsToModify, false);
            }
            if (dimensions.Any())
                OlapReport.OnSelectionChanged(this, new SelectionChangedEventArgs(dimensions));
            return missingCalcs;
        }

        /// <summary>
        /// Orders the calcs that will be evaluated: user calcs the selections make relevant, plus
        /// every subsystem calc. All calcs are passed in as well so that dependencies can be
        /// ordered against the full set.
        /// </summary>
        public IEnumerable<CalculatedMember> CalculatedMembersInOrder()
        {
            var selections = OlapReport.Selections.SelectionsInOrder();
            var relevantCalcMembers =
                CalculatedMembers.Where(m => CalculatedMemberInReportSelection(selections, m))
                    .Union(subsystemCalculatedMembers)
                    .ToList();
            var allCalculatedMembers = CalculatedMembers.Union(subsystemCalculatedMembers);
            return SortedCalculationCollection.CalculationsInOrder(relevantCalcMembers, allCalculatedMembers, true, OlapReport.AcrossAxis.Dimensions);
        }

        /// <summary>
        /// Rebinds each calc's dimension, and the dimension of every member in its dependency
        /// tuples, to the instance the schema currently returns by UniqueName. A name the schema
        /// does not know keeps its old object.
        /// </summary>
        public void PostResetNonPersistables()
        {
            foreach (var calc in CalculatedMembers)
            {
                var schemaDimension = OlapReport.Schema.GetDimension(calc.Dimension.UniqueName);
                if (schemaDimension != null)
                    calc.Dimension = schemaDimension;
                foreach (var tuple in calc.DependentOn)
                {
                    foreach (var member in tuple)
                    {
                        schemaDimension = OlapReport.Schema.GetDimension(member.Dimension.UniqueName);
                        if (schemaDimension != null)
                            member.Dimension = schemaDimension;
                    }
                }
                foreach (var conditional in calc.ConditionalCalculations)
                {
                    foreach (var tuple in conditional.Dependencies)
                    {
                        foreach (var member in tuple)
                        {
                            schemaDimension = OlapReport.Schema.GetDimension(member.Dimension.UniqueName);
                            if (schemaDimension != null)
                                member.Dimension = schemaDimension;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive lookup. It throws if uniqueName is null, because Equals is called on
        /// it.
        /// </summary>
        private CalculatedDimension GetCalculatedDimension(string uniqueName)
        {
            return calculatedDimensions.FirstOrDefault(d => uniqueName.Equals(d.UniqueName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Appends calcs only when no earlier handler marked the lookup handled, and only the calcs
        /// active in the dimension's selection.
        /// </summary>
        private void OnAfterGetMembers(object sender, GetMembersEventArgs args)
        {
            if (!args.Handled)
                args.Result.AddRange(ActiveCalculatedMembersInDimension((Dimension)args.Element));
        }

        /// <summary>
        /// A unique name that matches a calculation returns that calc. Otherwise, if the derived
        /// dimension name belongs to a calculated dimension, a non-database member is created from
        /// the member name, which serves as both of its values.
        /// </summary>
        private void OnBeforeGetMember(object sender, GetMemberEventArgs args)
        {
            if (!args.Handled)
            {
                var calc = AllCalculatedMembers().FirstOrDefault(m => m.UniqueName == args.MemberUniqueName);
                if (calc != null)
                {
                    args.Result = calc;
                    args.Handled = true;
                    return;
                }
                var dimUniqueName = NameUtils.ToDimensionUniqueName(args.MemberUniqueName);
                var dimension = CalculatedDimensions.FirstOrDefault(d => d.UniqueName == dimUniqueName);
                if (dimension != null)
                {
                    var variant = new Variant(NameUtils.ToName(args.MemberUniqueName));
                    args.Result = dimension.CreateNonDatabaseMember(variant, variant);
                    args.Handled = true;
                }
            }
        }

        private void OnBeforeGetMemberByCode(object sender, GetMemberByCodeEventArgs args)
        {
            if (!args.Handled)
            {
                // Creation is allowed only when the caller permits it. If it does not, lookup
                // falls through to matching a calc by dimension and code value.
                if (args.Dimension is CalculatedDimension && args.CanCreateNonDatabaseMember)
                {
                    args.Result = args.Dimension.CreateNonDatabaseMember(args.CodeValue, args.CodeValue);
                    args.Handled = true;
                    return;
                }
                var calc =
                    AllCalculatedMembers().FirstOrDefault(
                                                          m => m.Dimension == args.Dimension && m.CodeValue == args.CodeValue);
                if (calc != null)
                {
                    args.Result = calc;
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Fills the spec before a run. It checks that calcs off the grid are not in use, records
        /// the calc order, and works out which calculated dimensions and dependent members the
        /// across-axis user calcs need. It then adds those members to the across-axis selections.
        /// </summary>
        private void OnBeforeReportRun(object sender, BeforeReportRunEventArgs e)
        {
            var spec = (OlapReportSpec)e.ReportSpec;
            var orderedCalcs = CalculatedMembersInOrder();
            // Lazy, so the filter runs again on each enumeration.
            var calcsNotInGrid = orderedCalcs.Where(c => !spec.DimensionsInGrid.Contains(c.Dimension));
            if (calcsNotInGrid.Any())
            {
                var badCalcs = new List<CalculatedMember>();
                foreach (var calc in calcsNotInGrid)
                {
                    var selection =
                        spec.Selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimension == calc.Dimension);
                    // A calculation off the grid is reported only when its dimension has no
                    // selection or the selection actually contains it. The throw below happens
                    // only when this list ends up non-empty.
                    if (selection == null || selection.Contains(calc, RelatedMemberVariableComparison.EffectiveMember))
                        badCalcs.Add(calc);
                }
                if (badCalcs.Any())
                    throw new CalculationNotOnGridException(badCalcs);
            }
            spec.CalculationOrder.AddRange(orderedCalcs);
            // Only user calcs on across-axis dimensions feed the dependency analysis below.
            // Subsystem calcs and down-axis calcs do not.
            var acrossCalcs = new List<CalculatedMember>();
            foreach (var calcMember in spec.CalculationOrder)
            {
                if (calcMember.Owner == CalculationOwner.User && spec.AcrossAxisDimensions.Contains(calcMember.Dimension))
                {
                    acrossCalcs.Add(calcMember);
                }
            }
            // Dependencies are recomputed before the grid dimensions are collected, so they
            // reflect the current schema.
            UpdateCalculatedDimensionDependencies();
            var dimsInGrid = new UniqueList<CalculatedDimension>(CalculatedDimensions.Where(d => spec.DimensionsInGrid.Contains(d)));
            var selectionByDim = spec.Selections.OfType<SingleDimensionSelection>().ToUniqueDictionary(s => s.Dimension);
            // Also includes calculated dimensions that are off the grid but have a non-empty
            // selection. UniqueList keeps one entry per dimension.
            dimsInGrid.AddRange(selectionByDim.Where(kvp => kvp.Key is CalculatedDimension && !kvp.Value.IsEmpty).Select(kvp => (CalculatedDimension)kvp.Key));
            var dependencies = new CalculationDependencies(OlapReport.Schema, spec.Selections, spec.CubeUniqueName, false);
            dependencies.DetermineDependencies(acrossCalcs, dimsInGrid);
            var missingDims = dependencies.RequiredDimensions.OfType<CalculatedDimension>();
            var dimsInOrder = CalculationDependencies.CalculatedDimensionsInOrder(dimsInGrid.Union(missingDims));
            spec.CalculatedDimensionOrder.AddRange(dimsInOrder);

            // Dimensions that are needed by ordering or by dependencies but are not held by this
            // plugin. They are reported as a validation error, not thrown.
            var removedDims = dimsInOrder.Except(calculatedDimensions).ToList();
            if (removedDims.Any())
            {
                e.AddValidationMessage("There are calculations which depend on the following calculated dimensions which are not available: " + StringExtensions.JoinNonNullOrWhitespace(removedDims.Select(d => d.Name), ", "), ValidationLevel.Error);
            }
            foreach (var dim in dependencies.RequiredDimensions)
            {
                SingleDimensionSelection selection;
                // Dependent members are injected only into across-axis dimensions that already
                // have a single-dimension selection.
                if (spec.AcrossAxisDimensions.Contains(dim) && selectionByDim.TryGetValue(dim, out selection))
                {
                    foreach (var member in dependencies.DependentMembers(dim))
                    {
                        // A negated selection is left alone. A member that is already present by
                        // effective member is not added again.
                        if (!selection.Negate && !selection.Contains(member, RelatedMemberVariableComparison.EffectiveMember))
                        {
                            selection.Add(member, RelatedMemberVariableComparison.EffectiveMember);
                            // Injected measures are also recorded on the spec, each one once.
                            var measure = member as MeasureMember;
                            if (measure != null && !spec.InjectedMeasures.Contains(measure))
                            {
                                spec.InjectedMeasures.Add(measure);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a single-dimension selection, the calc counts when the selection contains it,
        /// provided the selection has members or the dimension is on an axis. An empty selection on
        /// an off-axis dimension gives false. With no selection, the calc counts only if its
        /// dimension is on the across or down axis.
        /// </summary>
        private bool CalculatedMemberInReportSelection(IEnumerable<ISelection> selections, CalculatedMember member)
        {
            var ret = false;
            var dimIncludedInSelection = OlapReport.AcrossAxis.Dimensions.Union(OlapReport.DownAxis.Dimensions).Contains(member.Dimension);
            var selection =
                selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimension == member.Dimension);
            if (selection != null)
            {
                if (selection.SelectedMembers.Count() > 0 || dimIncludedInSelection)
                {
                    ret = selection.Contains(member, RelatedMemberVariableComparison.EffectiveMember);
                }
            }
            else
            {
                ret = dimIncludedInSelection;
            }
            return ret;
        }

        /// <summary>
        /// Runs once per deserialized report: it adds the legacy active calcs to selections that do
        /// not already hold them, then clears the legacy map so later resets skip this step.
        /// </summary>
        private void MigrateActiveCalcs()
        {
            //this only exists for migration from old code!
            if (selectionsInDimensions != null)
            {
                var selectionsInReportByDimension =
                    OlapReport.Selections.SelectionsInOrder()
                        .OfType<SingleDimensionSelection>()
                        .ToDictionary(s => s.Dimension);
                var selectionsToModify = new List<SingleDimensionSelection>();
                foreach (var kvp in selectionsInDimensions)
                {
                    SingleDimensionSelection selection;
                    if (selectionsInReportByDimension.TryGetValue(kvp.Key, out selection))
                    {
                        foreach (var calcMember in kvp.Value)
                        {
                            SetActiveCalculation(selectionsToModify, selection, calcMember);
                        }
                    }
                }
                if (selectionsToModify.Any())
                {
                    OlapReport.Selections.SetSelections(selectionsToModify, false);
                }
                selectionsInDimensions = null;
            }
        }

        /// <summary>
        /// Adds the calc with exact matching when the selection does not already contain it by
        /// effective member and is not negated. Each changed selection is recorded once.
        /// </summary>
        private static void SetActiveCalculation(List<SingleDimensionSelection> changedSelections, SingleDimensionSelection selection, CalculatedMember calcMember)
        {
            var containsMembership = selection.Contains(calcMember, RelatedMemberVariableComparison.EffectiveMember);
            if (!containsMembership && !selection.Negate)
            {
                selection.Add(calcMember, RelatedMemberVariableComparison.Exact);
                if (!changedSelections.Contains(selection))
                    changedSelections.Add(selection);
            }
        }

        private IEnumerable<CalculatedMember> CalculationsInSelection(Dimension dimension, SingleDimensionSelection selection)
        {
            var relevantCalcMembers = new List<CalculatedMember>();
            var allRelevantCalcMembers = CalculatedMembersInDimension(dimension);

            if (selection == null)
            {
                relevantCalcMembers.AddRange(allRelevantCalcMembers);
            }
            else
            {
                relevantCalcMembers.AddRange(allRelevantCalcMembers.Where(c => selection.Contains(c, RelatedMemberVariableComparison.EffectiveMember)));
            }
            return relevantCalcMembers;
        }

        /// <summary>
        /// Appends every calculated dimension to the dimension list the schema returns.
        /// </summary>
        private void OnBeforeGetDimensions(object sender, GetDimensionsEventArgs args)
        {
            args.Result.AddRange(calculatedDimensions);
        }

        /// <summary>
        /// Marks the lookup handled only on a case-insensitive UniqueName match, so other names
        /// fall through to the schema.
        /// </summary>
        private void OnBeforeGetDimension(object sender, GetDimensionEventArgs args)
        {
            var calcDim = GetCalculatedDimension(args.DimensionUniqueName);
            if (calcDim != null)
            {
                args.Result = calcDim;
                args.Handled = true;
            }
        }
    }
}
