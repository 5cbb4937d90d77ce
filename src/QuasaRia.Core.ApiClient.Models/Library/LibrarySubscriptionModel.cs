/*
 * Links a repository object to a library object provider. With opt-in serialisation, only members
 * marked [JsonProperty] go into or come out of JSON.
 */
using System;
using QuasaRia.Core.Library;
using Newtonsoft.Json;

namespace QuasaRia.Core.ApiClient.Models.Library
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LibrarySubscriptionModel
    {
        [JsonProperty]
        public LibraryObjectProvider LibraryObjectProvider { get; set; }
        [JsonProperty]
        public Guid RepositoryObjectId { get; set; }
    }
}
