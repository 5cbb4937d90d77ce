/*
 * Builds and runs the UPDATE for a relationship between a primary and a foreign repository object
 * with a relationship type. It reuses the shared updater's id, modification and deletion fields.
 * Setters record fields, and Update formats the provider's Relationships.Update.sql script with a
 * parameter name or a bracketed column identifier per field. The base ExecuteNonQuery then calls
 * back into AddParameters to attach the values that were set. This class's own setters return
 * void, so they cannot be chained, and the inherited setters return RepositoryUpdater.
 */
using System;
using System.Data.Common;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.Relationships;

namespace QuasaRia.Core.Repository.Database.Updaters
{
    public class RepositoryRelationshipUpdater: RepositoryUpdater
    {
        protected string comments;
        /// <summary>
        /// Guid.Empty means not set for both ids. The setters guard against Guid.Empty, so that
        /// value stays reserved for the unset case.
        /// </summary>
        protected Guid primaryRepositoryObjectId;
        protected Guid foreignRepositoryObjectId;
        /// <summary>
        /// Null until SetRelationshipType is called. That setter takes a non-nullable enum, so it
        /// cannot be cleared again.
        /// </summary>
        protected RelationshipType? relationshipType;

        /// <summary>
        /// Returns the formatted name only when the field is set; otherwise it returns the
        /// bracketed identifier. The same tests drive the Add methods below.
        /// </summary>
        protected string PrimaryRepositoryObjectIdPlaceholder
        {
            get
            {
                var val = dataSourceProperties.FormatCommandParameterName("primaryRepositoryObjectId");
                return primaryRepositoryObjectId != Guid.Empty ? val : "[PrimaryRepositoryObjectId]";
            }
        }

        protected string ForeignRepositoryObjectIdPlaceholder
        {
            get
            {
                var val = dataSourceProperties.FormatCommandParameterName("foreignRepositoryObjectId");
                return foreignRepositoryObjectId != Guid.Empty ? val : "[ForeignRepositoryObjectId]";
            }
        }

        protected string RelationshipTypePlaceholder
        {
            get
            {
                var val = dataSourceProperties.FormatCommandParameterName("relationshipType");
                return relationshipType.HasValue ? val : "[RelationshipType]";
            }
        }

        protected string CommentsPlaceholder
        {
            get
            {
                return comments != null ? dataSourceProperties.FormatCommandParameterName("comments") : "[Comments]";
            }
        }

        public RepositoryRelationshipUpdater(QuasaRia.Core.Data.Connections.DatabaseConnections.DatabaseConnection connection, Guid id) : base(connection, id)
        {
        }

        /// <summary>
        /// There are ten positional arguments: {0} id, {1} primary object, {2} foreign object, {3}
        /// relationship type, {4}-{5} modification, {6}-{8} deletion and {9} comments. They must
        /// match the script's slots.
        /// </summary>
        public override void Update(DbConnection dbConnection = null, DbTransaction transaction = null)
        {
            var repositoryScript = new Scripts.ScriptProvider()
                .RepositoryScript(connection.ConnectionStringSettings().ProviderName,
                    "Relationships.Update.sql");
            var sql = string.Format(repositoryScript, dataSourceProperties.FormatCommandParameterName("id"),
                PrimaryRepositoryObjectIdPlaceholder, ForeignRepositoryObjectIdPlaceholder, RelationshipTypePlaceholder,
                DateModifiedPlaceholder,
                ModifiedByPlaceholder, DeletedPlaceholder, DateDeletedPlaceholder,
                DeletedByPlaceholder, CommentsPlaceholder);
            ExecuteNonQuery(dbConnection, transaction, sql);
        }

        /// <summary>
        /// Returns void rather than this, so calls on this updater cannot be chained the way the
        /// object and permission updaters allow.
        /// </summary>
        public void SetPrimaryRepositoryObjectId(Guid primaryRepositoryObjectId)
        {
            Contract.RequiresNotEmpty(primaryRepositoryObjectId, "primaryRepositoryObjectId");
            this.primaryRepositoryObjectId = primaryRepositoryObjectId;
        }


        public void SetComments(string comments)
        {
            this.comments = comments;
        }

        public void SetForeignRepositoryObjectId(Guid foreignRepositoryObjectId)
        {
            Contract.RequiresNotEmpty(foreignRepositoryObjectId, "foreignRepositoryObjectId");
            this.foreignRepositoryObjectId = foreignRepositoryObjectId;
        }

        public void SetRelationshipType(RelationshipType relationshipType)
        {
            this.relationshipType = relationshipType;
        }

        /// <summary>
        /// Called by the base ExecuteNonQuery after the base parameters are added. Each method
        /// below adds its parameter under the same condition its placeholder uses.
        /// </summary>
        protected override void AddParameters(DbCommand cmd)
        {
            base.AddParameters(cmd);
            AddPrimaryRepositoryObjectIdParameter(cmd);
            AddForeignRepositoryObjectIdParameter(cmd);
            AddRelationshipTypeParameter(cmd);
            AddCommentsPlaceholder(cmd);
        }

        protected void AddPrimaryRepositoryObjectIdParameter(DbCommand cmd)
        {
            if(primaryRepositoryObjectId != Guid.Empty)
            {
                var repositoryObjectId = cmd.CreateParameter();
                repositoryObjectId.ParameterName = dataSourceProperties.FormatCommandParameterName("primaryRepositoryObjectId");
                // Ids are sent as strings, matching the base id parameter.
                repositoryObjectId.Value = this.primaryRepositoryObjectId.ToString();
                cmd.Parameters.Add(repositoryObjectId);
            }
        }

        protected void AddForeignRepositoryObjectIdParameter(DbCommand cmd)
        {
            if (foreignRepositoryObjectId != Guid.Empty)
            {
                var userGroupId = cmd.CreateParameter();
                userGroupId.ParameterName = dataSourceProperties.FormatCommandParameterName("foreignRepositoryObjectId");
                userGroupId.Value = this.foreignRepositoryObjectId.ToString();
                cmd.Parameters.Add(userGroupId);
            }
        }

        protected void AddRelationshipTypeParameter(DbCommand cmd)
        {
            if(relationshipType.HasValue)
            {
                var relationshipType = cmd.CreateParameter();
                relationshipType.ParameterName = dataSourceProperties.FormatCommandParameterName("relationshipType");
                // The enum is cast and sent as an int.
                relationshipType.Value = (int)this.relationshipType.Value;
                cmd.Parameters.Add(relationshipType);
            }
        }

        /// <summary>
        /// Comments are added only when non-null. Null comments leave [Comments] in the SQL and no
        /// parameter.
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
