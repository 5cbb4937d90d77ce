/*
 * Stores repository folders in a database and serves requests to create, read, list, move, copy,
 * rename, edit and delete them, checking the caller's permissions through the repository's
 * security provider for most of them. The listing queries keep only the highest version row of
 * each id that is not marked deleted, and writes go through RepositoryFolderUpdater, usually
 * inside a transaction on a connection opened for that call. Reads pass through an in-memory cache
 * keyed by folder id, by parent id plus upper-cased name, by special folder type and by one
 * all-folders list; writes add to, trim or clear it. Deletes and copies walk the folder tree
 * recursively, first checking permissions for every item, then acting.
 */
namespace QuasaRia.Core.Repository.Database.Providers {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using Contracts;
    using Extensions;
    using IoC;
    using Microsoft.Extensions.Logging;
    using QuasaRia.Core.Repository.Database.Updaters;
    using Caching;
    using Core.Data.Connections;
    using Core.Data.Connections.DataSources;
    using QuasaRia.Core.Repository.Folders;
    using QuasaRia.Core.Repository.Providers;
    using QuasaRia.Core.Repository.Scripts;
    using QuasaRia.Core.Repository.Security.Permissions;
    using QuasaRia.Core.Repository.UserGroups;
    using QuasaRia.Core.Repository.Providers.Security;
    using Core.Security.Permissions;

    /// <summary>
    /// Folder provider bound to one DatabaseRepository, whose connection, command parameters,
    /// schema version and cache expiry it reads on every call; it owns the folder cache and
    /// disposes it.
    /// </summary>
    public class DatabaseRepositoryFolderProvider : RepositoryFolderProvider, IDisposable {
        /// <summary>
        /// Logical parameter names for the optional property filter in ListContentsObjects; they
        /// are formatted for the provider before being put into the SQL and are passed unformatted
        /// when the values are added.
        /// </summary>
        private const string PropertyNameParamName = "propertyName";
        private const string PropertyValueParamName = "propertyValue";
        /// <summary>
        /// Schema version from which folder rows have a Description column; queries and
        /// ExtractFolderProperties both test against it, so they stay in step on the column list.
        /// </summary>
        private const int RepositoryVersionWithFolderDescriptions = 9;
        /// <summary>
        /// Cache key for the full folder list from All; id, name and type lookups search this list
        /// first when it is cached, and any single-folder addition removes it.
        /// </summary>
        private const string AllFoldersCacheKey = "AllFolders";

        private readonly DatabaseRepository repository;
        private readonly ILogger<DatabaseRepositoryFolderProvider> logger;

        private DbCommandParameters CommandParameters {
            get { return this.repository.CommandParameters; }
        }

        private Data.Connections.DatabaseConnections.DatabaseConnection DatabaseConnection {
            get { return this.repository.DatabaseConnection; }
        }

        /// <summary>
        /// Holds entries under four kinds of key: the folder id, "{ParentId}/{NAME}", the
        /// FolderType name for special folders, and AllFoldersCacheKey. Nothing is stored when
        /// CacheExpirySeconds is zero or less.
        /// </summary>
        private readonly ThreadSafeMemoryCache folderCache = new ThreadSafeMemoryCache();
        public DatabaseRepositoryFolderProvider(DatabaseRepository repository) {
            Contract.RequiresNotNull(repository, "repository");
            this.repository = repository;
            // The logger is resolved from the container once per provider, so the container must
            // be set up before the provider is built.
            logger = IocContainer.Instance.Get<ILogger<DatabaseRepositoryFolderProvider>>();
        }

        public override RepositoryFolder CreateFolderForNewUser(IRepositoryUser newUser, IRepositoryUser createdBy) {
            Contract.RequiresNotNull(newUser, "newUser");
            Contract.RequiresNotNull(createdBy, "createdBy");
            // The Users special folder is looked up as the system user, so the creator's own read
            // rights on it play no part.
            RepositorySecurityProvider securityProvider = repository.RepositorySecurityProvider();
            RepositoryFolder specialUserRootFolder = GetSpecialFolder(FolderType.Users);
            // The folder's Id is whatever the new RepositoryFolder carries; the same Id is used
            // for the folder row and the permission row below, so both refer to one folder.
            RepositoryFolder userFolder = new RepositoryFolder {Name = newUser.Name, FolderType = FolderType.NormalFolder, ModifiedBy = createdBy.Name, ParentFolder = GetFolder(specialUserRootFolder.Id, new SystemUser(), securityProvider), DateModified = DateTime.UtcNow};
            using (DbConnection connection = this.repository.GetConnection()) {
                connection.Open();
                // The folder row and the permission row are written in one transaction, so either
                // both exist after the call or neither does.
                using (DbTransaction transaction = connection.BeginTransaction()) {
                    try {
                        new RepositoryFolderUpdater(this.DatabaseConnection, userFolder.Id)
                            .SetName(userFolder.Name)
                            .SetParentId(userFolder.ParentFolder.Id)
                            .SetType(userFolder.FolderType)
                            .SetModifiedBy(userFolder.ModifiedBy)
                            .SetDateModified(userFolder.DateModified)
                            .Update(connection, transaction);
                        Permission permission = new Permission();
                        permission.PermissionType = PermissionType.Denied;
                        permission.RepositoryObjectId = userFolder.Id;
                        permission.ModifiedBy = userFolder.ModifiedBy;
                        permission.DateModified = userFolder.DateModified;
                        permission.UserGroupId = newUser.Id;
                        // The permission row gets a fresh Guid as its own id and a Denied entry
                        // for the new user's id on the new folder.
                        RepositoryPermissionUpdater permissionUpdater = new RepositoryPermissionUpdater(this.repository.DatabaseConnection, Guid.NewGuid());
                        permissionUpdater.SetUserGroupId(newUser.Id)
                                         .SetRepositoryObjectId(userFolder.Id)
                                         .SetModifiedBy(createdBy.Name)
                                         .SetDateModified(DateTime.UtcNow)
                                         .SetPermissionType(PermissionType.Denied)
                                         .Update(connection, transaction);
                        transaction.Commit();
                    } catch (Exception ex) {
                        transaction.Rollback();
                        // Gives the connection a chance to rethrow the error as a
                        // database-specific exception; if it does not, the bare throw keeps the
                        // original stack.
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }
                connection.Close();
            }
            logger.LogInformation("Created user folder for " + userFolder.Name + ".");
            // The folder is cached only after the commit, so a rolled-back folder never reaches
            // the cache.
            AddToCache(userFolder);
            return userFolder;
        }

        public override RepositoryFolder Create(string parentFolderId, string name, IRepositoryUser user, FolderType folderType = FolderType.NormalFolder, string description = null, Guid? id = null) {
            Contract.RequiresNotNullOrEmpty(parentFolderId, "parentFolderId");
            CheckNameContract(name);
            Guid parentFolderGuid = Guid.Parse(parentFolderId);
            RepositorySecurityProvider repositorySecurityProvider = this.repository.RepositorySecurityProvider();
            // ObjectPermission yields one permission level for the user on the parent, and any
            // level ranking below CreateModify in the enum's order is refused before a connection
            // is opened.
            PermissionType permissionType = repositorySecurityProvider.ObjectPermission(parentFolderGuid, user.Id);
            if (permissionType < PermissionType.CreateModify) {
                throw new RepositoryException(user.Name + " does not have permissions to alter this item", null, LogLevel.Warning);
            }
            RepositoryFolder createdFolder = null;
            using (DbConnection connection = this.repository.GetConnection()) {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction()) {
                    try {
                        // CreateFolder also clones the parent's permissions onto the new folder
                        // inside the same transaction, so a failure there rolls back the folder
                        // row too.
                        createdFolder = this.CreateFolder(parentFolderGuid, id, name, user, folderType, description, connection, transaction, repositorySecurityProvider);
                        transaction.Commit();
                    } catch (Exception ex) {
                        transaction.Rollback();
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }
                connection.Close();
            }
            // createdFolder is only null here if CreateFolder returned null, since a failure
            // inside the transaction rethrows.
            if (createdFolder != null) {
                AddToCache(createdFolder);
            }
            return createdFolder;
        }

        public override bool DeleteFolder(string folderId, IRepositoryUser user) {
            Contract.RequiresNotNullOrEmpty(folderId, "folderId");
            Contract.RequiresNotNull(user, "user");
            bool result = true;
            Guid folderGuid = Guid.Parse(folderId);
            RepositorySecurityProvider repositorySecurityProvider = this.repository.RepositorySecurityProvider();
            // The folder itself needs CreateModify before its contents are even listed.
            if (!repositorySecurityProvider.HasPermission(user, folderGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to delete this item", null, LogLevel.Warning);
            }
            // Listing as the system user returns every live item regardless of the caller's read
            // rights, so the permission walk below sees items the caller cannot view.
            FolderContents contents = repository.Folders.ListContents(folderId, new SystemUser());
            //can the user delete everything in this folder
            bool canDelete = this.RecursiveCheckCanDeleteFolderContents(contents, user, repositorySecurityProvider);
            if (!canDelete) {
                throw new RepositoryException(user.Name + " does not have permission to delete some items in this folder.", null, LogLevel.Warning);
            }
            // Fetched with the caller's rights only to get the name for the log; a caller without
            // Read on the folder is refused here, before anything is deleted.
            RepositoryFolder deletedFolder = this.Get(folderId, user);
            // Deletes bottom-up, each folder level in its own transaction, with objects and
            // permissions marked deleted rather than removed.
            this.RecursiveDeleteFolderContents(folderGuid, contents, user);
            logger.LogInformation("Deleted folder " + deletedFolder.Name + ".");
            // Every descendant may have entries under its id and its parent/name key, so the whole
            // cache is dropped.
            this.ClearCache();
            // Always true when reached; refusals and database errors surface as exceptions.
            return result;
        }

        public override RepositoryFolder Get(string folderPath, IRepositoryUser user) {
            RepositoryFolder folder = null;
            // Guid.Parse throws on text that is not a guid; the empty guid, or one with no folder,
            // yields null.
            Guid? thisFolderGuid = Guid.Parse(folderPath);
            if (thisFolderGuid != Guid.Empty) {
                // Goes through the cache and applies the Read check, so a folder the user cannot
                // read throws rather than returning null.
                folder = GetFolder(thisFolderGuid.Value, user, this.repository.RepositorySecurityProvider());
            } 
            return folder;
        }

        public override RepositoryFolder Get(string parentFolderPath, string name, IRepositoryUser user) {
            RepositoryFolder folder = null;
            RepositorySecurityProvider securityProvider = this.repository.RepositorySecurityProvider();
            // The parent must parse as a guid; an empty guid skips the lookup and yields null.
            Guid parentFolderId = Guid.Parse(parentFolderPath);
            if (parentFolderId != Guid.Empty) {
                // Looks up by parent and name, for example parent P and "Reports" under the key
                // "P/REPORTS", loading from the database on a miss.
                folder = this.GetFromOrAddToCache(parentFolderId, name, () => this.GetFolderByNameUncached(name, parentFolderId, securityProvider));
                if (folder != null) {
                    // The Read check runs after the lookup, on cache hits too, so a cached folder
                    // is never handed to a user without Read.
                    bool hasPermission = securityProvider.HasPermission(user, folder.Id, PermissionType.Read);
                    if (!hasPermission) {
                        throw new RepositoryException(user.Name + " does not have permissions to view this folder", null, LogLevel.Warning);
                    }
                }
            }
            return folder;
        }

        public override RepositoryFolder GetSpecialFolder(FolderType folderType) {
            // Special folders are cached under the FolderType name and returned without any
            // permission check.
            return this.GetFromOrAddToCache(folderType, () => this.GetSpecialFolderUncached(folderType));
        }

        public override FolderContents ListContents(string path, IRepositoryUser user, string propertyName, string propertyValue, bool includeSerializedObject) {
            Contract.RequiresNotNullOrEmpty(path, "path");
            Contract.RequiresNotNull(user, "user");
            FolderContents contents = null;
            Guid pathGuid = Guid.Parse(path);
            if (pathGuid == Guid.Empty) {
                return null;
            }
            RepositorySecurityProvider securityProvider = this.repository.RepositorySecurityProvider();
            // GetFolder throws if the user lacks Read on the folder itself, so nothing inside it
            // is listed.
            RepositoryFolder parentFolder = GetFolder(pathGuid, user, securityProvider);
            // A folder that does not exist has no contents either, so null is returned as for
            // the empty guid.
            if (parentFolder == null) {
                return null;
            }
            using (DbConnection connection = this.repository.GetConnection()) {
                try {
                    connection.Open();
                    //folders
                    // ReSharper disable once RedundantNameQualifier
                    List<RepositoryFolder> folders = this.ListContentsSubFolders(connection, parentFolder);
                    folders.ForEach(
                        folder => {
                            AddToCache(folder);
                        }
                    );
                    // ReSharper disable once RedundantNameQualifier
                    List<RepositoryObjectDescriptor> objects = this.ListContentsObjects(connection, parentFolder, propertyName, propertyValue, includeSerializedObject);
                    // The ids of folders and objects are combined so permissions are checked in
                    // one call rather than one per item.
                    IEnumerable<Guid> foldersAndObjectIds = folders.Select(f => f.Id).Concat(objects.Select(o => o.Id));
                    if (foldersAndObjectIds.Any()) {
                        IEnumerable<Guid> permittedIds = securityProvider.HasPermission(user, foldersAndObjectIds, PermissionType.Read);
                        // Items the user cannot read are dropped from both lists; the id lists are
                        // only built from the readable set if at least one item exists, so an
                        // empty folder makes no permission call.
                        folders.RemoveAll(f => !permittedIds.Contains(f.Id));
                        objects.RemoveAll(o => !permittedIds.Contains(o.Id));
                    }
                    // Properties are loaded only for the objects that remain, which also keeps the
                    // IN list in ListContentsAddProperties from ever being empty.
                    if (objects.Any()) {
                        this.ListContentsAddProperties(connection, objects);
                    }
                    contents = new FolderContents(folders.AsEnumerable(), objects.AsEnumerable())
                    {
                        Path = parentFolder.Id.ToString(),
                        FolderName = parentFolder.Name,
                        Description = parentFolder.Description
                    };
                } catch (Exception ex) {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                } finally {
                    // The finally closes the connection on both success and failure before the
                    // using block disposes it.
                    connection.Close();
                }
            }

            return contents;
        }

        public override void Move(string path, string newPath, IRepositoryUser user) {
            // Both arguments are folder ids, the folder to move and its new parent; Guid.Parse
            // throws on text that is not a guid.
            Guid folderGuid = Guid.Parse(path);
            Guid newParentGuid = Guid.Parse(newPath);
            // The parsed guids are compared, so the same guid written with different case or
            // braces is refused too.
            if (folderGuid == newParentGuid) {
                throw new RepositoryException("You cannot move a folder into itself.", null, LogLevel.Warning);
            }
            if (folderGuid == Guid.Empty || newParentGuid == Guid.Empty) {
                throw new RepositoryException("Empty folder guid passed to Move.", null, LogLevel.Warning);
            }
            RepositorySecurityProvider securityProvider = this.repository.RepositorySecurityProvider();
            // The caller needs CreateModify on both the moved folder and the target parent.
            if (!securityProvider.HasPermission(user, folderGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to move this item.", null, LogLevel.Warning);
            }
            if (!securityProvider.HasPermission(user, newParentGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to alter the target folder.", null, LogLevel.Warning);
            }
            // Walking up from the target by parent id finds the folder when the target is one of
            // its subfolders, which would make the folder its own ancestor.
            for (Guid? ancestorId = newParentGuid; ancestorId != null; ancestorId = this.GetFolder(ancestorId.Value, new SystemUser(), securityProvider)?.ParentId) {
                if (ancestorId == folderGuid) {
                    throw new RepositoryException("You cannot move a folder into one of its subfolders.", null, LogLevel.Warning);
                }
            }
            RepositoryFolder folder = this.Get(path, user);
            // Only normal folders move; special folders such as the Users folder stay where they
            // are.
            if (folder.FolderType != FolderType.NormalFolder) {
                throw new RepositoryException("You cannot move a system folder, you can only move its contents.", null, LogLevel.Warning);
            }
            // The folder keeps its name unless the target already holds one with the same name, in
            // which case it becomes a "Copy of" name, even though this is a move.
            string newFolderName = this.GenerateUniqueName(newPath, folder);
            using (DbConnection connection = this.repository.GetConnection()) {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction()) {
                    try {
                        // One new folder version records both the new parent and the possibly
                        // changed name.
                        new RepositoryFolderUpdater(this.DatabaseConnection, folderGuid).SetParentId(newParentGuid).SetName(newFolderName)
                                    .SetDateModified(DateTime.UtcNow)
                                    .SetModifiedBy(user.Name)
                                    .Update(connection, transaction);
                        ((DatabaseRepositoryPermissionProvider)this.repository.Permissions).ClonePermissions(newParentGuid, folderGuid, new SystemUser(), null, connection, transaction);
                        transaction.Commit();
                    } catch (Exception ex) {
                        logger.LogError(ex, "An error occurred while trying to move " + path + " to " + newPath + ".");
                        transaction.Rollback();
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }
            }
            logger.LogInformation("Folder " + folder.Name + " moved to " + newPath + ".");
            // The move changes the folder's parent/NAME key and the path of every folder below it,
            // so the whole cache is cleared rather than only the folder's id entry.
            this.ClearCache();
        }

        public override RepositoryFolder Copy(string path, string newPath, IRepositoryUser user) {
            RepositoryFolder copiedFolder = null;
            Guid folderGuid = Guid.Parse(path);
            Guid newParentGuid = Guid.Parse(newPath);
            if (folderGuid == Guid.Empty || newParentGuid == Guid.Empty) {
                throw new RepositoryException("Empty folder guid passed to Copy.", null, LogLevel.Warning);
            }
            RepositorySecurityProvider securityProvider = this.repository.RepositorySecurityProvider();
            if (!securityProvider.HasPermission(user, folderGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to copy this item.", null, LogLevel.Warning);
            }
            if (!securityProvider.HasPermission(user, newParentGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to alter the target folder.", null, LogLevel.Warning);
            }
            RepositoryFolder folder = this.Get(path, user);
            if (folder.FolderType != FolderType.NormalFolder) {
                throw new RepositoryException("You cannot copy a system folder, you can only copy its contents.", null, LogLevel.Warning);
            }
            // The unique name applies to the top folder only; copied subfolders keep their own
            // names, which cannot clash inside a newly created folder.
            string newFolderName = this.GenerateUniqueName(newPath, folder);
            // The tree of readable folders and modifiable objects is read before the transaction
            // starts, so the copy reflects the source at that point.
            CopyTree copyTree = new CopyTree(folder.Id, user, this.repository);
            using (DbConnection connection = this.repository.GetConnection()) {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction()) {
                    try {
                        // The whole tree is created in one transaction, so a failure anywhere
                        // leaves no partial copy behind.
                        copiedFolder = this.CopyRecursive(newParentGuid, copyTree, newFolderName, folder.Description, user, connection, transaction, securityProvider);
                        transaction.Commit();
                    } catch (Exception ex) {
                        logger.LogError(ex, "An error occurred while trying to copy " + path + " to " + newPath + ".");
                        transaction.Rollback();
                        this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                        throw;
                    }
                }
            }
            logger.LogInformation("Folder " + folder.Name + " copied to " + newPath + ".");
            // Only the source's id entry and the all-folders list are dropped; the new folders are
            // not cached until they are next read.
            this.RemoveFromCache(folderGuid);
            return copiedFolder;
        }

        public override void Rename(string path, string newName, IRepositoryUser user) {
            // The name rule is checked before the id is parsed, so a bad name is refused even for
            // an empty or unknown id.
            CheckNameContract(newName);
            Guid folderGuid = Guid.Parse(path);
            if (folderGuid == Guid.Empty) {
                throw new RepositoryException("Empty folder guid passed to Rename.", null, LogLevel.Warning);
            }
            if (!this.repository.RepositorySecurityProvider().HasPermission(user, folderGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to alter this item", null, LogLevel.Warning);
            }
            new RepositoryFolderUpdater(this.DatabaseConnection, folderGuid).SetName(newName)
                        .SetDateModified(DateTime.UtcNow)
                        .SetModifiedBy(user.Name)
                        .Update(null, null);
            logger.LogInformation("Folder " + path + " renamed to " + newName + ".");
            // The rename changes the folder's parent/NAME key and the path of every folder below
            // it, so the whole cache is cleared rather than only the folder's id entry.
            this.ClearCache();
        }

        public override bool Exists(string parentFolderPath, string name) {
            // Lists as the system user, so a folder the caller cannot see still counts. The name
            // match ignores case; an empty or unknown parent gives null contents and therefore
            // false.
            FolderContents contents = this.ListContents(parentFolderPath, new SystemUser());
            return contents != null && contents.Folders.Any(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public override ICollection<RepositoryFolder> All() {
            // No user is given, so the list is not filtered by permission.
            return this.AllFoldersGetFromOrAddToCache(this.AllUncached);
        }

        public override void Edit(string path, string name, string description, IRepositoryUser user) {
            Guid folderGuid = Guid.Parse(path);
            if (folderGuid == Guid.Empty) {
                throw new RepositoryException("Empty folder guid passed to Edit.", null, LogLevel.Warning);
            }
            if (!this.repository.RepositorySecurityProvider().HasPermission(user, folderGuid, PermissionType.CreateModify)) {
                throw new RepositoryException(user.Name + " does not have permissions to alter this item", null, LogLevel.Warning);
            }
            // Name and description are both written each time, so a caller that only means to
            // change one must pass the current value of the other.
            new RepositoryFolderUpdater(this.DatabaseConnection, folderGuid).SetName(name)
                        .SetDateModified(DateTime.UtcNow)
                        .SetModifiedBy(user.Name)
                        .SetDescription(description)
                        .Update(null, null);
            logger.LogInformation("Edited folder " + path + ".");
            // The name may change, so the whole cache is cleared as for a rename.
            this.ClearCache();
        }

        private List<RepositoryFolder> ListContentsSubFolders(DbConnection connection, RepositoryFolder parentFolder) {
            List<RepositoryFolder> subFolders = new List<RepositoryFolder>();
            // The Description column is added only on schema version 9 or later, matching what
            // ExtractFolderProperties reads.
            string descriptionColumn = this.repository.RepositoryVersion >= DatabaseRepositoryFolderProvider.RepositoryVersionWithFolderDescriptions ? ", [Description]" : string.Empty;
            // The subquery picks the highest Version row for each folder id, so older versions of
            // a folder never appear, and rows whose latest version is deleted are left out.
            string sql = @"select [Id], [ParentId], [Name], [Version], [Type], [Deleted], [DeletedBy], [DateDeleted], [ModifiedBy], [DateModified]" + descriptionColumn + @"
                                    From RepositoryFolder r 
                                    where [ParentId] = @folderId and r.Version = (Select Max(Version) from RepositoryFolder v where r.Id = v.Id) and r.Deleted = 0";
            DbCommand cmd = this.repository.DbProviderFactory.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandText = sql;
            this.CommandParameters.Folders.AddFolderIdParameter(cmd, parentFolder.Id);
            using (DbDataReader reader = cmd.ExecuteReader()) {
                while (reader.Read()) {
                    RepositoryFolder folder = new RepositoryFolder();
                    this.ExtractFolderProperties(folder, reader);
                    // Children share the parent object passed in instead of loading it again.
                    folder.ParentFolder = parentFolder;
                    this.repository.ExtractRepositoryObjectAttributes(reader, folder);
                    subFolders.Add(folder);
                }
            }
            return subFolders;
        }

        private List<RepositoryObjectDescriptor> ListContentsObjects(DbConnection connection, RepositoryFolder parentFolder, string propertyName, string propertyValue, bool includeSerializedObject) {
            List<RepositoryObjectDescriptor> objects = new List<RepositoryObjectDescriptor>();
            string propFilteringSql = string.Empty;
            string propNameParam = this.repository.DatabaseConnection.FormatDbCommandParameterName(DatabaseRepositoryFolderProvider.PropertyNameParamName);
            string propValueParam = this.repository.DatabaseConnection.FormatDbCommandParameterName(DatabaseRepositoryFolderProvider.PropertyValueParamName);
            // Filtering needs a name that is not blank and a value that is not null; an empty
            // string value still filters, while a null value lists every object.
            bool includeProperties = !string.IsNullOrWhiteSpace(propertyName) && propertyValue != null;
            if (includeProperties) {
                // The inner join keeps only objects having a property row whose name and value
                // both match exactly.
                propFilteringSql = "Inner Join [RepositoryObjectProperty] rop on r.[Id] = rop.[RepositoryObjectId] and rop.[PropertyName] = " + propNameParam + " and rop.[PropertyValue] = " + propValueParam;
            }
            // Serialized object columns are read only when asked for, as CopyTree does, to keep
            // plain listings small.
            string serializedObjectColumns = includeSerializedObject ? ", [SerializedObject], [CompressedSerializedObject]" : "";
            string sql = @"select [Id], [Name], [FolderId], [Deleted], [Version], [DeletedBy], [DateDeleted], [ModifiedBy], [DateModified], [Type], [DateLastAccessed], [Comments]" + serializedObjectColumns + @"
                                            from RepositoryObject r                                             
                                            " + propFilteringSql + @"
                                            where [FolderId] = @folderId and r.Version = (Select Max(Version) from RepositoryObject v where r.Id = v.Id) and r.Deleted = 0";
            DbCommand cmd = repository.DbProviderFactory.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandText = sql;
            this.CommandParameters.Folders.AddFolderIdParameter(cmd, parentFolder.Id);
            if (includeProperties) {
                CommandParameters.Properties.AddPropertyNameParameter(cmd, PropertyNameParamName, propertyName);
                CommandParameters.Properties.AddPropertyValueParameter(cmd, PropertyValueParamName, propertyValue);
            }
            using (DbDataReader reader = cmd.ExecuteReader()) {
                while (reader.Read()) {
                    // includeSerializedObject must agree with the columns selected above, since
                    // the descriptor reader is told whether to expect them.
                    RepositoryObjectDescriptor desc = this.repository.ExtractRepositoryObjectDescriptor(reader, includeSerializedObject);
                    objects.Add(desc);
                }
            }
            return objects;
        }

        private void ListContentsAddProperties(DbConnection connection, List<RepositoryObjectDescriptor> objects) {
            using (DbCommand countCommand = connection.CreateCommand()) {
                int i = 0;
                List<string> propIdsAsParams = new List<string>();
                // Keyed by object id so each property row can be attached to its descriptor.
                Dictionary<Guid, RepositoryObjectDescriptor> objDict = objects.ToUniqueDictionary(o => o.Id);
                foreach (Guid id in objDict.Keys) {
                    // One parameter per object, named id0, id1 and so on, then formatted for the
                    // provider; three objects give three names joined into the IN list.
                    string paramName = this.repository.DatabaseConnection.DataSourceProperties.FormatCommandParameterName(string.Format("id{0}", i));
                    propIdsAsParams.Add(paramName);
                    CommandParameters.AddIdParameter(countCommand, id, paramName);
                    // The counter starts at zero, so the first parameter name is id0.
                    i++; //do it here because we're using i starting at zero
                }
                string allPropIdsParamsAsString = propIdsAsParams.JoinNonNullOrWhitespace(", ");
                string propSql = $@"Select [RepositoryObjectId], [PropertyName], [PropertyValue] from [RepositoryObjectProperty] where [RepositoryObjectId] in ({allPropIdsParamsAsString})";
                countCommand.CommandText = propSql;
                using (DbDataReader reader = countCommand.ExecuteReader()) {
                    while (reader.Read()) {
                        Guid id = reader.GetGuid("RepositoryObjectId");
                        // Columns 1 and 2 are PropertyName and PropertyValue in the order of the
                        // SELECT above, so the two must change together.
                        string key = reader.GetString(1);
                        string value = reader.GetString(2);
                        // Every row belongs to an object in the IN list, so the lookup finds a
                        // descriptor.
                        RepositoryObjectDescriptor obj = objDict[id];
                        obj.Properties.Add(key, value);
                    }
                }
            }
        }

        private RepositoryFolder CreateFolder(Guid parentFolderGuid, Guid? id, string name, IRepositoryUser user, FolderType folderType, 
                                              string description, DbConnection connection, DbTransaction transaction, RepositorySecurityProvider repositorySecurityProvider) {
            RepositoryFolder folder = new RepositoryFolder {
                                                               Name = name,
                                                               FolderType = folderType,
                                                               ModifiedBy = user.Name,
                                                               ParentId = parentFolderGuid,
                                                               ParentFolder = GetFolder(parentFolderGuid, user, repositorySecurityProvider, transaction),
                                                               DateModified = DateTime.UtcNow,
                                                               Description = description
                                                           };
            // A caller-supplied id replaces the one the new RepositoryFolder carries; otherwise
            // that one is kept.
            if (id.HasValue) {
                folder.Id = id.Value;
            } 
            // The row is written explicitly as not deleted, with the deletion fields cleared.
            new RepositoryFolderUpdater(this.DatabaseConnection, folder.Id).SetName(name).SetParentId(parentFolderGuid).SetType(folderType)
                        .SetModifiedBy(user.Name)
                        .SetDateModified(DateTime.UtcNow)
                        .SetDescription(description)
                        .SetDeleted(false)
                        .SetDateDeleted(null)
                        .SetDeletedBy(null)
                        .Update(connection, transaction);
            Permission clonePermission = new Permission {
                                                            PermissionType = PermissionType.Denied,
                                                            RepositoryObjectId = folder.Id,
                                                            ModifiedBy = user.Name,
                                                            DateModified = DateTime.UtcNow,
                                                            UserGroupId = user.Id
                                                        };
            ((DatabaseRepositoryPermissionProvider)this.repository.Permissions).ClonePermissions(parentFolderGuid, folder.Id, user, clonePermission, connection, transaction);
            logger.LogInformation($"Created folder {name} in {parentFolderGuid}.");
            return folder;
        }

        private bool RecursiveCheckCanDeleteFolderContents(FolderContents contents, IRepositoryUser user, RepositorySecurityProvider securityProvider) {
            bool canDelete = true;
            int folderCount = contents.Folders.Count();
            if (folderCount > 0) {
                // All direct subfolders are checked in one call; the check fails unless the number
                // of permitted ids equals the number of subfolders.
                canDelete = securityProvider.HasPermission(user, contents.Folders.Select(f => f.Id), PermissionType.CreateModify).Count() == folderCount;
            }
            IEnumerator<RepositoryFolder> enumerator = contents.Folders.GetEnumerator();
            // Recursion stops at the first subfolder whose contents fail, and later checks are
            // skipped once canDelete is false.
            while (canDelete && enumerator.MoveNext()) {
                // Each level is listed as the system user so hidden items are still checked.
                FolderContents innerContents = repository.Folders.ListContents(enumerator.Current.Id.ToString(), new SystemUser());
                canDelete = RecursiveCheckCanDeleteFolderContents(innerContents, user, securityProvider);
            }
            int objectCount = contents.RepositoryObjects.Count();
            // Objects at this level are checked only if every folder below passed.
            if (canDelete && objectCount > 0) {
                canDelete = securityProvider.HasPermission(user, contents.RepositoryObjects.Select(o => o.Id), PermissionType.CreateModify).Count() == objectCount;
            }
            return canDelete;
        }

        private void RecursiveDeleteFolderContents(Guid guid, FolderContents contents, IRepositoryUser user) {
            // Children are handled first, so a folder is marked deleted only after everything
            // below it.
            foreach (RepositoryFolder innerFolder in contents.Folders) {
                FolderContents innerContents = repository.Folders.ListContents(innerFolder.Id.ToString(), new SystemUser());
                RecursiveDeleteFolderContents(innerFolder.Id, innerContents, user);
            }
            List<Guid> guids = contents.RepositoryObjects.Select(o => o.Id).ToList();
            // The folder's own id is added so its permissions are fetched in the same call as
            // those of its objects.
            guids.Add(guid);
            Dictionary<Guid, IEnumerable<IRepositoryPermission>> repositoryObjectPermissions = repository.Permissions.GetPermissions(guids, includedDeleted: false);
            using (DbConnection connection = this.repository.GetConnection()) {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction()) {
                    // Per object, its permissions are marked deleted and then the object is
                    // deleted through the object provider, all on this level's transaction.
                    foreach (RepositoryObjectDescriptor repositoryObject in contents.RepositoryObjects) {
                        foreach (IRepositoryPermission permission in repositoryObjectPermissions[repositoryObject.Id]) {
                            new RepositoryPermissionUpdater(this.DatabaseConnection, permission.Id).SetDeleted(true).SetDeletedBy(user.Name)
                                                                                                   .SetDateDeleted(DateTime.UtcNow).SetComments("Deleted")
                                                                                                   .Update(connection, transaction);
                        }
                        ((DatabaseRepositoryObjectProvider)this.repository.RepositoryObjects).Delete(connection, repositoryObject.Id, user, transaction);
                    }
                    // The folder's own permissions are marked deleted before the folder row
                    // itself.
                    foreach (IRepositoryPermission permission in repositoryObjectPermissions[guid]) {
                        new RepositoryPermissionUpdater(this.DatabaseConnection, permission.Id).SetDeleted(true).SetDeletedBy(user.Name)
                                                                                               .SetDateDeleted(DateTime.UtcNow).SetComments("Deleted")
                                                                                               .Update(connection, transaction);
                    }
                    new RepositoryFolderUpdater(this.DatabaseConnection, guid).SetDeleted(true).SetDeletedBy(user.Name).SetDateDeleted(DateTime.UtcNow).Update(connection, transaction);
                    // Each folder commits separately, so folders deeper in the tree are already
                    // committed as deleted when a higher level runs.
                    transaction.Commit();
                }
            }
        }

        private RepositoryFolder GetSpecialFolderUncached(FolderType folderType) {
            // Normal folders have no special lookup; passing NormalFolder throws
            // ArgumentException.
            Contract.Requires<ArgumentException>(folderType != FolderType.NormalFolder, "folderType");
            RepositoryFolder folder = null;
            RepositorySecurityProvider repositorySecurityProvider = repository.RepositorySecurityProvider();
            ScriptProvider scriptProvider = new ScriptProvider();
            // The SQL text is loaded per database provider from a named repository script.
            string sql = scriptProvider.RepositoryScript(this.repository.DatabaseProviderName, "Folders.GetSpecialFolder.sql");
            using (DbConnection connection = this.repository.GetConnection()) {
                try {
                    connection.Open();
                    DbCommand cmd = this.repository.DbProviderFactory.CreateCommand();
                    cmd.Connection = connection;
                    cmd.CommandText = sql;
                    CommandParameters.Folders.AddFolderTypeParameter(cmd, folderType);
                    using (DbDataReader reader = cmd.ExecuteReader()) {
                        //you can only have one active one of each spceial folder
                        if (reader.Read() && !reader.GetBoolean("Deleted")) {
                            // ReSharper disable once RedundantNameQualifier
                            folder = new RepositoryFolder {
                                                              Id = reader.GetGuid("Id"),
                                                              FolderType = folderType,
                                                              Name = reader.GetString("Name")
                                                          };
                            this.repository.ExtractRepositoryObjectAttributes(reader, folder);
                            Guid parentId = reader.GetGuid("ParentId");
                            // An empty parent id means a top-level folder, so no parent is loaded.
                            if (parentId != Guid.Empty) {
                                folder.ParentFolder = GetFolder(parentId, new SystemUser(), repositorySecurityProvider);
                            }
                        }
                    }
                    connection.Close();
                } catch (Exception ex) {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
            return folder;
        }

        private RepositoryFolder GetFolderByNameUncached(string folderName, Guid parentFolderId, RepositorySecurityProvider repositorySecurityProvider) {
            RepositoryFolder folder = null;
            ScriptProvider scriptProvider = new ScriptProvider();
            string sql = scriptProvider.RepositoryScript(this.repository.DatabaseProviderName, "Folders.GetFolderByName.sql");
            using (DbConnection connection = this.repository.GetConnection()) {
                try {
                    connection.Open();
                    DbCommand cmd = this.repository.DbProviderFactory.CreateCommand();
                    cmd.Connection = connection;
                    cmd.CommandText = sql;
                    CommandParameters.Folders.AddFolderNameParameter(cmd, folderName);
                    CommandParameters.Folders.AddParentFolderIdParameter(cmd, parentFolderId);
                    using (DbDataReader reader = cmd.ExecuteReader()) {
                        if (reader.Read()) {
                            folder = new RepositoryFolder();
                            this.ExtractFolderProperties(folder, reader);
                            // The parent is loaded as the system user, through the cache, so the
                            // folder's chain up to the root is filled in.
                            if (folder.ParentId != null) {
                                folder.ParentFolder = GetFolder(folder.ParentId.Value, new SystemUser(), repositorySecurityProvider);
                            }
                        }
                    }
                    connection.Close();
                } catch (Exception ex) {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
            return folder;
        }

        private RepositoryFolder GetFolder(Guid folderId, IRepositoryUser user, RepositorySecurityProvider repositorySecurityProvider, DbTransaction transaction = null) {
            // ReSharper disable once RedundantNameQualifier
            RepositoryFolder folder = this.GetFromOrAddToCache(folderId, () => this.GetFolderUncached(folderId, repositorySecurityProvider, transaction));
            // Special folders are readable by everyone; other folders need Read, checked on every
            // call including cache hits. A folder that does not exist is returned as null.
            bool hasPermission = folder == null || folder.FolderType.IsSpecialFolder() || repositorySecurityProvider.HasPermission(user, folderId, PermissionType.Read);
            if (!hasPermission) {
                throw new RepositoryException(user.Name + " does not have permissions to view this folder", null, LogLevel.Warning);
            }
            return folder;
        }

        private RepositoryFolder GetFolderUncached(Guid folderId, RepositorySecurityProvider repositorySecurityProvider, DbTransaction transaction) {
            RepositoryFolder folder = new RepositoryFolder { Id = folderId };
            ScriptProvider scriptProvider = new ScriptProvider();
            // The description script is the default; older schemas fall back to the script without
            // the Description column.
            string sql = scriptProvider.RepositoryScript(this.repository.DatabaseProviderName, "Folders.GetFolderWithDescription.sql");
            if (repository.RepositoryVersion < RepositoryVersionWithFolderDescriptions) {
                sql = scriptProvider.RepositoryScript(this.repository.DatabaseProviderName, "Folders.GetFolder.sql");
            }
            DbConnection connection = null;
            // With a transaction the command runs on that transaction's connection, which this
            // method must neither open nor close.
            bool ownsConnection = transaction == null;
            try {
                if (ownsConnection) {
                    connection = this.repository.GetConnection();
                    connection.Open();
                } else {
                    connection = transaction.Connection;
                }
                DbCommand cmd = this.repository.DbProviderFactory.CreateCommand();
                cmd.Connection = connection;
                // The command must be enlisted in the pending transaction when one exists; it is
                // null otherwise.
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                CommandParameters.AddIdParameter(cmd, folderId);
                using (DbDataReader reader = cmd.ExecuteReader()) {
                    // When no row is found there is no folder, so null is returned and nothing is
                    // cached.
                    if (reader.Read()) {
                        this.ExtractFolderProperties(folder, reader);
                    } else {
                        folder = null;
                    }
                }
            } catch (Exception ex) {
                this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                throw;
            } finally {
                // Only a connection opened here is closed and disposed; one borrowed from a
                // transaction stays open for the caller.
                if (ownsConnection && connection != null) {
                    connection.Close();
                    connection.Dispose();
                }
            }
            // The parent is resolved after the connection is released, so walking up the chain
            // holds at most one owned connection at a time.
            if (folder?.ParentId != null) {
                // Parents load as the system user through GetFolder and its cache; a folder three
                // levels deep fills in three parents, each one loaded at most once while cached.
                folder.ParentFolder = GetFolder(folder.ParentId.Value, new SystemUser(), repositorySecurityProvider);
            }
            return folder;
        }

        private ICollection<RepositoryFolder> AllUncached() {
            ScriptProvider scriptProvider = new ScriptProvider();
            string sql = scriptProvider.RepositoryScript(this.repository.DatabaseProviderName, "Folders.GetAllFolders.sql");
            List<RepositoryFolder> folders = new List<RepositoryFolder>();
            using (DbConnection connection = this.repository.GetConnection()) {
                try {
                    DbCommand cmd = this.repository.DbProviderFactory.CreateCommand();
                    cmd.Connection = connection;
                    cmd.CommandText = sql;
                    connection.Open();
                    using (DbDataReader reader = cmd.ExecuteReader()) {
                        while (reader.Read()) {
                            RepositoryFolder folderProps = new RepositoryFolder();
                            // Folders in this list carry ParentId but no ParentFolder object, and
                            // lookups that find a folder in this cached list return it as is.
                            this.ExtractFolderProperties(folderProps, reader);
                            folders.Add(folderProps);
                        }
                    }
                    connection.Close();
                    return folders;
                } catch (Exception ex) {
                    this.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        private void ExtractFolderProperties(RepositoryFolder folder, DbDataReader reader) {
            folder.Id = reader.GetGuid("Id");
            folder.Name = reader.GetString("Name");
            folder.Version = reader.GetInt32("Version");
            // ParentId is read as nullable, null for a top-level folder.
            folder.ParentId = reader.GetNullableGuid("ParentId");
            this.repository.ExtractRepositoryObjectAttributes(reader, folder);                        
            // ReSharper disable once RedundantNameQualifier
            folder.FolderType = reader.GetEnum<FolderType>("Type");
            if (this.repository.RepositoryVersion >= RepositoryVersionWithFolderDescriptions) {
                // Reading Description relies on the query having selected it, which the version
                // test keeps in step with.
                folder.Description = reader.GetString("Description");
            }
        }

        /// <summary>
        /// A snapshot of a folder tree to copy: each node holds its folder id, name and
        /// description, the objects the user may modify, and child nodes for readable subfolders.
        /// </summary>
        private class CopyTree {
            public IEnumerable<RepositoryObjectDescriptor> RepositoryObjects { get; private set; }

            public IEnumerable<CopyTree> Folders { get; private set; }

            public string FolderName { get; private set; }

            public Guid FolderId { get; private set; }

            public string Description { get; private set; }

            public CopyTree(Guid folderId, IRepositoryUser user, DatabaseRepository repository) {
                this.FolderId = folderId;
                // Listing with the user's rights means subfolders and objects the user cannot read
                // are left out, and serialized objects are included so they can be copied.
                FolderContents folderContents = repository.Folders.ListContents(folderId.ToString(), user, propertyName: null, propertyValue: null, includeSerializedObject: true);
                this.FolderName = folderContents.FolderName;
                this.Description = folderContents.Description;
                RepositorySecurityProvider securityProvider = repository.RepositorySecurityProvider();
                List<RepositoryObjectDescriptor> copy = new List<RepositoryObjectDescriptor>(folderContents.RepositoryObjects.Count());
                if (folderContents.RepositoryObjects.Any()) {
                    IEnumerable<Guid> ids = folderContents.RepositoryObjects.Select(r => r.Id);
                    // Among readable objects, only those the user may also modify are copied,
                    // checked in one call per folder.
                    IEnumerable<Guid> canModify = securityProvider.HasPermission(user, ids, PermissionType.CreateModify);
                    copy.AddRange(folderContents.RepositoryObjects.Where(r => canModify.Contains(r.Id)));
                }
                this.RepositoryObjects = copy;
                List<CopyTree> childTree = new List<CopyTree>();
                foreach (RepositoryFolder folder in folderContents.Folders) {
                    // The constructor recurses, so building the root node lists the whole readable
                    // tree before the copy begins.
                    CopyTree tree = new CopyTree(folder.Id, user, repository);
                    childTree.Add(tree);
                }
                this.Folders = childTree;
            }
        }

        private string GenerateUniqueName(string newPath, RepositoryFolder existing) {
            // Names are compared against everything in the target, including folders the caller
            // cannot see.
            FolderContents contents = this.ListContents(newPath, new SystemUser());
            string newFolderName = existing.Name;
            int attempt = 0;
            // Example: for "Reports" where the target holds "Reports" and "Copy of Reports", the
            // first pass gives "Copy of Reports", the second "Copy of Reports 1", and the loop
            // ends when no name matches, ignoring case.
            while (contents.Folders.Any(r => r.Name.Equals(newFolderName, StringComparison.OrdinalIgnoreCase))) {
                if (attempt == 0) {
                    newFolderName = "Copy of " + existing.Name;
                } else {
                    newFolderName = $"Copy of {existing.Name} {attempt}";
                }
                attempt++;
            }
            return newFolderName;
        }

        private RepositoryFolder CopyRecursive(Guid parentFolderId, CopyTree copyTree, string newFolderName, string description, IRepositoryUser user, DbConnection connection, 
                                   DbTransaction transaction, RepositorySecurityProvider repositorySecurityProvider) {
            // The folder is created before its children, since their parent id is the new folder's
            // id.
            RepositoryFolder newFolder = this.CreateFolder(parentFolderId, null, newFolderName, user, FolderType.NormalFolder, description,
                                                                connection, transaction, repositorySecurityProvider);
            foreach (CopyTree tree in copyTree.Folders) {
                // Subfolders are copied depth-first with their own names and descriptions, on the
                // same connection and transaction.
                this.CopyRecursive(newFolder.Id, tree, tree.FolderName, tree.Description, user, connection, transaction, repositorySecurityProvider);
            }
            DatabaseRepositoryObjectProvider objectProvider = (DatabaseRepositoryObjectProvider)this.repository.RepositoryObjects;
            foreach (RepositoryObjectDescriptor objectDescriptor in copyTree.RepositoryObjects) {
                // Objects are copied into the new folder after its subfolders, still inside the
                // shared transaction.
                objectProvider.CopyRepositoryObject(newFolder.Id, objectDescriptor, user, connection, transaction);
            }
            return newFolder;
        }

        private void AddToCache(RepositoryFolder folder) {
            Contract.RequiresNotNull(folder, "folder");
            // A cache expiry of zero or less turns caching off, so nothing is stored.
            if (this.repository.CacheExpirySeconds > 0) {
                this.folderCache.Add(folder.Id.ToString(), folder, this.repository.CacheExpirySeconds);
                // The name key uses the upper-cased name, so lookups by any case of the same name
                // share one entry; a folder with no parent gets a key starting with "/".
                this.folderCache.Add($"{folder.ParentId}/{folder.Name.ToUpper()}", folder, this.repository.CacheExpirySeconds);
                // The all-folders list would miss the new or changed folder, so it is dropped
                // rather than patched.
                this.folderCache.Remove(AllFoldersCacheKey);
            }
        }

        private ICollection<RepositoryFolder> AllFoldersGetFromOrAddToCache(Func<ICollection<RepositoryFolder>> valueFunc) {
            ICollection<RepositoryFolder> result;
            if (this.repository.CacheExpirySeconds > 0) {
                // Loads the full list on a miss and keeps it for the expiry period.
                result = this.folderCache.AddOrGetItem(DatabaseRepositoryFolderProvider.AllFoldersCacheKey, valueFunc, this.repository.CacheExpirySeconds);
            } else {
                result = valueFunc();
            }
            return result;
        }

        private RepositoryFolder GetFromOrAddToCache(Guid folderId, Func<RepositoryFolder> valueFunc) {
            RepositoryFolder folder = null;
            if (this.repository.CacheExpirySeconds > 0) {
                ICollection<RepositoryFolder> cache;
                // When the full list is cached, it answers the lookup without touching the id key.
                bool cacheHit = this.folderCache.TryGetValue(AllFoldersCacheKey, out cache);
                if (cacheHit) {
                    folder = cache.FirstOrDefault(f => f.Id == folderId);
                }
                if (folder == null) {
                    // On a miss the loader runs and its result is stored under the folder id.
                    folder = this.folderCache.AddOrGetItem(folderId.ToString(), valueFunc, this.repository.CacheExpirySeconds);
                    if (folder != null) {
                        // A loaded folder is also stored under its parent/name key, so a later
                        // lookup by name finds it.
                        this.folderCache.Add($"{folder.ParentId}/{folder.Name.ToUpper()}", folder, this.repository.CacheExpirySeconds);
                    }
                }
            } else {
                folder = valueFunc();
            }
            return folder;
        }

        private RepositoryFolder GetFromOrAddToCache(Guid parentFolderId, string name, Func<RepositoryFolder> valueFunc) {
            RepositoryFolder folder = null;
            if (this.repository.CacheExpirySeconds > 0) {
                ICollection<RepositoryFolder> cache;
                bool cacheHit = this.folderCache.TryGetValue(AllFoldersCacheKey, out cache);
                if (cacheHit) {
                    // The list search compares names ignoring case, matching the upper-cased key
                    // used below.
                    folder = cache.FirstOrDefault(f => f.ParentId == parentFolderId && String.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                }
                if (folder == null) {
                    folder = this.folderCache.AddOrGetItem($"{parentFolderId}/{name.ToUpper()}", valueFunc, this.repository.CacheExpirySeconds);
                    if (folder != null) {
                        // A folder found by name is also stored under its id, so a later id lookup
                        // finds it.
                        this.folderCache.Add(folder.Id.ToString(), folder, this.repository.CacheExpirySeconds);
                    }
                }
            } else {
                folder = valueFunc();
            }
            return folder;
        }

        private RepositoryFolder GetFromOrAddToCache(FolderType folderType, Func<RepositoryFolder> valueFunc) {            
            RepositoryFolder folder = null;
            if (this.repository.CacheExpirySeconds > 0) {
                ICollection<RepositoryFolder> cache;
                bool cacheHit = this.folderCache.TryGetValue(AllFoldersCacheKey, out cache);
                if (cacheHit) {
                    folder = cache.FirstOrDefault(f => f.FolderType == folderType);
                }
                if (folder == null) {
                    // Special folders are stored under the enum name and not under id or name
                    // keys.
                    folder = this.folderCache.AddOrGetItem(folderType.ToString(), valueFunc, this.repository.CacheExpirySeconds);
                }
            } else {
                folder = valueFunc();
            }
            return folder;
        }

        private void ClearCache() {
            // Drops every entry, including id, name, type and all-folders keys.
            this.folderCache.Clear();
        }

        private void RemoveFromCache(Guid folderId) {
            // Leaves the parent/name key of the folder in place; only the id entry and the full
            // list go.
            this.folderCache.Remove(folderId.ToString());
            this.folderCache.Remove(DatabaseRepositoryFolderProvider.AllFoldersCacheKey);
        }

        private class RepositoryFolderInterim {
            public RepositoryFolder FolderNoParent { get; set; }

            public string ParentFolderId { get; set; }
        }

        #region IDisposable Support

        private bool disposedValue; // To detect redundant calls

        /// <summary>
        /// Disposes the cache once; later calls do nothing because the flag is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!this.disposedValue) {
                if (disposing) {
                    folderCache.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose() {
            this.Dispose(true);
            // No finalizer is declared here, so this only stops one from running in a derived
            // type.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
