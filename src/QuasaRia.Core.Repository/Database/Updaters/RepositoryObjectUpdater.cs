/*
 * Builds and runs the UPDATE for a stored repository object. It extends the shared updater with
 * folder, type, last-access date, comments and the serialized payload. A caller creates it with a
 * connection and an id, chains setters for only the fields to change, and then calls Update.
 * Update picks one of two provider-specific scripts and fills its positional slots with either a
 * parameter name or a bracketed column identifier for each field. It then hands the text to the
 * base ExecuteNonQuery, which calls back into AddParameters to attach values for the fields that
 * were set. The script is chosen from the deleted flag and from whether the object type carries
 * the single-version attribute.
 */
using System;
using System.Data.Common;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using QuasaRia.Core.Repository.Scripts;

namespace QuasaRia.Core.Repository.Database.Updaters
{
    public class RepositoryObjectUpdater:RepositoryUpdater
    {
        /// <summary>
        /// Guid.Empty means not set. SetFolderId guards against Guid.Empty with RequiresNotEmpty,
        /// so once a folder is set this class cannot clear it again.
        /// </summary>
        protected Guid folderId;
        /// <summary>
        /// Null until SetDateLastAccessed is called. That setter takes a non-nullable DateTime, so
        /// the value cannot be reset to null.
        /// </summary>
        protected DateTime? dateLastAccessed;
        protected string comments;
        /// <summary>
        /// Only CompressAndSetSerializedObject assigns this, and it always assigns string.Empty.
        /// Any non-null value activates both the serializedObject placeholder and its parameter.
        /// </summary>
        protected string serializedObject;
        protected byte[] compressedSerializedObject;
        /// <summary>
        /// Compared with the full names of single-version types to choose the script. When null,
        /// the placeholder is the [Type] identifier and no type parameter is added.
        /// </summary>
        protected string objectType;
        
        /// <summary>
        /// Each placeholder returns the provider-formatted parameter name when its field has a
        /// value, and the bracketed column identifier otherwise. Each test matches the one in the
        /// corresponding Add method, so a parameter name reaches the SQL only when a parameter with
        /// that name is attached.
        /// </summary>
        protected string FolderIdPlaceholder{get{return folderId!=Guid.Empty?dataSourceProperties.FormatCommandParameterName("folderId"):"[FolderId]";}}
        protected string ObjectTypePlaceholder{get{return objectType!=null?dataSourceProperties.FormatCommandParameterName("type"):"[Type]";}}
        protected string DateLastAccessedPlaceholder{get{return dateLastAccessed.HasValue?dataSourceProperties.FormatCommandParameterName("dateLastAccessed"):"[DateLastAccessed]";}}
        protected string CommentsPlaceholder{get{return comments!=null?dataSourceProperties.FormatCommandParameterName("comments"):"[Comments]";}}
        protected string SerializedObjectPlaceholder{get{return serializedObject!=null?dataSourceProperties.FormatCommandParameterName("serializedObject"):"[SerializedObject]";}}
        protected string CompressedSerializedObjectPlaceholder{get{return compressedSerializedObject!=null?dataSourceProperties.FormatCommandParameterName("compressedSerializedObject"):"[CompressedSerializedObject]";}}
        
        public RepositoryObjectUpdater(QuasaRia.Core.Data.Connections.DatabaseConnections.DatabaseConnection connection, Guid id) : base(connection, id)
        {
        }

        /// <summary>
        /// The two branches are exclusive, and each runs one command. That command uses the given
        /// connection and transaction, or a new connection when none is passed.
        /// </summary>
        public override void Update(DbConnection dbConnection = null, DbTransaction transaction = null)
        {
            if(DetermineShouldUpdateWithoutHistory())
            {
                UpdateWithoutHistory(dbConnection, transaction);
                return;
            }
            UpdateWithHistory(dbConnection, transaction);
        }

        void UpdateWithHistory(DbConnection dbConnection, DbTransaction transaction)
        {
            // The script is looked up by the connection's provider name, so each database provider
            // gets its own script text.
            var repositoryScript = new ScriptProvider().RepositoryScript(connection.ConnectionStringSettings().ProviderName, "Objects.UpdateRepositoryObject.sql");
            // There are thirteen positional arguments: {0} id, {1} name, {2} folder, {3} type,
            // {4}-{5} modification, {6}-{8} deletion, and {9}-{12} last access, comments, plain
            // payload and compressed payload. Their order must match the script's format slots.
            var sql = string.Format(repositoryScript, dataSourceProperties.FormatCommandParameterName("id"),
                NamePlaceholder, FolderIdPlaceholder, ObjectTypePlaceholder, DateModifiedPlaceholder, 
                ModifiedByPlaceholder, DeletedPlaceholder, DateDeletedPlaceholder, DeletedByPlaceholder, 
                DateLastAccessedPlaceholder, CommentsPlaceholder, SerializedObjectPlaceholder, 
                CompressedSerializedObjectPlaceholder);
            ExecuteNonQuery(dbConnection, transaction, sql);
        }

        void UpdateWithoutHistory(DbConnection dbConnection, DbTransaction transaction)
        {
            var repositoryScript = new ScriptProvider()
                .RepositoryScript(connection.ConnectionStringSettings().ProviderName,
                    "Objects.UpdateRepositoryObjectWithoutHistory.sql");
            // Same layout as the history variant minus the three deletion slots. Here {6} is the
            // last-access date, {7} comments, {8} the plain payload and {9} the compressed
            // payload.
            var sql = string.Format(repositoryScript, dataSourceProperties.FormatCommandParameterName("id"),
                NamePlaceholder, FolderIdPlaceholder, ObjectTypePlaceholder, DateModifiedPlaceholder, 
                ModifiedByPlaceholder, DateLastAccessedPlaceholder, CommentsPlaceholder, SerializedObjectPlaceholder, 
                CompressedSerializedObjectPlaceholder);
            ExecuteNonQuery(dbConnection, transaction, sql);
        }

        /// <summary>
        /// Returns true only when the update is not a deletion and objectType equals, ignoring
        /// case, the full name of a type from GetTypesWithSingleVersionAttribute. Example: with
        /// deleted unset and objectType holding such a name in lower case, the result is true.
        /// After SetDeleted(true) the same type gives false.
        /// </summary>
        bool DetermineShouldUpdateWithoutHistory()
        {
            // deleted is a bool?, so both null and false fall through to the type check.
            if (this.deleted == true)
            {
                return false;    
            }
            return SingleVersionAttribute.GetTypesWithSingleVersionAttribute()
                .Any(x => string.Equals(x.FullName, this.objectType, StringComparison.OrdinalIgnoreCase));
        }

        public RepositoryObjectUpdater SetFolderId(Guid folderId)
        {
            Contract.RequiresNotEmpty(folderId, "folderId");
            this.folderId = folderId;
            return this;
        }

        public RepositoryObjectUpdater SetType(string objectType)
        {
            this.objectType = objectType;
            return this;
        }

        public RepositoryObjectUpdater SetDateLastAccessed(DateTime dateLastAccessed)
        {
            this.dateLastAccessed = dateLastAccessed;
            return this;
        }

        public RepositoryObjectUpdater SetComments(string comments)
        {
            this.comments = comments;
            return this;
        }

        /// <summary>
        /// Stores only the compressed bytes and sets serializedObject to string.Empty rather than
        /// null. As a result both payload placeholders and both parameters become active in the
        /// same update: the plain one carries an empty string and the other carries the compressed
        /// bytes.
        /// </summary>
        public RepositoryObjectUpdater CompressAndSetSerializedObject(string serializedObject)
        {
            var compressionLevel = 0;
            this.compressedSerializedObject = SerializedObject.Compress(serializedObject,compressionLevel);
            this.serializedObject = string.Empty;
            return this;
        }
        
        /// <summary>
        /// These new methods hide the base setters only so they can return RepositoryObjectUpdater
        /// for chaining. Each delegates to the base virtual, so the base validation and flags still
        /// apply. Calling through a RepositoryUpdater reference reaches the base method and returns
        /// the base type.
        /// </summary>
        public new RepositoryObjectUpdater SetId(Guid id)
        {
            base.SetId(id);
            return this;
        }

        public new RepositoryObjectUpdater SetName(string name)
        {
            base.SetName(name);
            return this;
        }

        public new RepositoryObjectUpdater SetModifiedBy(string modifiedBy)
        {
            base.SetModifiedBy(modifiedBy);
            return this;
        }

        public new RepositoryObjectUpdater SetDateModified(DateTime date)
        {
            base.SetDateModified(date);
            return this;
        }
        public new RepositoryObjectUpdater SetDeleted(bool deleted)
        {
            base.SetDeleted(deleted);
            return this;
        }

        public new RepositoryObjectUpdater SetDateDeleted(DateTime? date)
        {
            base.SetDateDeleted(date);
            return this;
        }

        public new RepositoryObjectUpdater SetDeletedBy(string deletedBy)
        {
            base.SetDeletedBy(deletedBy);
            return this;
        }

        /// <summary>
        /// Unlike the other Add methods, this one always adds the comments parameter. It sends
        /// DBNull.Value when no comments were set and the text otherwise.
        /// </summary>
        protected void AddCommentsPlaceholder(DbCommand cmd)
        {
            var comments = cmd.CreateParameter();
            comments.ParameterName = dataSourceProperties.FormatCommandParameterName("comments");
            if (this.comments == null)
            {
                comments.Value = DBNull.Value;
            }
            else
            {
                comments.Value = this.comments;
            }
            cmd.Parameters.Add(comments);
        }

        protected void AddFolderIdParameter(DbCommand cmd)
        {
            if(this.folderId != Guid.Empty)
            {
                var folderId = cmd.CreateParameter();
                folderId.ParameterName = dataSourceProperties.FormatCommandParameterName("folderId");
                // The Guid is sent in its string form, as the base class does for the id
                // parameter.
                folderId.Value = this.folderId.ToString();
                cmd.Parameters.Add(folderId);
            }
        }

        protected void AddObjectTypeParameter(DbCommand cmd)
        {
            if(this.objectType != null)
            {
                var objectType = cmd.CreateParameter();
                objectType.ParameterName = dataSourceProperties.FormatCommandParameterName("type");
                objectType.Value = this.objectType;
                cmd.Parameters.Add(objectType);
            }
        }

        protected void AddDateLastAccessedParameter(DbCommand cmd)
        {
            if(this.dateLastAccessed != null)
            {
                var dateLastAccessed = cmd.CreateParameter();
                dateLastAccessed.ParameterName = dataSourceProperties.FormatCommandParameterName("dateLastAccessed");
                dateLastAccessed.Value = this.dateLastAccessed.Value;
                cmd.Parameters.Add(dateLastAccessed);
            }
        }

        protected void AddSerializedObjectParameter(DbCommand cmd)
        {
            if (this.serializedObject != null)
            {
                var serializedObject = cmd.CreateParameter();
                serializedObject.ParameterName = dataSourceProperties.FormatCommandParameterName("serializedObject");
                serializedObject.Value = this.serializedObject;
                cmd.Parameters.Add(serializedObject);
            }
        }

        protected void AddCompressedSerializedObjectParameter(DbCommand cmd)
        {
            if (compressedSerializedObject != null)
            {
                var compressedSerializedObject = cmd.CreateParameter();
                compressedSerializedObject.ParameterName =
                    dataSourceProperties.FormatCommandParameterName("compressedSerializedObject");
                compressedSerializedObject.Value = this.compressedSerializedObject;
                cmd.Parameters.Add(compressedSerializedObject);
            }
        }

        /// <summary>
        /// Called by the base ExecuteNonQuery after the command text is set. Base parameters come
        /// first, then this class's; each is added only when its field is set, except comments.
        /// </summary>
        protected override void AddParameters(DbCommand cmd)
        {
            base.AddParameters(cmd);
            AddFolderIdParameter(cmd);
            AddObjectTypeParameter(cmd);
            AddDateLastAccessedParameter(cmd);
            AddCommentsPlaceholder(cmd);
            AddSerializedObjectParameter(cmd);
            AddCompressedSerializedObjectParameter(cmd);
        }
    }
}
