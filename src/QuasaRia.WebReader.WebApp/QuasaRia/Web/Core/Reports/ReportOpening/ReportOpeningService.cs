using QuasaRia.Core.ApiClient;
using QuasaRia.SharedClientServices.Reports;

namespace QuasaRia.Web.Core.Reports.ReportOpening;

/// <summary>
/// Fetches the report with its content from the QuasaRia Server, checks its module licence and
/// deserializes it; the folder path is given for the breadcrumb.
/// </summary>
public class ReportOpeningService(QuasaRiaServerApi quasaRiaServerApi, IReportDeserializationService reportDeserializationService) : IReportOpeningService
{
    public ReportOpeningResult Open(Guid reportId)
    {
        var descriptorResult = quasaRiaServerApi.RepositoryObjects.GetRepositoryObjectDescriptor(reportId.ToString(), true);
        if (!descriptorResult.ResultOk)
        {
            return new ReportOpeningResult($"The report {reportId} could not be read: {descriptorResult.Errors}");
        }

        var deserializationResult = reportDeserializationService.CheckReportLicenceAndDeserialize(descriptorResult.Result);
        if (!deserializationResult.IsReportLicenced)
        {
            return new ReportOpeningResult($"The {deserializationResult.ModuleShortCode} module used by this report is not currently licenced.");
        }

        var folderResult = quasaRiaServerApi.Folders.Get(descriptorResult.Result.FolderId.ToString());
        return new ReportOpeningResult
        {
            OlapReport = deserializationResult.Report,
            ValidationMessages = deserializationResult.ValidationMessages,
            ReportFolderPath = folderResult.ResultOk ? folderResult.Result.FullPath().Split('/') : null
        };
    }
}
