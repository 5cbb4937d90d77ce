/*
 * Builds and runs an UPDATE for a repository folder row by formatting a provider-specific script
 * with either parameter names or bracketed column names. Fluent setters record which fields to
 * change: parent, type and description are tracked here and the rest by the base updater. Update
 * fills ten script slots from the placeholder properties. AddParameters then adds a parameter only
 * for each field that was set, so the placeholder choice and the parameter creation must use the
 * same test.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Scripts;
using System;
using System.Data.Common;

namespace QuasaRia.Core.Repository.Database.Updaters
{
    internal class RepositoryFolderUpdater : RepositoryUpdater
    {

        /// <summary>
        /// Guid.Empty means the parent is not being changed; SetParentId rejects Empty, so it
        /// cannot be set explicitly.
        /// </summary>
        private Guid parentId;
        /// <summary>
        /// Nullable, so that having no value leaves the type out of the update.
        /// </summary>
        private Nullable<FolderType> folderType;
        private string description;


        /// <summary>
        /// Once a parent is set, this returns the formatted parentId parameter name; otherwise it
        /// returns the literal [ParentId], so the script refers to the column itself.
        /// </summary>
        protected string ParentIdPlaceholder
        {
            get
            {
                if (parentId != Guid.Empty)
                {
                    return dataSourceProperties.FormatCommandParameterName("parentId");
                }
                return "[ParentId]";
            }
        }


        protected string FolderTypePlaceholder
        {
            get
            {
                if (folderType.HasValue)
                {
                    return dataSourceProperties.FormatCommandParameterName("type");
                }
                return "[Type]";
            }
        }

        /// <summary>
        /// A null or whitespace-only description counts as unset, which matches the test in
        /// CreateDescriptionParameter.
        /// </summary>
        protected string DescriptionPlaceholder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(description))
                {
                    return "[Description]";
                }
                return dataSourceProperties.FormatCommandParameterName("description");
            }
        }



        public RepositoryFolderUpdater(DatabaseConnection connection, Guid id)
            : base(connection, id)
        {

        }

        #region Core Functions

        public override void Update(DbConnection dbConnection = null, DbTransaction transaction = null)
        {
            // The argument order fixes the script slots: {0} id, {1} name, {2} parent, {3} type,
            // {4} date modified, {5} modified by, {6} deleted, {7} date deleted, {8} deleted by,
            // {9} description.
            string sql = String.Format(new ScriptProvider().RepositoryScript(connection.ConnectionStringSettings().ProviderName, "Folders.UpdateRepositoryFolder.sql"),
                dataSourceProperties.FormatCommandParameterName("id"),
                this.NamePlaceholder,
                this.ParentIdPlaceholder,
                this.FolderTypePlaceholder,
                this.DateModifiedPlaceholder,
                this.ModifiedByPlaceholder,
                this.DeletedPlaceholder,
                this.DateDeletedPlaceholder,
                this.DeletedByPlaceholder,
                this.DescriptionPlaceholder);

            this.ExecuteNonQuery(dbConnection, transaction, sql);
        }
        #endregion

        #region Update Settings

        /// <summary>
        /// Each setter wraps the base one and returns this typed as RepositoryFolderUpdater, so
        /// calls can be chained.
        /// </summary>
        public RepositoryFolderUpdater SetId(Guid id)
        {
            base.SetId(id);
            return this;
        }


        public RepositoryFolderUpdater SetName(string name)
        {
            base.SetName(name);
            return this;
        }

        public RepositoryFolderUpdater SetParentId(Guid parentId)
        {
            Contract.RequiresNotEmpty(parentId, "parentId");
            this.parentId = parentId;
            return this;
        }

        public RepositoryFolderUpdater SetType(FolderType folderType)
        {
            this.folderType = folderType;
            return this;
        }

        public RepositoryFolderUpdater SetModifiedBy(string modifiedBy)
        {
            base.SetModifiedBy(modifiedBy);
            return this;
        }
        public RepositoryFolderUpdater SetDateModified(DateTime date)
        {
            base.SetDateModified(date);
            return this;
        }
        public RepositoryFolderUpdater SetDeleted(bool deleted)
        {
            base.SetDeleted(deleted);
            return this;
        }

        public RepositoryFolderUpdater SetDateDeleted(Nullable<DateTime> date)
        {
            base.SetDateDeleted(date);
            return this;
        }
        public RepositoryFolderUpdater SetDeletedBy(string deletedBy)
        {
            base.SetDeletedBy(deletedBy);
            return this;
        }

        /// <summary>
        /// Blank input is ignored rather than stored, so this method cannot clear a description,
        /// and an earlier value stays.
        /// </summary>
        internal RepositoryFolderUpdater SetDescription(string description)
        {
            if (!string.IsNullOrWhiteSpace(description))
            {
                this.description = description;
            }
            return this;
        }


        #endregion

        #region Utility Functions

        /// <summary>
        /// Base parameters come first. Each extra parameter is added only under the same condition
        /// its placeholder used: for example, after SetType(x), FolderTypePlaceholder yields the
        /// formatted 'type' name and this adds a matching integer parameter.
        /// </summary>
        protected override void AddParameters(DbCommand cmd)
        {
            base.AddParameters(cmd);
            CreateParentFolderIdParameter(cmd);
            CreateFolderTypeParameter(cmd);
            CreateDescriptionParameter(cmd);
        }



        private void CreateParentFolderIdParameter(DbCommand cmd)
        {
            if (parentId != Guid.Empty)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = dataSourceProperties.FormatCommandParameterName("parentId");
                // The parent id is bound as its string form, not as a Guid value.
                param.Value = parentId.ToString(); 
                cmd.Parameters.Add(param);
            }
        }

        private void CreateFolderTypeParameter(DbCommand cmd)
        {
            if (folderType.HasValue)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = dataSourceProperties.FormatCommandParameterName("type");
                // The enum is bound as its underlying integer.
                param.Value = Convert.ToInt32(folderType.Value);
                cmd.Parameters.Add(param);
            }
        }

        private void CreateDescriptionParameter(DbCommand cmd)
        {
            if (!string.IsNullOrWhiteSpace(description))
            {
                var param = cmd.CreateParameter();
                param.ParameterName = dataSourceProperties.FormatCommandParameterName("description");
                param.Value = description;
                cmd.Parameters.Add(param);
            }
        }


        #endregion

    }
}
