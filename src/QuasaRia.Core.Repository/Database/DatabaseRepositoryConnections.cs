/*
 * Holds the list of repository database connections and a shared schema behaviour. It is
 * serialized with Newtonsoft.Json in opt-in mode, so only Id, SchemaBehavior and
 * RepositoryConnections are written, while Name is left out and keeps its default.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Database
{

    [JsonObject( MemberSerialization.OptIn )]
    public class DatabaseRepositoryConnections : IRepositoryObject, IHasId, INameable
    {
        public const string Filename = "QuasaRiaRepositories.fcl";

        #region Attributes


        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = "Repositories";
        #endregion

        [JsonProperty]
        public RepositoryDatabaseSchemaBehavior SchemaBehavior { get; set; }

        [JsonProperty]
        public List<DatabaseConnection> RepositoryConnections { get; private set; } = new List<DatabaseConnection>();
    }
}
