/*
 * Builds the options page from a fixed list of settings groups, loads each one when it is created,
 * and saves each one on demand.
 */
using QuasaRia.Core;
using QuasaRia.UI.WPF.ViewModels.Options.Settings;

using System.Collections.ObjectModel;

namespace QuasaRia.UI.WPF.ViewModels.Options
{
    public class OptionsViewModel : QuasaRiaViewModel
    {
        public ObservableCollection<SettingViewModel> Settings { get; } = new ObservableCollection<SettingViewModel>();

        public OptionsViewModel()
        {
            Settings.Add(new AdvancedSettingsViewModel());
            // The experimental group appears only in debug configuration, so release builds never
            // load or save it.
            if (Core.RuntimeInfo.ConfigurationMode.IsDebug)
            {
                Settings.Add(new ExperimentalSettingsViewModel());
            }

            Settings.Add(new DiagnosticSettingsViewModel());

            // Loading runs only once, here in the constructor, after every group has been added.
            foreach (SettingViewModel setting in Settings)
            {
                setting.Load();
            }
        }

        public void Save()
        {
            foreach (SettingViewModel setting in Settings)
            {
                setting.Save();
            }
        }
    }
}
