/*
 * Finds which drill throughs of a report can be offered, filters them for a selected cell, and
 * runs URL drills. Report drills are resolved against the repository in one batch and paired with
 * a short code and module, while URL drills need no lookup. For a selected cell, the tuple is
 * derived first and each drill's conditions are matched against its members by dimension. Running
 * a URL drill validates the evaluated address, allows only http and https, then starts it as a
 * process and returns any error text.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.SharedClientServices.Reports;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QuasaRia.SharedClientServices.DrillThrough
{
    public class ReportDrillThroughHelper
    {
        private readonly DrillThroughPlugin drillThroughPlugin;
        private readonly QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi;
        private readonly ILogger logger;

        public ReportDrillThroughHelper(DrillThroughPlugin drillThroughPlugin, QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi, ILogger logger)
        {
            this.drillThroughPlugin = drillThroughPlugin;
            this.repositoryObjectsApi = repositoryObjectsApi;
            this.logger = logger;
        }

        /// <summary>
        /// Report drills come first in the result, then URL drills, each group in collection order.
        /// Checking Any first skips the repository request when there are no report drills. URL
        /// drills are never checked against the repository and carry no module.
        /// </summary>
        public IEnumerable<DrillThroughExtendedProps> GetAllValidDrillThroughsForReport()
        {
            var drillThroughs = drillThroughPlugin.DrillThroughCollection;
            var drillThroughsToReports = drillThroughs.OfType<DrillThroughToReport>();
            var drillThroughsToUrls = drillThroughs.OfType<DrillThroughToUrl>();

            var results = new List<DrillThroughExtendedProps>();

            if (drillThroughsToReports.Any())
            {
                results.AddRange(GetAllValidDrillThroughsToReportForReport(drillThroughsToReports));
            }

            if (drillThroughsToUrls.Any())
            {
                var urlDrillThroughs = drillThroughsToUrls
                    .Select(drill => new DrillThroughExtendedProps()
                    {
                        DrillThrough = drill,
                        Module = null,
                        ShortCode = "URL",
                    });

                results.AddRange(urlDrillThroughs);
            }

            return results;
        }

        /// <summary>
        /// The cell's tuple is derived by DrillThroughTupleObtainer, so a value cell without a
        /// tuple of its own is matched on its row's tuple.
        /// </summary>
        public static IEnumerable<DrillThroughBase> GetValidDrillThroughsForUserSelectedCell(IEnumerable<DrillThroughBase> drillThroughs, BaseCellView userSelectedCell)
        {
            var selectedTuple = DrillThroughTupleObtainer.GetDrillThroughTuple(userSelectedCell);

            return GetValidDrillThroughsForSelectedTuple(drillThroughs, selectedTuple);
        }

        /// <summary>
        /// Whether a drill through may open the URL: only absolute http or https addresses can be opened.
        /// </summary>
        public static bool IsHttpOrHttpsUrl(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out Uri targetUri) && (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps);

        public static string ExecuteDrillThroughToUrl(DrillThroughToUrl drillThrough, DrillThroughEventArgs args, ILogger logger, out Exception exception)
        {
            logger.LogDebug("Drilling through on '" + drillThrough.Name + "' with expression: '" + drillThrough.Expression + "'");
            exception = null;

            string errors = null;
            var validationResult = DrillThroughToUrlValidator.ValidateDrillThrough(new DrillThroughToUrlEvaluator(args.SourceReport), drillThrough, args.SelectedTuple);
            if (validationResult.IsValid)
            {
                // Validation only ensures an absolute URI, so this second check is what keeps
                // schemes such as file or ftp from being started.
                if (!IsHttpOrHttpsUrl(validationResult.Url))
                {
                    logger.LogError($"Drill through '{drillThrough.Name}' produced '{validationResult.Url}', which is not an http or https address.");
                    return "Only http or https addresses can be opened: '" + validationResult.Url + "'.";
                }

                try
                {
                    Process.Start(validationResult.Url);
                }
                catch (Exception ex)
                {
                    string message = $"Drill through '{drillThrough.Name}' threw an exception on process start with command '{validationResult.Url}'.";
                    logger.LogError(ex, message);
                    // The exception's message is folded into user text, and the exception itself
                    // is handed back through the out parameter.
                    errors = "Windows was unable to open the URL or file: '" + validationResult.Url + "'." + Environment.NewLine + "The error reported was: " + ex.Message;
                    exception = ex;
                }
            }
            else
            {
                // Validation messages become one newline-separated error string.
                errors = string.Join(Environment.NewLine, validationResult.ValidationMessages);
            }

            return errors;
        }

        /// <summary>
        /// A drill qualifies when every non-empty condition contains the tuple's member for that
        /// condition's first dimension; a drill with no conditions, or only empty ones, always
        /// qualifies. Example: with conditions Region in {North} and Year in {2020}, tuple
        /// (Region.North, Year.2021) passes the first, fails the second and is excluded. A tuple
        /// with no Region member fails at once.
        /// </summary>
        private static IEnumerable<DrillThroughBase> GetValidDrillThroughsForSelectedTuple(IEnumerable<DrillThroughBase> drillThroughs, Core.Olap.Elements.Tuples.OlapTuple drillThroughTuple)
        {
            var results = new List<DrillThroughBase>();

            // A tuple holding any label member offers no drill throughs at all.
            if (drillThroughTuple.Cast<Member>().OfType<LabelMember>().Any())
            {
                return results;
            }

            var dimensionMemberLookup = drillThroughTuple.Cast<Core.Olap.Elements.Members.Member>().ToUniqueDictionary(m => m.Dimension);

            foreach (DrillThroughBase drillThrough in drillThroughs)
            {
                bool conditionResult = true;

                foreach (SingleDimensionSelection rule in drillThrough.Conditions.Cast<SingleDimensionSelection>().ToArray())
                {
                    if (rule.IsEmpty)
                    {
                        continue;
                    }

                    Dimension ruleDimension = rule.Dimensions.First();

                    if (dimensionMemberLookup.TryGetValue(ruleDimension, out var tupleMember))
                    {
                        // The EffectiveMember comparison mode decides how variable members are
                        // matched against the rule.
                        conditionResult = rule.Contains(tupleMember, RelatedMemberVariableComparison.EffectiveMember);
                    }
                    else
                    {
                        conditionResult = false;
                    }

                    // The first failing condition ends the check for this drill, leaving
                    // conditionResult false.
                    if (!conditionResult)
                    {
                        break;
                    }
                }

                if (conditionResult)
                {
                    results.Add(drillThrough);
                }
            }

            return results;
        }

        /// <summary>
        /// Target descriptors for all drills are fetched in one request and keyed by id, and a
        /// failed request throws rather than returning a partial list. Drills whose target is
        /// deleted or absent are skipped with a debug log, so the result can be shorter than the
        /// input.
        /// </summary>
        private IEnumerable<DrillThroughExtendedProps> GetAllValidDrillThroughsToReportForReport(IEnumerable<DrillThroughToReport> drillsToReports)
        {
            IEnumerable<string> targetReportIds = drillsToReports.Select(dt => dt.TargetReportId.ToString());

            var drillableReports = repositoryObjectsApi.GetRepositoryObjectDescriptors(targetReportIds, false);
            if (!drillableReports.ResultOk)
            {
                throw drillableReports.GetCommunicationException("An unexpected error occurred while retrieving the target reports.");
            }

            // Modules are looked up by name in the source report's schema, so a target whose
            // module name is not in that schema leaves Module null.
            var moduleLookup = drillThroughPlugin.OlapReport.Schema.GetAllModules().ToUniqueDictionary(m => m.Name);
            var results = new List<DrillThroughExtendedProps>();

            IDictionary<Guid, RepositoryObjectDescriptorModel> targetReportDescriptors = drillableReports.Result.ToUniqueDictionary(d => d.Id);

            foreach (var drill in drillsToReports)
            {
                if (targetReportDescriptors.TryGetValue(drill.TargetReportId, out RepositoryObjectDescriptorModel targetReport))
                {
                    if (targetReport.Deleted)
                    {
                        string message = $"Cannot create drill through '{drill.Caption}. The target report {targetReport.Name} ({targetReport.Id}) has been deleted.";
                        logger.LogDebug(message);
                        continue;
                    }

                    var props = new DrillThroughExtendedProps()
                    {
                        DrillThrough = drill,
                        ShortCode = ReportRepositoryDescriptor.ShortCode(targetReport),
                    };

                    if(moduleLookup.TryGetValue(ReportRepositoryDescriptor.ModuleName(targetReport), out Module module))
                    {
                        props.Module = module;
                    }

                    results.Add(props);
                }
                else
                {
                    string message = $"Cannot create drill through '{drill.Caption}'. The target report for drill through {drill.Caption} (Report Id: {drill.TargetReportId}) does not exist in the repository.  There are two possible reasons, either the source report was imported from another repository and the target report was not imported, or the report was manually deleted from the database via SQL.";
                    
                    logger.LogDebug(message);
                }
            }

            return results;
        }
    }
}
