/*
 * Records which repository object a library item is subscribed to and through which provider,
 * serializing only those two values.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Library
{
    /// <summary>
    /// OptIn limits Json output to the two marked fields, so RepositoryObjectExists is never
    /// persisted and reads false after deserialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LibrarySubscription : ICloneable
    {
        [JsonProperty] private Guid repositoryObjectId;
        [JsonProperty] private LibraryObjectProvider libraryObjectProvider;

        public LibraryObjectProvider LibraryObjectProvider => libraryObjectProvider;

        public Guid RepositoryObjectId => repositoryObjectId;

        public bool RepositoryObjectExists { get; set; }

        public LibrarySubscription(Guid repositoryObjectId, LibraryObjectProvider libraryObjectProvider)
        {
            // An empty Guid is rejected here, though the parameterless constructor and CopyFrom
            // bypass this check.
            Contract.RequiresNotEmpty(repositoryObjectId, nameof(repositoryObjectId));

            this.repositoryObjectId = repositoryObjectId;
            this.libraryObjectProvider = libraryObjectProvider;
        }

        public LibrarySubscription()
        {
        }

        public object Clone()
        {
            // MemberwiseClone is shallow and copies every field, RepositoryObjectExists included.
            return (LibrarySubscription)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies only the two persisted fields; RepositoryObjectExists keeps its current value.
        /// </summary>
        public void CopyFrom(LibrarySubscription subscription)
        {
            Contract.RequiresNotNull(subscription, nameof(subscription));

            repositoryObjectId = subscription.repositoryObjectId;
            libraryObjectProvider = subscription.libraryObjectProvider;
        }
    }
}
