/*
 * Runs the user-facing import and export of repository items through .fcdb files. Each public
 * method shows a file dialog and, once the user confirms, builds a SQLiteFileInterop that
 * overwrites on conflicts. It runs the interop's async call on a pool thread and blocks until it
 * finishes, then reports the outcome on the given MessagePanelViewModel. Import and Export work on
 * one folder and an explicit set of items, while ImportContent and ExportContent move the
 * template, solution and library special folders as a whole. Every call resolves its services from
 * IocContainer.Instance and passes the current user, built by GetRepositoryUser, to the interop.
 */
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.ImportExport;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;

namespace QuasaRia.UI.WPF.Helpers.ImportExport
{
    using QuasaRia.Core.ApiClient.Models.Folders;
    using QuasaRia.Core.IoC;
    using QuasaRia.Core.Repository.Folders;
    using QuasaRia.UI.WPF.ViewModels.Messages;
    using Humanizer;
    using System.Collections.Generic;

    /// <summary>
    /// Has only static methods and a static readonly array, so callers use it without creating an
    /// instance.
    /// </summary>
    public class ImportExportHelper
    {
        #region Public Methods
        
        /// <summary>
        /// Returns the number of items imported into targetFolderModel. It returns 0 when the
        /// folder is read-only, the dialog is cancelled or nothing matched, and each of these cases
        /// except a cancelled dialog shows one message.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int Import(RepositoryFolderModel targetFolderModel, MessagePanelViewModel messagePanelViewModel)
        {
            int importedItemCount = 0;
            // Permission is checked before the dialog opens, so a read-only folder never shows the
            // file picker and only gets an info message.
            if (targetFolderModel.CanModify)
            {
                var openFileDialog = new OpenFileDialog()
                {
                    Title = "Select Import File",
                    Filter = "QuasaRia Import file (*.fcdb)|*.fcdb",
                    InitialDirectory = Paths.ApplicationDataFolder
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    using (new QuasaRiaWaitCursor())
                    { 
                        // The interop works on the repository type rather than the view model, so
                        // the folder is mapped first; the same mapped folder later names the
                        // folder type in the error text.
                        var targetFolder = Mappings.Map<RepositoryFolder>(targetFolderModel);
                        var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                        
                        var sqliteFileInterop = new SQLiteFileInterop(ImportConflictResolutions.Overwrite);
                        // Task.Run runs the awaited import on a pool thread, without the UI
                        // synchronization context, while Wait blocks the UI thread and the wait
                        // cursor stays up.
                        var task = Task.Run(async () => { return await sqliteFileInterop.ImportFromFileAsync(openFileDialog.FileName, targetFolder, repository, GetRepositoryUser()); });
                        // An exception thrown by the import surfaces here wrapped in an
                        // AggregateException.
                        task.Wait();
                        var result = task.Result;

                        importedItemCount = result.ItemCount;
                        // Issues take precedence over the count: a result with 3 items and one
                        // issue still shows an error, and the wrong-file warning appears only with
                        // no issues and 0 items.
                        if (result.HasIssues)
                        {
                            // Humanizer turns the enum name into title-case words, for example
                            // ReportTemplates into "Report Templates", and all issue texts are
                            // appended comma-separated.
                            var specialFolderType = RepositoryImporter.GetImportExportSpecialFolderType(targetFolder);
                            var folderTypeText = specialFolderType.ToString().Humanize(LetterCasing.Title);
                            string message = $"An unexpected error occurred while importing items from folder type '{ folderTypeText }'. " + String.Join(", ", result.Issues.Select(i => i.MessageText));

                            messagePanelViewModel.SetError(message);
                        } 
                        else if (importedItemCount == 0)
                        {
                            messagePanelViewModel.SetWarning($"No suitable items were found to import. Did you select the correct file? ({openFileDialog.FileName})");
                        } 
                        else
                        {
                            messagePanelViewModel.SetInfo($"Successfully imported {importedItemCount} items into folder '{targetFolderModel.Name}'.", true);
                        }
                    }
                }
            }
            else
            {
                messagePanelViewModel.SetInfo("You do not have permissions to write to the " + targetFolderModel.Name + " folder.", true);
            }

            return importedItemCount;
        }

        /// <summary>
        /// Writes itemIds from parentFolderModel to a .fcdb file chosen by the user. fileName is
        /// only the name suggested in the dialog, and an empty selection shows a message box
        /// instead of the dialog.
        /// </summary>
        public static void Export(
            IEnumerable<Guid> itemIds, 
            string fileName, 
            RepositoryFolderModel parentFolderModel, 
            MessagePanelViewModel messagePanelViewModel)
        {
            if (itemIds.Any())
            { 
                var parentFolder = Mappings.Map<RepositoryFolder>(parentFolderModel);

                var specialFolderType = RepositoryImporter.GetImportExportSpecialFolderType(parentFolder);

                // A blank name falls back to the folder's special type name, and ChangeExtension
                // then forces the extension: "Budget.xlsx" and "Budget" both become "Budget.fcdb".
                if (string.IsNullOrWhiteSpace(fileName))
                { 
                    fileName = specialFolderType.ToString();
                }

                fileName = Path.ChangeExtension(fileName, "fcdb");

                var saveFileDialog = new SaveFileDialog()
                {
                    Title = "Select Export File",
                    Filter = "QuasaRia Repo file (*.fcdb)|*.fcdb",
                    InitialDirectory = Paths.ApplicationDataFolder,
                    FileName = fileName
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();

                        var sqliteFileInterop = new SQLiteFileInterop(ImportConflictResolutions.Overwrite);
                        // Both log switches are set to Error for the export, so only errors are
                        // logged while it runs. The previous levels are kept so the finally block
                        // restores them even if the export or the wait throws.
                        var quasaRiaLogLevelBefore = LoggingLevelSwitches.QuasaRiaLogLevel;
                        var otherLogLevelBefore = LoggingLevelSwitches.OtherLogLevel;
                        LoggingLevelSwitches.QuasaRiaLogLevel = LogLevel.Error;
                        LoggingLevelSwitches.OtherLogLevel = LogLevel.Error;
                        try
                        { 
                            var task = Task.Run(async () => { return await sqliteFileInterop.ExportToFileAsync(saveFileDialog.FileName, itemIds, parentFolder, repository, GetRepositoryUser()); });
                            task.Wait();
                            var result = task.Result;

                            var logger = IocContainer.Instance.Get<ILogger<ImportExportHelper>>();

                            // On issues only a generic error is shown and the details are left to
                            // the event log; on success the same text is logged and shown in the
                            // panel.
                            if (result.HasIssues)
                            {
                                var message = $"An unexpected error occurred while exporting the selected items. More information can be found in the QuasaRia Event Log.";
                                messagePanelViewModel.SetError(message);
                            }
                            else
                            { 
                                string logMessage = $"Exported {result.ItemCount} reports to file: {saveFileDialog.FileName}";
                                logger.LogInformation(logMessage);
                                messagePanelViewModel.SetInfo(logMessage, true);
                            } 
                        }
                        finally
                        { 
                            LoggingLevelSwitches.QuasaRiaLogLevel = quasaRiaLogLevelBefore;
                            LoggingLevelSwitches.OtherLogLevel = otherLogLevelBefore;
                        }
                    }
                }
            }
            else
            {
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox("No items were selected.", "No Items To Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Imports the template, solution and library folders of a chosen .fcdb file into the
        /// matching special folders of the repository.
        /// </summary>
        public static void ImportContent(MessagePanelViewModel messagePanelViewModel)
        {
            var openFileDialog = new OpenFileDialog()
            {
                Title = "Select Import File",
                Filter = "QuasaRia Import file (*.fcdb)|*.fcdb",
                InitialDirectory = Paths.ApplicationDataFolder
            };

            if (openFileDialog.ShowDialog() == true)
            {
                using (new QuasaRiaWaitCursor())
                {
                    var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                    var sqliteFileInterop = new SQLiteFileInterop(ImportConflictResolutions.Overwrite);
                    // Reading Result blocks until the pool task completes, as Wait does, so the
                    // message is built only after the import has finished and both reads see the
                    // same result.
                    var task = Task.Run(async () => await sqliteFileInterop.ImportSpecialFoldersFromFileAsync(openFileDialog.FileName, ContentFolderTypes, repository, GetRepositoryUser()));
                    ShowContentResult(task.Result, $"Imported {task.Result.ItemCount} items from file: {openFileDialog.FileName}", messagePanelViewModel);
                }
            }
        }

        /// <summary>
        /// Exports the template, solution and library folders to a chosen .fcdb file; an empty
        /// fileName suggests "Content".
        /// </summary>
        public static void ExportContent(string fileName, MessagePanelViewModel messagePanelViewModel)
        {
            var saveFileDialog = new SaveFileDialog()
            {
                Title = "Select Export File",
                Filter = "QuasaRia Repo file (*.fcdb)|*.fcdb",
                InitialDirectory = Paths.ApplicationDataFolder,
                FileName = Path.ChangeExtension(string.IsNullOrWhiteSpace(fileName) ? "Content" : fileName, "fcdb")
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                using (new QuasaRiaWaitCursor())
                {
                    var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                    var sqliteFileInterop = new SQLiteFileInterop(ImportConflictResolutions.Overwrite);
                    var task = Task.Run(async () => await sqliteFileInterop.ExportSpecialFoldersToFileAsync(saveFileDialog.FileName, repository, GetRepositoryUser(), ContentFolderTypes));
                    ShowContentResult(task.Result, $"Exported {task.Result.ItemCount} items to file: {saveFileDialog.FileName}", messagePanelViewModel);
                }
            }
        }

        /// <summary>
        /// The three special folder types moved by ImportContent and ExportContent; changing this
        /// list changes both directions at once.
        /// </summary>
        private static readonly FolderType[] ContentFolderTypes = { FolderType.ReportTemplates, FolderType.Solutions, FolderType.CommonLibraries };

        /// <summary>
        /// Unlike Import and Export, a failure shows only the raw issue texts joined by commas,
        /// with no folder name, and success is logged as well as shown.
        /// </summary>
        private static void ShowContentResult(ImportExportResult result, string successMessage, MessagePanelViewModel messagePanelViewModel)
        {
            if (result.HasIssues)
            {
                messagePanelViewModel.SetError(String.Join(", ", result.Issues.Select(i => i.MessageText)));
            }
            else
            {
                IocContainer.Instance.Get<ILogger<ImportExportHelper>>().LogInformation(successMessage);
                messagePanelViewModel.SetInfo(successMessage, true);
            }
        }

        /// <summary>
        /// Builds a new User on each call from the id and name in the current security info's
        /// claims principal.
        /// </summary>
        private static User GetRepositoryUser()
        {
            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            return new User
            {
                Id = AuthenticationHelper.GetUserId(securityInfo.ClaimsPrincipal),
                Name = AuthenticationHelper.GetUsername(securityInfo.ClaimsPrincipal)
            };
        }

        #endregion
    }
}
