using QuasaRia.Core.IoC;
using QuasaRia.Core.Settings;


namespace QuasaRia.UI.WPF.ViewModels.Options.Settings
{
    /// <summary>
    /// Holds one boolean flag, SkipSecondPassCalculationsInFirstPass, and moves it to and from the
    /// application settings store taken from the IoC container. OptionsViewModel lists this group
    /// only in debug configuration.
    /// </summary>
    public class ExperimentalSettingsViewModel : SettingViewModel
    {
        private bool skipSecondPassCalculationsInFirstPass;
        public bool SkipSecondPassCalculationsInFirstPass
        {
            get { return skipSecondPassCalculationsInFirstPass; }
            set 
            {
                if (skipSecondPassCalculationsInFirstPass != value)
                {
                    skipSecondPassCalculationsInFirstPass = value;
                    this.RaisePropertyChanged(() => SkipSecondPassCalculationsInFirstPass);
                }
            }
        }

        public override void Load()
        {
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();

            // The call passes false as the default. It sets the value through the property setter,
            // so bindings are refreshed.
            SkipSecondPassCalculationsInFirstPass = settings.Get("SkipSecondPassCalculationsInFirstPass", defaultValue: false);
        }

        public override void Save()
        {
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();

            // Persists the value every time, whether or not it was changed.
            settings.Set("SkipSecondPassCalculationsInFirstPass", SkipSecondPassCalculationsInFirstPass);
        }
    }
}
