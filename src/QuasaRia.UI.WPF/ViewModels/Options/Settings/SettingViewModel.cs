/*
 * Base contract for an options group: OptionsViewModel calls Load once when it is built and Save
 * on demand.
 */
namespace QuasaRia.UI.WPF.ViewModels.Options.Settings
{
    public abstract class SettingViewModel : QuasaRiaViewModel
    {
        public abstract void Load();

        public abstract void Save();
    }
}
