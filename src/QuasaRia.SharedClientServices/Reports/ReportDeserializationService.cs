/*
 * Decides whether a stored report's module is licensed, deserializing the report only when needed.
 * It first reads the module name from the descriptor's properties and maps it to a short code; if
 * that gives no code, it deserializes the report and takes the code from the report itself. It
 * then checks that code with the licence checker. When the report is licensed but not yet
 * deserialized, it deserializes it and checks the report's own module code again.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Modules;
using System.Diagnostics;

namespace QuasaRia.SharedClientServices.Reports
{
    public class ReportDeserializationService : IReportDeserializationService
    {
        private readonly LicenceCheckerProvider licenceCheckerProvider;
        private readonly IDataProviderCollection dataProviderCollection;
        private readonly ISecurityInfo securityInfo;

        public ReportDeserializationService(LicenceCheckerProvider licenceCheckerProvider, IDataProviderCollection dataProviderCollection, ISecurityInfo securityInfo)
        {
            this.licenceCheckerProvider = licenceCheckerProvider;
            this.dataProviderCollection = dataProviderCollection;
            this.securityInfo = securityInfo;
        }

        /// <summary>
        /// The returned Report is null only when the short code came from the descriptor properties
        /// and the licence check failed. On every other path the report has been deserialized, and
        /// ModuleShortCode then holds the deserialized report's code.
        /// </summary>
        public ReportDeserializationResult CheckReportLicenceAndDeserialize(RepositoryObjectDescriptorModel descriptor)
        {
            var result = new ReportDeserializationResult();

            DetermineReportModuleShortCode(result, descriptor);

            var licenceChecker = LoadLicenceChecker();

            result.IsReportLicenced = licenceChecker.IsLicenced(result.ModuleShortCode);

            // Double check by deserializing the report if it has not been deserialized yet
            if (result.IsReportLicenced && result.Report == null)
            {
                DeserializeReport(result, descriptor);
                // This second check overrides the first, so a report whose properties name a
                // licensed module but whose content names an unlicensed one ends up unlicensed.
                result.IsReportLicenced = licenceChecker.IsLicenced(result.Report.Module.ShortCode);
            }

            return result;
        }

        /// <summary>
        /// Uses the provider's current checker. If there is none, it refreshes once and then either
        /// takes the new checker or throws LicenceNotFoundException carrying the refresh's
        /// licensing errors.
        /// </summary>
        private LicenceChecker LoadLicenceChecker()
        {
            var licenceChecker = this.licenceCheckerProvider.GetLicenceCheckerRefreshResult().LicenceChecker;

            if (licenceChecker == null)
            {
                licenceCheckerProvider.Refresh();
                var licenceCheckerResult = licenceCheckerProvider.GetLicenceCheckerRefreshResult();

                if (licenceCheckerResult.NoLicencingErrors)
                {
                    licenceChecker = licenceCheckerResult.LicenceChecker;
                }
                else
                {
                    throw new LicenceNotFoundException(licenceCheckerResult.LicencingErrors);
                }
            }

            return licenceChecker;
        }

        /// <summary>
        /// The short code stays null when the module name is empty or ModuleHelper finds no module,
        /// and in that case the report is deserialized here.
        /// </summary>
        private void DetermineReportModuleShortCode(ReportDeserializationResult reportDeserializationResult, RepositoryObjectDescriptorModel descriptor)
        {
            var moduleName = descriptor.ModuleName();

            if (!string.IsNullOrEmpty(moduleName))
            {
                var moduleHelper = new ModuleHelper(dataProviderCollection);
                reportDeserializationResult.ModuleShortCode = moduleHelper.Module(moduleName)?.ShortCode;
            }

            // not all reports have had their olap repository properties populated so we need to deserialize them to get them
            if (string.IsNullOrWhiteSpace(reportDeserializationResult.ModuleShortCode))
            {
                DeserializeReport(reportDeserializationResult, descriptor);
            }
        }

        /// <summary>
        /// The stopwatch times only the Deserialize call. Validation messages are appended rather
        /// than replacing earlier ones, and ModuleShortCode is overwritten with the report's own
        /// module code.
        /// </summary>
        private void DeserializeReport(ReportDeserializationResult reportDeserializationResult, RepositoryObjectDescriptorModel descriptor)
        {
            var serializer = new OlapReportSerializer();
            var stopwatch = Stopwatch.StartNew();

            reportDeserializationResult.Report = SerializedObject.Deserialize<OlapReport>(descriptor.Id.ToString(), descriptor.Name, descriptor.SerializedObject, serializer, securityInfo, out var validationMessages);

            stopwatch.Stop();

            reportDeserializationResult.ValidationMessages.AddRange(validationMessages);
            reportDeserializationResult.ModuleShortCode = reportDeserializationResult.Report.Module.ShortCode;
            reportDeserializationResult.DeserializeElapsedTime = stopwatch.Elapsed;
        }
    }
}
