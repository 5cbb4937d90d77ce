/*
 * Copies folders and repository objects from a source repository into a folder of a destination
 * repository. An import lists the source folder's contents and handles the selected subfolders
 * first: each is matched to a destination folder of the same name (ignoring case) or created, and
 * the importer recurses into it. It then clones the selected objects, points them at the
 * destination folder, settles name clashes by the configured policy and passes them to the
 * destination in one Import call per folder. A folder-creation failure is recorded in Result and
 * rethrown, while a repository error from Import is recorded and the run continues, so Result
 * gathers issues and the item count across all nested calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.Core.Repository.ImportExport
{
    public class RepositoryImporter
    {
        private readonly IQuasaRiaRepository destinationRepository;
        private readonly IQuasaRiaRepository sourceRepository;
        private readonly IRepositoryUser sourceRepositoryUser;
        private readonly IRepositoryUser destinationRepositoryUser;
        /// <summary>
        /// Decides what HandleNamingConflict does when a destination object has the same name as
        /// the clone but a different Id.
        /// </summary>
        private readonly ImportConflictResolutions importConflictResolution;

        public ImportExportResult Result { get; } = new ImportExportResult ();
        /// <summary>
        /// Compared with FolderType.Archive to decide whether destination objects with the same Id
        /// are being returned from an archive; the importer itself never changes it.
        /// </summary>
        public FolderType RootFolderType { get; set; } = FolderType.NormalFolder;

        public RepositoryImporter (IQuasaRiaRepository sourceRepository, IQuasaRiaRepository destinationRepository, IRepositoryUser sourceRepositoryUser, IRepositoryUser destinationRepositoryUser, ImportConflictResolutions importConflictResolution)
        {
            Contract.RequiresNotNull (sourceRepository, nameof (sourceRepository));
            Contract.RequiresNotNull (destinationRepository, nameof (destinationRepository));
            Contract.RequiresNotNull (sourceRepositoryUser, nameof (sourceRepositoryUser));
            Contract.RequiresNotNull (destinationRepositoryUser, nameof (destinationRepositoryUser));

            this.sourceRepository = sourceRepository;
            this.destinationRepository = destinationRepository;
            this.sourceRepositoryUser = sourceRepositoryUser;
            this.destinationRepositoryUser = destinationRepositoryUser;
            this.importConflictResolution = importConflictResolution;
        }

        /// <summary>
        /// Imports everything in the given contents, meaning every object and every folder that
        /// isn't a special folder, by building the Id list and handing it to the overload below.
        /// </summary>
        public async Task ImportAsync (FolderContents sourceFolderContents, RepositoryFolder destinationFolder)
        {
            Contract.RequiresNotNull (sourceFolderContents, nameof (sourceFolderContents));

            var itemIds = new List<Guid> (sourceFolderContents.Folders.Where (f => !f.FolderType.IsSpecialFolder ()).Select (f => f.Id));
            itemIds.AddRange (sourceFolderContents.RepositoryObjects.Select (r => r.Id));
            await ImportAsync (itemIds, sourceFolderContents, destinationFolder);
        }

        /// <summary>
        /// Imports into destinationFolder the part of sourceFolderContents whose Ids are in
        /// itemIds. Ids that match nothing in the contents are ignored, and an empty list does
        /// nothing.
        /// </summary>
        public async Task ImportAsync (IEnumerable<Guid> itemIds, FolderContents sourceFolderContents, RepositoryFolder destinationFolder)
        {
            Contract.RequiresNotNull (itemIds, nameof (itemIds));
            Contract.RequiresNotNull (sourceFolderContents, nameof (sourceFolderContents));
            Contract.RequiresNotNull (destinationFolder, nameof (destinationFolder));

            if (itemIds.Any ())
            {
                IocContainer.Instance.Get<IOldLogger> ().Debug<RepositoryImporter> ($"Importing items from folder '{sourceFolderContents.FolderName}' to folder '{destinationFolder.Name}'");
                // ToDictionary gives fast membership checks, and it throws ArgumentException if
                // itemIds contains the same Id twice.
                var itemIdDictionary = itemIds.ToDictionary (id => id);
                // Destination contents are listed once, under a new SystemUser rather than the
                // destination user, and reused for every conflict check in this call; objects
                // imported here aren't added to the listing.
                var destinationFolderContents = destinationRepository.Folders.ListContents (destinationFolder.Id.ToString (), new SystemUser (), null, null, true);

                // Folders are handled before objects, and each folder's whole subtree is awaited
                // before the next folder starts.
                foreach (var folder in sourceFolderContents.Folders)
                {
                    if (itemIdDictionary.ContainsKey (folder.Id))
                    {
                        await ImportFolderAsync (folder, destinationFolderContents);
                    }
                }

                // Objects are cloned so that changing FolderId and Name leaves the source
                // descriptors untouched. The query is deferred, so Any and the foreach each run it
                // and make their own clones; only the clones made by the foreach are imported.
                var clonedDescriptors = sourceFolderContents.RepositoryObjects.Where (r => itemIdDictionary.ContainsKey (r.Id)).Select (r => r.Clone ()).Cast<RepositoryObjectDescriptor> ();

                if (clonedDescriptors.Any ())
                {
                    var finalDescriptors = new List<RepositoryObjectDescriptor> ();

                    foreach (var clone in clonedDescriptors)
                    {
                        clone.FolderId = destinationFolder.Id;
                        var shouldImport = true;

                        // If importing from the system user or we have the system user as our destination then this is
                        // the "import user".  The security schema doesn't allow temporary access, so rather than allow
                        // access and then remove it later we will use this import user (system) instead.  As such, we
                        // need to overwrite objects that may exist with the same Id but have been modified by a different
                        // user as we are simply returning them to the system from the archive.
                        if (RootFolderType == FolderType.Archive && destinationRepositoryUser is SystemUser user && user.IsQuasaRiaImportUserIdentifier)
                        {
                            var destinationObject = destinationFolderContents.RepositoryObjects.FirstOrDefault (r => r.Id == clone.Id);
                            if (destinationObject != null)
                            {
                                // An archived object already in the destination is replaced,
                                // including when a different user last modified it.
                                shouldImport = true;
                            }
                        }

                        // HandleNamingConflict may delete a clashing destination object or rename
                        // the clone before deciding whether the clone is kept.
                        shouldImport = shouldImport && HandleNamingConflict (destinationFolderContents, clone);

                        if (shouldImport)
                        {
                            finalDescriptors.Add (clone);
                        }
                    }

                    // All kept objects go to the destination in one Import call made as the
                    // destination user. A RepositoryException is recorded as an error and the run
                    // carries on; any other exception propagates.
                    try
                    {
                        destinationRepository.RepositoryObjects.Import (finalDescriptors, destinationRepositoryUser);
                    }
                    catch (RepositoryException repEx)
                    {
                        Result.AddError (repEx.Message, repEx);
                    }

                    // Counts the descriptors handed to Import, whether or not that call threw.
                    Result.ItemCount += finalDescriptors.Count ();
                }
            }
        }

        /// <summary>
        /// Lists the source folder's contents as the source user, then imports the chosen Ids from
        /// that listing.
        /// </summary>
        public async Task ImportAsync (IEnumerable<Guid> itemIds, RepositoryFolder sourceFolder, RepositoryFolder destinationFolder)
        {
            Contract.RequiresNotNull (sourceFolder, nameof (sourceFolder));

            var sourceFolderContents = sourceRepository.Folders.ListContents (sourceFolder.Id.ToString (), sourceRepositoryUser, null, null, true);
            await ImportAsync (itemIds, sourceFolderContents, destinationFolder);
        }

        /// <summary>
        /// Walks from the folder up through ParentFolder and returns the type of the nearest
        /// Archive, UserArchive, UserFolder or Group folder, or Group if the chain ends without
        /// one. Example: a normal folder inside a UserArchive that sits inside an Archive gives
        /// UserArchive, because the nearer match stops the loop.
        /// </summary>
        public static FolderType GetImportExportSpecialFolderType (RepositoryFolder folder)
        {
            Contract.RequiresNotNull (folder, nameof (folder));

            var folderType = FolderType.Group;
            var parentFolder = folder;

            while (parentFolder != null)
            {
                if (parentFolder.FolderType == FolderType.Archive)
                {
                    folderType = FolderType.Archive;
                    break;
                }
                else if (parentFolder.FolderType == FolderType.UserArchive)
                {
                    folderType = FolderType.UserArchive;
                    break;
                }
                else if (parentFolder.FolderType == FolderType.UserFolder)
                {
                    folderType = FolderType.UserFolder;
                    break;
                }
                else if (parentFolder.FolderType == FolderType.Group)
                {
                    folderType = FolderType.Group;
                    break;
                }

                parentFolder = parentFolder.ParentFolder;
            }

            return folderType;
        }

        private async Task ImportFolderAsync (RepositoryFolder sourceFolder, FolderContents parentFolderContents)
        {
            // An existing destination folder with the same name, ignoring case, is reused whatever
            // its type, so the source contents are merged into it.
            var destinationFolder = parentFolderContents.Folders.FirstOrDefault (f => f.Name.Equals (sourceFolder.Name, StringComparison.OrdinalIgnoreCase));

            if (destinationFolder == null)
            {
                if (sourceFolder.FolderType.IsSpecialFolder ())
                {
                    destinationFolder = destinationRepository.Folders.GetSpecialFolder (sourceFolder.FolderType);
                }
                else
                {
                    IocContainer.Instance.Get<IOldLogger> ().Debug<RepositoryImporter> ($"Creating folder '{sourceFolder.Name}' in folder '{parentFolderContents.FolderName}' (Id: {parentFolderContents.Path})");
                    try
                    {
                        // New folders are always created as normal folders, taking only the name
                        // and description from the source. A failure is recorded and rethrown,
                        // which stops the whole import run.
                        destinationFolder = destinationRepository.Folders.Create (parentFolderContents.Path, sourceFolder.Name, destinationRepositoryUser, FolderType.NormalFolder, sourceFolder.Description);
                    }
                    catch (Exception e)
                    {
                        Result.AddError ("Could not create folder.", e);
                        throw;
                    }
                }
            }

            // Children are listed as the source user, and the recursive call goes through the
            // overload that skips special subfolders.
            var childContents = sourceRepository.Folders.ListContents (sourceFolder.Id.ToString (), sourceRepositoryUser, null, null, true);

            if (childContents != null)
            {
                await ImportAsync (childContents, destinationFolder);
            }
        }

        /// <summary>
        /// Returns false only when the policy is DoNotImport and the destination holds an object
        /// with the clone's name (ignoring case) but a different Id; a match on Id alone is not a
        /// conflict here. Overwrite deletes the clashing object at once, before the batch Import
        /// call. AppendNumberSuffix renames the clone against the names listed in the destination,
        /// and any other policy value imports the clone unchanged.
        /// </summary>
        private bool HandleNamingConflict (FolderContents destinationFolderContents, RepositoryObjectDescriptor clone)
        {
            var logger = IocContainer.Instance.Get<IOldLogger> ();

            var shouldImport = true;

            var matchingDescriptor = destinationFolderContents.RepositoryObjects.FirstOrDefault (r => r.Name.Equals (clone.Name, StringComparison.OrdinalIgnoreCase) && r.Id != clone.Id);
            if (matchingDescriptor != null)
            {
                if (importConflictResolution == ImportConflictResolutions.Overwrite)
                {
                    destinationRepository.RepositoryObjects.Delete (matchingDescriptor.Id.ToString (), destinationRepositoryUser);
                    logger.Warn<RepositoryImporter> ($"Overwriting object '{matchingDescriptor.Name}' ({matchingDescriptor.Id}) during import.");
                }
                else if (importConflictResolution == ImportConflictResolutions.AppendNumberSuffix)
                {
                    var siblingNames = destinationFolderContents.RepositoryObjects.Select (r => r.Name);
                    clone.Name = clone.Name.GenerateAutoNumberedName (siblingNames);
                    logger.Warn<RepositoryImporter> ($"Renaming object '{matchingDescriptor.Name}' to '{clone.Name}' during import as there is an item in the destination folder with the same name.");
                }
                else if (importConflictResolution == ImportConflictResolutions.DoNotImport)
                {
                    shouldImport = false;
                    logger.Warn<RepositoryImporter> ($"Not importing object '{matchingDescriptor.Name}' to '{clone.Name}' during import as there is an item in the destination folder with the same name.");
                }
            }

            return shouldImport;

        }
    }
}
