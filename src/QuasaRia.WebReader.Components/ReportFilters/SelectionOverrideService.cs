/*
 * Turns URL query parameters and stored system values into selection overrides for the active
 * report and applies them. StoreNwSystemValuesFromUrl reads company and organizational-unit GUIDs
 * from the URL into PritenexSystemValueStore. GetSelectionOverrides then maps those GUIDs to
 * member code values on the Company and OrganizationalUnit dimensions, and adds any query
 * parameter whose name equals a single-dimension selection's dimension unique name.
 * TryApplySelectionOverrides parses and sets each override through SelectionsService and reports
 * every problem as a warning rather than throwing. The GUID overrides only take effect if
 * StoreNwSystemValuesFromUrl ran before the lookup, and both lookup paths need an open report.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Validation;
using QuasaRia.Web.Core.ERP.Pritenex;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using System.Linq;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.Web.Core.Reports.Selections;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Reports.Olap.Selections;

namespace QuasaRia.WebReader.Components.ReportFilters
{
    public class SelectionOverrideService
    {
        private readonly IActiveReportService activeReportService;
        private readonly NavigationManager navigationManager;
        private readonly SelectionsService selectionsService;
        private readonly PritenexSystemValueStore pritenexSystemValueStore;
        private readonly ILogger<SelectionOverrideService> logger;

        public SelectionOverrideService(IActiveReportService activeReportService, NavigationManager navigationManager,
            SelectionsService selectionsService, PritenexSystemValueStore pritenexSystemValueStore,
            ILogger<SelectionOverrideService> logger)
        {
            this.activeReportService = activeReportService;
            this.navigationManager = navigationManager;
            this.selectionsService = selectionsService;
            this.pritenexSystemValueStore = pritenexSystemValueStore;
            this.logger = logger;
        }

        public void StoreNwSystemValuesFromUrl()
        {
            // Cleared first, so IDs from an earlier URL never survive when the current URL lacks
            // these parameters or holds malformed ones.
            pritenexSystemValueStore.OverrideUserCompanyId = null;
            pritenexSystemValueStore.OverrideOrgUnitId = null;
            string url = string.Empty;

            try
            {
                url = navigationManager.Uri;
                Dictionary<string, Microsoft.Extensions.Primitives.StringValues> query =
                    QueryHelpers.ParseQuery(new Uri(url).Query);

                // StringValues converts to a comma-joined string. A repeated parameter such as two
                // OverrideUserCompanyId values therefore fails Guid.TryParse, and the override
                // stays null.
                if (query.TryGetValue("OverrideUserCompanyId", out var overrideUserCompanyIdValue) &&
                    Guid.TryParse(overrideUserCompanyIdValue!, out var overrideUserCompanyId))
                {
                    pritenexSystemValueStore.OverrideUserCompanyId = overrideUserCompanyId;
                }

                if (query.TryGetValue("OverrideOrgUnitId", out var overrideOrgUnitIdValue) &&
                    Guid.TryParse(overrideOrgUnitIdValue!, out var overrideOrgUnitId))
                {
                    pritenexSystemValueStore.OverrideOrgUnitId = overrideOrgUnitId;
                }
            }
            catch (Exception e)
            {
                // Failures are logged together with the URL read so far. Any ID stored before the
                // exception stays set.
                logger.LogError(e, "An error occurred when obtaining system values. URL:{Url}", url);
            }
        }

        public IEnumerable<ValidationMessage> TryApplySelectionOverrides()
        {
            // GetSelectionOverrides reads activeReportService.Report, so an open report is a
            // precondition for this method.
            Contract.Requires(activeReportService.ReportIsOpen, "Expected an open report");

            var messages = new List<ValidationMessage>();
            var selectionOverrides = GetSelectionOverrides();

            if (!selectionOverrides.Any())
            {
                return messages;
            }

            // Each override is handled by its selection type: a SingleDimensionSelection can
            // receive several members, and a RelatedMemberVariableSelection receives one. Every
            // other type adds a warning containing the raw value.
            foreach (var selectionOverride in selectionOverrides)
            {
                if (selectionOverride.Key is SingleDimensionSelection singleDimensionSelection)
                {
                    var messages1 = selectionsService.ParseValidateAndSetMembers(singleDimensionSelection, selectionOverride.Value);

                    if (messages1.Any())
                    {
                        // Messages from the selections service become warnings, so one bad
                        // override does not stop the others from being applied.
                        messages.AddRange(messages1.Select(ValidationMessage.Warning));
                    }
                }
            
                else if (selectionOverride.Key is RelatedMemberVariableSelection relatedMemberVariableSelection)
                {
                    var messages2 =
                        selectionsService.ParseValidateAndSetMember(relatedMemberVariableSelection, selectionOverride.Value);

                    if (messages2.Any())
                    {
                        messages.AddRange(messages2.Select(ValidationMessage.Warning));
                    }
                }
                else
                {
                    messages.Add(ValidationMessage.Warning($"The provided selection override with value '{selectionOverride.Value}' was not set because the Selection is not a 'Single Dimension Selection'."));
                }
            }

            return messages;
        }
    
        public IEnumerable<KeyValuePair<ISelectionHasSingleDimension, string>> GetSelectionOverrides()
        {
            // Keyed by selection, so a later write replaces an earlier one. The order below sets
            // the precedence: company, then organizational unit, then URL parameters named after
            // dimensions. For example, if the company GUID resolves to one code but the URL also
            // holds a parameter named after the Company dimension's unique name, the parameter's
            // value wins.
            var results = new Dictionary<ISelectionHasSingleDimension, string>();

            try
            {
                if (TryGetCompanyOverride(out var companySelectionAndExpression))
                {
                    results[companySelectionAndExpression.Item1] = companySelectionAndExpression.Item2;
                }

                if (TryGetOrgUnitOverride(out var orgUnitSelectionAndExpression))
                {
                    results[orgUnitSelectionAndExpression.Item1] = orgUnitSelectionAndExpression.Item2;
                }

                TryFindNamedSelectionsOverridesFromUrl(results);
            }
            catch (Exception e)
            {
                // Overrides collected before the exception are still returned. For example, a
                // company override survives if the URL scan throws.
                logger.LogError(e, "An error occurred when applying selection overrides.");
            }

            return results;
        }

        private void TryFindNamedSelectionsOverridesFromUrl(Dictionary<ISelectionHasSingleDimension, string> selectionOverrides)
        {
            var uri = new Uri(navigationManager.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);

            foreach (var selection in activeReportService.Report.Selections.Selections.ToList())
            {
                // Selections that do not expose a single dimension cannot be targeted by a URL
                // parameter and are skipped.
                if (selection is not ISelectionHasSingleDimension singleDimensionSelection)
                {
                    continue;
                }
        
                var dimensionUniqueName = singleDimensionSelection.Dimension.UniqueName;
                if (query.TryGetValue(dimensionUniqueName, out var selectionValue))
                {
                    // StringValues converts to a string here, so repeated parameters arrive as one
                    // comma-joined expression.
                    selectionOverrides[singleDimensionSelection] = selectionValue;
                }
            }
        }

        private bool TryGetOrgUnitOverride(out Tuple<ISelectionHasSingleDimension, string>? selectionAndExpression)
        {
            selectionAndExpression = null;

            // Without a stored ID there is nothing to resolve, so no member lookup runs.
            if (pritenexSystemValueStore.OverrideOrgUnitId == null)
            {
                return false;
            }

            var dimensionUniqueName = NameUtils.ToUniqueName("OrganizationalUnit");

            // Works in two steps: the GUID is mapped to a member's code value, and that code
            // becomes the override expression for the dimension's selection. A GUID that matches
            // no member only logs a warning.
            if (TryGetCodeValueFromKeyValue(dimensionUniqueName, pritenexSystemValueStore.OverrideOrgUnitId.Value,
                    out var codeValue))
            {
                return TryGetSelectionOverride(dimensionUniqueName, codeValue, out selectionAndExpression);
            }

            logger.LogWarning("Unable to find the Organizational Unit with nwId {OverrideOrgUnitId} from the member list.",
                pritenexSystemValueStore.OverrideOrgUnitId.Value);

            return false;
        }

        private bool TryGetCompanyOverride(out Tuple<ISelectionHasSingleDimension, string>? selectionAndExpression)
        {
            selectionAndExpression = null;

            if (pritenexSystemValueStore.OverrideUserCompanyId == null)
            {
                return false;
            }

            var dimensionUniqueName = NameUtils.ToUniqueName("Company");

            if (TryGetCodeValueFromKeyValue(dimensionUniqueName, pritenexSystemValueStore.OverrideUserCompanyId.Value,
                    out var codeValue))
            {
                // Same two-step path as the organizational-unit override, but for the Company
                // dimension and the stored company ID.
                return TryGetSelectionOverride(dimensionUniqueName, codeValue, out selectionAndExpression);
            }

            logger.LogWarning("Unable to find the Company with nwId {OverrideUserCompanyId} from the member list.",
                pritenexSystemValueStore.OverrideUserCompanyId.Value);

            return false;
        }

        private bool TryGetSelectionOverride(string dimensionUniqueName, string expression, out Tuple<ISelectionHasSingleDimension, string>? selectionAndExpression)
        {
            selectionAndExpression = null;

            var report = activeReportService.Report;
            var selectionCollection = report.Selections;

            // The dimension must exist in the schema as a DataDimension and must already have a
            // selection in the report. Otherwise there is nothing to override.
            if (!(report.Schema.GetDimension(dimensionUniqueName) is DataDimension dataDimension))
            {
                return false;
            }

            if (!selectionCollection.HasSelection(dataDimension))
            {
                return false;
            }

            if (selectionCollection.GetSelection(dataDimension) is ISelectionHasSingleDimension selectionHasSingleDim)
            {
                selectionAndExpression = Tuple.Create(selectionHasSingleDim, expression);
            }

            // True only when the selection exposes a single dimension and the tuple was created.
            return selectionAndExpression != null;
        }

        private bool TryGetCodeValueFromKeyValue(string dimensionUniqueName, Guid memberKeyValue, out string codeValue)
        {
            codeValue = null;

            var report = activeReportService.Report;
            var selectionCollection = report.Selections;

            if (!(report.Schema.GetDimension(dimensionUniqueName) is DataDimension dataDimension))
            {
                return false;
            }

            if (!selectionCollection.HasSelection(dataDimension))
            {
                return false;
            }

            // Only dimensions with exactly one key column are searched, because each member's
            // single key value is compared as a GUID.
            if (dataDimension.KeyColumns.Count() != 1)
            {
                return false;
            }

            var selection = selectionCollection.GetSelection(dataDimension);
            var getMemberArgs = new GetMembersArgs(report.CubeUniqueName, dataDimension, new[] {selection});
        
            var members = report.Schema.GetMembers(getMemberArgs);

            foreach (var member in members)
            {
                if (member is DimensionMember dataDimensionMember)
                {
                    // Members without a key value are skipped. SingleOrDefault throws if a member
                    // has more than one key value.
                    var keyMember = dataDimensionMember.KeyValues.SingleOrDefault();
                
                    if(keyMember == null)
                        continue;
                
                    var keyValue = keyMember.CodeValue.GetValueAsGuid();

                    // The first member whose key GUID matches wins. Its QueryValue string, not the
                    // key, becomes the code value handed on as the override expression.
                    if (keyValue.Equals(memberKeyValue))
                    {
                        codeValue = member.QueryValue.GetValueAsString();
                        break;
                    }
                }
            }
        
            // An empty code value counts as not found, the same as finding no match.
            return !string.IsNullOrEmpty(codeValue);
        }
    }
}
