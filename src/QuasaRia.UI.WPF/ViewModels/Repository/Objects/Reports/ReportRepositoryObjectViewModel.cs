/*
 * Presents a report from the repository, with its module, short code and summary, and whether the
 * licence covers it. Both constructors lead into Initialize. One resolves the module helper and
 * licence checker from the IoC container; the other takes them as arguments. Initialize looks up
 * the module by name and substitutes an "Unknown" placeholder when none matches. It then checks
 * the licence for the module's short code and, for planning-enabled reports, for the planning
 * feature as well.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Modules;
using QuasaRia.SharedClientServices.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports
{
    public class ReportRepositoryObjectViewModel : RepositoryObjectViewModel
    {
        public Module Module { get; private set; }

        public string ShortCode { get; private set; }

        public string Description { get; private set; }

        public override string Type
        {
            get
            {
                return "Report";
            }
        }

        public bool Licenced { get; private set; }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing. Because it resolves its other
        /// dependencies from the container, only the descriptor has to come from the JSON.
        /// </summary>
        [JsonConstructor]
        public ReportRepositoryObjectViewModel(RepositoryObjectDescriptorModel descriptor)
            : base(descriptor)
        {

            var moduleHelper = new ModuleHelper(IocContainer.Instance.Get<IDataProviderCollection>());
            var licenceChecker = IocContainer.Instance.Get<LicenceCheckerProvider>().GetLicenceCheckerRefreshResult().LicenceChecker;
            Initialize(descriptor, moduleHelper, licenceChecker);
        }

        /// <summary>
        /// RepositoryObjectViewModel.Create uses this constructor, passing in the module helper and
        /// licence checker instead of having this class resolve them.
        /// </summary>
        public ReportRepositoryObjectViewModel(RepositoryObjectDescriptorModel descriptor, ModuleHelper moduleHelper, LicenceChecker licenceChecker)
            : base(descriptor)
        {
            Initialize(descriptor, moduleHelper, licenceChecker);
        }

        private void Initialize(RepositoryObjectDescriptorModel descriptor, ModuleHelper moduleHelper, LicenceChecker licenceChecker)
        {
            string moduleName = ReportRepositoryDescriptor.ModuleName(descriptor);
            Module = moduleHelper.Module(moduleName);

            // When the module name matches none of the helper's modules, a warning listing the
            // available module names is logged. A placeholder module is then assigned, so the
            // steps below never see a null Module.
            if (Module == null)
            {
                IocContainer.Instance.Get<IOldLogger>().Warn<ReportStatusViewModel>(string.Format("Could not find module for report '{0}' (Id: {1}).  Report module: '{2}', available values: '{3}'", descriptor.Name, descriptor.Id, moduleName, moduleHelper.Modules.Select(m => m.Name).JoinNonNullOrWhitespace("', '")), null);
                // make up a blank module
                Module = new Module
                {
                    Name = "Unknown",
                    Caption = "Unknown",
                    ShortCode = "?",
                    BackgroundColorHexCode = "#ffa812",
                    TextColorHexCode = "#000000"
                };
            }

            ShortCode = ReportRepositoryDescriptor.ShortCode(descriptor);
            // A blank or whitespace-only short code is shown as "?", the same as the placeholder
            // module's short code.
            ShortCode = string.IsNullOrWhiteSpace(ShortCode) ? "?" : ShortCode;

            Description = ReportRepositoryDescriptor.Summary(descriptor);
            // For the placeholder module, this checks the licence for the short code "?".
            Licenced = licenceChecker.IsLicenced(Module.ShortCode);

            // Planning is only checked once the module is licenced, so an unlicenced module stays
            // unlicenced. A licenced, planning-enabled report needs both licences.
            if (Licenced)
            {
                // Properties may be null or may lack the key. The comparison with true treats both
                // cases as not planning-enabled.
                if (descriptor.Properties?.TryGetValue("OlapReport.IsPlanningEnabled", out IEnumerable<string> isPlanningEnabledValues) == true)
                {
                    var isPlanningEnabled = isPlanningEnabledValues.FirstOrDefault();
                    // Only the first value counts, and it is matched as "true" in any letter case.
                    // So "TRUE" qualifies, but "1" and "yes" do not.
                    if (string.Equals(isPlanningEnabled, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        Licenced = licenceChecker.IsLicenced(LicencedFeature.Planning.ToDescription());
                    }
                }
            }
        }
    }
}
