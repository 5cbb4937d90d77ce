/*
 * Reads and writes permission rows, each granting one user group a permission type on one
 * repository object, using SQL scripts chosen by the repository's database provider name. Writes
 * (update, delete, clone) hand their values to a RepositoryPermissionUpdater and run it on a
 * connection and transaction that the caller passes or leaves null. Every read goes through
 * ExecuteQuery. It opens and disposes its own connection only when none is passed, and it drops
 * rows flagged Deleted unless includeDeleted is set. ClonePermissions copies one object's
 * permissions onto another inside a single transaction, optionally replacing or adding the
 * creator's group permission.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Database.Updaters;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Scripts;
using QuasaRia.Core.Repository.Security.Permissions;
using QuasaRia.Core.Security.Permissions;

using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository.Database.Providers
{
    /// <summary>
    /// The database repository permission provider.
    /// </summary>
    public class DatabaseRepositoryPermissionProvider : IRepositoryPermissionProvider
    {
        /// <summary>
        /// The repository.
        /// </summary>
        private readonly DatabaseRepository repository;

        /// <summary>
        /// The permission command parameters.
        /// </summary>
        private readonly DbCommandParameters.RepositoryPermissions permissionCommandParameters;

        /// <summary>
        /// The log.
        /// </summary>
        private readonly ILogger<DatabaseRepositoryPermissionProvider> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseRepositoryPermissionProvider" /> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        public DatabaseRepositoryPermissionProvider(DatabaseRepository repository)
        {
            Contract.RequiresNotNull(repository, nameof(repository));

            this.repository = repository;
            this.permissionCommandParameters = repository.CommandParameters.Permissions;
            // The logger is resolved once from the shared IocContainer instance rather than
            // injected; every debug and error log in this class uses it.
            this.logger = IocContainer.Instance.Get<ILogger<DatabaseRepositoryPermissionProvider>>();
        }

        /// <summary>
        /// Updates the specified <see cref="IRepositoryPermission" />.
        /// </summary>
        /// <param name="permission">The permission.</param>
        /// <param name="user">The user.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        public void Update(IRepositoryPermission permission, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null)
        {
            Contract.RequiresNotNull(permission, nameof(permission));
            Contract.RequiresNotEmpty(permission.Id, nameof(permission.Id));
            Contract.RequiresNotEmpty(permission.RepositoryObjectId, nameof(permission.RepositoryObjectId));
            Contract.RequiresNotEmpty(permission.UserGroupId, nameof(permission.UserGroupId));

            // The updater is keyed by the permission's own Id; the Set calls below only supply
            // column values, and nothing is written until Update runs.
            var updater = new RepositoryPermissionUpdater(this.repository.DatabaseConnection, permission.Id);

            updater.SetRepositoryObjectId(permission.RepositoryObjectId);
            updater.SetUserGroupId(permission.UserGroupId);
            updater.SetPermissionType(permission.PermissionType);
            // user is not contract-checked above, so a null user fails here with a
            // NullReferenceException after the permission checks have passed.
            updater.SetModifiedBy(user.Name);
            // Timestamps are stored in UTC, matching Delete and ClonePermissions.
            updater.SetDateModified(DateTime.UtcNow);
            updater.SetComments(comments);

            // connection and transaction default to null, so callers that pass neither leave
            // connection handling to the updater.
            updater.Update(connection, transaction);
        }

        /// <summary>
        /// Deletes a specified <see cref="Guid" />.
        /// </summary>
        /// <param name="permissionId">The permission id.</param>
        /// <param name="user">The user.</param>
        /// <param name="comments">The comments.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        public void Delete(Guid permissionId, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null)
        {
            // No contract checks run here: the id is passed straight to the updater and user is
            // dereferenced two lines below.
            var updater = new RepositoryPermissionUpdater(this.repository.DatabaseConnection, permissionId);

            updater.SetDateDeleted(DateTime.UtcNow);
            updater.SetDeletedBy(user.Name);
            // The row is kept and flagged, not removed; ExtractPermission then hides it from every
            // read unless includeDeleted is true.
            updater.SetDeleted(true);
            updater.SetComments(comments);

            updater.Update(connection, transaction);
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="repositoryObjectId">The repository object id.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <returns>An <see cref="IEnumerable{IRepositoryPermission}"/>.</returns>
        public IEnumerable<IRepositoryPermission> GetPermissions(Guid repositoryObjectId, bool includeDeleted = false)
        {
            // The connection is opened here and passed down, so ExecuteQuery reuses it instead of
            // opening a second one.
            using (DbConnection connection = this.repository.GetConnection())
            {
                connection.Open();
                // Returning inside the using is fine because ExecuteQuery hands back a fully built
                // List, so nothing is read after the connection is disposed.
                return this.GetPermissions(new[] { repositoryObjectId }, includeDeleted, connection, null);
            }
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="repositoryObjectIds">The repository object ids.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <returns>A <see cref="Dictionary{Guid, IEnumerable}"/>.</returns>
        public Dictionary<Guid, IEnumerable<IRepositoryPermission>> GetPermissions(IEnumerable<Guid> repositoryObjectIds, bool includeDeleted = false)
        {
            Contract.RequiresNotNull(repositoryObjectIds, nameof(repositoryObjectIds));

            // Ids with no permission rows still get an entry, mapped to an empty sequence.
            var repositoryItemsToPermissions = new Dictionary<Guid, IEnumerable<IRepositoryPermission>>();

            // Empty input returns an empty dictionary without opening a connection or building a
            // script with an empty id list.
            if (repositoryObjectIds.Any())
            {
                using (DbConnection connection = this.repository.GetConnection())
                {
                    connection.Open();

                    // One query fetches the rows for every id at once; the loop below splits them
                    // up in memory.
                    IEnumerable<IRepositoryPermission> permissions = this.GetPermissions(repositoryObjectIds, includeDeleted, connection, null);

                    // repositoryObjectIds is enumerated several times here and in the private
                    // overload, so it should yield the same ids on each pass. Duplicate ids
                    // collapse to one key because the indexer overwrites.
                    foreach (Guid repositoryObjectId in repositoryObjectIds)
                    {
                        // Each value is a deferred Where over the in-memory list. For example,
                        // with ids A and B and rows only for A, the result is {A: A's rows, B:
                        // empty}.
                        repositoryItemsToPermissions[repositoryObjectId] = permissions.Where(p => p.RepositoryObjectId == repositoryObjectId);
                    }
                }
            }

            return repositoryItemsToPermissions;
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="repositoryObjectId">The repository object id.</param>
        /// <param name="permissionType">The permission type.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>An <see cref="IEnumerable{IRepositoryPermission}"/>.</returns>
        public IEnumerable<IRepositoryPermission> GetPermissions(Guid repositoryObjectId, PermissionType permissionType, bool includedDeleted = false)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Permissions.Select.SelectByObjectIdAndPermissionType.sql");

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.permissionCommandParameters.AddRepositoryObjectIdParameter(cmd, repositoryObjectId);
                this.permissionCommandParameters.AddPermissionTypeParameter(cmd, permissionType);
            }

            // Both connection and transaction are null, so ExecuteQuery opens and closes a
            // connection of its own.
            IEnumerable<IRepositoryPermission> permissions = this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted, null, null);

            // The check skips building the string when debug logging is off; the loop is safe to
            // run because ExecuteQuery returns a materialized list.
            if (this.logger.IsEnabled(LogLevel.Debug))
            {
                var permissionsStringBuilder = new StringBuilder();

                foreach (IRepositoryPermission permission in permissions)
                {
                    permissionsStringBuilder.AppendLine(permission.ToString());
                }

                // The template's placeholders are filled in order by the four arguments that
                // follow.
                this.logger.LogDebug("Permissions for {repositoryObjectId} and permission type {permissionType}:{newLine}{permissions}", repositoryObjectId, permissionType, Environment.NewLine, permissionsStringBuilder);
            }

            return permissions;
        }

        /// <summary>
        /// Get the permissions for a user group.
        /// </summary>
        /// <param name="userGroupId">The user group id.</param>
        /// <param name="includedDeleted">The included deleted.</param>
        /// <returns>An <see cref="IEnumerable{IRepositoryPermission}"/>.</returns>
        public IEnumerable<IRepositoryPermission> GetPermissionsToAllObjectsByUsergroup(Guid userGroupId, bool includedDeleted = false)
        {
            string sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Permissions.Select.SelectByUserGroup.sql");

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                this.permissionCommandParameters.AddUserGroupIdParameter(cmd, userGroupId);
            }

            // Returns this group's permissions across all objects, again on a connection that
            // ExecuteQuery opens itself.
            return this.ExecuteQuery(sql, AddDbCommandParametersAction, includedDeleted, null, null);
        }

        /// <summary>
        /// Clones the permissions copying permissions from one repository object id to another.
        /// </summary>
        /// <param name="fromId">The from id.</param>
        /// <param name="toId">The to id.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="creatorsPermission">The creators permission or null to be ignored.</param>
        public void ClonePermissions(Guid fromId, Guid toId, IRepositoryUser currentUser, IRepositoryPermission creatorsPermission)
        {
            using (DbConnection connection = this.repository.GetConnection())
            {
                connection.Open();

                // Every read and write of the clone shares this transaction, so the target object
                // receives either all copied permissions or none.
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        this.ClonePermissions(fromId, toId, currentUser, creatorsPermission, connection, transaction);

                        transaction.Commit();
                    }
                    catch (Exception exception)
                    {
                        this.logger.LogError(exception, "An error occurred while trying to clone permissions from {fromId} to {toId}.", fromId, toId);
                        // The transaction is rolled back before the rethrow, and the bare throw
                        // keeps the original exception and its stack trace for the caller.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Clones the permissions copying permissions from one repository object id to another.
        /// </summary>
        /// <param name="fromId">The from id.</param>
        /// <param name="toId">The to id.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="creatorsPermission">The creators permission or null to be ignored.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        public void ClonePermissions(Guid fromId, Guid toId, IRepositoryUser currentUser, IRepositoryPermission creatorsPermission, DbConnection connection, DbTransaction transaction)
        {
            // Records whether the creator's group already had a row on the source object, which
            // decides whether an extra row is added at the end.
            bool usedCreatorsPermission = false;
            // The read is enlisted in the caller's transaction, and deleted source permissions are
            // never copied because includeDeleted is false.
            IEnumerable<IRepositoryPermission> fromPermissions = this.GetPermissions(new[] { fromId }, false, connection, transaction);

            foreach (IRepositoryPermission fromPermission in fromPermissions)
            {
                var permissionToClone = fromPermission;

                // A source row for the creator's group is swapped for creatorsPermission. For
                // example, with source rows G1 Read and G2 Write and creator G2 Admin, the target
                // gets G1 Read and G2 Admin.
                if (creatorsPermission != null && fromPermission.UserGroupId == creatorsPermission.UserGroupId)
                {
                    permissionToClone = creatorsPermission;
                    usedCreatorsPermission = true;
                }

                // Each copy gets a fresh Guid and no comments; only the group and permission type
                // come from the chosen permission, and the object id is always toId.
                new RepositoryPermissionUpdater(this.repository.DatabaseConnection, Guid.NewGuid())
                    .SetUserGroupId(permissionToClone.UserGroupId)
                    .SetRepositoryObjectId(toId)
                    .SetPermissionType(permissionToClone.PermissionType)
                    .SetModifiedBy(currentUser.Name)
                    .SetDateModified(DateTime.UtcNow)
                    .Update(connection, transaction);
            }

            // Runs only when the creator's group had no row on the source. With a creator of G3
            // Admin in the example above, the target gets G1 Read, G2 Write and G3 Admin.
            if (!usedCreatorsPermission && creatorsPermission != null)
            {
                new RepositoryPermissionUpdater(this.repository.DatabaseConnection, Guid.NewGuid())
                    .SetUserGroupId(creatorsPermission.UserGroupId)
                    .SetRepositoryObjectId(toId)
                    .SetPermissionType(creatorsPermission.PermissionType)
                    .SetModifiedBy(currentUser.Name)
                    .SetDateModified(DateTime.UtcNow)
                    .Update(connection, transaction);
            }
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <param name="repositoryObjectIds">The repository object ids.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>An <see cref="IEnumerable{IRepositoryPermission}"/>.</returns>
        private IEnumerable<IRepositoryPermission> GetPermissions(IEnumerable<Guid> repositoryObjectIds, bool includeDeleted, DbConnection connection, DbTransaction transaction)
        {
            int parameterCounter = 0;
            var parameters = new Dictionary<string, Guid>();

            // Each id gets its own numbered name (id0, id1, …), formatted by the data source's
            // naming rules. The counter keeps the keys unique, so a repeated id still gets a
            // separate parameter.
            foreach (Guid id in repositoryObjectIds)
            {
                string key = this.repository.DatabaseConnection.DataSourceProperties.FormatCommandParameterName($"id{parameterCounter}");
                parameters[key] = id;
                parameterCounter++;
            }

            // The script is a format string. Its placeholder receives the comma-joined parameter
            // names, so the SQL text holds only names while the Guid values travel as command
            // parameters.
            var sql = string.Format(new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Permissions.Select.SelectByObjectIds.sql"), parameters.Keys.JoinNonNullOrWhitespace(", "));

            void AddDbCommandParametersAction(DbCommand cmd)
            {
                foreach (var pair in parameters)
                {
                    // The values are bound under the same names that were spliced into the SQL,
                    // which keeps the text and the parameters in step.
                    this.repository.CommandParameters.AddIdParameter(cmd, pair.Value, pair.Key);
                }
            }

            IEnumerable<IRepositoryPermission> permissions = this.ExecuteQuery(sql, AddDbCommandParametersAction, includeDeleted, connection, transaction);

            // The message lists both the requested ids and the rows found.
            if (this.logger.IsEnabled(LogLevel.Debug))
            {
                var permissionsStringBuilder = new StringBuilder();

                foreach (IRepositoryPermission permission in permissions)
                {
                    permissionsStringBuilder.Append(permission.ToString());
                    permissionsStringBuilder.AppendLine();
                }

                this.logger.LogDebug("Permissions for {repositoryObjectIds}:{newLine}{permissions}", repositoryObjectIds.Select(id => id.ToString()).JoinNonNullOrWhitespace(", "), Environment.NewLine, permissionsStringBuilder);
            }

            return permissions;
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="sql">The SQL query.</param>
        /// <param name="addDbCommandParametersAction">The add database command parameters action.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>An <see cref="IEnumerable{IRepositoryPermission}"/>.</returns>
        private IEnumerable<IRepositoryPermission> ExecuteQuery(string sql, Action<DbCommand> addDbCommandParametersAction, bool includeDeleted, DbConnection connection = null, DbTransaction transaction = null)
        {
            // This records whether this method owns the connection; only a connection opened here
            // is closed and disposed in the finally block.
            bool isNewConnection = connection == null;

            if (isNewConnection)
            {
                connection = this.repository.GetConnection();
                connection.Open();
            }

            var permissions = new List<IRepositoryPermission>();

            try
            {
                using (DbCommand cmd = connection.CreateCommand())
                {
                    // The command is enlisted only when a transaction is supplied.
                    // ClonePermissions relies on this so its reads see the same transaction as its
                    // writes.
                    if (transaction != null)
                    {
                        cmd.Transaction = transaction;
                    }

                    // Parameters, connection and text are all set before ExecuteReader, so the
                    // order of these three steps does not affect the result.
                    addDbCommandParametersAction.Invoke(cmd);
                    cmd.Connection = connection;
                    cmd.CommandText = sql;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A null result means the row was filtered out as deleted and is
                            // skipped.
                            IRepositoryPermission permission = this.ExtractPermission(reader, includeDeleted);

                            if (permission != null)
                            {
                                permissions.Add(permission);
                            }
                        }
                    }
                }
            }
            finally
            {
                // A caller-supplied connection is left open here even on failure, so its owner can
                // keep using it.
                if (isNewConnection)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

            // A concrete List is returned, so callers may enumerate it repeatedly, as the debug
            // logging and the per-id grouping both do.
            return permissions;
        }


        /// <summary>
        /// Extracts the permission.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <returns>An <see cref="IRepositoryPermission"/>.</returns>
        private IRepositoryPermission ExtractPermission(DbDataReader reader, bool includeDeleted)
        {
            IRepositoryPermission permission = null;

            // The Deleted flag is read first and the filtering is done per row here, in code.
            bool deleted = reader.GetBoolean("Deleted");

            if (!deleted || includeDeleted)
            {
                // Id is parsed from the column's string form rather than read with GetGuid, so
                // this works whether the provider returns a Guid or text.
                permission = new Permission
                {
                    Id = Guid.Parse(reader["Id"].ToString()),
                    RepositoryObjectId = reader.GetGuid("RepositoryObjectId"),
                    UserGroupId = reader.GetGuid("UserGroupId"),
                    PermissionType = reader.GetEnum<PermissionType>("PermissionType"),
                    Version = reader.GetInt32("Version"),
                    ModifiedBy = reader.GetString("ModifiedBy"),
                    DateModified = reader.GetDateTime("DateModified"),
                    Deleted = deleted,
                    DateDeleted = reader.GetDateTime("DateDeleted"),
                    DeletedBy = reader.GetString("DeletedBy")
                };
            }

            // Returns null for a deleted row when includeDeleted is false; otherwise it returns a
            // new Permission.
            return permission;
        }
    }
}
