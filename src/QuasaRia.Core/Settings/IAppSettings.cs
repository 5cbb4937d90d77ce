/*
 * Typed key-value settings access, where Get's optional defaultValue itself defaults to
 * default(T).
 */
namespace QuasaRia.Core.Settings
{
    public interface IAppSettings
    {
        T Get<T>(string appSettingKey, T defaultValue = default);
        void Set<T>(string appSettingKey, T value);
    }
}
