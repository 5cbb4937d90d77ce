/*
 * Keeps a report's variable dimensions and their members, and makes the report's schema return
 * them as if they were ordinary cube elements. Saved variables and the cube's own variables are
 * rebuilt by CacheMembers into two lookups: one from dimension unique name to variable dimension,
 * and one from dimension unique name to the variable members attached to it. The schema
 * interceptor handlers registered in Initialize answer member and dimension lookups from those
 * lookups before the schema is queried. Related-member variables are positioned relative to
 * another member by a signed shift, and their effective members are recalculated in dependency
 * order whenever values change. Initialize must run before most other methods, since it creates
 * the dimension lookup and loads the cube variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Reports.Variables;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Library;
using Newtonsoft.Json;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
    [JsonObject(MemberSerialization.OptIn)]
    [PluginPriority(PluginPriorityValue)]
    [LibraryObjectProvider(LibraryObjectProvider.Internal)]
    public class VariablesPlugin : OlapPlugin, ILibraryClientPlugin
    {
        /// <summary>
        /// Passed to the PluginPriority attribute on the class.
        /// </summary>
        private const double PluginPriorityValue = 150;

        /// <summary>
        /// Guards Initialize so handlers are registered and cube variables loaded once per
        /// instance.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Variables defined on the cube itself, filled in Initialize; they are not serialized but
        /// are merged with the saved variables for caching and report runs.
        /// </summary>
        private UniqueList<VariableDimension> cubeVariables = new UniqueList<VariableDimension>();
        /// <summary>
        /// Created only in Initialize and rebuilt by CacheMembers; methods that write to it
        /// directly need Initialize to have run first.
        /// </summary>
        private Dictionary<string, VariableDimension> variableDimensionsByUniqueName;

        /// <summary>
        /// The report's own variables, the only variable state that is saved.
        /// </summary>
        [JsonProperty]
        private UniqueList<VariableDimension> persisitedVariables = new UniqueList<VariableDimension>();

        /// <summary>
        /// Set once the one-time EditableInSelections conversion in UpgradeVariableSelections has
        /// run, so it does not run again on a later load.
        /// </summary>
        [JsonProperty]
        private bool editableInSelectionsUpgraded = false;

        /// <summary>
        /// Legacy saved list, turned into RelatedMemberDimension objects by UpgradeRelatedMembers
        /// and then cleared.
        /// </summary>
        [JsonProperty]
        private UniqueList<IVariableMember> membersInNonVariableDimensions = new UniqueList<IVariableMember>();
        /// <summary>
        /// One key can hold several members: a variable dimension's own members, plus members of
        /// related-member and member-set variables filed under the real dimension they point at.
        /// </summary>
        private MultiValueDictionary<string, IVariableMember> variableMembersByDimensionUniqueName = new MultiValueDictionary<string, IVariableMember>();

        public VariablesPlugin(OlapReport report, ISecurityInfo securityInfo)
            : base(report, securityInfo)
        {
            // Wires schema handlers and builds caches right away; the parameterless constructor
            // leaves this to a later ResetNonPersistables call.
            this.Initialize(report, securityInfo);
        }
        
        public VariablesPlugin()
            : base()
        { }

        /// <summary>
        /// Read from the LibraryObjectProvider attribute on the runtime type.
        /// </summary>
        public IEnumerable<LibraryObjectProvider> LibraryProviders
        {
            get { return LibraryObjectProviderAttribute.GetLibraryObjectProviders(this.GetType()); }
        }

        /// <summary>
        /// Returns clones so callers can edit the result without changing the plugin's saved
        /// variables.
        /// </summary>
        public IEnumerable<VariableDimension> AllVariables()
        {
            var result = new List<VariableDimension>();
            result.AddRange(this.persisitedVariables.Select(d => (VariableDimension)d.Clone()));
            return result;
        }

        /// <summary>
        /// Replaces the whole saved set, pushes the members to the report, brings the as-of-date,
        /// related-member and BoM selections in line with the new set, and finally rebuilds the
        /// lookups.
        /// </summary>
        public void SetVariables(IEnumerable<VariableDimension> dimensions)
        {
            Contract.RequiresNotNull(dimensions, "dimensions");

            this.persisitedVariables.Clear();
            this.persisitedVariables.AddRange(dimensions);
            this.UpdateVariablesInReport();
            this.UpdateAsOfDateSelection();
            this.UpdateRelatedMemberSelections();
            this.UpdateBoMSelection();
            this.CacheMembers();
        }

        /// <summary>
        /// Matches by equality against the saved variables; clearing EditableInSelections keeps
        /// UpdateRelatedMemberSelections from adding the selection back on the next SetVariables.
        /// </summary>
        public void OnSelectionRemoved(Dimension dimension)
        {
            RelatedMemberDimension relatedVariable = this.persisitedVariables.FirstOrDefault(p => p == dimension) as RelatedMemberDimension;
            if (relatedVariable != null)
            {
                relatedVariable.VariableMember.EditableInSelections = false;
            }
        }

        /// <summary>
        /// Searches only the cached members filed under the dimension's unique name and matches on
        /// the exact Name.
        /// </summary>
        public Member GetVariableMember(Dimension dimension, string name)
        {
            Contract.RequiresNotNull(dimension, "dimension");
            Contract.RequiresNotNullOrEmpty(name, "name");

            return (Member)this.variableMembersByDimensionUniqueName[dimension.UniqueName].FirstOrDefault(m => m.Name == name);
        }

        /// <summary>
        /// Saves the member inside a new RelatedMemberDimension, files it under the dimension it
        /// points at, and registers the new dimension by unique name. It then recomputes the
        /// effective member of every related variable member cached for that dimension, in
        /// dependency order. The returned set holds each member recomputed. Passing
        /// dimensionMembers lets callers reuse one schema query for several updates.
        /// </summary>
        public IEnumerable<RelatedMemberVariableMember> UpdateRelatedMemberVariableMember(RelatedMemberVariableMember relatedMemberVariableMember, IEnumerable<Member> dimensionMembers = null)
        {
            Contract.RequiresNotNull(relatedMemberVariableMember, "relatedMemberVariableMember");

            RelatedMemberDimension dimension = new RelatedMemberDimension { VariableMember = relatedMemberVariableMember };
            this.persisitedVariables.Add(dimension);
            this.variableMembersByDimensionUniqueName.Add(dimension.RelatedDimension.UniqueName, relatedMemberVariableMember);
            this.variableDimensionsByUniqueName[dimension.UniqueName] = dimension;

            IEnumerable<RelatedMemberVariableMember> cachedVariableMembers = this.GetMembers(dimension.RelatedDimension).OfType<RelatedMemberVariableMember>();
            foreach (RelatedMemberVariableMember m in cachedVariableMembers)
            {
                if (m.RelatedMember == relatedMemberVariableMember)
                {
                    m.RelatedMember = relatedMemberVariableMember;
                }
            }

            // Shared by the recursive walk so each member is recomputed once, even when it is
            // reachable through several dependency chains.
            HashSet<RelatedMemberVariableMember> updatedMembers = new HashSet<RelatedMemberVariableMember>();
            RelatedMemberVariableDependencyCalculator calculator = new RelatedMemberVariableDependencyCalculator(cachedVariableMembers);
            if (dimensionMembers == null)
            {
                // Fetched once here and reused for every member below, rather than queried per
                // member.
                dimensionMembers = this.GetMembersFromSchema(dimension.RelatedDimension);
            }
            foreach (RelatedMemberVariableMember m in cachedVariableMembers)
            {
                this.UpdateRelatedEffectiveMembersRecursive(m, updatedMembers, calculator, dimensionMembers);
            }

            return updatedMembers;
        }

        /// <summary>
        /// Resolves the member that a related-member variable stands for. With a shift of zero it
        /// is the related member itself, or that member's own effective member when the related
        /// member is another related variable, so chains resolve through members that are already
        /// computed. Otherwise it steps the given number of places forward or back through the
        /// dimension's plain members, sorted by code value.
        /// </summary>
        public void SetEffectiveMember(RelatedMemberVariableMember member, IEnumerable<Member> dimensionMembers = null)
        {
            Member related = member.RelatedMember;
            if (member.MemberShiftValue == 0) // current
            {
                RelatedMemberVariableMember rmMember = related as RelatedMemberVariableMember;
                member.EffectiveMember = rmMember == null ? related : rmMember.EffectiveMember;
                return;
            }
            else
            {
                // Shifting starts from the resolved member of a chained variable, not from the
                // variable object.
                if(related is RelatedMemberVariableMember)
                {
                    related = ((RelatedMemberVariableMember)related).EffectiveMember;
                }

                if (dimensionMembers == null)
                {
                    dimensionMembers = this.GetMembersFromSchema(member.Dimension);
                }
                int relatedIndex;
                // Calculated members and related variable members are left out, members with the
                // same code value collapse to one entry, and the rest are sorted by code value, so
                // a shift counts distinct stored members only.
                List<Member> sorted = dimensionMembers.Except(dimensionMembers.OfType<CalculatedMember>()).Except(dimensionMembers.OfType<RelatedMemberVariableMember>()).ToUniqueDictionary<Member, Variant>(m => m.CodeValue).Values.OrderBy(m => m.CodeValue).ToList();
                // FindIndex gives -1 when the related member is missing or null, so a positive
                // shift then starts from the first member and a negative shift falls out of range
                // at once.
                relatedIndex = sorted.FindIndex(m => m.CodeValue == related?.CodeValue);

                int index, i;
                // Example with sorted codes 1,2,3,4 and related code 2 at index 1, shift +2: index
                // starts at 2, the first pass picks code 3, the second pass picks code 4, and the
                // effective member is code 4.
                if (member.MemberShiftValue > 0)
                {
                    index = relatedIndex + 1;
                    for (i = 0; i < member.MemberShiftValue; i++)
                    {
                        if (index < sorted.Count)
                        {
                            Member m = sorted[index];
                            // A skipped member does not count toward the shift: i is stepped back
                            // so the loop runs an extra pass. In the example above, skipping code
                            // 3 means code 4 is picked on the first counted pass and the second
                            // pass reaches index 4, past the end.
                            if(!member.OffsetMembersToSkip.IsEmpty && member.OffsetMembersToSkip.Contains(m, RelatedMemberVariableComparison.EffectiveMember))
                            {
                                i--;
                            }
                            else
                            {
                                member.EffectiveMember = m;
                            }
                            index++;
                        }
                        else
                        {
                            // Running past the last member gives the dimension's out-of-range
                            // marker member instead of the last member reached.
                            member.EffectiveMember = RelatedVariableOutOfRangeMember.Get(member.Dimension);
                            return;
                        }
                    }
                    return;
                }
                else
                {
                    // Mirror of the forward case. From code 2 with shift -1, index 0 is checked
                    // and code 1 becomes the effective member; shift -2 would reach index -1 and
                    // give the out-of-range member.
                    index = relatedIndex - 1;
                    for (i = 0; i > member.MemberShiftValue; i--)
                    {
                        if (index >= 0 && index < sorted.Count)
                        {
                            Member m = sorted[index];
                            if (!member.OffsetMembersToSkip.IsEmpty && member.OffsetMembersToSkip.Contains(m, RelatedMemberVariableComparison.EffectiveMember))
                            {
                                // A skipped member again does not count, so the loop gets one more
                                // pass toward the start.
                                i++;
                            }
                            else
                            {
                                member.EffectiveMember = m;
                            }
                            index--;
                        }
                        else
                        {
                            member.EffectiveMember = RelatedVariableOutOfRangeMember.Get(member.Dimension);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies into a new list so callers can enumerate it while the cache is being changed; a
        /// dimension with no cached members gives an empty list.
        /// </summary>
        internal IEnumerable<IVariableMember> GetMembers(Dimension dimension)
        {
            List<IVariableMember> result = new List<IVariableMember>();
            IEnumerable<IVariableMember> members;
            if (this.variableMembersByDimensionUniqueName.TryGetValue(dimension.UniqueName, out members))
            {
                result.AddRange(members);
            }
            return result;
        }

        /// <summary>
        /// Copies variable values from the source members onto this plugin's members with the same
        /// unique name, and skips source members with no match. ToDictionary throws if two cached
        /// members share a unique name.
        /// </summary>
        internal void DrillThroughOnVariableValues(Dimension dimension, IEnumerable<IVariableMember> sourceMembers)
        {
            bool editable = false;
            Dictionary<string, IVariableMember> targetMembers = this.GetMembers(dimension).ToDictionary(m => m.UniqueName);
            foreach (IVariableMember sourceMember in sourceMembers)
            {
                IVariableMember member;
                if (targetMembers.TryGetValue(sourceMember.UniqueName, out member))
                {
                    Member m = member as Member;
                    if (m != null)
                    {
                        // The call comes before the || so every matching member is updated even
                        // after one has already reported a change.
                        editable = m.UpdateVariableValue(sourceMember) || editable;
                    }
                }
            }

            if (editable)
            {
                // Related variables on this dimension are recomputed only when at least one value
                // actually changed.
                this.UpdateRelatedEffectiveMembers(dimension);
            }
        }

        /// <summary>
        /// Saves the dimension and pushes only its first member to the report; the lookups are not
        /// rebuilt here.
        /// </summary>
        public void UpdateBoMVariable(BOMPartVariableDimension dimension)
        {
            this.persisitedVariables.Add(dimension);
            this.OlapReport.UpdateVariables(new IVariableMember[] { dimension.Members.First() });
        }

        /// <summary>
        /// Same pattern as UpdateBoMVariable: save the dimension and push its first member only.
        /// </summary>
        public void UpdateAsOfDate(AsOfDateVariableDimension dimension)
        {
            this.persisitedVariables.Add(dimension);
            this.OlapReport.UpdateVariables(new IVariableMember[] { dimension.Members.First() });
        }

        /// <summary>
        /// When no as-of-date variable exists, it returns false and the out value is 500 years
        /// after the current local time.
        /// </summary>
        public bool TryGetAsOfDate(out DateTime asOfDate)
        {
            bool result = false;
            asOfDate = System.DateTime.Now.AddYears(500);
            AsOfDateVariableMember asOfDateMember = this.AsOfDateMember();
            if(asOfDateMember != null)
            {
                asOfDate = asOfDateMember.AsOfDate;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Uses the first saved as-of-date dimension only; First throws if that dimension holds no
        /// AsOfDateVariableMember.
        /// </summary>
        public AsOfDateVariableMember AsOfDateMember()
        {
            AsOfDateVariableMember asOfDateMember = null;
            AsOfDateVariableDimension asOfDim = this.persisitedVariables.OfType<AsOfDateVariableDimension>().FirstOrDefault();
            if (asOfDim != null)
            {
                asOfDateMember = asOfDim.Members.OfType<AsOfDateVariableMember>().First();
            }
            return asOfDateMember;
        }

        /// <summary>
        /// True when there is a constant variable, or a related-member variable shown in the simple
        /// variables view, or an as-of-date variable that no report selection covers.
        /// </summary>
        public bool HasRuntimeEditableVariables()
        {
            bool hasPrimedEditableVariables = this.persisitedVariables.OfType<ConstantVariableDimension>().Any()
                    || this.persisitedVariables.OfType<RelatedMemberDimension>().Any(d => d.VariableMember.VisibleInSimpleVariablesView);
            if (!hasPrimedEditableVariables)
            {
                IEnumerable<AsOfDateVariableDimension> asOfDims = this.persisitedVariables.OfType<AsOfDateVariableDimension>();
                if (asOfDims.Any())
                {
                    IEnumerable<ISelection> selections = this.OlapReport.Selections.SelectionsInOrder();
                    foreach (AsOfDateVariableDimension asOfDim in asOfDims)
                    {
                        // An as-of-date variable that already has a selection is edited through
                        // that selection, so it does not count here.
                        if (!selections.Any(s => s.ContainsDimension(asOfDim)))
                        {
                            hasPrimedEditableVariables = true;
                        }
                    }
                }
            }
            return hasPrimedEditableVariables;
        }

        #region PluginBase

        /// <summary>
        /// Order matters here. Legacy related members are turned into dimensions before Initialize
        /// caches members, so they get cached. Updated library variables are added and cached
        /// before each saved variable resets itself. The editable flag upgrade comes last, so it
        /// also covers the upgraded and added related dimensions.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            base.ResetNonPersistables(args);
            this.UpgradeRelatedMembers();

            // The cast throws if the args are not OLAP reset args.
            OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs)args;
            this.Initialize(olapArgs.Report, olapArgs.SecurityInfo);

            if (olapArgs.UpdatedLibraryObjects.OfType<VariableDimension>().Any())
            {
                foreach (VariableDimension dim in olapArgs.UpdatedLibraryObjects.OfType<VariableDimension>())
                {
                    this.persisitedVariables.Add(dim);
                }

                this.CacheMembers();
            }

            foreach (VariableDimension v in this.persisitedVariables)
            {
                v.ResetNonPersistables(args);
            }

            this.UpgradeVariableSelections();

            return true;
        }

        /// <summary>
        /// Separate from ResetNonPersistables so member values are pushed to the report only after
        /// the reset pass has finished.
        /// </summary>
        public void PostResetNonPersistables()
        {
            this.UpdateVariablesInReport();
        }

        /// <summary>
        /// Skips the report call when no saved variable has members.
        /// </summary>
        public void UpdateVariablesInReport()
        {
            IEnumerable<IVariableMember> members = this.persisitedVariables.SelectMany(d => d.Members);
            if (members.Any())
            {
                this.OlapReport.UpdateVariables(members.ToList());
            }
        }

        /// <summary>
        /// Groups by dimension so the schema is queried once per dimension, and the result is
        /// shared by every member in the group.
        /// </summary>
        public UniqueList<IVariableMember> UpdateRelatedMemberVariableMembers(IEnumerable<RelatedMemberVariableMember> relatedMembers)
        {
            UniqueList<IVariableMember> updatedMembers = new UniqueList<IVariableMember>();
            foreach (var grp in relatedMembers.GroupBy(v => v.Dimension))
            {
                IEnumerable<Member> dimensionMembers = this.GetMembersFromSchema(grp.Key);
                foreach (RelatedMemberVariableMember member in grp)
                {
                    IEnumerable<RelatedMemberVariableMember> updated = this.UpdateRelatedMemberVariableMember(member, dimensionMembers);
                    updatedMembers.AddRange(updated);
                }
            }
            return updatedMembers;
        }

        /// <summary>
        /// Only variable dimensions are handled, and they are handled by the internal provider.
        /// </summary>
        public static LibraryObjectProvider HandlesObjectType(ILibraryObject libraryObject)
        {
            return libraryObject is VariableDimension ? LibraryObjectProvider.Internal : LibraryObjectProvider.None;
        }

        #endregion

        #region IOlapPlugin implementation
        /// <summary>
        /// Throws CubeNotFoundException when the report's cube is missing; in that case initialized
        /// stays false, so a later call tries again.
        /// </summary>
        public override void Initialize(Report report, ISecurityInfo securityInfo)
        {
            if (!this.initialized)
            {
                base.Initialize(report, securityInfo);
                SchemaInterceptor schema = this.OlapReport.Schema;
                schema.BeforeGetMembers.Add(this.BeforeGetMembers, 0);
                schema.BeforeGetMember.Add(this.BeforeGetMember, 0);
                schema.BeforeGetMemberByCode.Add(this.BeforeGetMemberByCode, 0);
                schema.AfterGetDimensions.Add(this.AfterGetDimensions, 0);
                schema.BeforeGetDimension.Add(this.BeforeGetDimension, 0);
                // Each handler added here must be removed in Dispose, which lists the same set.
                report.BeforeReportRun += this.BeforeReportRun;

                this.variableDimensionsByUniqueName = new Dictionary<string, VariableDimension>();
                Cube cube = schema.GetCube(this.OlapReport.CubeUniqueName);
                if (cube == null)
                {
                    throw new CubeNotFoundException { CubeName = this.OlapReport.CubeUniqueName };
                }
                // The foreach casts each cube variable to SqlVariableDimension, so any other
                // variable type there throws.
                foreach (SqlVariableDimension dim in cube.Variables)
                {
                    this.cubeVariables.Add(dim);
                }
                this.CacheMembers();

                this.initialized = true;
            }
        }

        /// <summary>
        /// Detaches every handler Initialize attached, so a disposed plugin no longer answers
        /// schema lookups; the disposed flag comes from the base class.
        /// </summary>
        public override void Dispose()
        {
            if (!this.disposed)
            {
                SchemaInterceptor schema = this.OlapReport.Schema;
                schema.BeforeGetMembers.Remove(this.BeforeGetMembers);
                schema.BeforeGetMember.Remove(this.BeforeGetMember);
                schema.BeforeGetMemberByCode.Remove(this.BeforeGetMemberByCode);
                schema.AfterGetDimensions.Remove(this.AfterGetDimensions);
                schema.BeforeGetDimension.Remove(this.BeforeGetDimension);
                this.OlapReport.BeforeReportRun -= this.BeforeReportRun;
                base.Dispose();
            }
        }
        #endregion

        #region ILibraryClientPlugin implementation
        /// <summary>
        /// Offers every saved variable that is a library object, all under the provider that was
        /// passed in.
        /// </summary>
        public IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(LibraryObjectProvider libraryObjectProvider)
        {
            List<AvailableLibraryObject> availableObjects = new List<AvailableLibraryObject>();
            foreach (ILibraryObject dim in this.persisitedVariables.OfType<ILibraryObject>())
            {
                availableObjects.Add(new AvailableLibraryObject(dim, libraryObjectProvider));
            }
            return availableObjects;
        }

        /// <summary>
        /// A subscribed variable replaces any saved variable with the same name, compared without
        /// case. It is reset against this report before being saved, and the lookups are rebuilt
        /// once after the loop.
        /// </summary>
        public IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects)
        {
            List<ILibraryObject> subscribed = new List<ILibraryObject>();
            foreach (ILibraryObject libraryObject in libraryObjects)
            {
                // The cast throws for library objects that are not variable dimensions.
                VariableDimension dimension = (VariableDimension)libraryObject;
                VariableDimension existing = this.persisitedVariables.FirstOrDefault(v => v.Name.Equals(libraryObject.Name, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    this.persisitedVariables.Remove(existing);
                    this.CacheMembers();
                }
                dimension.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(this.OlapReport, this.securityInfo));
                this.persisitedVariables.Add(dimension);
            }
            if (libraryObjects.Any())
            {
                this.CacheMembers();
            }
            return subscribed;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Gives the report spec clones of every saved and cube variable, so the run cannot change
        /// plugin state. It then writes the current as-of date into each as-of-date member in the
        /// spec's selections, including range endpoints. When there is no as-of-date variable, the
        /// date written is the far-future default from TryGetAsOfDate.
        /// </summary>
        private void BeforeReportRun(object sender, Core.Reports.EventArgs.BeforeReportRunEventArgs args)
        {
            OlapReportSpec spec = (OlapReportSpec)args.ReportSpec;
            IEnumerable<VariableDimension> allVars = this.persisitedVariables.Union(this.cubeVariables);
            spec.Variables = new List<VariableDimension>(allVars.Select(v => (VariableDimension)v.Clone()));
            DateTime asOfDate;
            this.TryGetAsOfDate(out asOfDate);
            foreach (ISelectionHasSelectedMembers selection in spec.Selections.OfType<ISelectionHasSelectedMembers>())
            {
                foreach (Member member in selection.SelectedMembers)
                {
                    QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates.AsOfDateMember asOfDateMember = member as QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates.AsOfDateMember;
                    if (asOfDateMember != null)
                    {
                        asOfDateMember.Value = asOfDate;
                    }
                    RangeMember rangeMember = member as RangeMember;
                    if (rangeMember != null)
                    {
                        if (rangeMember.StartMember is QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates.AsOfDateMember)
                        {
                            ((QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates.AsOfDateMember)rangeMember.StartMember).Value = asOfDate;
                        }
                        if (rangeMember.EndMember is QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates.AsOfDateMember)
                        {
                            ((QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates.AsOfDateMember)rangeMember.EndMember).Value = asOfDate;
                        }
                    }
                }
            }
        }

        private void BeforeGetMemberByCode(object sender, GetMemberByCodeEventArgs args)
        {
            // Answers from cached variable members matched by code value.
            IVariableMember member = this.variableMembersByDimensionUniqueName[args.Dimension.UniqueName].FirstOrDefault(m => m.CodeValue == args.CodeValue);
            if (member == null)
            {
                // When nothing matches, the lookup is stopped only for variable dimensions, which
                // exist only here; other dimensions fall through to the schema.
                args.Handled = args.Dimension is VariableDimension;
            }
            else
            {
                args.Result = (Member)member;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Lets the schema resolve a variable dimension by unique name, including related-member
        /// dimensions that AfterGetDimensions leaves out.
        /// </summary>
        private void BeforeGetDimension(object sender, GetDimensionEventArgs args)
        {
            VariableDimension dimension;
            if (this.variableDimensionsByUniqueName.TryGetValue(args.DimensionUniqueName, out dimension))
            {
                args.Result = dimension;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Adds the cached variable dimensions to the schema's dimension list, except
        /// related-member ones.
        /// </summary>
        private void AfterGetDimensions(object sender, GetDimensionsEventArgs args)
        {
            ICollection<VariableDimension> dims = this.variableDimensionsByUniqueName.Values;
            IEnumerable<RelatedMemberDimension> relatedDims = dims.OfType<RelatedMemberDimension>();
            IEnumerable<VariableDimension> nonRelatedMemberDimensions = dims.Except(relatedDims);
            args.Result.AddRange(nonRelatedMemberDimensions);
        }

        private void BeforeGetMember(object sender, GetMemberEventArgs args)
        {
            // The owning dimension's unique name is worked out from the member unique name so the
            // right cache bucket is searched.
            string dimensionUniqueName = NameUtils.ToDimensionUniqueName(args.MemberUniqueName);
            IVariableMember member = this.variableMembersByDimensionUniqueName[dimensionUniqueName].FirstOrDefault(m => m.UniqueName == args.MemberUniqueName);
            if (member == null)
            {
                // An unknown member of a known variable dimension is reported as handled with no
                // result, so the schema is not asked for it.
                args.Handled = this.variableDimensionsByUniqueName.ContainsKey(dimensionUniqueName);
            }
            else
            {
                args.Result = (Member)member;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Adds the cached variable members for the dimension ahead of any schema members.
        /// </summary>
        private void BeforeGetMembers(object sender, GetMembersEventArgs args)
        {
            Dimension dimension = args.Element as Dimension;
            if (dimension != null)
            {
                IEnumerable<Member> members = this.variableMembersByDimensionUniqueName[dimension.UniqueName].Cast<Member>();
                args.Result.AddRange(members);
                args.Handled = dimension is VariableDimension; // we need to process the VariableDimension's members/elements if there is no selected member (even if there are default members)
            }
        }

        /// <summary>
        /// Keeps exactly one as-of-date selection in step with the saved variables: a default
        /// selection is added when the variable exists without one, and removed when the variable
        /// is gone.
        /// </summary>
        private void UpdateAsOfDateSelection()
        {
            AsOfDateVariableDimension asOfDimension = this.persisitedVariables.OfType<AsOfDateVariableDimension>().FirstOrDefault();
            AsOfDateVariableSelection asOfSelection = this.OlapReport.Selections.SelectionsInOrder().OfType<AsOfDateVariableSelection>().FirstOrDefault();

            if (asOfSelection == null && asOfDimension != null)
            {
                QuasaRia.Core.Olap.Selections.Selection newSelection = this.OlapReport.Selections.DefaultSelection(asOfDimension);
                this.OlapReport.Selections.SetSelection(newSelection);
            }
            else if (asOfSelection != null && asOfDimension == null)
            {
                this.OlapReport.Selections.RemoveSelection(asOfSelection);
            }
        }

        /// <summary>
        /// Only removes a BoM selection whose variable is gone; it never adds one.
        /// </summary>
        private void UpdateBoMSelection()
        {
            BOMPartVariableDimension bomPartVariableDim = this.persisitedVariables.OfType<BOMPartVariableDimension>().FirstOrDefault();
            BOMPartVariableSelection bomSelection = this.OlapReport.Selections.SelectionsInOrder().OfType<BOMPartVariableSelection>().FirstOrDefault();
            
            if (bomSelection != null && bomPartVariableDim == null)
            {
                this.OlapReport.Selections.RemoveSelection(bomSelection);
            }
        }

        private void UpdateRelatedMemberSelections()
        {
            var selections = this.OlapReport.Selections;
            IEnumerable<RelatedMemberVariableSelection> relatedMemberSelections = selections.SelectionsInOrder().OfType<RelatedMemberVariableSelection>();
            // Built before any removal, so dimensions whose selection is removed in the first loop
            // are not added back by the second; ToDictionary throws on two selections for one
            // dimension.
            Dictionary<Dimension, RelatedMemberVariableSelection> selectionsByDimension = relatedMemberSelections.ToDictionary(s => s.Dimension);
            IEnumerable<RelatedMemberDimension> relatedMemberDimensions = this.persisitedVariables.OfType<RelatedMemberDimension>().Where(d => d.VariableMember.EditableInSelections);

            // The pending work is copied into a list first because the query reads the live
            // selections that RemoveSelection changes.
            foreach (RelatedMemberVariableSelection s in new List<RelatedMemberVariableSelection>(relatedMemberSelections.Where(s => !relatedMemberDimensions.Contains(s.Dimension))))
            {
                selections.RemoveSelection(s);
            }

            // Each editable related-member dimension with no selection gets the default selection
            // for that dimension.
            foreach (RelatedMemberDimension d in new List<RelatedMemberDimension>(relatedMemberDimensions.Where(d => !selectionsByDimension.ContainsKey(d))))
            {
                var defaultSelection = selections.DefaultSelection(d);
                selections.SetSelection(defaultSelection);
            }
        }

        /// <summary>
        /// Recomputes every related variable member cached for the dimension; the schema is not
        /// queried when there are none.
        /// </summary>
        private void UpdateRelatedEffectiveMembers(Dimension dimension)
        {
            IEnumerable<RelatedMemberVariableMember> cachedVariableMembers = this.GetMembers(dimension).OfType<RelatedMemberVariableMember>();
            if (cachedVariableMembers.Any())
            {
                HashSet<RelatedMemberVariableMember> updatedMembers = new HashSet<RelatedMemberVariableMember>();
                RelatedMemberVariableDependencyCalculator calculator = new RelatedMemberVariableDependencyCalculator(cachedVariableMembers);
                IEnumerable<Member> dimensionMembers = this.GetMembersFromSchema(dimension);
                foreach (RelatedMemberVariableMember m in cachedVariableMembers)
                {
                    this.UpdateRelatedEffectiveMembersRecursive(m, updatedMembers, calculator, dimensionMembers);
                }
            }
        }

        /// <summary>
        /// A member is marked done before it is computed, so a dependency cycle ends instead of
        /// recursing forever. It is computed before its dependents, so they read its new effective
        /// member.
        /// </summary>
        private void UpdateRelatedEffectiveMembersRecursive(RelatedMemberVariableMember member, HashSet<RelatedMemberVariableMember> doneMembers, RelatedMemberVariableDependencyCalculator dependencyCalculator, IEnumerable<Member> dimensionMembers)
        {
            if (!doneMembers.Contains(member))
            {
                doneMembers.Add(member);
                this.SetEffectiveMember(member, dimensionMembers);
                foreach (RelatedMemberVariableMember m in dependencyCalculator.Dependents(member))
                {
                    this.UpdateRelatedEffectiveMembersRecursive(m, doneMembers, dependencyCalculator, dimensionMembers);
                }
            }
        }

        private IEnumerable<Member> GetMembersFromSchema(Dimension dimension)
        {
            // Selections on the dimension itself are left out, so the members used for shifting
            // are not narrowed by that dimension's own filter.
            IEnumerable<ISelection> selections = this.OlapReport.Selections.SelectionsInOrder().Where(s => !s.ContainsDimension(dimension));
            GetMembersArgs args = new GetMembersArgs(this.OlapReport.CubeUniqueName, dimension, selections);
            return this.OlapReport.Schema.GetMembers(args);
        }

        private void UpgradeVariableSelections()
        {
            // We need a new flag because VisibleInSimpleVariablesView has changed in purpose. 
            // Historically related member variables that were hidden only showed as a 'value', but they were actually editable.
            // Variables that are not visible in the simple variable view must be cleared by the end user before they
            // can be displayed.
            if (!this.editableInSelectionsUpgraded)
            {
                // Each saved related-member dimension takes its editable flag from its visibility
                // flag.
                foreach (RelatedMemberDimension dim in this.persisitedVariables.OfType<RelatedMemberDimension>())
                {
                    dim.VariableMember.EditableInSelections = dim.VariableMember.VisibleInSimpleVariablesView;
                }
                // Saved with the report, so later loads keep any editable flags changed since this
                // upgrade.
                this.editableInSelectionsUpgraded = true;
            }
        }

        private void UpgradeRelatedMembers()
        {
            // In a previous upgrade we need to change the behaviour of related members.
            // Our first attempted entailed adding RelatedMemberDimension objects to the list of 
            // variable dimensions, however the newly added variables would override existing variables
            // in the cube. Instead (as we had already seen happen in rare cases)
            // we recreate the RelatedMemberDimensions in the ResetNonPersistables method.
            if (this.membersInNonVariableDimensions?.Any()??false)
            {
                foreach (RelatedMemberVariableMember member in this.membersInNonVariableDimensions.Cast<RelatedMemberVariableMember>())
                {
                    RelatedMemberDimension dimension = new RelatedMemberDimension { VariableMember = member };
                    this.persisitedVariables.Add(dimension);
                }
            }
            // Cleared after the conversion, so a later reset does not add the same dimensions
            // again.
            this.membersInNonVariableDimensions = null;
        }

        /// <summary>
        /// Rebuilds both lookups from the saved variables followed by the cube variables. Union
        /// yields the saved ones first, so a cube variable that shares a unique name but is not
        /// equal to the saved one replaces it in the dimension lookup.
        /// </summary>
        private void CacheMembers()
        {
            this.variableDimensionsByUniqueName.Clear();
            this.variableMembersByDimensionUniqueName.Clear();

            foreach (VariableDimension v in this.persisitedVariables.Union(this.cubeVariables))
            {
                this.variableDimensionsByUniqueName[v.UniqueName] = v;
                // Assigning replaces any bucket already under this name.
                this.variableMembersByDimensionUniqueName[v.UniqueName] = v.Members.ToList();
                RelatedMemberDimension rmDim = v as RelatedMemberDimension;
                if (rmDim != null)
                {
                    foreach (IVariableMember m in v.Members)
                    {
                        // Related-member variable members are also filed under the real dimension
                        // they point at, so member lookups on that dimension return them.
                        this.variableMembersByDimensionUniqueName.Add(rmDim.RelatedDimension.UniqueName, m);
                    }
                }
                foreach (MemberSetVariableMember memberSet in v.Members.OfType<MemberSetVariableMember>())
                {
                    // Member-set variables are filed under the dimension of their member set, in
                    // the same way.
                    this.variableMembersByDimensionUniqueName.Add(memberSet.Dimension.UniqueName, memberSet);
                }
            }
        }
        #endregion
    }
}
