/*
 * Abstract base for the repository updaters. It holds the id, name, modification and deletion
 * fields shared by each record kind, supplies SQL placeholder text for them, and runs the final
 * command. Each subclass implements Update by formatting a provider-specific script and passing it
 * to ExecuteNonQuery. ExecuteNonQuery creates the command from the provider factory and calls the
 * virtual AddParameters so both base and subclass parameters are attached. It also manages
 * opening, closing and disposing the connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Repository.Database.Updaters
{
    public abstract class RepositoryUpdater
    {
        /// <summary>
        /// Resolved once in the constructor from the connection string's provider name, and used to
        /// create each command.
        /// </summary>
        protected DbProviderFactory factory;
        protected DatabaseConnection connection;
        /// <summary>
        /// Taken from the connection; supplies the provider-specific formatting of parameter names.
        /// </summary>
        protected DataSourceProperties dataSourceProperties;
        protected Guid id;
        protected string name;
        protected string modifiedBy;
        protected DateTime? dateModified;
        /// <summary>
        /// A bool?, so unset, false and true are distinct states. Unset leaves [Deleted] in the
        /// SQL.
        /// </summary>
        protected bool? deleted;
        protected DateTime? dateDeleted;
        /// <summary>
        /// Separates never set from set to null. The first gives [DateDeleted] and the second gives
        /// the SQL literal null.
        /// </summary>
        protected bool dateDeletedValueProvided;
        protected string deletedBy;
        /// <summary>
        /// Plays the same role for deletedBy as dateDeletedValueProvided does for dateDeleted.
        /// </summary>
        protected bool deletedByValueProvided;

        /// <summary>
        /// These return a fixed @-prefixed name when the field is set and the bracketed column
        /// identifier when it is not.
        /// </summary>
        protected string NamePlaceholder{get{return name!=null?"@name":"[Name]";}}

        protected string DateModifiedPlaceholder { get { return dateModified.HasValue? "@dateModified" : "[DateModified]"; } }

        protected string ModifiedByPlaceholder { get { return modifiedBy != null ? "@modifiedBy" : "[ModifiedBy]"; } }

        protected string DeletedPlaceholder{get{return deleted.HasValue? "@deleted":"[Deleted]";}}

        protected string DeletedByPlaceholder{get{ return deletedByValueProvided? deletedBy!=null? "@deletedBy": "null" : "[DeletedBy]"; } }

        protected string DateDeletedPlaceholder { get { return dateDeletedValueProvided ? dateDeleted != null ? "@dateDeleted" : "null" : "[DateDeleted]"; } }

        /// <summary>
        /// Guards connection with RequiresNotNull. It looks up the factory in the IoC container's
        /// DbProviderFactoryCollection by the connection's provider name.
        /// </summary>
        public RepositoryUpdater(DatabaseConnection connection, Guid id)
        {
            Contract.RequiresNotNull(connection, "connection");
            this.connection = connection;
            // RepositoryObjectUpdater, RepositoryPermissionUpdater and
            // RepositoryRelationshipUpdater hide SetId with new rather than overriding it, so this
            // call runs the base version for them.
            SetId(id);
            var connectionStringSettings = connection.ConnectionStringSettings();
            var factories = IocContainer.Instance.Get<DbProviderFactoryCollection>();
            factory = factories.GetFactory(connectionStringSettings.ProviderName);
            dataSourceProperties = connection.DataSourceProperties;
        }

        /// <summary>
        /// Assigns an id to the object. Required.
        /// </summary>
        public virtual RepositoryUpdater SetId(Guid id)
        {
            Contract.RequiresNotEmpty(id, "id");
            this.id = id;
            return this;
        }

        /// <summary>
        /// Assigns a name to the object. Required.
        /// </summary>
        public virtual RepositoryUpdater SetName(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");
            this.name = name;
            return this;
        }
        /// <summary>
        /// Assigns a username to the ModifiedBy field. Required.
        /// </summary>
        public virtual RepositoryUpdater SetModifiedBy(string modifiedBy)
        {
            Contract.RequiresNotNullOrEmpty(modifiedBy, "modifiedBy");
            this.modifiedBy = modifiedBy;
            return this;
        }


        /// <summary>
        /// Assigns a date modified to the object.
        /// </summary>
        public virtual RepositoryUpdater SetDateModified(DateTime date)
        {
            this.dateModified = date;
            return this;
        }

        /// <summary>
        /// Any call, even SetDeleted(false), makes deleted non-null and so adds the deleted
        /// parameter.
        /// </summary>
        public virtual RepositoryUpdater SetDeleted(bool deleted)
        {
            this.deleted = deleted;
            return this;
        }

        /// <summary>
        /// Sets the provided flag even when date is null, so passing null puts the SQL literal null
        /// into the statement.
        /// </summary>
        public virtual RepositoryUpdater SetDateDeleted(DateTime? date)
        {
            this.dateDeleted = date;
            this.dateDeletedValueProvided = true;
            return this;
        }

        public virtual RepositoryUpdater SetDeletedBy(string deletedBy)
        {
            this.deletedBy = deletedBy;
            deletedByValueProvided = true;
            return this;
        }

        /// <summary>
        /// The id is sent as a string with DbType.String.
        /// </summary>
        protected void CreateIdParameter(DbCommand cmd)
        {
            if(id != Guid.Empty )
            {
                var id = cmd.CreateParameter();
                id.ParameterName = dataSourceProperties.FormatCommandParameterName("id");
                id.DbType = DbType.String;
                id.Value = this.id.ToString();
                cmd.Parameters.Add(id);
            }
        }

        protected void CreateNameParameter(DbCommand cmd)
        {
            // The parameter is added only when name has non-whitespace text.
            if(!String.IsNullOrWhiteSpace(name))
            {
                var name = cmd.CreateParameter();
                name.ParameterName = dataSourceProperties.FormatCommandParameterName("name");
                name.Value = this.name;
                cmd.Parameters.Add(name);
            }
        }

        protected void CreateModifiedByParameter(DbCommand cmd)
        {
            if (!String.IsNullOrWhiteSpace(modifiedBy))
            {
                var modifiedByParameter = cmd.CreateParameter();
                modifiedByParameter.ParameterName = dataSourceProperties.FormatCommandParameterName("modifiedBy");
                modifiedByParameter.Value = modifiedBy;
                cmd.Parameters.Add(modifiedByParameter);
            }
        }

        protected void CreateDateModifiedParameter(DbCommand cmd)
        {
            if(dateModified != null)
            {
                var dateModifiedParameter = cmd.CreateParameter();
                dateModifiedParameter.ParameterName = dataSourceProperties.FormatCommandParameterName("dateModified");
                dateModifiedParameter.Value = dateModified.Value;
                cmd.Parameters.Add(dateModifiedParameter);
            }
            
        }

        protected void CreateDeletedByParameter(DbCommand cmd)
        {
            if(!String.IsNullOrWhiteSpace(deletedBy))
            {
                var deletedByParameter = cmd.CreateParameter();
                deletedByParameter.ParameterName = dataSourceProperties.FormatCommandParameterName("deletedBy");
                deletedByParameter.Value = deletedBy;
                cmd.Parameters.Add(deletedByParameter);
            }
        }

        /// <summary>
        /// Needs both the provided flag and a value. The provided-but-null case is covered by the
        /// literal null from DateDeletedPlaceholder, so no parameter is created for it.
        /// </summary>
        protected void CreateDateDeletedParameter(DbCommand cmd)
        {
            if(dateDeletedValueProvided && dateDeleted.HasValue)
            {
                var dateDeletedParameter = cmd.CreateParameter();
                dateDeletedParameter.ParameterName = dataSourceProperties.FormatCommandParameterName("dateDeleted");
                dateDeletedParameter.DbType = DbType.DateTime2;
                dateDeletedParameter.Value = dateDeleted.Value;
                cmd.Parameters.Add(dateDeletedParameter);
            }
        }

        protected void CreateDeletedParameter(DbCommand cmd)
        {
            if(deleted != null)
            {
                var deletedParameter = cmd.CreateParameter();
                deletedParameter.ParameterName = dataSourceProperties.FormatCommandParameterName("deleted");
                deletedParameter.Value = deleted.Value;
                cmd.Parameters.Add(deletedParameter);
            }
        }

        /// <summary>
        /// Subclass overrides call this first and then append their own parameters.
        /// </summary>
        protected virtual void AddParameters(DbCommand cmd)
        {
            CreateIdParameter(cmd);
            CreateNameParameter(cmd);
            CreateDateModifiedParameter(cmd);
            CreateModifiedByParameter(cmd);
            CreateDeletedParameter(cmd);
            CreateDeletedByParameter(cmd);
            CreateDateDeletedParameter(cmd);
        }

        /// <summary>
        /// Runs sql on dbConnection, or on a fresh connection from connection.GetConnection() when
        /// none is passed, which it then disposes. It opens the connection only if it was not
        /// already open and closes it only in that case. A caller's open connection and transaction
        /// therefore stay usable after the call.
        /// </summary>
        protected virtual void ExecuteNonQuery(DbConnection dbConnection, DbTransaction transaction, string sql)
        {
            var disposeConnection = dbConnection == null;
            if(disposeConnection)
            {
                dbConnection = connection.GetConnection();
            }
            var needToOpenConnection = dbConnection.State != ConnectionState.Open;
            try
            {
                using(var cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // In ADO.NET a CommandTimeout of 0 means no time limit, so long updates are
                    // not cut off.
                    cmd.CommandTimeout = 0;
                    cmd.Connection = dbConnection;
                    if(transaction!=null)
                    {
                        cmd.Transaction = transaction;
                    }
                    // Virtual dispatch reaches the subclass override, so parameters for the
                    // formatted placeholders are attached before execution.
                    AddParameters(cmd);
                    if(needToOpenConnection)
                    {
                        dbConnection.Open();
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch(Exception exception)
            {
                // Lets the connection convert the exception first. If that call returns, throw
                // rethrows the original exception with its stack trace.
                connection.ThrowDatabaseExceptionIfPossible(exception);
                throw;
            }
            finally
            {
                // Only a connection this method opened is closed here; one the caller passed in
                // already open is left open.
                if(needToOpenConnection)
                {
                    dbConnection.Close();
                }
                if(disposeConnection)
                {
                    dbConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// Implementations format their script and call ExecuteNonQuery. The optional connection
        /// and transaction let an update join a caller's transaction.
        /// </summary>
        public abstract void Update(DbConnection dbConnection = null, DbTransaction transaction = null);
    }
}
