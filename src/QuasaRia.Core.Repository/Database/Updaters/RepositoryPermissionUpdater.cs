/*
 * Builds and runs the UPDATE for a permission record that links a repository object to a user
 * group with a permission type, on top of the shared updater. Setters record which fields to
 * change. Update formats the provider's Permissions.Update.sql script with a parameter name or a
 * bracketed column identifier for each field. The base ExecuteNonQuery then calls AddParameters to
 * attach values for the fields that were set. Unlike the object updater, there is a single script
 * and no history choice.
 */
using System;
using System.Data.Common;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Security.Permissions;

namespace QuasaRia.Core.Repository.Database.Updaters
{
    public class RepositoryPermissionUpdater: RepositoryUpdater
    {
        protected string comments;
        /// <summary>
        /// Guid.Empty means not set for both ids. Their setters guard against Guid.Empty, so an id
        /// stays set once assigned.
        /// </summary>
        protected Guid repositoryObjectId;
        protected Guid userGroupId;
        /// <summary>
        /// Null until SetPermissionType is called. That setter takes a non-nullable enum, so it
        /// cannot be cleared again.
        /// </summary>
        protected PermissionType? permissionType;

        /// <summary>
        /// The parameter name is formatted on every call, but it is returned only when
        /// repositoryObjectId is set. Otherwise the bracketed identifier goes into the SQL.
        /// </summary>
        protected string RepositoryObjectIdPlaceholder
        {
            get
            {
                var val = dataSourceProperties.FormatCommandParameterName("repositoryObjectId");
                return repositoryObjectId != Guid.Empty ? val : "[RepositoryObjectId]";
            }
        }

        protected string UserGroupIdPlaceholder
        {
            get
            {
                var val = dataSourceProperties.FormatCommandParameterName("userGroupId");
                return userGroupId != Guid.Empty ? val : "[UserGroupId]";
            }
        }

        protected string PermissionTypePlaceholder
        {
            get
            {
                var val = dataSourceProperties.FormatCommandParameterName("permissionType");
                return permissionType.HasValue ? val : "[PermissionType]";
            }
        }

        protected string CommentsPlaceholder
        {
            get
            {
                return comments != null ? dataSourceProperties.FormatCommandParameterName("comments") : "[Comments]";
            }
        }

        public RepositoryPermissionUpdater(QuasaRia.Core.Data.Connections.DatabaseConnections.DatabaseConnection connection, Guid id) : base(connection, id)
        {
        }

        /// <summary>
        /// There are ten positional arguments: {0} id, {1} object, {2} group, {3} permission type,
        /// {4}-{5} modification, {6}-{8} deletion and {9} comments. They must line up with the
        /// script's slots.
        /// </summary>
        public override void Update(DbConnection dbConnection = null, DbTransaction transaction = null)
        {
            var repositoryScript =new Scripts.ScriptProvider()
                .RepositoryScript(connection.ConnectionStringSettings().ProviderName,"Permissions.Update.sql");
            var sql = string.Format(repositoryScript, dataSourceProperties.FormatCommandParameterName("id"),
                RepositoryObjectIdPlaceholder, UserGroupIdPlaceholder, PermissionTypePlaceholder, 
                DateModifiedPlaceholder, ModifiedByPlaceholder, DeletedPlaceholder, DateDeletedPlaceholder, 
                DeletedByPlaceholder, CommentsPlaceholder);
            ExecuteNonQuery(dbConnection, transaction, sql);
        }

        /// <summary>
        /// These new methods hide the base setters so they can return RepositoryPermissionUpdater
        /// for chaining. The validation and flags come from the base virtuals.
        /// </summary>
        public new RepositoryPermissionUpdater SetId(Guid id)
        {
            base.SetId(id);
            return this;
        }

        public new RepositoryPermissionUpdater SetName(string name)
        {
            base.SetName(name);
            return this;
        }

        public new RepositoryPermissionUpdater SetModifiedBy(string modifiedBy)
        {
            base.SetModifiedBy(modifiedBy);
            return this;
        }

        public new RepositoryPermissionUpdater SetDateModified(DateTime date)
        {
            base.SetDateModified(date);
            return this;
        }

        public new RepositoryPermissionUpdater SetDeleted(bool deleted)
        {
            base.SetDeleted(deleted);
            return this;
        }
        
        public new RepositoryPermissionUpdater SetDateDeleted(DateTime? date)
        {
            base.SetDateDeleted(date);
            return this;
        }

        public new RepositoryPermissionUpdater SetDeletedBy(string deletedBy)
        {
            base.SetDeletedBy(deletedBy);
            return this;
        }

        public RepositoryPermissionUpdater SetRepositoryObjectId(Guid repositoryObjectId)
        {
            Contract.RequiresNotEmpty(repositoryObjectId, "repositoryObjectId");
            this.repositoryObjectId = repositoryObjectId;
            return this;
        }

        public RepositoryPermissionUpdater SetComments(string comments)
        {
            this.comments = comments;
            return this;
        }

        public RepositoryPermissionUpdater SetUserGroupId(Guid userGroupId)
        {
            Contract.RequiresNotEmpty(userGroupId, "userGroupId");
            this.userGroupId = userGroupId;
            return this;
        }

        public RepositoryPermissionUpdater SetPermissionType(PermissionType permissionType)
        {
            this.permissionType = permissionType;
            return this;
        }

        /// <summary>
        /// Invoked from the base ExecuteNonQuery after the base parameters. Each Add method below
        /// uses the same test as its placeholder, so one of these parameters is attached exactly
        /// when its name is placed in the SQL.
        /// </summary>
        protected override void AddParameters(DbCommand cmd)
        {
            base.AddParameters(cmd);
            AddRepositoryObjectIdParameter(cmd);
            AddUserGroupIdParameter(cmd);
            AddPermissionTypeParameter(cmd);
            AddCommentsPlaceholder(cmd);
        }

        protected void AddRepositoryObjectIdParameter(DbCommand cmd)
        {
            if(repositoryObjectId != Guid.Empty)
            {
                var repositoryObjectId = cmd.CreateParameter();
                repositoryObjectId.ParameterName = dataSourceProperties.FormatCommandParameterName("repositoryObjectId");
                // Ids are sent as strings, matching how the base class sends its id parameter.
                repositoryObjectId.Value = this.repositoryObjectId.ToString();
                cmd.Parameters.Add(repositoryObjectId);
            }
        }

        protected void AddUserGroupIdParameter(DbCommand cmd)
        {
            if (userGroupId != Guid.Empty)
            {
                var userGroupId = cmd.CreateParameter();
                userGroupId.ParameterName = dataSourceProperties.FormatCommandParameterName("userGroupId");
                userGroupId.Value = this.userGroupId.ToString();
                cmd.Parameters.Add(userGroupId);
            }
        }

        protected void AddPermissionTypeParameter(DbCommand cmd)
        {
            if(permissionType.HasValue)
            {
                var permissionType = cmd.CreateParameter();
                permissionType.ParameterName = dataSourceProperties.FormatCommandParameterName("permissionType");
                // The enum is cast and sent as an int.
                permissionType.Value = (int)this.permissionType.Value;
                cmd.Parameters.Add(permissionType);
            }
        }

        /// <summary>
        /// Unlike the object updater's method of the same name, this adds comments only when they
        /// are non-null. Null comments leave [Comments] in the SQL and no parameter.
        /// </summary>
        protected void AddCommentsPlaceholder(DbCommand cmd)
        {
            if(comments != null)
            {
                var comments = cmd.CreateParameter();
                comments.ParameterName = dataSourceProperties.FormatCommandParameterName("comments");
                comments.Value = this.comments;
                cmd.Parameters.Add(comments);
            }
        }
    }
}
