using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Providers;

namespace QuasaRia.Core.Repository.Collections
{
    /// <summary>
    /// A flexible class to represent a group of objects in the QuasaRia Repository.
    /// </summary>
    /// <typeparam name="T">COntained type that resides in the QuasaRia</typeparam>
    public class RepositoryObjectCollection<T> where T : IRepositoryObject
    {
        /// <summary>
        /// Cache keyed by item Id; filled lazily by Initialize and emptied by OnRepositoryChanged.
        /// </summary>
        protected Dictionary<Guid, T> items = new Dictionary<Guid, T>();
        protected bool initialized = false;
        protected FolderType folderType;
        protected RepositoryFolder repositoryFolder;
        protected IRepositoryUser systemUser;

        /// <summary>
        /// Creates a new RepositoryObjectCollection to represent a group of objects in the QuasaRia Repository.
        /// </summary>
        /// <param name="folderType"><see cref="FolderType"/> for this object collection.</param>
        /// <param name="systemUser">System user</param>
        public RepositoryObjectCollection(FolderType folderType, IRepositoryUser systemUser)
        {
            this.folderType = folderType;
            this.systemUser = systemUser;
        }

        /// <summary>
        /// Get all of the items in the collection.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                // Every public read goes through Initialize, so the cache loads on first access;
                // if no usable repository is found it stays empty and is retried next time.
                Initialize();
                return items.Values;
            }
        }

        /// <summary>
        /// True if this collection has any items.
        /// </summary>
        public bool HasItems
        {
            get
            {
                Initialize();
                return items.Any();
            }
        }

        /// <summary>
        /// Get the item with the given given id.
        /// </summary>
        /// <param name="id">Id of the item to retrieve.</param>
        /// <returns>The item with the given given id, or null if not found.</returns>
        public virtual T Get(Guid id)
        {
            // Guid.Empty is rejected, matching the rule that saved items have a non-empty Id.
            Contract.RequiresNotEmpty(id, nameof(id));
            Initialize();

            items.TryGetValue(id, out T item);
            return item;
        }

        /// <summary>
        /// Get the item with the given name (non case-sensitive).
        /// </summary>
        /// <param name="name">Name of the item to retrieve.</param>
        /// <returns>The item with the given given id, or null if not found.</returns>
        public virtual T Get(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, nameof(name));
            Initialize();

            // Names compare case-insensitively; with duplicate names, ordering by Id makes the
            // returned item the same on every call instead of depending on dictionary order.
            return items.Values.Where(i => i.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(i => i.Id).FirstOrDefault();
        }
        
        /// <summary>
        /// True if the given name is already in use by this collection.
        /// </summary>
        /// <param name="id">Id of item in case it has the same name.</param>
        /// <param name="name">Name to check.</param>
        /// <returns>True if the given name is already in use by this collection.</returns>
        public virtual bool NameInUse(Guid id, string name)
        {
            Contract.RequiresNotEmpty(id, nameof(id));
            Contract.RequiresNotNullOrEmpty(name, nameof(name));
            Initialize();

            // The item with the given Id is excluded, so renaming an item to its own current name
            // is not reported as a clash.
            return items.Values.Any(i => i.Id != id && i.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True if the name of the given item is already in use by this collection.
        /// </summary>
        /// <param name="otherItem">Name of this item must not already be in use by this collection.</param>
        /// <returns>True if the name of the given item is already in use by this collection.</returns>
        public virtual bool NameInUse(T otherItem)
        {
            Contract.RequiresNotNull(otherItem, nameof(otherItem));
            return NameInUse(otherItem.Id, otherItem.Name);
        }
        
        /// <summary>
        /// Save the given item to the repository.
        /// </summary>
        /// <param name="item">Item to save</param>
        /// <param name="user">User performing the save</param>
        public virtual void Save(T item, IRepositoryUser user)
        {
            Contract.RequiresNotNull(item, nameof(item));
            Contract.RequiresNotEmpty(item.Id, nameof(item.Id));
            // Initialize must run first, because it sets repositoryFolder used as the save target.
            Initialize();

            // The repository is written before the cache, so a failing save leaves the cache
            // unchanged.
            IocContainer.Instance.Get<IQuasaRiaRepository>().RepositoryObjects.Save(repositoryFolder.Id.ToString(), item, user, null, true);
            items[item.Id] = item;
        }

        /// <summary>
        /// Delete the given item from the repository.
        /// </summary>
        /// <param name="id">Id of item to delete.</param>
        /// <param name="user">User performing deletion</param>
        /// <returns>True if the item was successfully deleted from the collection</returns>
        public virtual bool Delete(Guid id, IRepositoryUser user)
        {
            Contract.RequiresNotEmpty(id, nameof(id));
            Initialize();

            // The repository delete runs even when the Id is absent from the cache; only the cache
            // miss is logged and reported as false.
            IocContainer.Instance.Get<IQuasaRiaRepository>().RepositoryObjects.Delete(id.ToString(), user);
            bool removed = items.Remove(id);
            if (!removed)
                IocContainer.Instance.Get<IOldLogger>().Error<RepositoryObjectCollection<T>>($"Could not delete {typeof(T).Name} with Id {id}. It was not found.", null);

            return removed;
        }

        /// <summary>
        /// Clears the items from this collection and marks it as not having been initialized.
        /// </summary>
        public void OnRepositoryChanged()
        {
            // Clearing and resetting the flag forces the next access to reload everything from the
            // repository.
            items.Clear();
            initialized = false;
        }
        
        /// <summary>
        /// Initialize the values in the items dictionary to contain all of the <see cref="T"/>s in the repository.
        /// </summary>
        protected void Initialize()
        {
            // Not thread-safe: concurrent first access can load the dictionary twice or read it
            // while it is being filled.
            if (!initialized)
            {
                // get QuasaRiaRepository but don't make it required for this to work
                IQuasaRiaRepository repository = null;
                // An unregistered repository surfaces as ArgumentException from the container and
                // is treated like no repository, leaving the collection empty and uninitialized.
                try
                {
                    repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                }
                catch (ArgumentException)
                {
                }

                // A repository with a bad version also leaves the collection uninitialized, so
                // loading is retried on the next access.
                if (repository != null && repository.RepositoryVersionOk)
                {
                    items.Clear();
                    // The special folder for this collection's FolderType must exist once the
                    // version check passes; its absence is an error, not an empty collection.
                    repositoryFolder = repository.Folders.GetSpecialFolder(folderType);
                    if (repositoryFolder == null)
                        throw new InvalidOperationException(
                            $"{folderType} folder does not exist, try upgrading the repository again."
                            + @"  If the problem persists, please contact QuasaRia.");

                    foreach (RepositoryObjectDescriptor ro in repository.Folders.ListContents(repositoryFolder.Id.ToString(), systemUser).RepositoryObjects)
                    {
                        T item = repository.RepositoryObjects.Deserialize<T>(ro.Id.ToString(), ro.Name, ro.SerializedObject, out _);
                        // Objects that do not deserialize to T come back null and are skipped; a
                        // later duplicate Id overwrites an earlier one.
                        if (item != null)
                            items[item.Id] = item;
                    }

                    // Set only after a full successful load, so an exception above leaves the
                    // collection to retry.
                    initialized = true;
                }
            }
        }
    }
}
