/*
 * Applies a user's stored dimension security to an OLAP report. ResetNonPersistables loads the
 * user's security items from the repository and keeps those whose dimensions the report's cube can
 * use. It prepares their selections against the report and merges selections that share one
 * dimension tuple under an OR. When the user has any items, it hooks the report's BeforeReportRun
 * event and the schema's BeforeGetMembers list, so the prepared selections reach the report spec
 * before a run and reach member lookups. ResetNonPersistables must run first, because both
 * handlers read effectiveSelections and olapReport, which it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Security;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.DimensionSecurity
{
    /// <summary>
    /// Only members marked for opt-in serialization are persisted, and none here are marked, so all
    /// security state is rebuilt by ResetNonPersistables instead of being saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ReportDimensionSecurity : IPersistable
    {
        /// <summary>
        /// These are the selections handed to report runs and member lookups. They start as the
        /// applied items' own Selection objects, and any that share a dimension tuple are later
        /// replaced by one OR compound.
        /// </summary>
        private readonly List<ISelection> effectiveSelections = new List<ISelection>();
        private readonly List<DimensionSecurityItem> appliedSecurityItems = new List<DimensionSecurityItem>();
        /// <summary>
        /// Items whose dimensions the cube cannot use are kept as fetched, not cloned.
        /// </summary>
        private readonly List<DimensionSecurityItem> unappliedSecurityItems = new List<DimensionSecurityItem>();
        private readonly List<ValidationMessage> validationMessages = new List<ValidationMessage>();

        public bool DimensionSecurityConfigured { get; private set; }
        public IEnumerable<ValidationMessage> ValidationMessages => validationMessages;
        public IEnumerable<DimensionSecurityItem> AppliedSecurityItems => appliedSecurityItems;
        public IEnumerable<DimensionSecurityItem> UnappliedSecurityItems => unappliedSecurityItems;
        /// <summary>
        /// Callers get clones, so editing them leaves the applied security unchanged.
        /// </summary>
        public IEnumerable<ISelection> EffectiveSelections => effectiveSelections.Select(s => (ISelection)s.Clone());

        private OlapReport olapReport;

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Starts true, so a user with no items, or the LoggingReportId.Value report without a
            // principal, counts as configured; only validation messages set it false.
            DimensionSecurityConfigured = true;

            var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
            var securityInfo = args.SecurityInfo;
            IEnumerable<DimensionSecurityItem> userSecurityItems = Enumerable.Empty<DimensionSecurityItem>();
            // A missing principal is accepted only for the report whose Id equals
            // LoggingReportId.Value; every other report throws instead of running without
            // security.
            if (securityInfo.ClaimsPrincipal == null)
            {
                if (args.Report.Id != LoggingReportId.Value)
                    throw new InvalidOperationException("Attempt to bypass Dimension Security, no user was provided.");
            }
            else
            {
                var userId = AuthenticationHelper.GetUserId(securityInfo.ClaimsPrincipal);
                userSecurityItems = repository.DimensionSecurity.GetDimensionSecurityItems(userId).Cast<DimensionSecurityItem>();
            }
            // Handlers are attached only when the user has items, so reports for users without
            // items get no security hooks.
            if (userSecurityItems.Any())
            {
                olapReport = (OlapReport)args.Report;
                olapReport.BeforeReportRun += OlapReport_BeforeReportRun;
                olapReport.Schema.BeforeGetMembers.Add(OlapReport_BeforeGetMembers);

                var eventArgs = new OlapResetNonPersistablesEventArgs(olapReport, securityInfo);
                var cubeDimensions = olapReport.Schema.GetDimensions(olapReport.CubeUniqueName);
                // Each matching item is cloned, and the clone's Selection is reset with this
                // report's context and added to the effective selections.
                foreach (var securityItem in userSecurityItems)
                {
                    if (AllDimensionsFromSecurityUsedInReport(securityItem.Selection, cubeDimensions))
                    {
                        var appliedSecurityItem = (DimensionSecurityItem)securityItem.Clone();
                        appliedSecurityItems.Add(appliedSecurityItem);
                        appliedSecurityItem.Selection.ResetNonPersistables(eventArgs);
                        effectiveSelections.Add(appliedSecurityItem.Selection);
                    }
                    else
                        unappliedSecurityItems.Add(securityItem);
                }
                // Resetting the selections reports problems through the shared eventArgs. Any
                // message logs a warning and marks security as not configured, though the handlers
                // attached above stay in place.
                validationMessages.AddRange(eventArgs.ValidationMessages);
                if (validationMessages.Any())
                {
                    var message = $"Dimension security cannot be configured for report '{olapReport.Name}' (Id: {olapReport.Id}).  Validation Messages:{Environment.NewLine}{Environment.NewLine}";
                    message += validationMessages.Select(m => m.ToString()).JoinNonNullOrWhitespace(Environment.NewLine);
                    IocContainer.Instance.Get<IOldLogger>().Warn<ReportDimensionSecurity>(message, null);
                    DimensionSecurityConfigured = false;
                }
                else
                {
                    // Groups selections by the tuple of dimensions they cover; for example, two
                    // items on dimension A and one on B give key (A) with two selections and key
                    // (B) with one.
                    var effectiveSelectionsByDimension = new MultiValueDictionary<TypedOlapTuple<Dimension>, ISelection>();
                    foreach (var selection in effectiveSelections)
                    {
                        effectiveSelectionsByDimension.Add(new TypedOlapTuple<Dimension>(selection.Dimensions), selection);
                    }

                    //in the case where we have multiple dimensions on the same tuple, OR them together
                    foreach (var dimensionTuple in effectiveSelectionsByDimension.Keys)
                    {
                        IEnumerable<ISelection> selectionsForOneTuple = effectiveSelectionsByDimension[dimensionTuple];
                        // A tuple with one selection is left alone; with two or more, all are
                        // removed and replaced by one OR compound, so members allowed by any of
                        // them pass.
                        if (selectionsForOneTuple.Count() > 1)
                        {
                            var compoundSelection = new CompoundSelection { Operation = SqlOperation.OR };
                            foreach (var selectionForSameDimensionTuple in selectionsForOneTuple)
                            {
                                compoundSelection.AddSelection(selectionForSameDimensionTuple);
                            }
                            selectionsForOneTuple.ForEach(s => effectiveSelections.Remove(s));
                            effectiveSelections.Add(compoundSelection);
                        }
                    }
                }
            }

            return DimensionSecurityConfigured;
        }

        private bool AllDimensionsFromSecurityUsedInReport(CompoundSelection compoundSelection, IEnumerable<Dimension> cubeDimensions)
        {
            return DimensionSecurityCalculator.UseDimensionSecurity(compoundSelection.Dimensions, cubeDimensions);
        }

        private void OlapReport_BeforeReportRun(object sender, BeforeReportRunEventArgs e)
        {
            ((OlapReportSpec)e.ReportSpec).DimensionSecuritySelections.AddRange(effectiveSelections);
        }

        /// <summary>
        /// Adds to args.DimensionSecuritySelections every effective selection that restricts the
        /// requested dimension, either a single-dimension selection on it or, for a data dimension,
        /// a selection whose dimensions all lie among its filter dimensions.
        /// </summary>
        private void OlapReport_BeforeGetMembers(object sender, GetMembersEventArgs args)
        {
            var dimension = args.Element as Dimension;

            //If a ColumnAttributeDimension is being requested, check dimension security on the parent DataDimension
            var columnDimension = dimension as ColumnAttributeDimension;
            // A column attribute dimension is checked as its parent when that parent is a
            // DataDimension; otherwise the attribute itself is matched.
            if (columnDimension != null)
            {
                var dataDimension = columnDimension.ParentDimension as DataDimension;
                if (dataDimension != null)
                    dimension = dataDimension;
            }

            foreach (var selection in effectiveSelections)
            {
                var dimensions = selection.Dimensions;
                if (dimensions.Count() == 1 && dimensions.Single() == dimension)
                    args.DimensionSecuritySelections.Add(selection);
                else if (dimension is DataDimension)
                {
                    //also apply if this is the parent of a column attribute dimension in the selection           
                    var columnDataDimension = dimension as DataDimension;
                    // Intersect keeps the selection's order, so SequenceEqual holds when every
                    // dimension of the selection is among this data dimension's filter dimensions;
                    // a selection on attributes X and Y passes only if both are filter dimensions
                    // of it.
                    var attributesFromSelection = dimensions.Intersect(olapReport.Schema.GetFilterDimensions(columnDataDimension, olapReport.CubeUniqueName));
                    if (attributesFromSelection.SequenceEqual(dimensions))
                        args.DimensionSecuritySelections.Add(selection);
                }
            }
        }
    }
}
