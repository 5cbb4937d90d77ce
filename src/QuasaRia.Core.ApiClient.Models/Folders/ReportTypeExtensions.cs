/*
 * Gives an API folder model its ReportType by mapping it to the core RepositoryFolder type and
 * asking that mapped folder for the answer.
 */
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Repository.Folders;

namespace QuasaRia.Core.ApiClient.Models.Folders
{
    public static class ReportTypeExtensions
    {
        public static ReportType GetReportType(this RepositoryFolderModel folderModel)
        {
            return
                Mappings
                    .Map<RepositoryFolder>(folderModel)
                    .GetReportType();
        }
    }
}
