using QuasaRia.Core.Collections;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.RepositoryObjects.Preferences {
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class PreferencesCollection : IRepositoryObject {

        #region Properties

        /// <summary>
        /// Entries are kept unique by Id; this field is private yet still serialized because of its
        /// JsonProperty attribute.
        /// </summary>
        [JsonProperty]
        private UniqueList<IPreference> preferences = 
              new UniqueList<IPreference>(p => p.Id);

        /// <summary>
        /// Callers get clones, so editing a returned preference changes nothing until it is passed
        /// back to Save.
        /// </summary>
        public IEnumerable<IPreference> Preferences =>
            from p in preferences select (IPreference)p.Clone();

        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        [JsonProperty]
        public string Name { get; set; } = "Preferences";

        #endregion

        #region Save, Remove, Get

        public void Save(IPreference preference) => preferences.Add(preference);
        public void Remove(IPreference preference) => preferences.Remove(preference);
        /// <summary>
        /// Returns the stored instance itself, not a clone, or null when no entry has this id.
        /// </summary>
        public IPreference Get(Guid id) => preferences.FirstOrDefault(p => p.Id == id);

        /// <summary>
        /// There should be at most one of each type of preference. This Gets
        /// the Single Preference of the type T.
        /// </summary>
        public T GetSingle<T> () where T : IPreference {
            var p = GetAll<T>();
            // Enforces at most one preference per type; with none stored this returns the default,
            // null for reference types.
            if (p.Count() > 1) {
                throw new InvalidOperationException(
                    "There is more than one preference for type: "
                    + typeof(T).Name);
            }
            return p.FirstOrDefault();
        }

        /// <summary>
        /// Gets all the preferences of the given type T. A cloned copy
        /// is returned.
        /// </summary>
        public IEnumerable<T> GetAll<T>() where T : IPreference =>
            from p in preferences.OfType<T>() select (T)p.Clone();

        #endregion

    }
}
