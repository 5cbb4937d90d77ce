namespace QuasaRia.Core.Repository.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.Repository.Database.Updaters;
    using QuasaRia.Core.Repository.Providers;
    using QuasaRia.Core.Repository.Relationships;
    using QuasaRia.Core.Repository.Scripts;

    /// <summary>
    /// The database repository object relationship provider.
    /// </summary>
    public class DatabaseRepositoryObjectRelationshipProvider : IRepositoryObjectRelationshipProvider
    {
        /// <summary>
        /// The database repository.
        /// </summary>
        protected DatabaseRepository repository;

        /// <summary>
        /// The repository relationship command parameters.
        /// </summary>
        private DbCommandParameters.RepositoryRelationships relationshipCommandParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseRepositoryObjectRelationshipProvider" /> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        public DatabaseRepositoryObjectRelationshipProvider(DatabaseRepository repository)
        {
            // Fails fast on a null repository, because the next line reads its command parameters
            // and every query later uses its connection.
            Contract.RequiresNotNull(repository, nameof(repository));

            this.repository = repository;
            // The parameter helpers are cached once, so every query built by this provider uses
            // the same parameter naming.
            this.relationshipCommandParameters = repository.CommandParameters.Relationships;
        }

        /// <summary>
        /// Creates a specified <see cref="IRepositoryRelationship" />.
        /// </summary>
        /// <param name="relationship">The relationship.</param>
        /// <param name="user">The user.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        public void Create(IRepositoryRelationship relationship, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null)
        {
            Contract.RequiresNotNull(relationship, nameof(relationship));
            Contract.RequiresNotEmpty(relationship.Id, nameof(relationship.Id));
            Contract.RequiresNotEmpty(relationship.PrimaryRepositoryObjectId, nameof(relationship.PrimaryRepositoryObjectId));
            Contract.RequiresNotEmpty(relationship.ForeignRepositoryObjectId, nameof(relationship.ForeignRepositoryObjectId));

            // The updater is keyed by the relationship id, so this call writes the row under that
            // id rather than generating a new one.
            RepositoryRelationshipUpdater updater = new RepositoryRelationshipUpdater(this.repository.DatabaseConnection, relationship.Id);

            updater.SetPrimaryRepositoryObjectId(relationship.PrimaryRepositoryObjectId);
            updater.SetForeignRepositoryObjectId(relationship.ForeignRepositoryObjectId);
            updater.SetRelationshipType(relationship.RelationshipType);

            // A null user throws here, after the contract checks and before anything is written.
            updater.SetModifiedBy(user.Name);
            updater.SetDateModified(DateTime.UtcNow);
            updater.SetComments(comments);

            // With a null connection and transaction the updater decides how to connect; pass both
            // to make this write part of a caller's transaction.
            updater.Update(connection, transaction);
        }

        /// <summary>
        /// Deletes a specified <see cref="Guid" />.
        /// </summary>
        /// <param name="relationshipId">The relationship id.</param>
        /// <param name="user">The user.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        public void Delete(Guid relationshipId, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null)
        {
            // Soft delete: the row is kept and only flagged, so readers have to filter on Deleted
            // themselves, as ExtractRelationship does.
            RepositoryRelationshipUpdater updater = new RepositoryRelationshipUpdater(this.repository.DatabaseConnection, relationshipId);

            // The deletion time is UTC, matching DateModified on create, so the two audit stamps
            // can be compared directly.
            updater.SetDateDeleted(DateTime.UtcNow);
            updater.SetDeletedBy(user.Name);
            // The relationship id is not checked, so an empty Guid reaches the updater unchanged.
            updater.SetDeleted(true);
            updater.SetComments(comments);

            updater.Update(connection, transaction);
        }

        /// <summary>
        /// Gets the relationships.
        /// </summary>
        /// <param name="primaryRepositoryObjectId">The primary repository object id.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>
        /// An <see cref="IEnumerable{IRepositoryRelationship}" />.
        /// </returns>
        public IEnumerable<IRepositoryRelationship> GetRelationships(Guid primaryRepositoryObjectId, bool includedDeleted = false)
        {
            // The script is chosen per database provider name, so each supported engine needs its
            // own copy of every script file named in this class.
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Relationships.Select.SelectByPrimaryObjectId.sql");

            // Parameters are added through a local function, so ExecuteQuery can own the command's
            // lifetime while each query supplies only its own filters.
            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.relationshipCommandParameters.AddPrimaryRepositoryObjectIdParameter(cmd, primaryRepositoryObjectId);
            }

            // Deleted rows are filtered in memory after reading, not in the SQL, so
            // includedDeleted does not reduce how many rows the database returns.
            return this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted);
        }

        /// <summary>
        /// Gets the relationships.
        /// </summary>
        /// <param name="primaryRepositoryObjectId">The primary repository object id.</param>
        /// <param name="relationshipType">The relationship type.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>
        /// An <see cref="IEnumerable{IRepositoryRelationship}" />.
        /// </returns>
        public IEnumerable<IRepositoryRelationship> GetRelationships(Guid primaryRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Relationships.Select.SelectByPrimaryObjectIdAndRelationshipType.sql");

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.relationshipCommandParameters.AddPrimaryRepositoryObjectIdParameter(cmd, primaryRepositoryObjectId);
                this.relationshipCommandParameters.AddRelationshipTypeParameter(cmd, relationshipType);
            }

            return this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted);
        }

        /// <summary>
        /// Gets the relationships.
        /// </summary>
        /// <param name="relationshipType">The relationship type.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>
        /// An <see cref="IEnumerable{IRepositoryRelationship}" />.
        /// </returns>
        public IEnumerable<IRepositoryRelationship> GetRelationships(RelationshipType relationshipType, bool includedDeleted = false)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Relationships.Select.SelectByRelationshipType.sql");

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.relationshipCommandParameters.AddRelationshipTypeParameter(cmd, relationshipType);
            }

            return this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted);
        }

        /// <summary>
        /// Gets the relationships for a foreign object.
        /// </summary>
        /// <param name="foreignRepositoryObjectId">The foreign repository object id.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>
        /// An <see cref="IEnumerable{IRepositoryRelationship}" />.
        /// </returns>
        public IEnumerable<IRepositoryRelationship> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, bool includedDeleted = false)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Relationships.Select.SelectByForeignObjectId.sql");

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.relationshipCommandParameters.AddForeignRepositoryObjectIdParameter(cmd, foreignRepositoryObjectId);
            }

            return this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted);
        }

        /// <summary>
        /// Gets the relationships for a foreign object.
        /// </summary>
        /// <param name="foreignRepositoryObjectId">The foreign repository object id.</param>
        /// <param name="relationshipType">The relationship type.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>
        /// An <see cref="IEnumerable{IRepositoryRelationship}" />.
        /// </returns>
        public IEnumerable<IRepositoryRelationship> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Relationships.Select.SelectByForeignObjectIdAndRelationshipType.sql");

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.relationshipCommandParameters.AddForeignRepositoryObjectIdParameter(cmd, foreignRepositoryObjectId);
                this.relationshipCommandParameters.AddRelationshipTypeParameter(cmd, relationshipType);
            }

            return this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted);
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="sql">The SQL query.</param>
        /// <param name="addDbCommandParametersAction">The add database command parameters action.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <returns>An <see cref="IEnumerable{IRepositoryRelationship}"/>.</returns>
        private IEnumerable<IRepositoryRelationship> ExecuteQuery(string sql, Action<DbCommand> addDbCommandParametersAction, bool includeDeleted)
        {
            // The result is fully materialised before the connection closes, so callers can
            // enumerate it after this method returns.
            var relationships = new List<IRepositoryRelationship>();

            using (var connection = this.repository.GetConnection())
            {
                using (var cmd = connection.CreateCommand())
                {
                    // Parameters are added before the connection and text are set; this order
                    // works because DbCommand holds them independently until execution.
                    addDbCommandParametersAction.Invoke(cmd);
                    cmd.Connection = connection;
                    cmd.CommandText = sql;

                    // The connection opens only after the command is fully built, which keeps it
                    // open just for the read.
                    connection.Open();

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var relationship = this.ExtractRelationship(reader, includeDeleted);

                            if (relationship != null)
                            {
                                relationships.Add(relationship);
                            }
                        }
                    }

                    // The explicit Close is redundant with the using block's Dispose but harmless;
                    // on an exception Dispose still releases the connection.
                    connection.Close();
                }
            }

            return relationships;
        }

        /// <summary>
        /// Extracts a relationship.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <returns>An <see cref="IRepositoryRelationship"/>.</returns>
        private IRepositoryRelationship ExtractRelationship(DbDataReader reader, bool includeDeleted)
        {
            IRepositoryRelationship relationship = null;

            // Deleted is read first so skipped rows never touch the nullable delete columns.
            bool deleted = reader.GetBoolean("Deleted");

            // Returns null for a deleted row when deleted rows are not wanted; the caller drops
            // nulls, so the row is silently omitted.
            if (!deleted || includeDeleted)
            {
                // The Id goes through ToString and Guid.Parse rather than GetGuid, which accepts a
                // column stored either as a native Guid or as text.
                relationship = new Relationship
                {
                    Id = Guid.Parse(reader["Id"].ToString()),
                    PrimaryRepositoryObjectId = reader.GetGuid("PrimaryRepositoryObjectId"),
                    ForeignRepositoryObjectId = reader.GetGuid("ForeignRepositoryObjectId"),
                    RelationshipType = reader.GetEnum<RelationshipType>("RelationshipType"),
                    Version = reader.GetInt32("Version"),
                    ModifiedBy = reader.GetString("ModifiedBy"),
                    DateModified = reader.GetDateTime("DateModified"),
                    Deleted = deleted,
                    DateDeleted = reader.GetDateTime("DateDeleted"),
                    DeletedBy = reader.GetString("DeletedBy")
                };
            }

            return relationship;
        }
    }
}
