using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.ImportExport;
using QuasaRia.Core.Repository.SystemSettings;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.Repository
{
    /// <summary>
    /// Export of repository items to a SQLite file and their import into another repository.
    /// </summary>
    [Collection("IocContainer")]
    public class SQLiteFileInteropTests
    {
        [Fact]
        public async Task ExportedItemsImportIntoAnotherRepository()
        {
            string[] files = Enumerable.Range(0, 3).Select(i => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db")).ToArray();
            try
            {
                var source = DatabaseRepositoryTests.CreateRepository(files[0]);
                var system = new SystemUser();
                var reports = source.Folders.GetSpecialFolder(FolderType.Reports);
                var saved = new ServerUrl { Url = "http://localhost:5101" };
                source.RepositoryObjects.Save(reports.Id.ToString(), saved, system);

                var export = await new SQLiteFileInterop(ImportConflictResolutions.Overwrite).ExportToFileAsync(files[1], new[] { saved.Id }, reports, source, system);
                var destination = new QuasaRia.Core.Repository.Database.DatabaseRepository(new QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite.SQLiteDatabaseConnection(files[2]));
                destination.Upgrade();
                var import = await new SQLiteFileInterop(ImportConflictResolutions.Overwrite).ImportFromFileAsync(files[1], destination.Folders.GetSpecialFolder(FolderType.Reports), destination, system);

                Assert.False(export.HasIssues, string.Join("; ", export.Issues.Select(i => i.ToString())));
                Assert.False(import.HasIssues, string.Join("; ", import.Issues.Select(i => i.ToString())));
                Assert.Equal("http://localhost:5101", destination.RepositoryObjects.Get<ServerUrl>(saved.Id.ToString(), system, out _).Url);

                var archive = source.Folders.GetSpecialFolder(FolderType.Archive).Id.ToString();
                var archived = new PublishedReportEndpointDirectory { Directory = "archived" };
                source.RepositoryObjects.Save(archive, archived, system);
                await new SQLiteFileInterop(ImportConflictResolutions.Overwrite).ExportSpecialFoldersToFileAsync(files[1], source, system, new[] { FolderType.Archive });
                archived.Directory = "changed";
                source.RepositoryObjects.Save(archive, archived, system);
                await new SQLiteFileInterop(ImportConflictResolutions.Overwrite).ImportSpecialFoldersFromFileAsync(files[1], new[] { FolderType.Archive }, source, system);
                Assert.Equal("archived", source.RepositoryObjects.Get<PublishedReportEndpointDirectory>(archived.Id.ToString(), system, out _).Directory);
            }
            finally
            {
                files.Where(File.Exists).ToList().ForEach(File.Delete);
            }
        }
    }
}
