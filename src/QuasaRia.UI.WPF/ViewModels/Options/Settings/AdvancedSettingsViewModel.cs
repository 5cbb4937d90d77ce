/*
 * Reads and writes one boolean, AdvancedFeaturesEnabled, in the application settings store taken
 * from the IoC container.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Settings;


namespace QuasaRia.UI.WPF.ViewModels.Options.Settings
{
    public class AdvancedSettingsViewModel : SettingViewModel
    {
        private bool advancedFeaturesEnabled;
        public bool AdvancedFeaturesEnabled
        { 
            get { return advancedFeaturesEnabled; }
            set
            {
                if (AdvancedFeaturesEnabled != value)
                {
                    advancedFeaturesEnabled = value;
                    this.RaisePropertyChanged(() => AdvancedFeaturesEnabled);
                }
            }
        }

        public override void Load()
        {
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();

            // Goes through the property setter, so a bound checkbox refreshes when the stored
            // value differs from the current one. The call passes false as the default.
            AdvancedFeaturesEnabled = settings.Get("AdvancedFeaturesEnabled", defaultValue: false);
        }

        public override void Save()
        {
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();

            // Writes the key whether or not the value changed.
            settings.Set("AdvancedFeaturesEnabled", AdvancedFeaturesEnabled);
        }
    }
}
