/*
 * Remembers the current repository folder for each CurrentFolderKey. Two dictionaries are kept in
 * step: folder ids, which are serialized together with id and name, and folder models, which are
 * not. After deserialization only the ids exist, so GetCurrentFolder returns null for every key
 * until SetCurrentFolder is called for it again.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository;
using Newtonsoft.Json;

namespace QuasaRia.UI.WPF.Helpers.Preferences
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CurrentRepositoryFolderPreference : ICurrentRepositoryFolderPreference
    {
        /// <summary>
        /// The id of the current folder. Keyed to: Module, Repository
        /// </summary>
        [JsonProperty]
        private readonly JsonSerializableDictionary<CurrentFolderKey, Guid> currentFolderIds = new JsonSerializableDictionary<CurrentFolderKey, Guid>();

        /// <summary>
        /// The current folder. Keyed to: Module, Repository
        /// </summary>
        private readonly Dictionary<CurrentFolderKey, RepositoryFolderModel> currentFolders = new Dictionary<CurrentFolderKey, RepositoryFolderModel>();

        /// <summary>
        /// A new instance gets a random id. Because the field is serialized, a reloaded preference
        /// keeps its stored id.
        /// </summary>
        [JsonProperty]
        private Guid id = Guid.NewGuid();

        [JsonProperty]
        private string name = "CurrentRepositoryFolder";

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The name of the preference.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                Contract.RequiresNotNullOrEmpty(value, nameof(value));
                name = value;
            }
        }

        public RepositoryFolderModel GetCurrentFolder(CurrentFolderKey key)
        {
            // A key with no folder gives null rather than an exception.
            currentFolders.TryGetValue(key, out var currentFolder);
            return currentFolder;
        }


        public void SetCurrentFolder(CurrentFolderKey key, RepositoryFolderModel currentFolder)
        {
            // Passing null clears the key from both dictionaries. Clearing a key that is not
            // present does nothing.
            if (currentFolder == null)
            {
                currentFolders.Remove(key);
                currentFolderIds.Remove(key);
                return;
            }

            // The indexer adds the key or overwrites it, so the latest folder always wins.
            currentFolders[key] = currentFolder;
            currentFolderIds[key] = currentFolder.Id;
        }
    }
}
