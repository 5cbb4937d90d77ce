/*
 * Defines storage of named SystemSetting values. Reads and deletes name the concrete subtype as T,
 * while saving takes the base type.
 */
using QuasaRia.Core.Repository.SystemSettings;
using System;

namespace QuasaRia.Core.Repository.Providers
{
    public interface IRepositorySystemSettingProvider
    {
        T GetSystemSetting<T>(string name) where T : SystemSetting;

        void SaveSystemSetting(string name, SystemSetting setting);

        bool DeleteSystemSetting<T>(string name) where T : SystemSetting;

        bool DeleteSystemSetting<T>(Guid id, string name) where T : SystemSetting;
    }
}
