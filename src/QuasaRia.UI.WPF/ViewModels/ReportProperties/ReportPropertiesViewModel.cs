/*
 * Edits an OLAP report's module, short code, field explorer visibility and compatible schemas.
 * SetReport loads these from the report and builds Schemas by asking every data provider whether
 * it serves the report's cube. Validate returns error messages for the current choices, and Save
 * writes them back to the report and returns the result of updating its compatible catalogs.
 * SetReport assigns backing fields directly, so no change notifications are raised while loading.
 * Save dereferences SelectedModule, so a null module, which Validate reports, has to be ruled out
 * before Save is called.
 */
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Reports.FieldExplorer;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Validation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.ReportProperties
{
    public class ReportPropertiesViewModel : QuasaRiaViewModel
    {
        private OlapReport report;
        private IDataProviderCollection dataProviderCollection;
        private Module selectedModule;
        private string shortCode;
        private FieldExplorerVisibilitySetting fieldExplorerVisibilitySetting;

        public Module SelectedModule
        {
            get => selectedModule;
            set
            {
                if (selectedModule == value)
                {
                    return;
                }

                selectedModule = value;

                RaisePropertyChanged(() => SelectedModule);
            }
        }

        public string ShortCode
        {
            get => shortCode;
            set
            {
                if (shortCode == value)
                {
                    return;
                }

                // The comparison above uses the untrimmed value, so setting "ab " when the code is
                // "ab" stores "ab" again and still raises a change.
                shortCode = value.Trim();

                RaisePropertyChanged(() => ShortCode);
            }
        }

        public string CubeUniqueName
        {
            get { return report.CubeUniqueName; }
        }

        public string ReportPath => reportPath;
        public string ReportId => report.Id.ToString();

        public bool AdvancedFeaturesEnabled { get; private set; }

        public FieldExplorerVisibilitySetting FieldExplorerVisibilitySetting
        {
            get => fieldExplorerVisibilitySetting;
            set
            {
                if (fieldExplorerVisibilitySetting == value)
                {
                    return;
                }
                fieldExplorerVisibilitySetting = value;
                RaisePropertyChanged(() => fieldExplorerVisibilitySetting);
            }
        }

        private string reportPath = string.Empty;
        public ObservableCollection<SchemaViewModel> Schemas { get; } = new ObservableCollection<SchemaViewModel>();
        public ObservableCollection<Module> Modules { get; } = new ObservableCollection<Module>();

        public ReportPropertiesViewModel(IDataProviderCollection dataProviderCollection)
        {
            Core.Contracts.Contract.RequiresNotNull(dataProviderCollection, "dataProviderCollection");

            this.dataProviderCollection = dataProviderCollection;

            // The setting is read once when the view model is created, with false passed as the
            // default for the lookup.
            AdvancedFeaturesEnabled = IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false);
        }

        public void SetReport(OlapReport report, string reportPath)
        {
            Core.Contracts.Contract.RequiresNotNull(report, "report");

            this.report = report;
            this.reportPath = reportPath;
            Schemas.Clear();
            Modules.Clear();

            // These are assigned to the backing fields rather than the properties, so the loaded
            // short code is not trimmed and no PropertyChanged is raised.
            shortCode = report.ShortCode;
            fieldExplorerVisibilitySetting = report.FieldExplorerSettings.Setting;

            var allCatalogs = new UniqueList<ISchemaIdentifier>();
            var compatibleCatalogs = new UniqueList<ISchemaIdentifier>();
            foreach (var dataProvider in dataProviderCollection.GetAll())
            {
                // Only providers whose catalog lists the report's cube take part; the others add
                // no schema at all.
                if (dataProvider.CatalogProvider.GetCubeUniqueNames().Any(c => c ==report.CubeUniqueName))
                {
                    var catalogIdentifier = dataProvider.CatalogProvider.SchemaIdentifier();
                    // A report catalog matches a provider when the names agree and the report's
                    // version is at least the provider's. For example, a provider at version 2
                    // matches a report entry at version 3, and that report entry, not the
                    // provider's identifier, is what gets added.
                    var currentCatalog = report.CompatibleCatalogs.FirstOrDefault(c => c.Name == catalogIdentifier.Name && c.Version >= catalogIdentifier.Version);
                    if (currentCatalog != null)
                    {
                        compatibleCatalogs.Add(currentCatalog);
                    }
                    allCatalogs.Add(catalogIdentifier);
                }
            }
            // Compatible catalogs are added first and marked selected.
            compatibleCatalogs.ForEach(c => {
                Schemas.Add(new SchemaViewModel(c, true));
            });

            var modules = report.Schema.GetCube(report.CubeUniqueName).Modules;
            modules.ForEach(Modules.Add);
            // The module is matched by name; if the report's module is not among the cube's
            // modules, this stays null and Validate reports it.
            selectedModule = modules.FirstOrDefault(m => m.Name == report.Module.Name);

            // Catalogs found on providers but not among the compatible ones follow, unselected, so
            // the user can opt into them.
            allCatalogs.Except(compatibleCatalogs).ForEach(c => {
                Schemas.Add(new SchemaViewModel(c, false));
            });
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();

            // Each check adds its own message, so several errors can come back together; an empty
            // result means every check passed.
            if (!Schemas.Any(s => s.IsSelected))
            {
                messages.Add(new ValidationMessage
                {
                    Level = QuasaRia.Core.Validation.ValidationLevel.Error,
                    Message = "At least one schema must be selected."
                });
            }

            if (selectedModule == null)
            {
                messages.Add(new ValidationMessage
                {
                    Level = QuasaRia.Core.Validation.ValidationLevel.Error,
                    Message = "The report must have a module."
                });
            }

            // With a null short code this comparison is false, so only the missing short code
            // message is added; a code of 11 characters gives the too long message.
            if (shortCode?.Length > 10)
            {
                messages.Add(new ValidationMessage
                {
                    Level = QuasaRia.Core.Validation.ValidationLevel.Error,
                    Message = "The short code is too long, it should have no more than 10 characters."
                });
            }

            if (string.IsNullOrWhiteSpace(shortCode))
            {
                messages.Add(new ValidationMessage
                {
                    Level = QuasaRia.Core.Validation.ValidationLevel.Error,
                    Message = "The report must have a short code."
                });
            }

            return messages.AsEnumerable();
        }

        /// <summary>
        /// Attempt to save the changes and return true if they were saved successfully, if the save fails for some reason the method will return false.
        /// </summary>
        public bool Save()
        {
            report.ModuleName = SelectedModule.Name;
            report.ShortCode = ShortCode;
            report.FieldExplorerSettings.Setting = fieldExplorerVisibilitySetting;

            // The cast to the concrete SchemaIdentifier throws InvalidCastException for any
            // selected schema whose identifier is another ISchemaIdentifier implementation.
            return report.UpdateCompatibleCatalogs(Schemas.Where(s => s.IsSelected).Select(s => (SchemaIdentifier)s.SchemaIdentifier));
        }
    }
}
