using QuasaRia.Core.ApiClient.Models.RepositoryObjects;

namespace QuasaRia.SharedClientServices.Reports
{
    /// <summary>
    /// Opens a stored report: checks its module is licensed, then deserializes it.
    /// </summary>
    public interface IReportDeserializationService
    {
        ReportDeserializationResult CheckReportLicenceAndDeserialize(RepositoryObjectDescriptorModel descriptor);
    }
}
