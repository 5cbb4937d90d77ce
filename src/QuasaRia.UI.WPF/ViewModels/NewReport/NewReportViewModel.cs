/*
 * Backs a dialog where the user picks an OLAP module and then a report template or solution folder
 * to start a new report from. The constructor fills Modules in Ordinal order. LoadAsync then works
 * on a background task: it collects template folders whose descriptions name modules in square
 * brackets, and it restores the last module from the preference. Setting SelectedModule clears the
 * list and starts an async read. That read lists the templates folder for that module, adds the
 * module's solution folders, caches the result per module name and selects the first entry.
 * CreateNewTemplate saves a template from the wizard, drops that module's cache entry and reloads
 * it.
 */
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.SharedClientServices;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Modules;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports;
using QuasaRia.UI.WPF.Views.NewReport;
using System.Text.RegularExpressions;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign;

namespace QuasaRia.UI.WPF.ViewModels.NewReport;

public class NewReportViewModel : QuasaRiaViewModel
{
    private readonly ILogger<NewReportViewModel> logger = IocContainer.Instance.Get<ILogger<NewReportViewModel>>();
    /// <summary>
    /// Maps a module name, taken from bracketed text in a folder description, to the folders tagged
    /// with it. It is filled during LoadAsync and added to a module's template list the first time
    /// that module is fetched from the server.
    /// </summary>
    private readonly Dictionary<string, List<RepositoryFolderViewModel>> solutionModuleFolders = new();

    private IDataProviderCollection dataProviders;
    private RepositoryAttributesViewModel selectedReportTemplate;
    private Module selectedModule;

    /// <summary>
    /// Caches the template entries for each module name. A key that is present means the server is
    /// not asked again. CreateNewTemplate removes a key to force a refetch.
    /// </summary>
    private MultiValueDictionary<string, RepositoryAttributesViewModel> templatesByModule;

    private bool advancedFeaturesEnabled;
    private bool canWriteTemplates;
    private ModuleHelper moduleHelper;
    private bool templateRetrievalInProgress;
    private bool initializeInProgress;
    /// <summary>
    /// Lock object registered with WPF in the constructor, so bindings stay consistent while
    /// ReportTemplates is changed from background tasks.
    /// </summary>
    private object synchRoot = new object();

    public ObservableCollection<RepositoryAttributesViewModel> ReportTemplates { get; } = new();

    public ObservableCollection<Module> Modules { get; } = new();

    public Module SelectedModule {
        get => selectedModule;
        set {
            if (selectedModule != value) {
                MessagePanelViewModel.Clear();
                selectedModule = value;
                ReportTemplates.Clear();

                if (selectedModule == null)
                {
                    SelectedReportTemplate = null;
                }
                else
                {
                    // Fire-and-forget: the setter returns before the templates arrive, and
                    // SelectedReportTemplate is set later by LoadTemplates.
                    Task.Run(async () => await this.ReadTemplatesForModuleAsync(selectedModule));
                }

                RaisePropertyChanged(() => SelectedModule);
            }
        }
    }

    public RepositoryAttributesViewModel SelectedReportTemplate
    {
        get => selectedReportTemplate;
        set
        {
            if (selectedReportTemplate != value)
            {
                selectedReportTemplate = value;
                RaisePropertyChanged(() => SelectedReportTemplate);
                RaisePropertyChanged(() => HasSelectedReportTemplate);
                RaisePropertyChanged(() => SelectedReportDescription);
                RaisePropertyChanged(() => SelectedReportShortCode);
            }
        }
    }

    /// <summary>
    /// Only report objects count as a selection. Any other entry in the same list, such as a
    /// solution folder, gives false, and then the description and short code below return empty
    /// strings.
    /// </summary>
    public bool HasSelectedReportTemplate => SelectedReportTemplate is ReportRepositoryObjectViewModel;

    public string SelectedReportDescription
    {
        get
        {
            if (!HasSelectedReportTemplate)
            {
                return string.Empty;
            }

            return ((ReportRepositoryObjectViewModel)selectedReportTemplate).Description;
        }
    }

    public string SelectedReportShortCode
    {
        get
        {
            if (!HasSelectedReportTemplate)
            {
                return string.Empty;
            }
            return ((ReportRepositoryObjectViewModel)selectedReportTemplate).ShortCode;
        }
    }

    public RelayCommand CreateNewTemplateCommand { get; private set; }

    /// <summary>
    /// Resolved again on every read. A null result is treated by ReadTemplatesForModuleAsync as
    /// having no permission to read the folder.
    /// </summary>
    public RepositoryFolderModel TemplateFolder => IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolder(FolderType.ReportTemplates);

    public MessagePanelViewModel MessagePanelViewModel { get; } = new();

    public bool CanWriteTemplates
    {
        get => canWriteTemplates;
        set
        {
            if (canWriteTemplates != value)
            {
                canWriteTemplates = value;
                RaisePropertyChanged(() => CanWriteTemplates);
            }
        }
    }

    public bool AdvancedFeaturesEnabled
    {
        get => advancedFeaturesEnabled;
        set
        {
            if (advancedFeaturesEnabled != value)
            {
                advancedFeaturesEnabled = value;
                RaisePropertyChanged(() => AdvancedFeaturesEnabled);
            }
        }
    }

    public bool TemplateRetrievalInProgress
    {
        get => templateRetrievalInProgress;
        set
        {
            if (templateRetrievalInProgress != value)
            {
                templateRetrievalInProgress = value;
                RaisePropertyChanged(() => TemplateRetrievalInProgress);
            }
        }
    }

    public bool InitializeInProgress
    {
        get => initializeInProgress;
        set
        {
            if (initializeInProgress != value)
            {
                initializeInProgress = value;
                RaisePropertyChanged(() => InitializeInProgress);
            }
        }
    }

    public NewReportViewModel()
    {
        // Has to run before anything can add to ReportTemplates off the UI thread, which happens
        // in ReadTemplatesForModuleAsync.
        BindingOperations.EnableCollectionSynchronization(ReportTemplates, synchRoot);

        this.dataProviders = IocContainer.Instance.Get<IDataProviderCollection>();
        this.moduleHelper = new ModuleHelper(dataProviders);

        MessagePanelViewModel.Clear();
        ReportTemplates.Clear();
        Modules.Clear();
        moduleHelper.Modules.OrderBy(m => m.Ordinal).ForEach(Modules.Add);
        templatesByModule = new MultiValueDictionary<string, RepositoryAttributesViewModel>();

        // The command runs CreateNewTemplate and is enabled only while CanWriteTemplates is true.
        CreateNewTemplateCommand = new RelayCommand("Create New Report Template", new ReportDesignClaimTypes().CreateNewReportTemplate, p => CreateNewTemplate(), p => CanWriteTemplates);
    }

    public async Task LoadAsync()
    {
        // Runs on a thread-pool task. Exceptions are logged and shown in the message panel instead
        // of being thrown, so a caller awaiting this method never sees an error.
        await Task.Factory.StartNew(() =>
        {
            try
            {
                InitializeInProgress = true;
                System.Threading.Thread.Sleep(10);
                // Solution folders are gathered before the module is chosen, because choosing a
                // module starts the template read that adds solutionModuleFolders to the list.
                RetrieveSolutionFoldersForTemplateView();
                SetCurrentModuleFromPreference();
            }
            catch (Exception e)
            {
                var message = "An unexpected error occurred while initializing the New Report view.";
                logger.LogError(e, message);
                MessagePanelViewModel.SetError(new[] { e }, message);
            }
            finally
            {
                InitializeInProgress = false;
            }
        });
    }

    public void SaveCurrentModule()
    {
        // A null SelectedModule makes the next line throw. ExecuteSafely catches that and shows it
        // in the message panel instead of letting it escape.
        this.ExecuteSafely(() =>
        {
            var currentModulePreference = IocContainer.Instance.Get<CurrentModulePreference>();
            // Stores the ShortCode, which SetCurrentModuleFromPreference matches against when the
            // view opens again.
            currentModulePreference.CurrentModule = this.SelectedModule.ShortCode;
        });
    }

    /// <summary>
    /// Returns true only when the selection is a licensed report template. An unlicensed one shows
    /// a message box and returns false; no selection or a folder entry returns false without a
    /// message.
    /// </summary>
    public bool CanCloseTemplatesView()
    {
        var result = false;

        if (HasSelectedReportTemplate)
        {
            if (((ReportRepositoryObjectViewModel)selectedReportTemplate).Licenced)
            {
                result = true;
            }
            else
            {
                const string message = "The selected template cannot be opened because it is not licensed.";
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox(message, "Open Template", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        return result;
    }

    private void CreateNewTemplate()
    {
        OlapReport template;
        try
        {
            using (new QuasaRiaWaitCursor())
            {
                MessagePanelViewModel.Clear();

                if (CanWriteTemplates == true)
                {
                    var newReportTemplateWizard = new NewReportTemplateWizard();

                    // Passes only report descriptors to the wizard; folder entries in the list are
                    // skipped.
                    newReportTemplateWizard.ViewModel.ExistingTemplates = ReportTemplates
                                                    .OfType<ReportRepositoryObjectViewModel>()
                                                    .Select(t => t.Descriptor)
                                                    .AsEnumerable();

                    if (IocContainer.Instance.Get<UIFactory>().ShowWindow(newReportTemplateWizard) == true)
                    {
                        template = newReportTemplateWizard.ViewModel.ReportTemplate;

                        if (template != null)
                        {
                            // Clearing the module through the setter also empties the list and the
                            // selection.
                            SelectedModule = null;
                            IocContainer.Instance.Get<QuasaRiaServerApi>().RepositoryObjects.Save(this.TemplateFolder.Id.ToString(), template);

                            // Without removing the key, the read below would return the cached
                            // list, which does not hold the new template.
                            templatesByModule.Remove(template.Module.Name); // Force refresh of templates in module
                            // Assigned through the field, so the setter does not clear the list
                            // again or start a second read of its own.
                            selectedModule = moduleHelper.Module(template.Module.Name);
                            ReportTemplates.Clear();
                            Task.Run(async () => await this.ReadTemplatesForModuleAsync(template.Module));
                            // The reload started above runs in the background, so this searches
                            // ReportTemplates as it stands when this line is reached.
                            SelectedReportTemplate = ReportTemplates.OfType<ReportRepositoryObjectViewModel>().FirstOrDefault(t => t.Descriptor.Id == template.Id);
                        }
                    }
                }
                else
                {
                    MessagePanelViewModel.SetInfo("You do not have permissions to write to the Report Templates folder.", true);
                }
            }
        }
        catch (Exception e)
        {
            var message = "An error occurred while trying to create a new template.";
            logger.LogError(e, message);
            MessagePanelViewModel.SetError(new[] { e }, message);
        }
    }

    private async Task ReadTemplatesForModuleAsync(Module module)
    {
        ReportTemplates.Clear();

        // Cache hit: the stored entries are loaded at once with no server call.
        if (templatesByModule.TryGetValue(module.Name, out var templates) == false)
        {
            var templatesFolder = TemplateFolder;

            if (templatesFolder == null)
            {
                MessagePanelViewModel.SetInfo("You do not have permissions to read the Report Templates folder.", true);
                return;
            }

            await Task.Factory.StartNew(() =>
            {
                TemplateRetrievalInProgress = true;

                try
                {
                    // Asks the server for the objects in the templates folder whose
                    // "OlapReport.Module" attribute equals the module name.
                    var reportTemplatesResult = IocContainer.Instance.Get<QuasaRiaServerApi>().Folders.ListContents(templatesFolder.Id.ToString(), "OlapReport.Module", module.Name, false);

                    if (reportTemplatesResult.ResultOk == true)
                    {
                        // One licence checker is fetched per read and passed to every report view
                        // model built from the result.
                        LicenceChecker licenceChecker = IocContainer.Instance.Get<LicenceCheckerProvider>().GetLicenceCheckerRefreshResult().LicenceChecker;

                        foreach (RepositoryObjectDescriptorModel reportTemplate in reportTemplatesResult.Result.RepositoryObjects)
                        {
                            // New entries are added under the module name, so a later selection of
                            // the same module is served from the cache. If the server result is
                            // not OK, nothing is added and the next selection tries the server
                            // again.
                            templatesByModule.Add(module.Name, new ReportRepositoryObjectViewModel(reportTemplate, this.moduleHelper, licenceChecker));
                        }

                        if (this.solutionModuleFolders.TryGetValue(module.Name, out var solutionTemplateFolders))
                        {
                            foreach (var solutionTemplateFolder in solutionTemplateFolders)
                            {
                                templatesByModule.Add(module.Name, solutionTemplateFolder);
                            }
                        }

                        // Reads the entries back by the name of the module selected at this
                        // moment, not by the module parameter.
                        this.LoadTemplates(this.templatesByModule[this.selectedModule.Name]);
                    }
                    else
                    {
                        // The server result is passed with the message to MessagePanelWriter,
                        // which logs it and shows it in the panel.
                        MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the report templates",
                                                            this.MessagePanelViewModel,
                                                            reportTemplatesResult);
                    }
                }
                catch (Exception e)
                {
                    var message = "An unexpected error occurred while retrieving the templates.";
                    logger.LogError(e, message);
                    MessagePanelViewModel.SetError(new[] { e }, message);
                }
                finally
                {
                    // Reset in finally, so the progress flag also clears after an exception.
                    TemplateRetrievalInProgress = false;
                }
            });
        }
        else
        {
            this.LoadTemplates(templates);
        }
    }

    private void LoadTemplates(IEnumerable<RepositoryAttributesViewModel> templates)
    {
        // Sorts by runtime type name first, so entries of the same kind stay together, then by
        // Name. For example, "ReportRepositoryObjectViewModel" sorts before
        // "RepositoryFolderViewModel" because their fifth letters are 'r' and 's', so report
        // templates come before folders.
        templates.OrderBy(t => t.GetType().Name).ThenBy(t => t.Name).ForEach(ReportTemplates.Add);
        // Selects the first entry, or null when the list is empty.
        this.SelectedReportTemplate = ReportTemplates.FirstOrDefault();
    }

    private void SetCurrentModuleFromPreference()
    {
        var currentModulePreference = IocContainer.Instance.Get<CurrentModulePreference>();
        var currentModuleFromPreference = currentModulePreference.CurrentModule;
        // A null preference falls back to the first module. A stored short code that matches no
        // module gives null, which clears the module and its templates.
        if (currentModuleFromPreference != default)
        {
            SelectedModule = Modules.FirstOrDefault(m => m.ShortCode == currentModuleFromPreference);
        }
        else
        {
            SelectedModule = Modules.FirstOrDefault();
        }
    }

    private void RetrieveSolutionFoldersForTemplateView()
    {
        var templateRootDescriptor = IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolder(FolderType.ReportTemplatesGroup);
        // Without the template group folder there is nothing to match against, and
        // solutionModuleFolders stays empty.
        if (templateRootDescriptor == null)
        {
            return;
        }

        var templateRoot = new RepositoryFolderViewModel(templateRootDescriptor, null, null);
        // Fetches every folder once, so parent chains can be walked in memory without further
        // server calls.
        var folders = IocContainer.Instance.Get<QuasaRiaServerApi>().Folders.All();

        if (folders.ResultOk)
        {
            foreach (var folder in folders.Result) CheckFolderDescriptionForModule(templateRoot, folder, folders.Result);
        }
    }

    private void CheckFolderDescriptionForModule(RepositoryFolderViewModel templateRoot, RepositoryFolderModel folder, List<RepositoryFolderModel> allFolders)
    {
        var description = folder.Description;
        if(description != null)
        {
            // Captures the text inside each pair of square brackets, matching as little as
            // possible. For example, "Sales [Finance] and [HR]" yields "Finance" and "HR", and the
            // folder is then added under both names.
            var regexMatchCollection = Regex.Matches(description, @"\[(.*?)\]");
            if(regexMatchCollection.Count > 0)
            {
                // recursively see if this folder belongs to the user-defined Report Templates root folder
                var loopFolder = folder;
                // The walk starts at the folder's parent, looked up by ParentId. Each step also
                // writes ParentFolder on the model it visits. It stops when no parent is found
                // (null) or the group root's Id is reached.
                do
                {
                    loopFolder.ParentFolder = allFolders.FirstOrDefault(f => f.Id == loopFolder.ParentId);
                    loopFolder = loopFolder.ParentFolder;
                }
                while (loopFolder != null && loopFolder.Id != templateRoot.Id);

                // A non-null result means the group root is an ancestor of the folder. Folders
                // outside the root are ignored even when they carry bracketed names.
                if (loopFolder != null)
                {
                    // found it
                    foreach (var match in regexMatchCollection)
                    {
                        var moduleName = ((Match)match).Groups[1].Value;
                        if (!this.solutionModuleFolders.ContainsKey(moduleName))
                        {
                            this.solutionModuleFolders[moduleName] = new List<RepositoryFolderViewModel>();
                        }
                        this.solutionModuleFolders[moduleName].Add(new RepositoryFolderViewModel(folder, null, null));
                    }
                }
            }
        }
    }

    private RepositoryFolderViewModel RecursiveCreateRepositoryFolderViewModelTree(RepositoryFolderModel leafItem)
    {
        RepositoryFolderViewModel parentItem = null;
        if (leafItem.ParentFolder != null)
        {
            parentItem = new RepositoryFolderViewModel(leafItem, null, this.RecursiveCreateRepositoryFolderViewModelTree(leafItem.ParentFolder));
        }
        else
        {
            parentItem = new RepositoryFolderViewModel(leafItem, null, null);
        }
        return parentItem;
    }

    /// <summary>
    /// Logs the exception and shows a generic error in the message panel, then swallows it, so the
    /// caller goes on as if the action had finished.
    /// </summary>
    private void ExecuteSafely(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            MessagePanelViewModel.SetError(new[] { e }, "An unexpected error has occurred.");
        }
    }
}
