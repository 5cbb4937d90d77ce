/*
 * Stores repository objects in a relational database and reads, lists, copies, moves, renames,
 * imports, versions and soft-deletes them. Each operation loads provider-specific SQL text from
 * ScriptProvider by script name and binds values through the repository's DbCommandParameters. A
 * save serializes the object into one row and writes its attribute-tagged properties, and its
 * relationships where the type supports them, in the same transaction on one connection. Reads
 * first check the caller's permission through the repository security provider and then
 * deserialize rows, falling back to a compressed column when the plain text column is empty. After
 * a read, the provider stamps a last-accessed date on the rows it returned. Descriptor lookups run
 * one query for object rows and one for property rows and join the two in memory by object id.
 * Database errors go to ThrowDatabaseExceptionIfPossible before the original exception is
 * rethrown.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository.Database.Updaters;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.ObjectProperties;
using QuasaRia.Core.Repository.PopularUserReports;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Repository.Relationships;
using QuasaRia.Core.Repository.Relationships.Comparers;
using QuasaRia.Core.Repository.Scripts;
using QuasaRia.Core.Repository.Security.Permissions;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.Permissions;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;

namespace QuasaRia.Core.Repository.Database.Providers
{
    /// <summary>
    /// Public operations take object and folder ids as strings and convert them with Guid.Parse, so
    /// a malformed id throws FormatException before any database work is done.
    /// </summary>
    public class DatabaseRepositoryObjectProvider : RepositoryObjectProvider
    {
        /// <summary>
        /// Resolved from the global IoC container at construction rather than passed in, so the
        /// container must be set up before the first provider is created.
        /// </summary>
        private readonly ILogger<DatabaseRepositoryObjectProvider> logger;
        /// <summary>
        /// Supplies everything this provider touches: connections, the DbProviderFactory, the
        /// provider name used to pick SQL scripts, and the sibling providers for folders,
        /// relationships and permissions.
        /// </summary>
        private readonly DatabaseRepository repository;
        /// <summary>
        /// Read through the repository on each access rather than cached, so this always reflects
        /// the repository's current parameter helper.
        /// </summary>
        private DbCommandParameters CommandParameters => repository.CommandParameters;
        /// <summary>
        /// Used in every catch block to turn raw provider exceptions into the connection's own
        /// exception type where it can.
        /// </summary>
        private DatabaseConnection DatabaseConnection => repository.DatabaseConnection;

        public DatabaseRepositoryObjectProvider(DatabaseRepository repository)
        {
            // A null repository fails here, before the logger is resolved or any deserializer is
            // registered.
            Contract.RequiresNotNull(repository, nameof(repository));

            this.logger = IoC.IocContainer.Instance.Get<ILogger<DatabaseRepositoryObjectProvider>>();
            this.repository = repository;

            // Register default deserializers
            this.RegisterDefaultDeserializers();
        }

        /// <summary>
        /// Checks CreateModify permission and marks the row deleted on a fresh connection. It then
        /// removes the object's relationships in both directions and its permissions through their
        /// own providers. Those three cleanups run after the connection is closed and outside any
        /// shared transaction.
        /// </summary>
        public override bool Delete(string repositoryObjectId, IRepositoryUser user)
        {
            Contract.RequiresNotNullOrEmpty(repositoryObjectId, nameof(repositoryObjectId));

            // The method returns true whenever it does not throw; no path sets this to false.
            bool deleteSuccess = true;
            Guid id = Guid.Parse(repositoryObjectId);

            // Deleting needs CreateModify on the object itself, not on its folder.
            if (!repository.RepositorySecurityProvider().HasPermission(user, id, PermissionType.CreateModify))
            {
                throw new RepositoryException(user.Name + " does not have permissions to modify this item");
            }

            // Fetched before the row is marked deleted so its name is still available for the log
            // line; the serialized content is not loaded because only the name is used.
            RepositoryObjectDescriptor repositoryObjectDescriptor = GetRepositoryObjectDescriptor(repositoryObjectId, false);

            using (DbConnection connection = repository.GetConnection())
            {
                connection.Open();

                // Uses the internal overload with no transaction, so the mark-deleted statement
                // commits on its own.
                Delete(connection, id, user);

                connection.Close();
            }

            // Relationships where this object is the primary side, then (next line) those where it
            // is the foreign side, so no relationship row still points at the deleted object from
            // either end.
            repository.Relationships.GetRelationships(id, false).ForEach(r => repository.Relationships.Delete(r.Id, user));
            repository.Relationships.GetRelationshipsForForeignObject(id, false).ForEach(r => repository.Relationships.Delete(r.Id, user));
            // Permission rows tied to the object are removed one by one through the permission
            // provider with the same user.
            repository.Permissions.GetPermissions(id, false).ForEach(r => repository.Permissions.Delete(r.Id, user));

            logger.LogInformation(string.Format("Object '{0}' ({1}) deleted.", repositoryObjectDescriptor.Name, id));

            return deleteSuccess;
        }

        /// <summary>
        /// Runs the provider's MarkObjectDeleted script for one id, recording the deleting user.
        /// The caller must pass an already open connection, and may pass a transaction to enlist
        /// the statement in a larger unit of work.
        /// </summary>
        internal void Delete(DbConnection connection, Guid guid, IRepositoryUser user, DbTransaction transaction = null)
        {
            DbCommand command = this.repository.DbProviderFactory.CreateCommand();
            ScriptProvider scriptProvider = new ScriptProvider();

            // The script is looked up by database provider name, so each supported database can
            // use its own SQL dialect for the same operation.
            command.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, @"Objects.MarkObjectDeleted.sql");
            command.Connection = connection;
            command.Transaction = transaction;

            this.CommandParameters.AddIdParameter(command, guid);
            this.CommandParameters.AddDeletedByParameter(command, user);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads one object by id after a Read permission check and deserializes it as T, including
        /// rows that are marked deleted. It returns default(T) with no validation messages when no
        /// row matches. The last-accessed update still runs in that case.
        /// </summary>
        public override T Get<T>(string repositoryObjectId, IRepositoryUser user, out IEnumerable<ValidationMessage> validationMessages)
        {
            Contract.RequiresNotNullOrEmpty(repositoryObjectId, nameof(repositoryObjectId));

            Guid id = Guid.Parse(repositoryObjectId);

            if (!repository.RepositorySecurityProvider().HasPermission(user, id, PermissionType.Read))
            {
                throw new RepositoryException(user.Name + " does not have permissions to read this item");
            }

            // Remains default(T) when the query returns no row, which is how callers see a missing
            // object.
            T existingObject = default(T);
            // Assigned up front so the out parameter has an empty sequence when no row is read.
            validationMessages = Enumerable.Empty<ValidationMessage>();

            ScriptProvider scriptProvider = new ScriptProvider();

            using (DbConnection connection = repository.GetConnection())
            {
                try
                {
                    DbCommand command = repository.DbProviderFactory.CreateCommand();

                    command.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Objects.GetSingleObject.sql");
                    command.Connection = connection;

                    this.CommandParameters.AddIdParameter(command, id);

                    // Opened only after the command is fully prepared, keeping the connection open
                    // for as short a time as possible.
                    connection.Open();

                    using (DbDataReader readerObject = command.ExecuteReader())
                    {
                        if (readerObject.Read())
                        {
                            // Passing true for includeDeleted means a soft-deleted object can
                            // still be fetched directly by id, unlike in GetAll.
                            existingObject = this.DeserializeRow<T>(readerObject, out validationMessages, true);
                        }
                    }

                    // Runs after the reader's using block has disposed it, so the update executes
                    // on a connection with no open reader.
                    this.UpdateLastAccessedDate(connection, scriptProvider, repositoryObjectId);

                    connection.Close();
                }
                catch (Exception ex)
                {
                    // May throw a translated database exception; if it returns, the bare throw
                    // rethrows the original exception with its stack trace intact.
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return existingObject;
        }

        /// <summary>
        /// Stamps the last-accessed date on each id over one shared connection, one statement per
        /// id. A null or empty sequence returns without opening a connection.
        /// </summary>
        public override void UpdateLastAccessedDates(IEnumerable<string> ids)
        {
            if (ids != null && ids.Any())
            {
                using (DbConnection connection = this.repository.GetConnection())
                {
                    connection.Open();

                    ScriptProvider scriptProvider = new ScriptProvider();

                    foreach (string id in ids)
                    {
                        // Each id is parsed inside UpdateLastAccessedDate, so one malformed id
                        // stops the loop. Updates already made for earlier ids are kept, since no
                        // transaction is used.
                        this.UpdateLastAccessedDate(connection, scriptProvider, id);
                    }

                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Finds the id of the first object of type T with the given name in a folder. It needs
        /// Read permission on the folder rather than on the object, and returns an empty string
        /// when nothing matches.
        /// </summary>
        public override string GetPathByName<T>(string name, string repositoryFolderId, IRepositoryUser user)
        {
            Contract.RequiresNotNullOrEmpty(name, nameof(name));
            Contract.RequiresNotNullOrEmpty(repositoryFolderId, nameof(repositoryFolderId));

            Guid folderId = Guid.Parse(repositoryFolderId);

            if (!repository.RepositorySecurityProvider().HasPermission(user, folderId, PermissionType.Read))
            {
                throw new RepositoryException(user.Name + " does not have permissions to read from this folder");
            }

            // This will be empty if the object isn't found
            string guid = string.Empty;

            ScriptProvider scriptProvider = new ScriptProvider();

            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand command = this.repository.DbProviderFactory.CreateCommand();

                    command.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, @"Objects.GetSingleObjectIdByName.sql");
                    command.Connection = connection;

                    // The folder id is bound under the name "folderId", formatted for the data
                    // source, instead of the default id parameter name, which is what the by-name
                    // script expects.
                    this.CommandParameters.AddIdParameter(command, folderId, this.CommandParameters.DataSource.DataSourceProperties.FormatCommandParameterName("folderId"));
                    this.CommandParameters.AddNameParameter(command, name);
                    // Restricts the match to objects stored with T's type, so same-named objects
                    // of other types in the folder are not returned.
                    this.CommandParameters.Objects.AddItemTypeParameter(command, typeof(T));

                    connection.Open();

                    using (DbDataReader readerObject = command.ExecuteReader())
                    {
                        if (readerObject.Read())
                        {
                            // Only the first row is read; if several rows match, the rest are
                            // ignored.
                            guid = readerObject.GetString("Id");
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return guid;
        }

        /// <summary>
        /// Lists the non-deleted objects of type T in a folder, optionally filtered to those having
        /// a given property name and value. It collects every row's validation messages. Afterwards
        /// it stamps the last-accessed date on all returned objects with one batched statement on
        /// the same connection.
        /// </summary>
        public override IEnumerable<T> GetAll<T>(string folderId, out IEnumerable<ValidationMessage> validationMessages, string propertyName = null, string propertyValue = null)
        {
            List<T> deserializedObjects = new List<T>();
            List<ValidationMessage> messages = new List<ValidationMessage>();

            ScriptProvider scriptProvider = new ScriptProvider();
            string join = string.Empty;

            DataSourceProperties dataSourceProperties = this.repository.DatabaseConnection.DataSourceProperties;

            string propertyNameParamName = dataSourceProperties.FormatCommandParameterName("propertyName");
            string propertyValueParamName = dataSourceProperties.FormatCommandParameterName("propertyValue");

            // A search needs a non-blank property name and a non-null value; an empty string value
            // still counts as a search.
            bool propertySearch = !string.IsNullOrWhiteSpace(propertyName) && propertyValue != null;
            if (propertySearch)
            {
                // The join script is itself a format string whose two placeholders take the
                // data-source-formatted parameter names. The finished join is then substituted
                // into the GetAll script.
                join = string.Format(scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Objects.RepositoryPropertyJoin.sql"), propertyNameParamName, propertyValueParamName);
            }

            string script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Objects.GetAll.sql");

            // The GetAll script has one placeholder for the optional join; without a property
            // search it receives an empty string and the query is unfiltered.
            script = string.Format(script, join);

            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand command = this.repository.DbProviderFactory.CreateCommand();
                    command.Connection = connection;
                    command.CommandText = script;

                    // The folder id is parsed here, so a null or malformed folderId fails before
                    // the connection is opened.
                    this.CommandParameters.Folders.AddFolderIdParameter(command, Guid.Parse(folderId));
                    this.CommandParameters.Objects.AddItemTypeParameter(command, typeof(T));

                    if (propertySearch)
                    {
                        // The raw names "propertyName" and "propertyValue" given here must match
                        // the names formatted into the join text above; the helper binds them
                        // under those names.
                        this.CommandParameters.Properties.AddPropertyNameParameter(command, "propertyName", propertyName);
                        this.CommandParameters.Properties.AddPropertyValueParameter(command, "propertyValue", propertyValue);
                    }

                    connection.Open();

                    using (DbDataReader readerObjects = command.ExecuteReader())
                    {
                        while (readerObjects.Read())
                        {
                            // Uses the default includeDeleted of false, so a deleted row yields
                            // default(T) and no messages and is left out of the result.
                            T deserializedObject = this.DeserializeRow<T>(readerObjects, out IEnumerable<ValidationMessage> deserializationMessages);

                            if (deserializedObject != null)
                                deserializedObjects.Add(deserializedObject);

                            // Each message is tagged with the object it came from, which is null
                            // for a row that produced no object.
                            deserializationMessages.ForEach(m => m.ValidatedObject = deserializedObject);
                            messages.AddRange(deserializationMessages);
                        }
                    }

                    // When nothing was deserialized the batched update is skipped, since an empty
                    // parameter list would leave the script's list empty.
                    if (deserializedObjects.Any())
                    {
                        // Update the last accessed dates for all the objects we just read
                        DbCommand updateCommand = this.repository.DbProviderFactory.CreateCommand();
                        StringBuilder parameterNames = new StringBuilder();

                        int i = 0;
                        foreach (T item in deserializedObjects)
                        {
                            // Names are built with a literal "@p" prefix and the row index; for
                            // three objects the list becomes "@p0, @p1, @p2".
                            string paramName = string.Format("@p{0}", i);

                            parameterNames.Append(paramName + ", ");

                            DbParameter idParam = updateCommand.CreateParameter();
                            idParam.ParameterName = paramName;
                            idParam.Value = item.Id.ToString();
                            updateCommand.Parameters.Add(idParam);

                            ++i;
                        }

                        // Two characters are trimmed, matching the ", " separator appended after
                        // each name, so "@p0, @p1, " becomes "@p0, @p1".
                        parameterNames.TrimEnd(2);

                        script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Objects.UpdateLastAccessedDateForAll.sql");
                        // The joined parameter list fills the single placeholder of the
                        // UpdateLastAccessedDateForAll script.
                        updateCommand.CommandText = string.Format(script, parameterNames.ToString());
                        updateCommand.Connection = connection;

                        // Runs on the same open connection after the reader is disposed, and is
                        // not enlisted in any transaction.
                        updateCommand.ExecuteNonQuery();
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            // Set only on success; if an exception escapes, the caller gets no messages.
            validationMessages = messages;
            return deserializedObjects;
        }

        /// <summary>
        /// Looks up one descriptor by id through the multi-id lookup. It never returns null: a
        /// missing object yields a new descriptor with Exists set to false.
        /// </summary>
        public override RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string path, bool includeSerializedObject)
        {
            Contract.RequiresNotNullOrEmpty(path, nameof(path));

            // The batch lookup returns at most one descriptor per id, so FirstOrDefault is either
            // that descriptor or null when the id is absent.
            RepositoryObjectDescriptor descriptor = GetRepositoryObjectDescriptors(new[] { path }, includeSerializedObject).FirstOrDefault();

            if (descriptor == null)
            {
                descriptor = new RepositoryObjectDescriptor();
                descriptor.Exists = false;
            }

            return descriptor;
        }

        /// <summary>
        /// Looks up a descriptor by parent folder id and object name. It starts from a descriptor
        /// with Exists false, which is returned when no row matches.
        /// </summary>
        public override RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string parentFolderPath, string objectName, bool includeSerializedObject)
        {
            Contract.RequiresNotNullOrEmpty(parentFolderPath, nameof(parentFolderPath));
            Contract.RequiresNotNullOrEmpty(objectName, nameof(objectName));

            Guid folderId = Guid.Parse(parentFolderPath);

            DbProviderFactory provider = this.repository.DbProviderFactory;
            RepositoryObjectDescriptor repositoryObject = new RepositoryObjectDescriptor { Exists = false };

            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand objectCommand = provider.CreateCommand();
                    objectCommand.Connection = connection;

                    DbCommand command = provider.CreateCommand();
                    command.Connection = connection;

                    this.CommandParameters.Folders.AddFolderIdParameter(objectCommand, folderId);
                    this.CommandParameters.AddNameParameter(objectCommand, objectName);

                    ScriptProvider scriptProvider = new ScriptProvider();
                    string script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Descriptors.GetByNameAndFolder.sql");

                    // The boolean is written into the script text as 0 or 1, so true becomes 1,
                    // which lets the script choose whether to select the serialized content
                    // columns.
                    objectCommand.CommandText = string.Format(script, Convert.ToInt32(includeSerializedObject));

                    connection.Open();

                    using (DbDataReader readerObjectDesc = objectCommand.ExecuteReader())
                    {
                        while (readerObjectDesc.Read())
                        {
                            RepositoryObjectDescriptor descriptor = this.repository.ExtractRepositoryObjectDescriptor(readerObjectDesc, includeSerializedObject);

                            // Each non-null descriptor replaces the previous one, so if several
                            // rows match, the last row read is returned.
                            if (descriptor != null)
                                repositoryObject = descriptor;
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return repositoryObject;
        }

        /// <summary>
        /// Loads descriptors for a set of ids with two queries over one connection, first the
        /// object rows and then all their property rows. It merges the properties in after the
        /// connection is closed. An empty input returns an empty collection without opening a
        /// connection.
        /// </summary>
        public override IEnumerable<RepositoryObjectDescriptor> GetRepositoryObjectDescriptors(IEnumerable<string> paths, bool includeSerializedObject)
        {
            Contract.RequiresNotNull(paths, nameof(paths));

            // Keyed by object id so property rows can be matched to their descriptor and repeated
            // ids collapse to one entry.
            Dictionary<Guid, RepositoryObjectDescriptor> repositoryObjects = new Dictionary<Guid, RepositoryObjectDescriptor>();
            List<Tuple<Guid, string, string>> properties = new List<Tuple<Guid, string, string>>();

            if (paths.Any())
            {
                DbProviderFactory provider = this.repository.DbProviderFactory;

                using (DbConnection connection = this.repository.GetConnection())
                {
                    try
                    {
                        DbCommand objectCommand = provider.CreateCommand();
                        objectCommand.Connection = connection;

                        DbCommand propertyCommand = provider.CreateCommand();
                        propertyCommand.Connection = connection;

                        List<string> paramNames = new List<string>();
                        int i = 0;
                        foreach (string path in paths)
                        {
                            Guid id = Guid.Parse(path);
                            // A literal "@id" prefix plus index; two ids give "@id0, @id1", and
                            // the same list text is used in both scripts.
                            string paramName = string.Format("@id{0}", i);
                            paramNames.Add(paramName);
                            CommandParameters.AddIdParameter(objectCommand, id, paramName);
                            // The same name and id are bound on both commands, because each script
                            // refers to the same parameter list and each command needs its own
                            // parameters.
                            CommandParameters.AddIdParameter(propertyCommand, id, paramName);

                            ++i;
                        }

                        string paramString = paramNames.JoinNonNullOrWhitespace(", ");

                        objectCommand.Connection = connection;

                        ScriptProvider scriptProvider = new ScriptProvider();
                        string script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Descriptors.GetMultiple.sql");

                        // Placeholder {0} takes the id parameter list and {1} the 0/1 flag for
                        // including serialized content.
                        objectCommand.CommandText = string.Format(script, paramString, Convert.ToInt32(includeSerializedObject));

                        connection.Open();

                        using (DbDataReader readerObjectDesc = objectCommand.ExecuteReader())
                        {
                            while (readerObjectDesc.Read())
                            {
                                RepositoryObjectDescriptor descriptor = this.repository.ExtractRepositoryObjectDescriptor(readerObjectDesc, includeSerializedObject);

                                // Assigned through the indexer so a repeated id overwrites the
                                // earlier entry instead of throwing as Add would.
                                repositoryObjects[descriptor.Id] = descriptor;
                            }
                        }

                        properties = new List<Tuple<Guid, string, string>>();

                        script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Properties.GetForMultipleObjects.sql");
                        // The property script has only the id list placeholder; it has no content
                        // flag.
                        propertyCommand.CommandText = string.Format(script, paramString);

                        // Opened only after the object reader has been disposed, so the two
                        // readers never overlap on the connection.
                        using (DbDataReader readerObjectProps = propertyCommand.ExecuteReader())
                        {
                            while (readerObjectProps.Read())
                            {
                                ExtractProperties(properties, readerObjectProps);
                            }
                        }

                        connection.Close();
                    }
                    catch (Exception ex)
                    {
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }

                // Properties whose object id was not among the descriptors read are dropped here.
                this.AddRepositoryObjectProperties(repositoryObjects, properties);
            }

            // Dictionary values carry no promised order, so results do not follow the order of the
            // input ids.
            return repositoryObjects.Values;
        }

        /// <summary>
        /// Same two-query pattern as the multi-id lookup, but filtered by a stored type string.
        /// Here the properties are merged before the connection is closed.
        /// </summary>
        public override IEnumerable<RepositoryObjectDescriptor> FindRepositoryObjectsByType(string type, bool includeSerializedObject)
        {
            Contract.RequiresNotNullOrEmpty(type, nameof(type));

            Dictionary<Guid, RepositoryObjectDescriptor> repositoryObjects = new Dictionary<Guid, RepositoryObjectDescriptor>();

            DbProviderFactory provider = this.repository.DbProviderFactory;

            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand objectCommand = provider.CreateCommand();
                    objectCommand.Connection = connection;

                    DbCommand propertyCommand = provider.CreateCommand();
                    propertyCommand.Connection = connection;

                    ScriptProvider scriptProvider = new ScriptProvider();
                    string script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Descriptors.GetByType.sql");
                    // Only the 0/1 content flag is formatted into the script; the type is bound as
                    // a parameter.
                    objectCommand.CommandText = string.Format(script, Convert.ToInt32(includeSerializedObject));

                    this.CommandParameters.Objects.AddItemTypeParameter(objectCommand, type);

                    connection.Open();

                    using (DbDataReader readerObjectDesc = objectCommand.ExecuteReader())
                    {
                        while (readerObjectDesc.Read())
                        {
                            RepositoryObjectDescriptor descriptor = this.repository.ExtractRepositoryObjectDescriptor(readerObjectDesc, includeSerializedObject);

                            // Indexer assignment, so if the query repeats an id the last row read
                            // wins.
                            repositoryObjects[descriptor.Id] = descriptor;
                        }
                    }

                    List<Tuple<Guid, string, string>> properties = new List<Tuple<Guid, string, string>>();

                    script = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Properties.GetByTypeForMultipleObjects.sql");
                    // No placeholders are filled in this script; the type parameter alone selects
                    // the rows.
                    propertyCommand.CommandText = script;

                    this.CommandParameters.Objects.AddItemTypeParameter(propertyCommand, type);

                    using (DbDataReader readerObjectProps = propertyCommand.ExecuteReader())
                    {
                        while (readerObjectProps.Read())
                        {
                            ExtractProperties(properties, readerObjectProps);
                        }
                    }

                    AddRepositoryObjectProperties(repositoryObjects, properties);

                    connection.Close();
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return repositoryObjects.Values;
        }

        /// <summary>
        /// Runs the move in its own transaction. On failure it logs the error, rolls back, and then
        /// translates or rethrows the exception.
        /// </summary>
        public override void MoveRepositoryObject(string path, string newPath, IRepositoryUser user)
        {
            using (DbConnection connection = this.repository.GetConnection())
            {
                connection.Open();

                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The private overload performs the permission checks, so a permission
                        // failure also goes through the rollback path.
                        this.MoveRepositoryObject(path, newPath, user, connection, transaction);
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError(ex, "An error occurred while trying to move " + path + " to " + newPath + ".");

                        // Rolled back before the exception is translated, so nothing from the
                        // failed move stays pending.
                        transaction.Rollback();
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a copy of a descriptor under a fresh id into a destination folder using the
        /// caller's connection and transaction. It clones the folder's permissions onto the new
        /// object and re-saves its properties. The descriptor must already carry the serialized
        /// content and the final name.
        /// </summary>
        internal void CopyRepositoryObject(Guid newParentFolderId, RepositoryObjectDescriptor descriptor, IRepositoryUser user, DbConnection connection, DbTransaction transaction)
        {
            // A new id on every call, so copying the same object twice gives two independent
            // objects.
            Guid newId = Guid.NewGuid();

            // The copy keeps the source's last-accessed date but gets the current UTC time as its
            // modified date and "Copied" as its comment.
            new RepositoryObjectUpdater(this.repository.DatabaseConnection, newId)
                .SetFolderId(newParentFolderId)
                .SetName(descriptor.Name)
                .SetType(descriptor.Type)
                .SetDateModified(DateTime.UtcNow)
                .SetModifiedBy(user.Name)
                .SetDateLastAccessed(descriptor.DateLastAccessed)
                .CompressAndSetSerializedObject(descriptor.SerializedObject)
                .SetComments("Copied")
                .Update(connection, transaction);

            ((DatabaseRepositoryPermissionProvider)this.repository.Permissions).ClonePermissions(newParentFolderId, newId, user, null, connection: connection, transaction: transaction);

            // Flattens the descriptor's category-to-values map into single name/value pairs;
            // RepositoryObjectProperty compares name and value ignoring case.
            var propertiesToSave = new UniqueList<RepositoryObjectProperty>();
            foreach (var category in descriptor.Properties.Keys)
                foreach (var val in descriptor.Properties[category])
                    propertiesToSave.Add(new RepositoryObjectProperty(category, val));

            // Saved in the same transaction as the row, so a failure here also undoes the row
            // insert and the permission clone.
            this.SaveRepositoryObjectProperties(newId, connection, transaction, propertiesToSave);

            logger.LogInformation($"{descriptor.Name} copied to {newId}.");
        }

        /// <summary>
        /// Copies an object into another folder. It requires Read on the source and CreateModify on
        /// the destination, loads the source with its serialized content, and picks a name that is
        /// free in the destination. The write itself runs in a transaction.
        /// </summary>
        public override void CopyRepositoryObject(string path, string newPath, IRepositoryUser user)
        {
            Guid idToCopy = Guid.Parse(path);
            Guid pathToCopyTo = Guid.Parse(newPath);

            var repSecurityProvider = this.repository.RepositorySecurityProvider();

            if (!repSecurityProvider.HasPermission(user, idToCopy, PermissionType.Read))
            {
                throw new RepositoryException($"Cannot copy: user '{user.Name}' does not have permission to read the source object with ID '{idToCopy}')");
            }

            if (!repSecurityProvider.HasPermission(user, pathToCopyTo, PermissionType.CreateModify))
            {
                throw new RepositoryException($"Cannot copy: user '{user.Name}' does not have permission to create objects in the destination folder with ID '{pathToCopyTo}'");
            }

            // Loaded with content because the copy must write the serialized object into its new
            // row.
            RepositoryObjectDescriptor itemToCopy = GetRepositoryObjectDescriptor(path, true);

            // Find an available name
            string newUniqueName = GenerateUniqueName(newPath, itemToCopy);
            // Only the in-memory descriptor is renamed; the source row keeps its name.
            itemToCopy.Name = newUniqueName;

            using (DbConnection connection = this.repository.GetConnection())
            {
                connection.Open();

                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Parses newPath again; this is the same value as pathToCopyTo.
                        this.CopyRepositoryObject(Guid.Parse(newPath), itemToCopy, user, connection, transaction);
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError(ex, "An error occurred while trying to copy " + path + " to " + newPath + ".");

                        transaction.Rollback();
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Renames an object after a name check and a CreateModify check on the object. The updater
        /// is called with no connection or transaction, unlike the other updater calls in this
        /// class, and the new name is not checked against other names in the folder.
        /// </summary>
        public override void RenameRepositoryObject(string path, string newName, IRepositoryUser user)
        {
            // Runs before the id is parsed, so an invalid name is reported even when the path is
            // also malformed.
            CheckNameContract(newName);

            Guid id = Guid.Parse(path);

            //Check Write item
            if (!repository.RepositorySecurityProvider().HasPermission(user, id, PermissionType.CreateModify))
            {
                throw new RepositoryException(user.Name + " does not have permissions to alter this item");
            }

            // Fetched only to log the old name beside the new one.
            RepositoryObjectDescriptor descriptor = GetRepositoryObjectDescriptor(path, false);

            new RepositoryObjectUpdater(repository.DatabaseConnection, id)
                .SetName(newName)
                .SetDateModified(DateTime.UtcNow)
                .SetModifiedBy(user.Name)
                .SetComments("Renamed")
                .Update();

            logger.LogInformation($"{descriptor.Name} renamed to {newName}.");
        }

        /// <summary>
        /// Creates or overwrites an object. It writes the row, replaces all its properties, syncs
        /// relationships for types that support them, and, for a new object, sets initial
        /// permissions. All of this happens in one transaction. A row that exists but is marked
        /// deleted is treated as new.
        /// </summary>
        public override void Save<T>(string folderId, T saveItem, IRepositoryUser user, string comments = null, bool logSave = true)
        {
            Contract.RequiresNotNullOrEmpty(folderId, nameof(folderId));
            Contract.RequiresNotNull(saveItem, nameof(saveItem));
            Contract.RequiresNotEmpty(saveItem.Id, $"{nameof(saveItem)}.Id is blank.");
            CheckNameContract(saveItem.Name);

            var security = repository.RepositorySecurityProvider();

            // Exists and Deleted decide which permission check applies and whether initial
            // permissions are created below.
            RepositoryObjectDescriptor repObject = repository.RepositoryObjects.GetRepositoryObjectDescriptor(saveItem.Id.ToString(), false);
            bool modifyingExistingSavedObject = repObject.Exists
                && !repObject.Deleted;

            // Check source item
            if (modifyingExistingSavedObject)
            {
                // For an existing object only the object's own permission is checked; the
                // destination folder is checked only when the object is new or was deleted.
                if (!security.HasPermission(user, saveItem.Id, PermissionType.CreateModify))
                    throw new RepositoryException(user.Name + " does not have permissions to modify this item");
            }
            //Check destination folder
            else if (!security.HasPermission(user, new Guid(folderId), PermissionType.CreateModify))
            {
                throw new RepositoryException(user.Name + " does not have permissions to add to this folder");
            }

            // The parsed id is written as the folder id, so saving an existing object with a
            // different folderId also moves it.
            Guid newParentFolderId = Guid.Parse(folderId);

            // Serialize the object
            string serializedObject = Serialize(saveItem);
            // One timestamp serves as both modified and last-accessed date, so the two match
            // exactly after a save.
            DateTime now = DateTime.UtcNow;

            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {

                    connection.Open();

                    using (DbTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // Clearing Deleted, DateDeleted and DeletedBy revives a soft-deleted
                            // row that is saved again under the same id.
                            var updater = new RepositoryObjectUpdater(repository.DatabaseConnection, saveItem.Id)
                                .SetName(saveItem.Name)
                                .SetModifiedBy(user.Name)
                                .SetDateModified(now)
                                .SetDateLastAccessed(now)
                                .SetDeleted(false)
                                .SetDateDeleted(null)
                                .SetDeletedBy(null)
                                .SetFolderId(newParentFolderId)
                                .SetType(saveItem.GetType().FullName)
                                .CompressAndSetSerializedObject(serializedObject);

                            // A null comment leaves the comment unset, while an empty string is
                            // still written.
                            if (comments != null)
                                updater.SetComments(comments);

                            updater.Update(connection, transaction);

                            // All stored properties are removed before the new set is inserted, so
                            // values that the object no longer has disappear.
                            DeleteRepositoryObjectProperties(connection, saveItem.Id, transaction);

                            // Only types implementing ICanHaveRepositoryRelationships have their
                            // relationship attributes read and synced; for other types existing
                            // relationships are left untouched.
                            bool dependentType = saveItem is ICanHaveRepositoryRelationships;

                            Type type = saveItem.GetType();

                            var repositoryPropertiesToSave = new UniqueList<RepositoryObjectProperty>();
                            List<IRepositoryRelationship> relationshipsToSave = new List<IRepositoryRelationship>();

                            // Get repository properties and relationships for the properties
                            var allProperties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance).Union(type.GetProperties(BindingFlags.Public | BindingFlags.Instance));

                            // Every instance property, public or not, is checked; Union removes
                            // properties returned by both lookups.
                            foreach (PropertyInfo p in allProperties)
                            {
                                // Properties with a repository property attribute become
                                // searchable name/value rows.
                                var rpa = RepositoryPropertyAttribute.GetAttribute(p);
                                if (rpa != null)
                                {
                                    object val = p.GetValue(saveItem);
                                    ExtractRepositoryObjectProperties(repositoryPropertiesToSave, rpa, val);
                                }

                                if (dependentType)
                                {
                                    // Values must be Guid or, for the enumerable attribute,
                                    // IEnumerable<Guid>, or the casts in
                                    // ExtractRepositoryObjectRelationships throw.
                                    var rra = RepositoryRelationshipAttribute.GetAttribute(p);
                                    if (rra != null)
                                    {
                                        object val = p.GetValue(saveItem);
                                        ExtractRepositoryObjectRelationships(relationshipsToSave, saveItem.Id, rra, val);
                                    }
                                }
                            }

                            // Get repository properties and relationships for the fields
                            var allFields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Union(type.GetFields(BindingFlags.Public | BindingFlags.Instance));

                            // Fields go through the same two attribute checks as properties, so
                            // either kind of member can carry the attributes.
                            foreach (FieldInfo f in allFields)
                            {
                                var rpa = RepositoryPropertyAttribute.GetAttribute(f);
                                if (rpa != null)
                                {
                                    object val = f.GetValue(saveItem);
                                    ExtractRepositoryObjectProperties(repositoryPropertiesToSave, rpa, val);
                                }

                                if (dependentType)
                                {
                                    var rra = RepositoryRelationshipAttribute.GetAttribute(f);
                                    if (rra != null)
                                    {
                                        object val = f.GetValue(saveItem);
                                        ExtractRepositoryObjectRelationships(relationshipsToSave, saveItem.Id, rra, val);
                                    }
                                }
                            }

                            // Save the repository properties
                            SaveRepositoryObjectProperties(saveItem.Id, connection, transaction, repositoryPropertiesToSave);

                            // Save the relationships
                            if (dependentType)
                            {
                                // Receives the full desired set; relationships no longer present
                                // are deleted and new ones created, all in this transaction.
                                UpdateRepositoryRelationships(saveItem.Id, relationshipsToSave, user, connection, transaction);
                            }

                            //Set up initial permissions base on folder
                            if (!modifyingExistingSavedObject)
                            {
                                // The saving user gets full control of a new object; this
                                // permission is passed to ClonePermissions along with the
                                // permissions copied from the folder.
                                Permission permission = new Permission
                                {
                                    PermissionType = PermissionType.FullControl,
                                    RepositoryObjectId = saveItem.Id,
                                    ModifiedBy = user.Name,
                                    DateModified = DateTime.UtcNow,
                                    UserGroupId = user.Id
                                };

                                var databaseRepositoryPermissionProvider = (DatabaseRepositoryPermissionProvider)this.repository.Permissions;
                                databaseRepositoryPermissionProvider.ClonePermissions(newParentFolderId, saveItem.Id, user, permission, connection, transaction);
                            }

                            // Only after the commit are the row, properties, relationships and
                            // permissions all visible together.
                            transaction.Commit();
                        }
                        catch
                        {
                            // Rolled back here, then rethrown to the outer catch, which translates
                            // the exception.
                            transaction.Rollback();
                            throw;
                        }
                        finally
                        {
                            // The connection closes after commit or rollback but before the
                            // transaction object is disposed.
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            // Callers that save many objects can pass false to skip the per-object log line.
            if (logSave)
            {
                logger.LogInformation("Saved " + saveItem.GetType().Name + " '" + saveItem.Name + "' in Folder '" + folderId + "'.");
            }
        }

        /// <summary>
        /// Writes descriptors straight into the database, each in its own transaction. It replaces
        /// the row and its properties but checks no permissions and writes no relationships.
        /// Objects imported before a failure stay committed; the first failure stops the loop.
        /// </summary>
        public override void Import(IEnumerable<RepositoryObjectDescriptor> objects, IRepositoryUser user)
        {
            Contract.RequiresNotNull(objects, nameof(objects));

            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    connection.Open();

                    foreach (RepositoryObjectDescriptor ro in objects)
                    {
                        // The type name logged is that of the descriptor class, not the stored
                        // object's type.
                        logger.LogDebug(string.Format("Importing {0} named '{1}'.  Id: {2}", ro.GetType().Name, ro.Name, ro.Id));

                        using (DbTransaction transaction = connection.BeginTransaction())
                        {
                            try
                            {
                                logger.LogDebug(string.Format("Importing Repository object {0} named '{1}'.  Id: {2}", ro.GetType().Name, ro.Name, ro.Id));

                                DateTime now = DateTime.UtcNow;

                                // Keeps the source's folder, type and last-accessed date, clears
                                // any deleted state, and stamps the importing user with the
                                // current time.
                                new RepositoryObjectUpdater(repository.DatabaseConnection, ro.Id)
                                    .SetName(ro.Name)
                                    .SetModifiedBy(user.Name)
                                    .SetDateModified(now)
                                    .SetDateLastAccessed(ro.DateLastAccessed)
                                    .SetDeleted(false)
                                    .SetDateDeleted(null)
                                    .SetDeletedBy(null)
                                    .SetFolderId(ro.FolderId)
                                    .CompressAndSetSerializedObject(ro.SerializedObject)
                                    .SetType(ro.Type)
                                    .SetComments("Imported")
                                    .Update(connection, transaction);

                                // Any existing properties for this id are removed so the imported
                                // set fully replaces them.
                                DeleteRepositoryObjectProperties(connection, ro.Id, transaction);

                                var propertiesToSave = new UniqueList<RepositoryObjectProperty>();
                                foreach (var category in ro.Properties.Keys)
                                    foreach (var val in ro.Properties[category])
                                        propertiesToSave.Add(new RepositoryObjectProperty(category, val));

                                logger.LogDebug(string.Format("Importing properties for repository object {0} named '{1}'.  Id: {2}", ro.GetType().Name, ro.Name, ro.Id));

                                // Save the repository properties
                                SaveRepositoryObjectProperties(ro.Id, connection, transaction, propertiesToSave);

                                // Committed per object, so a later failure does not undo earlier
                                // imports.
                                transaction.Commit();

                                logger.LogInformation(string.Format("Finished importing {0} named '{1}'.  Id: {2}", ro.GetType().Name, ro.Name, ro.Id));
                            }
                            catch
                            {
                                // Undoes only the current object's partial import before the
                                // exception reaches the outer catch.
                                transaction.Rollback();
                                throw;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
                finally
                {
                    // Runs whether or not the import finished, closing the connection shared by
                    // every per-object transaction.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns stored versions of an object after a Read permission check. A version of zero or
        /// less selects the full history script; a positive version selects the single-version
        /// script.
        /// </summary>
        public override IEnumerable<RepositoryObjectDescriptor> History(string repositoryObjectId, IRepositoryUser user,
            bool includeSerializedObject, int version)
        {
            Contract.RequiresNotNullOrEmpty(repositoryObjectId, nameof(repositoryObjectId));

            Guid id = Guid.Parse(repositoryObjectId);

            if (!repository.RepositorySecurityProvider().HasPermission(user, id, PermissionType.Read))
            {
                throw new RepositoryException(user.Name + " does not have permissions to read this item");
            }

            var script = new ScriptProvider();

            List<RepositoryObjectDescriptor> history = new List<RepositoryObjectDescriptor>();
            using (DbConnection connection = this.repository.GetConnection())
            {
                try
                {
                    DbCommand command = this.repository.DbProviderFactory.CreateCommand();

                    // Example: version 0 or -1 lists all history rows; version 3 asks for version
                    // 3 only.
                    string scriptName = version <= 0 ? "Objects.GetObjectHistory.sql" : "Objects.GetObjectVersion.sql";

                    string sql = script.RepositoryScript(repository.DatabaseProviderName, scriptName);
                    // Both scripts take the 0/1 content flag in placeholder {0}; the version
                    // parameter is bound either way.
                    command.CommandText = string.Format(sql, Convert.ToInt32(includeSerializedObject));
                    command.Connection = connection;

                    this.CommandParameters.AddIdParameter(command, id);
                    this.CommandParameters.AddVersionParameter(command, version);

                    connection.Open();

                    using (DbDataReader readerObjects = command.ExecuteReader())
                    {
                        while (readerObjects.Read())
                        {
                            RepositoryObjectDescriptor r = new RepositoryObjectDescriptor();
                            // The id column is read as a string and converted with new Guid, so
                            // the stored text must be in a GUID format.
                            r.Id = new Guid(readerObjects.GetString("Id"));
                            r.Name = readerObjects.GetString("Name");
                            r.ModifiedBy = readerObjects.GetString("ModifiedBy");
                            r.DateModified = readerObjects.GetDateTime("DateModified");
                            r.Comments = readerObjects.GetString("Comments");
                            if (includeSerializedObject)
                            {
                                r.SerializedObject = readerObjects.GetString("SerializedObject");
                                // An empty plain-text column means the content was stored
                                // compressed, so the compressed bytes are decompressed from offset
                                // zero.
                                if (string.IsNullOrEmpty(r.SerializedObject))
                                {
                                    var compressedObject = readerObjects.GetFieldValue<byte[]>(readerObjects.GetOrdinal("CompressedSerializedObject"));
                                    int index = 0;
                                    r.SerializedObject = SerializedObject.Decompress(compressedObject, index);
                                }
                            }
                            r.Type = readerObjects.GetString("Type");
                            // The version column is read as a 64-bit integer and narrowed to int.
                            r.Version = (int)readerObjects.GetInt64("Version");
                            history.Add(r);
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return history;
        }

        /// <summary>
        /// Reports whether a folder holds an object with the given name, ignoring case. The folder
        /// is listed as SystemUser, so the result does not depend on any caller's permissions.
        /// </summary>
        public bool Exists(string parentFolderPath, string name)
        {
            var contents = repository.Folders.ListContents(parentFolderPath, new SystemUser());

            return contents.RepositoryObjects.Any(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the highest stored object version from the first column of the maintenance
        /// script's first row. Disposing the connection at the end of the using block closes it, so
        /// there is no explicit Close.
        /// </summary>
        public override int GetRepositoryObjectMaxVersion()
        {
            var scriptProvider = new ScriptProvider();
            string sql = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Maintenance.GetRepositoryObjectMaxVersion.sql");

            using (var cnn = this.repository.GetConnection())
            {
                try
                {
                    cnn.Open();
                    var cmd = this.repository.DbProviderFactory.CreateCommand();
                    cmd.Connection = cnn;
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        return reader.GetInt32(0);
                    }
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks CreateModify on both the object and the destination folder. It then rewrites the
        /// row's folder, name and modifier on the caller's transaction. If the destination already
        /// has an object with the same name, ignoring case, the moved object is given a "Copy of"
        /// name.
        /// </summary>
        private void MoveRepositoryObject(string path, string newPath, IRepositoryUser user, DbConnection connection, DbTransaction transaction)
        {
            Guid id = Guid.Parse(path);
            Guid pathGuid = Guid.Parse(newPath);

            //Check Write item
            if (!repository.RepositorySecurityProvider().HasPermission(user, id, PermissionType.CreateModify))
            {
                throw new RepositoryException(user.Name + " does not have permissions to move this item.");
            }

            //Check Write destination folder
            if (!repository.RepositorySecurityProvider().HasPermission(user, pathGuid, PermissionType.CreateModify))
            {
                throw new RepositoryException(user.Name + " does not have permissions to add to this folder.");
            }

            // Read through a separate connection outside the caller's transaction; only the name
            // is needed, for the unique-name search.
            RepositoryObjectDescriptor descriptor = GetRepositoryObjectDescriptor(path, false);
            // The destination folder id is rebuilt from the parsed Guid, so the listing uses its
            // standard string form.
            string uniqueName = GenerateUniqueName(pathGuid.ToString(), descriptor);

            DbCommand command = this.repository.DbProviderFactory.CreateCommand();
            command.Connection = connection;
            command.Transaction = transaction;

            // Set parameter values
            this.CommandParameters.Folders.AddFolderIdParameter(command, pathGuid);
            this.CommandParameters.AddNameParameter(command, uniqueName);
            this.CommandParameters.AddModifiedByParameter(command, user);
            this.CommandParameters.AddIdParameter(command, id);


            ScriptProvider scriptProvider = new ScriptProvider();

            command.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Objects.MoveObject.sql");
            // The move statement joins the caller's transaction, so the caller's rollback undoes
            // it.
            command.ExecuteNonQuery();

            logger.LogInformation(uniqueName + " moved to " + newPath + ".");
        }

        /// <summary>
        /// Turns one reader row into a T. A deleted row yields default(T) unless includeDeleted is
        /// set. When the plain serialized column is empty, the compressed column is decompressed
        /// instead.
        /// </summary>
        private T DeserializeRow<T>(DbDataReader reader, out IEnumerable<ValidationMessage> validationMessages, bool includeDeleted = false) where T : IRepositoryObject
        {
            // Fails for the listed types, since this path never calls ResetNonPersistables on the
            // object it creates.
            Contract.Requires(NotTypesRequiringResetNonPersistables<T>(), "Cannot use DatabaseRepositoryObjectProvider to Deserialize an Object that requires ResetNonPersistables being called.");

            T existingObject = default(T);
            validationMessages = Enumerable.Empty<ValidationMessage>();

            // Read before anything else so deleted rows can be skipped without reading their
            // content.
            bool deleted = reader.GetBoolean("Deleted");

            if (includeDeleted || !deleted)
            {
                string id = reader.GetString("Id");
                string serializedObject = reader.GetString("SerializedObject");

                // The plain-text column is empty for rows stored in compressed form.
                if (string.IsNullOrEmpty(serializedObject))
                {
                    var compressedObject = reader.GetFieldValue<byte[]>(reader.GetOrdinal("CompressedSerializedObject"));
                    int index = 0;
                    serializedObject = SerializedObject.Decompress(compressedObject, index);
                }
                // The base provider chooses the serializer for T, including any registered through
                // RegisterDeserializer such as the PopularUserReport one.
                var serializer = this.GetSerializer<T>();

                existingObject = SerializedObject.Deserialize<T>(id, reader.GetString("Name"),
                    serializedObject, serializer, out validationMessages);
            }

            return existingObject;
        }

        /// <summary>
        /// Checks for an exact type match, so subclasses of the two listed types pass the check.
        /// The set is rebuilt on every call.
        /// </summary>
        private static bool NotTypesRequiringResetNonPersistables<T>() where T : IRepositoryObject
        {
            var typesRequiringResetNonPersistables = new HashSet<Type>()
            {
                typeof(Reports.Olap.OlapReport),
                typeof(Playlists.Results.PlaylistItemResult)
            };

            return !typesRequiringResetNonPersistables.Contains(typeof(T));
        }

        /// <summary>
        /// Turns one attribute-tagged member value into name/value rows. A null value adds nothing.
        /// An enumerable attribute adds one row per non-null element's ToString under the same
        /// name; any other attribute adds a single row. Example: a list of "a", null and "b" under
        /// name "Tag" adds Tag=a and Tag=b.
        /// </summary>
        private static void ExtractRepositoryObjectProperties(UniqueList<RepositoryObjectProperty> repositoryObjectProperties, RepositoryPropertyAttribute attribute, object propertyValue)
        {
            if (propertyValue != null)
            {
                var prop = attribute as EnumerableRepositoryPropertyAttribute;

                if (prop != null)
                {
                    foreach (object val in (System.Collections.IEnumerable)propertyValue)
                    {
                        if (val != null)
                        {
                            repositoryObjectProperties.Add(new RepositoryObjectProperty(attribute.PropertyName, val.ToString()));
                        }
                    }
                }
                else
                {
                    repositoryObjectProperties.Add(new RepositoryObjectProperty(attribute.PropertyName, propertyValue.ToString()));
                }
            }
        }

        /// <summary>
        /// Turns one attribute-tagged member into relationships from the saved object. An
        /// enumerable attribute casts the value to IEnumerable&lt;Guid&gt;; otherwise the value is
        /// unboxed as a single Guid. Guid.Empty entries are skipped, so an unset reference creates
        /// nothing.
        /// </summary>
        private void ExtractRepositoryObjectRelationships(List<IRepositoryRelationship> repositoryObjectRelationships, Guid primaryObjectId, RepositoryRelationshipAttribute attribute, object propertyValue)
        {
            if (propertyValue != null)
            {
                var multi = attribute as EnumerableRepositoryRelationshipAttribute;

                if (multi != null)
                {
                    foreach (Guid val in (IEnumerable<Guid>)propertyValue)
                    {
                        if (val != Guid.Empty)
                        {
                            var relationship = new Relationship
                            {
                                PrimaryRepositoryObjectId = primaryObjectId,
                                ForeignRepositoryObjectId = val,
                                RelationshipType = attribute.RelationshipType
                            };

                            repositoryObjectRelationships.Add(relationship);
                        }
                    }
                }
                else
                {
                    if ((Guid)propertyValue != Guid.Empty)
                    {
                        var relationship = new Relationship
                        {
                            PrimaryRepositoryObjectId = primaryObjectId,
                            ForeignRepositoryObjectId = (Guid)propertyValue,
                            RelationshipType = attribute.RelationshipType
                        };

                        repositoryObjectRelationships.Add(relationship);
                    }
                }

            }
        }

        /// <summary>
        /// Inserts all properties for one object in a single statement inside the caller's
        /// transaction. An empty list runs nothing. The statement is the insert script followed by
        /// one value tuple per property, all sharing the single bound object id.
        /// </summary>
        private void SaveRepositoryObjectProperties(Guid repositoryObjectId, DbConnection connection, DbTransaction transaction, UniqueList<RepositoryObjectProperty> repositoryObjectProperties)
        {
            if ((repositoryObjectProperties.Any()))
            {
                try
                {
                    using (DbCommand command = this.repository.DbProviderFactory.CreateCommand())
                    {
                        var dataSourceProperties = this.repository.DatabaseConnection.DataSourceProperties;
                        var propertyNameArgName = dataSourceProperties.FormatCommandParameterName("propertyName");
                        var propertyValueArgName = dataSourceProperties.FormatCommandParameterName("propertyValue");
                        // The id name is formatted only to be written into each value tuple; the
                        // id value itself is bound once above.
                        var idArgName = dataSourceProperties.FormatCommandParameterName("id");

                        // Add the repository object id parameter
                        this.CommandParameters.AddIdParameter(command, repositoryObjectId);

                        StringBuilder values = new StringBuilder();
                        ScriptProvider scriptProvider = new ScriptProvider();
                        values.Append(scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Properties.InsertRepositoryProperties.sql"));
                        string suffix = string.Empty;

                        // Loop through all the properties, appending values to the command string
                        for (int i = 0; i < repositoryObjectProperties.Count(); ++i)
                        {
                            RepositoryObjectProperty prop = repositoryObjectProperties[i];
                            values.Append(string.Format("{0} ({1}, {2}{3}, {4}{5})", suffix, idArgName, propertyNameArgName, i, propertyValueArgName, i));

                            string postfix = i.ToString();

                            // The raw names "propertyName0", "propertyValue0" and so on must match
                            // the formatted names written into the tuple text.
                            this.CommandParameters.Properties.AddPropertyNameParameter(command, "propertyName" + postfix, prop.PropertyName);
                            this.CommandParameters.Properties.AddPropertyValueParameter(command, "propertyValue" + postfix, prop.PropertyValue);

                            // From the second tuple on, a comma precedes each tuple, so the list
                            // never starts or ends with one.
                            suffix = ",";
                        }

                        command.Transaction = transaction;
                        command.CommandText = values.ToString();
                        command.Connection = connection;
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Brings stored relationships in line with those found on the object. It deletes those no
        /// longer present, creates those not yet stored, and leaves matching ones untouched,
        /// comparing by ids and relationship type. Existing relationships are read without the
        /// caller's connection, while deletes and creates join the caller's transaction.
        /// </summary>
        private void UpdateRepositoryRelationships(Guid repositoryObjectId, List<IRepositoryRelationship> repositoryObjectRelationships, IRepositoryUser user, DbConnection connection, DbTransaction transaction)
        {
            // Update relationships in the DB.

            // Compare existing relationships with relationships in object being saved, delete existing ones
            // that are not in the object being saved

            var existing = repository.Relationships.GetRelationships(repositoryObjectId, false);

            var comparer = new RelationshipComparerOnIdsAndType();
            // Except yields distinct elements by the comparer, so each stored relationship missing
            // from the object is deleted once.
            var toBeDeleted = existing.Except(repositoryObjectRelationships, comparer);

            foreach (var rel in toBeDeleted)
            {
                repository.Relationships.Delete(rel.Id, user, connection: connection, transaction: transaction);
            }

            // Create relationships if they don't already exist.  We aren't updating the relationships, so those 
            // that already exist will not have created another relationship
            var toBeCreated = repositoryObjectRelationships.Except(existing, comparer);
            // Compared against the list read before the deletions. Duplicates in the object's list
            // collapse to one, so each new relationship is created only once.
            foreach (var rel in toBeCreated)
            {
                repository.Relationships.Create(rel, user, connection: connection, transaction: transaction);
            }
        }

        /// <summary>
        /// Removes every property row of one object on the caller's connection and transaction, so
        /// that the following insert starts from an empty set.
        /// </summary>
        private void DeleteRepositoryObjectProperties(DbConnection connection, Guid repositoryObjectId, DbTransaction transaction)
        {
            using (DbCommand command = this.repository.DbProviderFactory.CreateCommand())
            {
                ScriptProvider scriptProvider = new ScriptProvider();

                // Set up repository properties
                command.CommandText = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Properties.DeleteAllPropertiesForRepositoryObject.sql");
                command.Connection = connection;

                // Add the repository object id parameter
                this.CommandParameters.AddIdParameter(command, repositoryObjectId);

                command.Transaction = transaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds a name not already used in a folder, ignoring case. Example: if the folder has
        /// "Sales" and "Copy of Sales", the loop tries "Sales", then "Copy of Sales", then "Copy of
        /// Sales 1", which is free. The first numbered name therefore uses 1, with no 0 in between.
        /// </summary>
        private string GenerateUniqueName(string newPath, IRepositoryObject existing)
        {
            // Listed as SystemUser so names in objects the caller cannot see still count as taken.
            FolderContents contents = repository.Folders.ListContents(newPath, new SystemUser());

            string newName = existing.Name;

            // Check for existing objects in newpath with this name, keep going until we find a unique one
            for (int i = 0; contents.RepositoryObjects.Any(r => r.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)); ++i)
            {
                if (i == 0)
                {
                    newName = "Copy of " + existing.Name;
                }
                else
                {
                    newName = $"Copy of {existing.Name} {i}";
                }
            }

            return newName;
        }

        /// <summary>
        /// Stamps the last-accessed date on one object using the caller's open connection, without
        /// a transaction. A SQLite error whose message contains "is locked" is swallowed, so a busy
        /// database does not fail the read that triggered the update.
        /// </summary>
        private void UpdateLastAccessedDate(DbConnection connection, ScriptProvider scriptProvider, string repositoryObjectGuid)
        {
            try
            {
                // Update the last accessed date for this object
                string updateCmd = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Objects.UpdateLastAccessedDateForSingleObject.sql");
                DbCommand update = this.repository.DbProviderFactory.CreateCommand();

                update.CommandText = updateCmd;
                update.Connection = connection;

                this.CommandParameters.AddIdParameter(update, Guid.Parse(repositoryObjectGuid));
                update.ExecuteNonQuery();
            }
            catch(System.Data.SQLite.SQLiteException su)
            {
                // Only the message text decides; any other SQLite error is rethrown as it is,
                // without going through the translation in the general catch.
                if(!su.Message.Contains("is locked"))  // Don't care about locking issues
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Errors from other providers are translated where possible, so a failed stamp
                // fails the calling read.
                this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                throw;
            }
        }

        /// <summary>
        /// Attaches property rows to the matching descriptors. It skips rows with an empty id, a
        /// null name or value, or an id that is not in the dictionary.
        /// </summary>
        private void AddRepositoryObjectProperties(IDictionary<Guid, RepositoryObjectDescriptor> repositoryObjectDescriptors, IEnumerable<Tuple<Guid, string, string>> properties)
        {
            // Match the properties with their repository object descriptors
            foreach (var prop in properties)
            {
                Guid repoObjId = prop.Item1;
                string key = prop.Item2;
                string value = prop.Item3;

                RepositoryObjectDescriptor repoObj;

                if (repoObjId != Guid.Empty && key != null && value != null)
                {
                    if (repositoryObjectDescriptors.TryGetValue(repoObjId, out repoObj))
                    {
                        repoObj.Properties.Add(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one property row's object id, name and value into a tuple; null handling is left
        /// to AddRepositoryObjectProperties.
        /// </summary>
        private static void ExtractProperties(List<Tuple<Guid, string, string>> properties, DbDataReader reader)
        {
            Guid repoObjId = reader.GetGuid("RepositoryObjectId");
            string key = reader.GetString("PropertyName");
            string value = reader.GetString("PropertyValue");
            Tuple<Guid, string, string> propertyTuple = new Tuple<Guid, string, string>(repoObjId, key, value);

            properties.Add(propertyTuple);
        }

        /// <summary>
        /// Registers the PopularUserReport serializer so Get and GetAll can read that type through
        /// the serializer lookup.
        /// </summary>
        private void RegisterDefaultDeserializers()
        {
            this.RegisterDeserializer<PopularUserReport>(new PopularUserReportSerializer());
        }

        /// <summary>
        /// Just an internal tuple object for passing around repository object properties
        /// </summary>
        private class RepositoryObjectProperty
        {
            public string PropertyName { get; private set; }
            public string PropertyValue { get; private set; }

            /// <summary>
            /// The name must be non-empty; the value may be empty but not null, which
            /// ExtractRepositoryObjectProperties meets by skipping null values.
            /// </summary>
            public RepositoryObjectProperty(string propertyName, string propertyValue)
            {
                Contract.RequiresNotNullOrEmpty(propertyName, nameof(propertyName));
                Contract.RequiresNotNull(propertyValue, nameof(propertyValue));

                this.PropertyName = propertyName;
                this.PropertyValue = propertyValue;
            }

            /// <summary>
            /// Two properties are equal when both name and value match ignoring case, so Region=EU
            /// and region=eu count as the same entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                RepositoryObjectProperty p = obj as RepositoryObjectProperty;

                return p.PropertyName.Equals(this.PropertyName, StringComparison.OrdinalIgnoreCase)
                    && p.PropertyValue.Equals(this.PropertyValue, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Upper-casing both parts gives equal hashes to values that Equals treats as equal
            /// regardless of case.
            /// </summary>
            public override int GetHashCode()
            {
                return HashCodeGenerator.Generate(new[] { this.PropertyName.ToUpperInvariant(), this.PropertyValue.ToUpperInvariant() });
            }
        }
    }
}
