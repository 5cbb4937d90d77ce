using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Security.Permissions;
using System.ComponentModel;

namespace QuasaRia.Core.Repository.Folders
{
    public static class FolderTypeExtensions
    {
        /// <summary>
        /// Gets the <see cref="FolderType"/>'s <see cref="Description"/>.
        /// </summary>
        /// <param name="type">FolderType with which to get the <see cref="Description"/>.</param>
        /// <returns>The <see cref="FolderType"/>'s <see cref="Description"/>.</returns>
        public static string Description(this FolderType type) => type.ToDescription();

        /// <summary>
        /// True if this folder is not <see cref="FolderType.NormalFolder"/>.
        /// </summary>
        /// <param name="type">FolderType to check.</param>
        /// <returns>True if this folder is not <see cref="FolderType.NormalFolder"/>.</returns>
        public static bool IsSpecialFolder(this FolderType type) => type != FolderType.NormalFolder;

        /// <summary>
        /// Falls back to PermissionType.Read when the enum value carries no
        /// DefaultPermissionsAttribute.
        /// </summary>
        public static PermissionType DefaultPermission(this FolderType type)
        {
            return type.GetAttribute<DefaultPermissionsAttribute>()?.Permission ?? PermissionType.Read;
        }

        /// <summary>
        /// Walks from this folder up through ParentFolder and the nearest Solutions,
        /// ReportTemplates or Reports ancestor decides; for example a folder under ReportTemplates
        /// under Solutions yields Template. With none found, or a null folder, the result is
        /// Normal.
        /// </summary>
        public static ReportType GetReportType(this RepositoryFolder folder)
        {
            ReportType reportType = ReportType.Normal;
            bool typeFound = false;
            // Depends on ParentFolder being loaded; a folder with only ParentId set is treated as
            // a root.
            for (RepositoryFolder currentFolder = folder; currentFolder != null && !typeFound; currentFolder = currentFolder.ParentFolder)
            {
                if (currentFolder.FolderType == FolderType.Solutions)
                {
                    typeFound = true;
                    reportType = ReportType.Solution;
                }
                else if (currentFolder.FolderType == FolderType.ReportTemplates)
                {
                    typeFound = true;
                    reportType = ReportType.Template;
                }
                else if (currentFolder.FolderType == FolderType.Reports)
                {
                    typeFound = true;
                    reportType = ReportType.Normal;
                }
            }

            return reportType;
        }
    }
}
