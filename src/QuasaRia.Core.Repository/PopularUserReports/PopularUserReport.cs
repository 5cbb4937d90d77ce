/*
 * A per-user record of recently opened and favourite report Ids, serialized as JSON with every
 * public property included unless it opts out.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;

namespace QuasaRia.Core.Repository.PopularUserReports
{
    [SingleVersion]
    [JsonObject (MemberSerialization = MemberSerialization.OptOut, Description = "Popular Users' Reports")]
    public class PopularUserReport : IRepositoryObject, IHasId, INameable
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Guid> RecentlyOpenedReports { get; set; }
        public HashSet<Guid> FavouriteReports { get; set; }

        /// <summary>
        /// Name carries the user's Id as text while Id is a new random Guid, so the record is
        /// linked to its user only through Name. Both collections start empty.
        /// </summary>
        public static PopularUserReport CreateNew (Guid userId)
        {
            return new PopularUserReport
            {
                Id = Guid.NewGuid (),
                Name = userId.ToString (),
                FavouriteReports = new HashSet<Guid> (),
                RecentlyOpenedReports = new List<Guid> ()
            };
        }
    }
}
