/*
 * Reads, saves and deletes system settings stored as repository objects in the special
 * SystemSettings folder, with an optional in-memory cache in front of reads. The folder id is
 * looked up once and then kept. The cache is used only while the repository's CacheExpirySeconds
 * is above zero; it is keyed by setting type and name, and the save and delete methods update it
 * along with the database.
 */
using QuasaRia.Core.Caching;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.SystemSettings;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Repository.Database.Providers
{
    public class DatabaseRepositorySystemSettingProvider : IRepositorySystemSettingProvider, IDisposable
    {
        protected DatabaseRepository repository;
        /// <summary>
        /// Shared by all calls on this instance; entries expire after the repository's
        /// CacheExpirySeconds.
        /// </summary>
        private readonly ThreadSafeMemoryCache settingsCache = new ThreadSafeMemoryCache();
        private string systemSettingsFolderId;
        private bool disposedValue;

        public DatabaseRepositorySystemSettingProvider(DatabaseRepository repository)
        {
            Contracts.Contract.RequiresNotNull(repository, nameof(repository));
            this.repository = repository;
        }

        /// <summary>
        /// Returns the first setting of type T whose name matches, or null when none exists. With
        /// caching on, the database loader runs only when the cache has no live entry for the key.
        /// </summary>
        public T GetSystemSetting<T>(string name) where T : SystemSetting
        {
            var result = default(T);

            try
            {
                // Fills the folder id that FindSettingInDatabase reads.
                SystemSettingsFolderId();

                if (repository.CacheExpirySeconds > 0)
                {
                    result = settingsCache.AddOrGetItem<T>(CacheKey<T>(name), () => FindSettingInDatabase<T>(name), repository.CacheExpirySeconds);
                }
                else
                {
                    result = FindSettingInDatabase<T>(name);
                }
            }
            catch (Exception ex)
            {
                // this will determine if it is a connection based exception
                repository.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                throw;
            }
            return result;
        }

        public void SaveSystemSetting(string name, SystemSetting setting)
        {
            // Saves under a SystemUser identity into the settings folder, then overwrites the
            // cache entry so a later read returns the saved object without a database trip. The
            // key uses the runtime type of setting, so saving a derived instance does not refresh
            // the entry that a base-typed GetSystemSetting reads.
            var user = new SystemUser();
            repository.RepositoryObjects.Save<SystemSetting>(SystemSettingsFolderId(), setting, user, null, true);

            if (repository.CacheExpirySeconds > 0)
            {
                // save the item back into the cache
                settingsCache.Add(CacheKey(name, setting.GetType()), setting, repository.CacheExpirySeconds);
            }
        }

        /// <summary>
        /// Deletes by name only when a path is found. An unknown name returns false and leaves the
        /// cache alone.
        /// </summary>
        public bool DeleteSystemSetting<T>(string name) where T : SystemSetting
        {
            var result = false;

            var path = repository.RepositoryObjects.GetPathByName<T>(name, SystemSettingsFolderId(), new SystemUser());
            if (!string.IsNullOrEmpty(path))
            {
                result = repository.RepositoryObjects.Delete(path, new SystemUser());

                if (repository.CacheExpirySeconds > 0)
                {
                    settingsCache.Remove(CacheKey<T>(name));
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes by id, then removes the cache entry for the given name whether or not the delete
        /// succeeded.
        /// </summary>
        public bool DeleteSystemSetting<T>(Guid id, string name) where T : SystemSetting
        {
            var result = repository.RepositoryObjects.Delete(id.ToString(), new SystemUser());

            if (repository.CacheExpirySeconds > 0)
            {
                settingsCache.Remove(CacheKey<T>(name));
            }

            return result;
        }

        private string SystemSettingsFolderId()
        {
            // ??= keeps the first non-null id for the life of the provider. If the special folder
            // is missing, the field stays null and the lookup repeats on the next call.
            return systemSettingsFolderId ??= repository.Folders.GetSpecialFolder(Folders.FolderType.SystemSettings)?.Id.ToString();
        }

        private T FindSettingInDatabase<T>(string name) where T : SystemSetting
        {
            IEnumerable<Validation.ValidationMessage> validationMessages;
            // Name matching here ignores case, but cache keys do not, so Mail and mail become
            // separate cache entries for the same stored setting.
            return repository.RepositoryObjects.GetAll<T>(systemSettingsFolderId, out validationMessages, null, null).FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        private string CacheKey<T>(string name) where T : SystemSetting
        {
            return CacheKey(name, typeof(T));
        }

        private string CacheKey(string name, Type type)
        {
            // Example: a setting type A.B.MailSetting with the name Smtp gives the key
            // A.B.MailSetting:Smtp.
            return $"{type.FullName}:{name}";
        }

        #region IDisposible
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    settingsCache.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
