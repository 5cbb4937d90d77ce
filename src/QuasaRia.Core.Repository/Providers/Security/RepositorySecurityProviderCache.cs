/*
 * Per-repository in-memory caches of users, groups, relationship lists and admin flags used by the
 * security provider. Users are indexed by lowercased name, by Id and by lowercased Windows domain
 * username; groups by lowercased name and by Id; relationships by primary or by foreign Id. Every
 * add is skipped when the repository's CacheExpirySeconds is zero or less, and otherwise that
 * value is passed to the cache as the entry's lifetime. Relationship lists are stored as mutable
 * dictionaries, so reads and merges of them share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Caching;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository.Relationships;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.Core.Repository.Providers.Security
{
    internal class RepositorySecurityProviderCache : IDisposable
    {
        private readonly IQuasaRiaRepository repository;

        internal RepositorySecurityProviderCache (IQuasaRiaRepository repository)
        {
            this.repository = repository;
        }

        private ThreadSafeMemoryCache usersById = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache usersByName = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache usersByWindowsDomainUsername = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache groupsById = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache groupsByName = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache relationshipsByPrimaryId = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache relationshipsByForeignId = new ThreadSafeMemoryCache ();
        private ThreadSafeMemoryCache isAdminCache = new ThreadSafeMemoryCache ();
        /// <summary>
        /// Guards the relationship dictionaries themselves, which stay mutable after being placed
        /// in the caches, while they are merged or copied.
        /// </summary>
        private object relationshipsCacheSyncRoot = new object ();

        public void AddUserToCache (User user)
        {
            if (user != null && repository.CacheExpirySeconds > 0)
            {
                // Keys are lowercased with ToLowerInvariant, so lookups by name ignore case. The
                // getters lowercase their argument the same way and throw on a null argument.
                usersByName.Add (user.Name.ToLowerInvariant (), user, repository.CacheExpirySeconds);
                usersById.Add (user.Id.ToString (), user, repository.CacheExpirySeconds);

                if (!string.IsNullOrEmpty (user.WindowsDomainUsername))
                {
                    usersByWindowsDomainUsername.Add (user.WindowsDomainUsername.ToLowerInvariant (), user, repository.CacheExpirySeconds);
                }
            }
        }

        public User GetUserFromCache (string userName)
        {
            usersByName.TryGetValue (userName.ToLowerInvariant (), out User user);
            return user;
        }

        public User GetUserFromCache (Guid userId)
        {
            usersById.TryGetValue (userId.ToString (), out User user);
            return user;
        }

        public User GetUserFromCacheByDomainUsername (string windowsDomainUserName)
        {
            usersByWindowsDomainUsername.TryGetValue (windowsDomainUserName.ToLowerInvariant (), out User user);
            return user;
        }

        /// <summary>
        /// Removal uses the user's current Name and WindowsDomainUsername, so the object passed
        /// must carry the values it was cached under. The user's admin flag is dropped as well.
        /// </summary>
        public void RemoveUserFromCache (User user)
        {
            usersByName.Remove (user.Name.ToLowerInvariant ());
            usersById.Remove (user.Id.ToString ());
            if (!string.IsNullOrEmpty (user.WindowsDomainUsername))
            {
                usersByWindowsDomainUsername.Remove (user.WindowsDomainUsername.ToLowerInvariant ());
            }
            isAdminCache.Remove (user.Id.ToString ());
        }

        public void AddGroupToCache (Group group)
        {
            if (group != null && repository.CacheExpirySeconds > 0)
            {
                groupsByName.Add (group.Name.ToLowerInvariant (), group, repository.CacheExpirySeconds);
                groupsById.Add (group.Id.ToString (), group, repository.CacheExpirySeconds);
            }
        }

        public Group GetGroupFromCache (string groupName)
        {
            groupsByName.TryGetValue (groupName.ToLowerInvariant (), out Group group);
            return group;
        }

        public Group GetGroupFromCache (Guid groupId)
        {
            groupsById.TryGetValue (groupId.ToString (), out Group group);
            return group;
        }
        public void RemoveGroupFromCache (Group group)
        {
            groupsByName.Remove (group.Name.ToLowerInvariant ());
            groupsById.Remove (group.Id.ToString ());
        }
        public void AddPrimaryRelationshipsToCache (Guid primaryId, IEnumerable<IRepositoryRelationship> relationships)
        {
            AddRelationshipsToCache (relationshipsByPrimaryId, primaryId, relationships);
        }

        public IEnumerable<IRepositoryRelationship> GetPrimaryRelationshipsFromCache (Guid primaryId)
        {
            return GetRelationshipsFromCache (relationshipsByPrimaryId, primaryId);
        }
        public void AddForeignRelationshipToCache (Guid foreignId, IEnumerable<IRepositoryRelationship> relationships)
        {
            AddRelationshipsToCache (relationshipsByForeignId, foreignId, relationships);
        }
        public IEnumerable<IRepositoryRelationship> GetForeignRelationshipsFromCache (Guid foreignId)
        {
            return GetRelationshipsFromCache (relationshipsByForeignId, foreignId);
        }

        /// <summary>
        /// Drops all relationship lists and admin flags, while user and group entries stay.
        /// </summary>
        public void ClearRelationshipCache ()
        {
            relationshipsByPrimaryId.Clear ();
            relationshipsByForeignId.Clear ();
            isAdminCache.Clear ();
        }

        /// <summary>
        /// Stored under the user's Id string; both RemoveUserFromCache and ClearRelationshipCache
        /// drop it.
        /// </summary>
        public void AddIsAdminToCache (Guid guid, bool isAdmin)
        {
            if (repository.CacheExpirySeconds > 0)
            {
                isAdminCache.Add (guid.ToString (), isAdmin, repository.CacheExpirySeconds);
            }
        }

        /// <summary>
        /// Returns whether a flag was found for the user, passing the cached value out through
        /// isAdmin.
        /// </summary>
        public bool GetIsAdminFromCache (Guid userId, out bool isAdmin)
        {
            return isAdminCache.TryGetValue (userId.ToString (), out isAdmin);
        }

        /// <summary>
        /// Merges relationships into the dictionary cached for id, keyed by relationship Id, so a
        /// later entry with the same Id replaces the earlier one. Example: a cached {A} plus [A',
        /// B] gives {A', B}. A first add builds a new dictionary and throws ArgumentException if
        /// the batch repeats an Id. The lock stops a merge from racing a copy in
        /// GetRelationshipsFromCache.
        /// </summary>
        private void AddRelationshipsToCache (ThreadSafeMemoryCache cache, Guid id, IEnumerable<IRepositoryRelationship> relationships)
        {
            if (repository.CacheExpirySeconds > 0)
            {
                string idString = id.ToString ();
                lock (relationshipsCacheSyncRoot)
                {
                    if (cache.TryGetValue (idString, out Dictionary<Guid, IRepositoryRelationship> cacheValue))
                    {
                        relationships.ForEach (r => cacheValue[r.Id] = r);
                    }
                    else
                    {
                        cacheValue = relationships.ToDictionary (r => r.Id);
                        cache.Add (idString, cacheValue, repository.CacheExpirySeconds);
                    }
                }
            }
        }

        /// <summary>
        /// Null means not cached, as distinct from an empty collection of relationships. The values
        /// are copied under the lock that AddRelationshipsToCache merges under.
        /// </summary>
        private IEnumerable<IRepositoryRelationship> GetRelationshipsFromCache (ThreadSafeMemoryCache cache, Guid id)
        {
            // The cache lookup runs outside the lock; only reading the dictionary's values is
            // locked.
            cache.TryGetValue (id.ToString (), out Dictionary<Guid, IRepositoryRelationship> relationships);
            lock (relationshipsCacheSyncRoot)
            {
                return relationships?.Values.ToList ();
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes all eight caches on the first call only; later calls do nothing.
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    usersById.Dispose ();
                    usersByName.Dispose ();
                    usersByWindowsDomainUsername.Dispose ();
                    groupsById.Dispose ();
                    groupsByName.Dispose ();
                    relationshipsByPrimaryId.Dispose ();
                    relationshipsByForeignId.Dispose ();
                    isAdminCache.Dispose ();
                }

                disposedValue = true;
            }
        }

        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }
        #endregion
    }
}
