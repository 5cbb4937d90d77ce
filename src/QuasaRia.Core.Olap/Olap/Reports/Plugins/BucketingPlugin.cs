using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Library;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Reports.Plugins
{
    /// <summary>
    ///     This plugin provides a general mechanism for defining new dimensions and members not
    ///     from the database cube, but from the selections made by the user itself. This plugin
    ///     handles OLAP operations related specifically to bucketing dimensions and members
    ///     and also subscribes to relevant event handlers of the <see cref="OlapReport"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [PluginPriority(PluginPriorityValue)]
    [LibraryObjectProvider(LibraryObjectProvider.Bucketing)]
    public class BucketingPlugin : OlapPlugin, ILibraryClientPlugin
    {
        /// <summary>
        /// Read by the PluginPriority attribute to order this plugin among the report's other
        /// plugins.
        /// </summary>
        private const double PluginPriorityValue = 50;
        /// <summary>
        /// Guards Initialize so the schema handlers are added only once, even when it is called
        /// both by the constructor and again later.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Gets the bucketing dimensions this plugin has created for the report.
        /// </summary>
        public IEnumerable<BucketingDimension> Dimensions => bucketingDimensions;

        /// <summary>
        /// Gets the library object providers of this plugin.
        /// </summary>
        public IEnumerable<LibraryObjectProvider> LibraryProviders => LibraryObjectProviderAttribute.GetLibraryObjectProviders(this.GetType());

        /// <summary>
        /// The bucketing dimensions of the report.
        /// </summary>
        [JsonProperty]
        private List<BucketingDimension> bucketingDimensions = new List<BucketingDimension>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BucketingPlugin"/> class.
        /// </summary>
        /// <param name="report"></param>
        /// <param name="securityInfo"></param>
        /// <exception cref="InvalidParameterException">Is thrown when any of the arguments is null.</exception>
        public BucketingPlugin(OlapReport report, ISecurityInfo securityInfo)
            : base(report, securityInfo)
        {
            // Hooks the report events right away; the parameterless constructor skips this, so a
            // deserialized plugin has no handlers until Initialize is called.
            this.Initialize(report, securityInfo);
        }

        /// <summary>
        /// Constructor to allow serialization.
        /// </summary>
        public BucketingPlugin()
        { }

        /// <summary>
        /// Sets the bucketing dimensions in this plugin.
        /// </summary>
        /// <param name="dimensions">The bucketing dimensions to set.</param>
        /// <exception cref="InvalidParameterException">Raised when <paramref name="dimensions"/> is null.</exception>
        public void SetDimensions(IEnumerable<BucketingDimension> dimensions)
        {
            Contract.RequiresNotNull(dimensions, nameof(dimensions));
            // The list is cleared and then refilled rather than swapped, so Dimensions keeps
            // pointing at the same list.
            this.bucketingDimensions.Clear();
            this.bucketingDimensions.AddRange(dimensions);
        }

        /// <summary>
        /// Updates the common date bucketing dimensions and their members.
        /// </summary>
        /// <param name="dimension">The dimension that needs to be used to update the bucketing members.</param>
        public void UpdateFixedDate(BucketingFixedDateVariableDimension dimension)
        {
            // A dimension that is missing or is not a common date dimension leaves the plugin
            // unchanged; a null argument is not checked and throws.
            var commonDateBucketingDimension = this.bucketingDimensions.FirstOrDefault(d => d.Equals(dimension.BucketingDimension)) as ICommonDateBucketingDimension;
            if (commonDateBucketingDimension?.StartingDate is AttributeMember attribute)
            {
                attribute.CodeValue = dimension.VariableMember.CodeValue;
                // Ranges depend on the starting date, so they are worked out again straight after
                // the code value changes.
                commonDateBucketingDimension.CalculateRanges();
            }
        }

        /// <summary>
        /// Updates the variables for the bucketing dimensions if the variables exists and are editable in the selections area.
        /// </summary>
        /// <param name="variables">The available variables.</param>
        public void UpdateVariables(UniqueList<IVariableMember> variables)
        {
            foreach (var bucketingDimension in this.bucketingDimensions)
            {
                bucketingDimension.UpdateVariables(variables);
            }
        }

        /// <summary>
        /// Replaces the updated library dimensions in this plugin and calls <see cref="OlapReport.UpdateBucketingDimensions"/>
        /// on them, then calls <see cref="BucketingDimension.ResetNonPersistables"/> on the dimensions in this plugin
        /// and removes those that fail.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var result = base.ResetNonPersistables(args);
            var olapArgs = (OlapResetNonPersistablesEventArgs)args;
            // Only bucketing dimensions among the updated library objects are taken; other object
            // types are left for other plugins.
            var updatedDimensions = olapArgs.UpdatedLibraryObjects.OfType<BucketingDimension>();
            if (updatedDimensions.Any())
            {
                // first replace the updated dimensions in this plugin.
                foreach (var dimension in updatedDimensions)
                {
                    // Replacing first means the reset loop below runs on the new library copies,
                    // not on the stale ones.
                    this.ReplaceBucketingDimension(dimension);
                }

                this.OlapReport.UpdateBucketingDimensions(updatedDimensions, false);
            }

            // Failed dimensions are gathered first and removed afterwards, because removing from
            // the list during the foreach would throw.
            var dimensionsToRemove = new List<BucketingDimension>();
            foreach (var dimension in this.bucketingDimensions)
            {
                if (!dimension.ResetNonPersistables(olapArgs))
                {
                    dimensionsToRemove.Add(dimension);
                }
            }

            foreach (var dimension in dimensionsToRemove)
            {
                this.bucketingDimensions.Remove(dimension);
            }

            return result;
        }

        /// <summary>
        /// Unhooks event handlers that this class subscribes to.
        /// </summary>
        public override void Dispose()
        {
            // The disposed flag makes a second Dispose do nothing, so handlers are never removed
            // twice.
            if (!this.disposed)
            {
                this.Report.BeforeReportRun -= this.OnBeforeReportRun;
                var schemaInterceptor = this.OlapReport.Schema;
                // This removes the same five handlers that Initialize added and must be kept in
                // step with it.
                schemaInterceptor.BeforeGetDimension.Remove(this.OnBeforeGetDimension);
                schemaInterceptor.BeforeGetDimensions.Remove(this.OnBeforeGetDimensions);
                schemaInterceptor.BeforeGetMember.Remove(this.OnBeforeGetMember);
                schemaInterceptor.BeforeGetMemberByCode.Remove(this.OnBeforeGetMemberByCode);
                schemaInterceptor.BeforeGetMembers.Remove(this.OnBeforeGetMembers);
                base.Dispose();
            }
        }

        /// <summary>
        /// Gets the bucketing members provided by this plugin.
        /// </summary>
        /// <param name="libraryObjectProvider">The requested provider.</param>
        /// <returns>The library objects if this plugin provides the objects for the requested provider.</returns>
        public IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(
            LibraryObjectProvider libraryObjectProvider)
        {
            var result = new List<AvailableLibraryObject>();
            foreach (var bucketingDimension in this.bucketingDimensions)
            {
                result.Add(new AvailableLibraryObject(bucketingDimension, libraryObjectProvider));
            }

            return result;
        }

        /// <summary>
        /// Gets the library object provider that handles the given library object.
        /// </summary>
        /// <param name="libraryObject">The library object to be processed.</param>
        /// <returns></returns>
        public static LibraryObjectProvider HandlesObjectType(ILibraryObject libraryObject)
        {
            return libraryObject is BucketingDimension
                ? LibraryObjectProvider.Bucketing
                : LibraryObjectProvider.LibraryDefault;
        }

        /// <summary>
        /// Implements <see cref="ILibraryClientPlugin.Subscribe"/>.
        /// </summary>
        /// <param name="libraryObjects">The library objects to apply.</param>
        /// <returns>The library objects that this plugin did not handle.</returns>
        public IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects)
        {
            var resultObjects = new List<ILibraryObject>();
            var resetDimensions = new List<BucketingDimension>();
            foreach (var libraryObject in libraryObjects)
            {
                // The cast assumes the caller passes only objects this plugin claims; any other
                // type throws InvalidCastException.
                var dimension = (BucketingDimension)libraryObject;
                ReplaceBucketingDimension(dimension);
                // A dimension is kept in the plugin even when its reset fails; it is then also
                // returned to the caller as not handled.
                if (dimension.ResetNonPersistables(new OlapResetNonPersistablesEventArgs(this.OlapReport, this.securityInfo)))
                {
                    resetDimensions.Add(dimension);
                }
                else
                {
                    resultObjects.Add(libraryObject);
                }
            }

            if (resetDimensions.Any())
            {
                this.OlapReport.UpdateBucketingDimensions(resetDimensions, false);
            }

            return resultObjects;
        }

        /// <summary>
        /// Initializes this plugin.
        /// </summary>
        /// <param name="report">
        ///		The report this plugin is supposed to be initialized for.
        /// </param>
        /// <param name="securityInfo"></param>
        /// <exception cref="InvalidParameterException">
        ///		Raised if <paramref name="report"/> is null.
        /// </exception>
        public override void Initialize(Report report, ISecurityInfo securityInfo)
        {
            // Once initialized, a later call with another report is ignored, and the plugin stays
            // bound to the first one.
            if (!this.initialized)
            {
                base.Initialize(report, securityInfo);
                var olapReport = this.OlapReport;
                olapReport.BeforeReportRun += this.OnBeforeReportRun;
                // Each handler is registered with order 0, and handlers set Handled so that the
                // bucketing answer wins over the cube lookup.
                olapReport.Schema.BeforeGetDimension.Add(this.OnBeforeGetDimension, 0);
                olapReport.Schema.BeforeGetDimensions.Add(this.OnBeforeGetDimensions, 0);
                olapReport.Schema.BeforeGetMember.Add(this.OnBeforeGetMember, 0);
                olapReport.Schema.BeforeGetMemberByCode.Add(this.OnBeforeGetMemberByCode, 0);
                olapReport.Schema.BeforeGetMembers.Add(this.OnBeforeGetMembers, 0);
                this.initialized = true;
            }
        }

        /// <summary>
        /// Handles when a selection is removed.
        /// </summary>
        /// <param name="dimension">The dimension for which the selection is removed.</param>
        public void OnSelectionRemoved(BucketingFixedDateVariableDimension dimension)
        {
            // Only common date dimensions take the flag; a match of any other kind, or no match,
            // is ignored.
            var currentYear = this.bucketingDimensions.FirstOrDefault(d => d.Equals(dimension.BucketingDimension)) as ICommonDateBucketingDimension;
            if (currentYear != null)
            {
                currentYear.FixedDateEditableInSelections = false;
            }
        }

        private void OnBeforeGetMembers(object sender, GetMembersEventArgs args)
        {
            var dimension = args.Element as BucketingDimension;
            if (dimension != null)
            {
                // Looked up again by name, so the plugin's own copy supplies the members and not
                // the instance carried in the event.
                var localDimension = this.GetBucketingDimension(dimension.UniqueName);
                if (localDimension != null)
                {
                    args.Result.AddRange(localDimension.BucketMembers);
                }
            }
        }


        private void OnBeforeGetMemberByCode(object sender, GetMemberByCodeEventArgs args)
        {
            var dimension = args.Dimension as BucketingDimension;
            if (dimension != null)
            {
                var localDimension = this.GetBucketingDimension(dimension.UniqueName);
                if (localDimension != null)
                {
                    var member = localDimension.BucketMembers.FirstOrDefault(
                        m => m.CodeValue == args.CodeValue);
                    if (member != null)
                    {
                        args.Result = member;
                        args.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Processes <see cref="SchemaInterceptor.BeforeGetMember"/> events.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments pertinent to this event.</param>
        private void OnBeforeGetMember(object sender, GetMemberEventArgs args)
        {
            // The dimension name is derived from the member name; when it names no bucketing
            // dimension, the event passes through unhandled.
            var dimensionUniqueName = NameUtils.ToDimensionUniqueName(args.MemberUniqueName);
            var localDimension = this.GetBucketingDimension(dimensionUniqueName);
            if (localDimension != null)
            {
                var member = localDimension.BucketMembers.FirstOrDefault(
                    m => string.Equals(m.UniqueName, args.MemberUniqueName, System.StringComparison.OrdinalIgnoreCase));
                if (member != null)
                {
                    args.Result = member;
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Processes <see cref="SchemaInterceptor.BeforeGetDimensions"/> events.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments pertinent to this event.</param>
        private void OnBeforeGetDimensions(object sender, GetDimensionsEventArgs args)
        {
            // Added without a check for duplicates, so the caller gets every bucketing dimension
            // on each request.
            args.Result.AddRange(this.bucketingDimensions);
        }

        /// <summary>
        /// Processes <see cref="SchemaInterceptor.BeforeGetDimension"/> events.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments pertinent to this event.</param>
        private void OnBeforeGetDimension(object sender, GetDimensionEventArgs args)
        {
            var localDimension = this.GetBucketingDimension(args.DimensionUniqueName);
            if (localDimension != null)
            {
                args.Result = localDimension;
                args.Handled = true;
            }
        }

        private BucketingDimension GetBucketingDimension(string uniqueName)
        {
            // Names are matched ignoring case; a null uniqueName throws here.
            return this.bucketingDimensions.FirstOrDefault(d => uniqueName.Equals(d.UniqueName, System.StringComparison.OrdinalIgnoreCase));
        }

        private void OnBeforeReportRun(object sender, BeforeReportRunEventArgs args)
        {
            var report = (OlapReportSpec)args.ReportSpec;
            // ToDictionary throws on duplicate unique names, so the plugin must never hold two
            // dimensions sharing one name.
            var nameToMember = this.bucketingDimensions.ToDictionary(d => d.UniqueName);
            // UniqueList collects each dimension used in the grid, in non-empty selections or in
            // calculations only once.
            var sliceDimensions = new UniqueList<BucketingDimension>(report.DimensionsInGrid.OfType<BucketingDimension>());
            // Empty selections add no dimensions and so do not get cloned into the run.
            foreach (var selection in report.Selections.Where(s => !s.IsEmpty))
            {
                sliceDimensions.AddRange(selection.Dimensions.OfType<BucketingDimension>());
            }

            foreach (var calculation in report.CalculationOrder)
            {
                BucketingDimension dimension;
                // Calculation dimensions are resolved by name against this plugin's own list, so
                // only bucketing dimensions are picked up.
                if (nameToMember.TryGetValue(calculation.Dimension.UniqueName, out dimension))
                {
                    sliceDimensions.Add(dimension);
                }
                foreach (var tuple in calculation.DependentOn)
                {
                    foreach (var member in tuple)
                    {
                        if (nameToMember.TryGetValue(member.Dimension.UniqueName, out dimension))
                        {
                            sliceDimensions.Add(dimension);
                        }
                    }
                }
            }

            var commonDateBucketingDimensions = new List<ICommonDateBucketingDimension>();
            foreach (var dimension in sliceDimensions)
            {
                // Work is done on a clone, so calculating ranges for this run never changes the
                // stored dimensions.
                var localDimension = (BucketingDimension)dimension.Clone();
                if (localDimension is ICommonDateBucketingDimension commonDateBucketingDimension)
                {
                    // Ranges are calculated at run time, so date buckets follow the current
                    // starting date.
                    commonDateBucketingDimension.CalculateRanges();
                    commonDateBucketingDimensions.Add(commonDateBucketingDimension);
                }

                report.BucketingDimensions.Add(localDimension);
            }

            if (commonDateBucketingDimensions.Any())
            {
                // When two dimensions share a member unique name, the one handled later wins.
                var uniqueNameToMember = new Dictionary<string, Member>();
                foreach (var commonDateBucketingDimension in commonDateBucketingDimensions)
                {
                    foreach (BucketMember member in commonDateBucketingDimension.BucketMembers)
                    {
                        uniqueNameToMember[member.UniqueName] = member;
                    }
                }

                foreach (ColumnDefinition acrossColumn in report.AcrossColumnDefinitions)
                {
                    foreach (OlapElement element in acrossColumn.Tuple)
                    {
                        Member newMemebr;
                        if (uniqueNameToMember.TryGetValue(element.UniqueName, out newMemebr))
                        {
                            // Across columns are updated in place with the freshly calculated
                            // member so their ranges agree with the cloned dimensions.
                            element.CopyFrom(newMemebr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces an existing bucketing dimension with the same unique name or adds the dimension.
        /// </summary>
        /// <param name="dimension">The dimension to replace.</param>
        private void ReplaceBucketingDimension(BucketingDimension dimension)
        {
            var calculatedDimension = this.GetBucketingDimension(dimension.UniqueName);
            if (calculatedDimension == null)
            {
                bucketingDimensions.Add(dimension);
                return;
            }

            // The old position is kept so that replacing a dimension does not change the order of
            // the dimensions.
            var dimensionIndex = this.bucketingDimensions.IndexOf(calculatedDimension);
            this.bucketingDimensions.Remove(calculatedDimension);
            // If the old dimension was last, the index is now equal to Count and Insert would be
            // out of range, so it is appended instead.
            if (dimensionIndex >= this.bucketingDimensions.Count)
            {
                this.bucketingDimensions.Add(dimension);
                return;
            }

            this.bucketingDimensions.Insert(dimensionIndex, dimension);
        }
    }
}
