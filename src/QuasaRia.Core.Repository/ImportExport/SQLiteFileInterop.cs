/*
 * Moves repository content between a live repository and a SQLite export file by opening the file
 * as a DatabaseRepository and letting RepositoryImporter copy folder contents in the required
 * direction. An import first copies the chosen file to a temporary file, checks that the copy can
 * be written, runs Upgrade on the copy, imports from it and then deletes it. An export deletes any
 * existing target file, opens a new one and upgrades it before copying items into it. Import
 * failures are caught and reported through ImportExportResult as warnings or errors, while export
 * methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository.Database;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository.ImportExport
{
    public class SQLiteFileInterop
    {
        /// <summary>
        /// Passed to each RepositoryImporter this instance creates, except for the configuration
        /// root in ImportSpecialFoldersFromFileAsync; it never changes after construction.
        /// </summary>
        private readonly ImportConflictResolutions importConflictResolution;
        private readonly ILogger<SQLiteFileInterop> logger;

        public SQLiteFileInterop(ImportConflictResolutions importConflictResolution)
        {
            this.importConflictResolution = importConflictResolution;
            logger = IocContainer.Instance.Get<ILogger<SQLiteFileInterop>>();
        }

        [HandleProcessCorruptedStateExceptions]
        public async Task<ImportExportResult> ImportFromFileAsync(string importFileName, RepositoryFolder destinationFolder, IQuasaRiaRepository destinationRepository, IRepositoryUser destinationRepositoryUser)
        {
            Contract.RequiresNotNullOrEmpty(importFileName, "importFileName");

            var result = new ImportExportResult();
            string tempFileName;
            // On false, the copy failed or could not be written, a warning is already in result,
            // and the method returns that result without opening any database.
            if (CreateTempCopyOfFile(importFileName, result, out tempFileName))
            {
                var failureMessage = "An unexpected error occurred while importing items from '" + importFileName +
                    "' via temporary file '" + tempFileName + "'.";
                try
                {
                    // Opening and upgrading the temporary copy rather than importFileName means
                    // that any change Upgrade makes lands in the copy, leaving the chosen file as
                    // it was.
                    var importRepository = CreateSQLiteFileRepository(tempFileName);
                    importRepository.Upgrade();

                    // The destination folder decides which special folder of the import file is
                    // read. That folder's contents are listed by folder id with serialized objects
                    // included, so the importer receives each item's payload.
                    var folderType = RepositoryImporter.GetImportExportSpecialFolderType(destinationFolder);

                    logger.LogDebug(string.Format("Getting the special folder for {0}.", folderType));
                    var sourceRoot = importRepository.Folders.GetSpecialFolder(folderType);
                    var sourceRepositoryUser = new SystemUser();
                    logger.LogDebug(string.Format("Found import folder.  Id: {0}, Name: {1}", sourceRoot.Id, sourceRoot.Name));
                    var sourceContent = importRepository.Folders.ListContents(sourceRoot.Id.ToString(), sourceRepositoryUser, includeSerializedObject: true);

                    var repositoryImporter = new RepositoryImporter(importRepository, destinationRepository,
                        sourceRepositoryUser, destinationRepositoryUser, importConflictResolution);

                    await repositoryImporter.ImportAsync(sourceContent, destinationFolder);
                    // The importer's Result replaces result outright. Nothing is lost, because on
                    // this path CreateTempCopyOfFile added no issue.
                    result = repositoryImporter.Result;
                }
                catch (SQLiteException exception)
                {
                    // The user sees userMessage, while failureMessage, with both file names, goes
                    // to the log.
                    var userMessage = "We are unable to read '" + importFileName + "'. Please ensure that it is a QuasaRia export file and not created by a version newer than this one.";
                    HandleSQLiteException(failureMessage, exception, userMessage, result);
                }
                catch (Exception exception)
                {
                    logger.LogError(exception, failureMessage);
                    result.AddError(failureMessage, exception);
                }
                finally
                {
                    // Deleting the temporary copy is attempted whatever happened, and any error
                    // from it is swallowed so that cleanup cannot replace the import outcome.
                    try
                    {
                        var file = IocContainer.Instance.Get<IFile>();
                        file.Delete(tempFileName);
                    }
                    catch
                    {
                    }
                }
            }

            return await Task.FromResult(result);
        }

        [HandleProcessCorruptedStateExceptions]
        public async Task<ImportExportResult> ExportToFileAsync(string exportFileName, IEnumerable<Guid> itemIds, RepositoryFolder sourceFolder, IQuasaRiaRepository sourceRepository, IRepositoryUser sourceRepositoryUser)
        {
            // A file already at exportFileName is deleted first, so the export starts from a new
            // database rather than adding to an old one.
            DeleteExistingFileIfNecessary(exportFileName);

            var exportRepository = CreateSQLiteFileRepository(exportFileName);
            exportRepository.Upgrade();

            // The special folder the source belongs to picks the matching root in the export file;
            // itemIds and sourceFolder are handed to the importer together with that root.
            var sourceRootType = RepositoryImporter.GetImportExportSpecialFolderType(sourceFolder);
            var destinationRoot = exportRepository.Folders.GetSpecialFolder(sourceRootType);

            var repositoryImporter = new RepositoryImporter(sourceRepository, exportRepository, sourceRepositoryUser,
                new SystemUser(), importConflictResolution);

            // There is no try/catch here: an exception from the deletion, opening, Upgrade or the
            // import reaches the caller instead of an ImportExportResult.
            await repositoryImporter.ImportAsync(itemIds, sourceFolder, destinationRoot);

            return repositoryImporter.Result;
        }

        [HandleProcessCorruptedStateExceptions]
        public async Task<ImportExportResult> ImportSpecialFoldersFromFileAsync(string importFileName, IEnumerable<FolderType> specialFolderTypes, IQuasaRiaRepository destinationRepository, IRepositoryUser destinationRepositoryUser)
        {
            Contract.RequiresNotNullOrEmpty(importFileName, "importFileName");

            var result = new ImportExportResult();
            string tempFileName;
            if (CreateTempCopyOfFile(importFileName, result, out tempFileName))
            {
                var failureMessage = "An unexpected error occurred while importing items from '" + importFileName +
                    "' via temporary file '" + tempFileName + "'.";
                try
                {
                    var importRepository = CreateSQLiteFileRepository(tempFileName);
                    importRepository.Upgrade();

                    var sourceRepositoryUser = new SystemUser();

                    // Each folder type gets its own importer and is imported into the
                    // destination's special folder of the same type. The first exception ends the
                    // loop, but types already processed have added their issues to result.
                    foreach (var folderType in specialFolderTypes)
                    {
                        var sourceRoot = importRepository.Folders.GetSpecialFolder(folderType);
                        var destinationRoot = destinationRepository.Folders.GetSpecialFolder(folderType);
                        logger.LogDebug(string.Format("Found import folder.  Id: {0}, Name: {1}", sourceRoot.Id, sourceRoot.Name));
                        var sourceContent = importRepository.Folders.ListContents(sourceRoot.Id.ToString(), sourceRepositoryUser, includeSerializedObject: true);

                        var currentConflictResolution = importConflictResolution;
                        // Conflicts in the configuration root are always resolved with
                        // DoNotImport, whatever resolution the constructor received.
                        if (folderType == FolderType.ConfigurationRoot)
                        {
                            currentConflictResolution = ImportConflictResolutions.DoNotImport;
                        }

                        // The destination side uses a SystemUser marked by
                        // SetQuasaRiaImportUserIdentifier, while the source side keeps the plain
                        // SystemUser made before the loop.
                        var importUser = new SystemUser();
                        importUser.SetQuasaRiaImportUserIdentifier();
                        var repositoryImporter = new RepositoryImporter(importRepository, destinationRepository,
                            sourceRepositoryUser, importUser, currentConflictResolution);
                        repositoryImporter.RootFolderType = folderType;
                        await repositoryImporter.ImportAsync(sourceContent, destinationRoot);
                        var currentResult = repositoryImporter.Result;

                        // Per-type results are merged: counts are added, so importing 3 items and
                        // then 5 gives ItemCount 8, and every issue is appended to result.
                        result.ItemCount += currentResult.ItemCount;
                        currentResult.Issues.ForEach(i => result.Add(i));
                    }
                }
                catch (SQLiteException exception)
                {
                    var userMessage = "We are unable to read '" + importFileName + "'. Please ensure that it is a QuasaRia export file and not created by a version newer than this one.";
                    HandleSQLiteException(failureMessage, exception, userMessage, result);
                }
                catch (Exception exception)
                {
                    logger.LogError(exception, failureMessage);
                    result.AddError(failureMessage, exception);
                }
                finally
                {
                    try
                    {
                        var file = IocContainer.Instance.Get<IFile>();
                        file.Delete(tempFileName);
                    }
                    catch
                    {
                    }
                }
            }
            return await Task.FromResult(result);
        }

        [HandleProcessCorruptedStateExceptions]
        public async Task<ImportExportResult> ExportSpecialFoldersToFileAsync(string exportFileName, IQuasaRiaRepository sourceRepository, IRepositoryUser sourceRepositoryUser, IEnumerable<FolderType> specialFolderTypes)
        {
            DeleteExistingFileIfNecessary(exportFileName);

            var exportRepository = CreateSQLiteFileRepository(exportFileName);
            exportRepository.Upgrade();

            // create destination user
            var destinationRepositoryUser = new SystemUser();
            destinationRepositoryUser.SetQuasaRiaImportUserIdentifier();
            // A single importer serves every folder type in this export, unlike the import path,
            // which builds one per type.
            var repositoryImporter = new RepositoryImporter(sourceRepository, exportRepository, sourceRepositoryUser, destinationRepositoryUser, importConflictResolution);
            var result = new ImportExportResult();
            foreach (var specialFolderType in specialFolderTypes)
            {
                // Each call returns the shared importer's Result, and that result's count and
                // issues are added into result.
                var currentResult = await ExportSpecialFolder(repositoryImporter, sourceRepository, sourceRepositoryUser, exportRepository, specialFolderType);

                result.ItemCount += currentResult.ItemCount;
                currentResult.Issues.ForEach(i => result.Add(i));
            }

            return result;
        }

        private async Task<ImportExportResult> ExportSpecialFolder(RepositoryImporter repositoryImporter, IQuasaRiaRepository sourceRepository, IRepositoryUser sourceRepositoryUser, DatabaseRepository exportRepository, FolderType specialFolderType)
        {
            // Contents are listed with a new SystemUser rather than sourceRepositoryUser, and they
            // include serialized objects so that the importer can write each item's data.
            var sourceRoot = sourceRepository.Folders.GetSpecialFolder(specialFolderType);
            var sourceContent = sourceRepository.Folders.ListContents(sourceRoot.Id.ToString(), new SystemUser(),
                includeSerializedObject: true);

            // The export root type comes from mapping the source root through
            // GetImportExportSpecialFolderType, not directly from specialFolderType.
            var destinationRootType = RepositoryImporter.GetImportExportSpecialFolderType(sourceRoot);
            var destinationRoot = exportRepository.Folders.GetSpecialFolder(destinationRootType);

            await repositoryImporter.ImportAsync(sourceContent, destinationRoot);

            return repositoryImporter.Result;
        }

        private static void DeleteExistingFileIfNecessary(string exportFileName)
        {
            var file = IocContainer.Instance.Get<IFile>();
            // A missing file is left alone. Any error from Delete propagates to the export method.
            if (file.Exists(exportFileName))
            {
                file.Delete(exportFileName);
            }
        }

        private DatabaseRepository CreateSQLiteFileRepository(string fileName)
        {
            logger.LogDebug("Creating database connection to file: " + fileName);
            // The path is normalized before it becomes the connection's file name. The connection
            // is named ImportFile for both import and export, and it is opened with schema
            // behavior NotApplicable.
            fileName = NormalizeFileName(fileName);
            var connection = new SQLiteDatabaseConnection(fileName)
            {
                Name = "ImportFile",
            };
            logger.LogDebug("Creating database repository for the import file: " + fileName);
            return new DatabaseRepository(connection, RepositoryDatabaseSchemaBehavior.NotApplicable);
        }

        private bool CreateTempCopyOfFile(string importFileName, ImportExportResult importExportResult, out string tempFileName)
        {
            var fileIsWritable = false;
            var file = IocContainer.Instance.Get<IFile>();
            // The temporary name comes from IFile before the try, so it is set even when the copy
            // fails and the method returns false.
            tempFileName = file.GetTempFileName();
            try
            {
                // The copy overwrites the file at tempFileName. Opening the copy with OpenWrite
                // checks CanWrite, and only a writable copy lets the method return true.
                file.Copy(importFileName, tempFileName, true);
                using (var stream = file.OpenWrite(tempFileName))
                {
                    fileIsWritable = stream.CanWrite;
                    var canNot = fileIsWritable ? string.Empty : "NOT ";
                    var message = "Import file temp copy '" + tempFileName + "' is " + canNot + "writable.";
                    if (!fileIsWritable) importExportResult.AddWarning(message);
                    logger.LogDebug(message);
                }
            }
            catch (Exception exception)
            {
                // A failed copy or open is not thrown: it is logged and added as a warning, and
                // the false result tells the caller to skip the import.
                var warning = importFileName + " cannot be copied or the temp copy '" + tempFileName + "' cannot be opened for writing." + Environment.NewLine + Environment.NewLine + "Reason: " + exception.Message + ".";
                logger.LogError(exception, warning);
                importExportResult.AddWarning(warning);
            }
            return fileIsWritable;
        }

        private static string NormalizeFileName(string fileName)
        {
            var normalizedFileName = fileName;
            // A path starting with two backslashes but not four gets two more: \\server\share\a.db
            // becomes \\\\server\share\a.db. A path that already starts with four, or a local path
            // such as C:\a.db, is returned unchanged.
            if (fileName.StartsWith(@"\\") && !fileName.StartsWith(@"\\\\"))
            {
                normalizedFileName = @"\\" + fileName;
            }

            return normalizedFileName;
        }

        private void HandleSQLiteException(string failureLogMessage, SQLiteException ex, string userMessage, ImportExportResult importExportResult)
        {
            // The check is made on the lower-cased message text. A file SQLite cannot open becomes
            // a warning, and any other SQLite failure becomes an error carrying the exception;
            // both are logged with the technical message.
            if (ex.Message.ToLower().Contains("unable to open database file"))
            {
                importExportResult.AddWarning(userMessage);
            }
            else
            {
                importExportResult.AddError(userMessage, ex);
            }

            logger.LogError(ex, failureLogMessage);
        }
    }
}
