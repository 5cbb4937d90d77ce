/*
 * Adds typed ADO.NET parameters to a caller's DbCommand for repository SQL. The constructor takes
 * one DataSource, which formats names for its provider, and hands it to one helper per table group
 * (objects, folders, properties, relationships, permissions, log entries, scheduler entries, user
 * tracking, schema cache). Each Add method creates a parameter from the command itself, sets its
 * name, type and value, and appends it to cmd.Parameters. Callers choose which Add calls to make,
 * so the SQL and the added parameters have to agree on names.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Relationships;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Security.Permissions;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.Common;

namespace QuasaRia.Core.Repository.Database
{
    /// <summary>
    /// Builds provider-neutral command parameters. Every name goes through
    /// FormatCommandParameterName, so the same logical name gets the right prefix for each database
    /// provider.
    /// </summary>
    internal class DbCommandParameters
    {

        /// <summary>
        /// Set only in the constructor. The top-level Add methods use it to format parameter names,
        /// and each helper gets the same instance.
        /// </summary>
        internal DataSource DataSource
        {
            get;
            private set;
        }

        /// <summary>
        /// Like the other helper properties, this has a private setter, so each helper is built
        /// once in the constructor and shares this object's DataSource.
        /// </summary>
        public RepositoryObjects Objects
        {
            get;
            private set;
        }

        public RepositoryFolders Folders
        {
            get;
            private set;
        }

        public RepositoryProperties Properties
        {
            get;
            private set;
        }

        public RepositoryRelationships Relationships
        {
            get;
            private set;
        }

        public RepositoryPermissions Permissions
        {
            get;
            private set;
        }

        public RepositoryLogEntries LogEntries
        {
            get;
            private set;
        }

        public RepositorySchedulerEntryParameterHelper Scheduler
        {
            get;
            private set;
        }

		public RepositoryTracking UserTracking
		{
			get;
			private set;
		}

		public SchemaCache Schema
		{
			get;
			private set;
		}


        public DbCommandParameters(DataSource dataSource)
        {
            // This check runs before any helper is built, because a helper without a DataSource
            // would only fail later, at its first name formatting.
            Contract.RequiresNotNull(dataSource, "dataSource");

            DataSource = dataSource;
            // The object initializer sets DataSource right after construction, which meets the
            // ParameterHelper rule that DataSource be set before any Add call.
            this.Objects = new RepositoryObjects { DataSource = dataSource };
            this.Folders = new RepositoryFolders { DataSource = dataSource };
            this.Properties = new RepositoryProperties { DataSource = dataSource };
            this.Relationships = new RepositoryRelationships { DataSource = dataSource };
            this.Permissions = new RepositoryPermissions { DataSource = dataSource };
            this.LogEntries = new RepositoryLogEntries { DataSource = dataSource };
            this.Scheduler = new RepositorySchedulerEntryParameterHelper { DataSource = dataSource };
			this.UserTracking = new RepositoryTracking { DataSource = dataSource };
			this.Schema = new SchemaCache { DataSource = dataSource };
        }

        /// <summary>
        /// Guid ids are stored as strings, so the column comparison is textual and uses
        /// Guid.ToString's lowercase "D" format.
        /// </summary>
        public void AddIdParameter(DbCommand cmd, Guid repositoryObjectId)
        {
            // Formats the logical name "id" for the provider, then delegates to the overload that
            // uses whatever name it is given.
            AddIdParameter(cmd, repositoryObjectId, this.DataSource.DataSourceProperties.FormatCommandParameterName("id"));
        }

        /// <summary>
        /// paramName is used exactly as passed, with no FormatCommandParameterName call, so callers
        /// must pass a name already formatted for the provider.
        /// </summary>
        public void AddIdParameter(DbCommand cmd, Guid repositoryObjectId, string paramName)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = paramName;
            param.DbType = DbType.String;
            param.Value = repositoryObjectId.ToString();
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Uses the same logical name "id" as the Guid overloads, so a command should get only one
        /// of them.
        /// </summary>
        public void AddIdParameter(DbCommand cmd, int id)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName("id");
            param.DbType = DbType.Int32;
            param.Value = id;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// No DbType is set here, so the provider infers the type from user.Name. A null user
        /// throws before the parameter is added.
        /// </summary>
        public void AddModifiedByParameter(DbCommand cmd, IRepositoryUser user)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName("modifiedBy");
            param.Value = user.Name;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// The name is passed as-is. A null name is not converted to DBNull here, unlike comments.
        /// </summary>
        public void AddNameParameter(DbCommand cmd, string name)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName("name");
            param.Value = name;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Works like AddModifiedByParameter. A null user fails at user.Name before anything is
        /// added, and no DbType is set.
        /// </summary>
        public void AddDeletedByParameter(DbCommand cmd, IRepositoryUser user)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName("deletedBy");
            param.Value = user.Name;
            cmd.Parameters.Add(param);
        }

        public void AddCommentsParameter(DbCommand cmd, string comments)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName("comments");
            param.DbType = DbType.String;
            // A null value must be passed as DBNull. A bare null parameter value is rejected or
            // not sent by ADO.NET providers.
            param.Value = comments == null ? DBNull.Value : comments;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Sent as Int32 under the logical name "version", so the value keeps its numeric type in
        /// the command.
        /// </summary>
        public void AddVersionParameter(DbCommand cmd, int version)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName("version");
            param.DbType = DbType.Int32;
            param.Value = version;
            cmd.Parameters.Add(param);
        }


        #region Types

        /// <summary>
        /// Base for the per-table helpers. DataSource must be set before any Add call, otherwise
        /// the name formatting throws.
        /// </summary>
        public abstract class ParameterHelper
        {
            /// <summary>
            /// Set by the DbCommandParameters constructor through an object initializer. Every
            /// AddParameter call reads DataSourceProperties from it.
            /// </summary>
            internal DataSource DataSource { get; set; }

            /// <summary>
            /// paramName is a logical name and is formatted here, so subclasses pass plain names
            /// such as "folderId". dbType defaults to String, so any non-string value needs an
            /// explicit type.
            /// </summary>
            protected void AddParameter(DbCommand cmd, string paramName, object paramValue, System.Data.DbType dbType = System.Data.DbType.String)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = this.DataSource.DataSourceProperties.FormatCommandParameterName(paramName);
                param.DbType = dbType;
                // A null value is mapped to DBNull so that the column is written as NULL.
                if (paramValue == null)
                {
                    paramValue = System.DBNull.Value;
                }
                param.Value = paramValue;
                cmd.Parameters.Add(param);
            }
        }

        #region Repository Object Related Entities

        /// <summary>
        /// Handles the stored object payload: serialized text, compressed bytes, and the item type
        /// name.
        /// </summary>
        public class RepositoryObjects : ParameterHelper
        {
            public void AddSerializedObjectParameter(DbCommand cmd, string serialized)
            {
                AddParameter(cmd, "serializedObject", serialized, DbType.String);
            }

            /// <summary>
            /// The byte array is passed with DbType.Binary, so the bytes reach the column as a
            /// binary value.
            /// </summary>
            public void AddCompressedSerializedObjectParameter(DbCommand cmd, System.Byte[] serialized)
            {
                AddParameter(cmd, "compressedSerializedObject", serialized, DbType.Binary);
            }

            public void AddItemTypeParameter(DbCommand cmd, Type saveItemType)
            {
                // The type is stored by FullName, e.g. typeof(System.String) is sent as
                // "System.String". A null Type throws here, and a null FullName becomes DBNull in
                // AddParameter.
                AddParameter(cmd, "type", saveItemType.FullName, DbType.String);
            }

            public void AddItemTypeParameter(DbCommand cmd, string saveItemType)
            {
                // Lets callers pass a type name they already hold. It binds the same "type" name
                // as the Type overload, so a command uses one of the two.
                AddParameter(cmd, "type", saveItemType, DbType.String);
            }
        }

        /// <summary>
        /// Folder ids are sent as Guid text. Folder type and parent type are sent as Int32 enum
        /// values.
        /// </summary>
        public class RepositoryFolders : ParameterHelper
        {

            public void AddFolderIdParameter(DbCommand cmd, Guid folderId)
            {
                AddParameter(cmd, "folderId", folderId.ToString(), DbType.String);
            }

            /// <summary>
            /// Enums are stored as their integer value, so renumbering FolderType members would
            /// change the meaning of stored rows.
            /// </summary>
            public void AddFolderTypeParameter(DbCommand cmd, FolderType folderType)
            {
                AddParameter(cmd, "type", (int)folderType, DbType.Int32);
            }

            public void AddParentFolderTypeParameter(DbCommand cmd, FolderType folderType)
            {
                // Uses the same enum-to-int rule as AddFolderTypeParameter, but under the name
                // "parentType", so a command can bind both types at once.
                AddParameter(cmd, "parentType", (int)folderType, DbType.Int32);
            }

            public void AddParentFolderIdParameter(DbCommand cmd, Guid parentFolder)
            {
                // Any Guid is sent here, including an empty one. The unset check exists only in
                // RepositoryFolderUpdater.
                AddParameter(cmd, "parentId", parentFolder.ToString(), DbType.String);
            }

            public void AddFolderNameParameter(DbCommand cmd, string folderName)
            {
                // Binds the same logical name "name" as the outer AddNameParameter, but this
                // version sets DbType.String and turns null into DBNull.
                AddParameter(cmd, "name", folderName, DbType.String);
            }


        }

        /// <summary>
        /// The caller chooses the parameter name here, so two properties in one command need
        /// distinct names.
        /// </summary>
        public class RepositoryProperties : ParameterHelper
        {
            public void AddPropertyNameParameter(DbCommand cmd, string parameterName, string propertyName)
            {
                // The caller's parameterName is still formatted by AddParameter, so names such as
                // "propName0" and "propValue0" must be plain and unique within the command.
                AddParameter(cmd, parameterName, propertyName, DbType.String);
            }

            public void AddPropertyValueParameter(DbCommand cmd, string parameterName, string propertyValue)
            {
                AddParameter(cmd, parameterName, propertyValue, DbType.String);
            }

        }
        /// <summary>
        /// Both relationship ends are sent as Guid text with the default String type. The
        /// relationship kind is sent as its Int32 enum value.
        /// </summary>
        public class RepositoryRelationships : ParameterHelper
        {

            public void AddPrimaryRepositoryObjectIdParameter(DbCommand cmd, Guid primaryRepositoryObjectId)
            {
                // No DbType is passed, so the String default from AddParameter applies to the Guid
                // text.
                AddParameter(cmd, "primaryRepositoryObjectId", primaryRepositoryObjectId.ToString());
            }

            public void AddForeignRepositoryObjectIdParameter(DbCommand cmd, Guid foreignRepositoryObjectId)
            {
                AddParameter(cmd, "foreignRepositoryObjectId", foreignRepositoryObjectId.ToString());
            }

            public void AddRelationshipTypeParameter(DbCommand cmd, RelationshipType relationshipType)
            {
                AddParameter(cmd, "relationshipType", (int)relationshipType, DbType.Int32);
            }
        }
        /// <summary>
        /// A permission row is keyed by object id and user group id, both sent as text, plus the
        /// permission type as Int32.
        /// </summary>
        public class RepositoryPermissions : ParameterHelper
        {
            public void AddRepositoryObjectIdParameter(DbCommand cmd, Guid repositoryObjectId)
            {
                AddParameter(cmd, "repositoryObjectId", repositoryObjectId.ToString());
            }

            public void AddUserGroupIdParameter(DbCommand cmd, Guid userGroupId)
            {
                AddParameter(cmd, "userGroupId", userGroupId.ToString());
            }

            public void AddPermissionTypeParameter(DbCommand cmd, PermissionType permissionType)
            {
                AddParameter(cmd, "permissionType", (int)permissionType, DbType.Int32);
            }


        }

        /// <summary>
        /// Dates are sent as DateTime2. Every other field is text, and a null string becomes
        /// DBNull.
        /// </summary>
        public class RepositoryLogEntries : ParameterHelper
        {
            public void AddLogDateParameter(DbCommand cmd, DateTime logDate)
            {
                // The DateTime is passed as given, so its Kind is not changed and no UTC or local
                // conversion happens here.
                AddParameter(cmd, "logDate", logDate, DbType.DateTime2);
            }

            public void AddLogStartDateParameter(DbCommand cmd, DateTime startDate)
            {
                // Start and end use separate names, so a range query can bind both bounds in one
                // command.
                AddParameter(cmd, "startDate", startDate, DbType.DateTime2);
            }

            public void AddLogEndDateParameter(DbCommand cmd, DateTime endDate)
            {
                AddParameter(cmd, "endDate", endDate, DbType.DateTime2);
            }

            /// <summary>
            /// The log level is stored by its name, e.g. "Warning", not by its numeric value.
            /// </summary>
            public void AddLogLevelParameter(DbCommand cmd, LogLevel logLevel)
            {
                // An enum value with no named member prints as digits, e.g. (LogLevel)42 is stored
                // as "42".
                AddParameter(cmd, "logLevel", logLevel.ToString());
            }

            public void AddLoggerParameter(DbCommand cmd, string logger)
            {
                AddParameter(cmd, "logger", logger);
            }

            public void AddUsernameParameter(DbCommand cmd, string username)
            {
                AddParameter(cmd, "username", username);
            }
            
            public void AddPropertiesParameter(DbCommand cmd, string json)
            {
                // The JSON string is passed through as plain text, and nothing here parses or
                // checks it.
                AddParameter(cmd, "properties", json);
            }

            public void AddMachineNameParameter(DbCommand cmd, string machineName)
            {
                AddParameter(cmd, "machineName", machineName);
            }

            public void AddMessageParameter(DbCommand cmd, string message)
            {
                AddParameter(cmd, "message", message);
            }

            public void AddExceptionParameter(DbCommand cmd, string exception)
            {
                AddParameter(cmd, "exception", exception);
            }

            public void AddBuildNumberParameter(DbCommand cmd, string buildNumber)
            {
                AddParameter(cmd, "buildNumber", buildNumber);
            }

            public void AddReportIdParameter(DbCommand cmd, string reportId)
            {
                AddParameter(cmd, "reportId", reportId);
            }

            public void AddApplicationParameter(DbCommand cmd, string applicationName)
            {
                AddParameter(cmd, "application", applicationName);
            }

        }


        /// <summary>
        /// Every method here takes its parameter name from the caller, so one command can bind
        /// several guids, strings or dates under different names.
        /// </summary>
        public class RepositorySchedulerEntryParameterHelper : ParameterHelper
        {
            public void AddGuidParameter(DbCommand cmd, string paramName, Guid guid)
            {
                // The Guid is sent as text with the default String type. paramName is formatted by
                // AddParameter.
                AddParameter(cmd, paramName, guid.ToString());
            }

            public void AddStringParameter(DbCommand cmd, string paramName, string str)
            {
                AddParameter(cmd, paramName, str);
            }

            public void AddStatusParameter(DbCommand cmd, string paramName, WorkflowStatus runStatus)
            {
                // The status goes in as its Int32 enum value, so the stored number depends on
                // WorkflowStatus member values.
                AddParameter(cmd, paramName, (int)runStatus, DbType.Int32);
            }

            public void AddDateTimeParameter(DbCommand cmd, string paramName, DateTime dateTime)
            {
                // default(DateTime) acts as "no date" and is written as NULL. This means
                // 0001-01-01 itself can never be stored.
                if (default(DateTime) == dateTime)
                {
                    // A null value becomes DBNull in AddParameter, and the default String DbType
                    // is used for this NULL.
                    AddParameter(cmd, paramName, null);
                    return;
                }
                // This uses DbType.DateTime, unlike the DateTime2 used for log dates. On SQL
                // Server that narrows the range and precision.
                AddParameter(cmd, paramName, dateTime, DbType.DateTime);
            }

            public void AddBooleanParameter(DbCommand cmd, string paramName, bool boolValue)
            {
                // Sent as DbType.Boolean, so the provider decides how the bool maps to its column
                // type.
                AddParameter(cmd, paramName, boolValue, DbType.Boolean);
            }

            public void AddNumberParameter(DbCommand cmd, string paramName, Int64 numberValue)
            {
                // Int64 keeps the full range of the long value, with no narrowing to Int32.
                AddParameter(cmd, paramName, numberValue, DbType.Int64);
            }
        }

        /// <summary>
        /// Tracking rows are stored as user, key and value, all as text, and each null becomes
        /// DBNull.
        /// </summary>
        public class RepositoryTracking : ParameterHelper
        {
            /// <summary>
            /// The user id column is filled from the username string.
            /// </summary>
            public void AddUserIdParameter(DbCommand cmd, string username)
            {
                AddParameter(cmd, "userId", username);
            }

            public void AddKeyParameter(DbCommand cmd, string key)
            {
                // Binds the logical name "key", which the provider formatting turns into a valid
                // parameter name.
                AddParameter(cmd, "key", key);
            }

			public void AddValueParameter(DbCommand cmd, string value)
			{
				AddParameter(cmd, "value", value);
			}
		}

		/// <summary>
		/// Schema cache rows are keyed by connection id, schema name and entity name. The column
		/// list is sent as one string.
		/// </summary>
		public class SchemaCache : ParameterHelper
		{
			public void AddConnectionIdParameter(DbCommand cmd, Guid connectionId)
			{
				// The connection id is sent as Guid text, matching how other Guid ids in this
				// class are sent.
				AddParameter(cmd, "connectionId", connectionId.ToString());
			}

			public void AddSchemaNameParameter(DbCommand cmd, String schemaName)
			{
				AddParameter(cmd, "schemaName", schemaName);
			}

			public void AddEntityNameParameter(DbCommand cmd, String entityName)
			{
				AddParameter(cmd, "entityName", entityName);
			}

			/// <summary>
			/// The columns arrive as one pre-built string, and this method does not split or check
			/// it.
			/// </summary>
			public void AddColumnsParameter(DbCommand cmd, String columns)
			{
				AddParameter(cmd, "columns", columns);
			}

			/// <summary>
			/// No DbType is passed, so this falls back to the default DbType.String even though the
			/// value is an Int32.
			/// </summary>
			public void AddColumnsCountParameter(DbCommand cmd, Int32 columnCount)
			{
				AddParameter(cmd, "columnCount", columnCount);
			}
		}

        #endregion

        #endregion
    }
}
