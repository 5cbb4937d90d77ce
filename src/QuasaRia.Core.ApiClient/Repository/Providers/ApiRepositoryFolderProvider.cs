/*
 * Carries out repository folder operations by calling QuasaRiaServerFolderApi. Each call goes
 * through ApiProvider.Execute, which turns a failed result into an ApiRepositoryException labelled
 * "RepositoryFolders.*". The server's folder models are then mapped into the core RepositoryFolder
 * and FolderContents types. The IRepositoryUser arguments are mostly not sent to the server;
 * Create uses the user only to tell whether it is a SystemUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public class ApiRepositoryFolderProvider : ApiProvider, IRepositoryFolderProvider
    {
        private readonly QuasaRiaServerFolderApi folderApi;

        public ApiRepositoryFolderProvider(QuasaRiaServerFolderApi folderApi)
        {
            this.folderApi = folderApi;
        }

        public RepositoryFolder Copy(string path, string newPath, IRepositoryUser user)
        {
            // Only the two paths reach the server, and the copied folder it returns is mapped to a
            // RepositoryFolder.
            return Execute(() => folderApi.Copy(path, newPath), "RepositoryFolders.Copy").Map<RepositoryFolder>();
        }

        public RepositoryFolder Create(string parentFolderPath, string name, IRepositoryUser user, FolderType folderType = FolderType.UserFolder, string description = null, Guid? id = null)
        {
            // The server receives the parent path, the name, the description, and a flag that is
            // true only when the user is a SystemUser. The folder type and id arguments are not
            // part of the request.
            return Execute(() => folderApi.Create(parentFolderPath, name, description, user is SystemUser), "RepositoryFolders.Create").Map<RepositoryFolder>();
        }

        public RepositoryFolder CreateFolderForNewUser(IRepositoryUser newUser, IRepositoryUser createdBy)
        {
            throw new NotImplementedException();
        }

        public bool DeleteFolder(string path, IRepositoryUser user)
        {
            return Execute(() => folderApi.DeleteFolder(path), "RepositoryFolders.Delete");
        }

        public bool Exists(string parentFolderPath, string name)
        {
            throw new NotImplementedException();
        }

        public RepositoryFolder Get(string folderPath, IRepositoryUser user)
        {
            return Execute(() => folderApi.Get(folderPath), "RepositoryFolders.Get").Map<RepositoryFolder>();
        }

        public RepositoryFolder Get(string parentFolderPath, string name, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public RepositoryFolder GetSpecialFolder(FolderType folderType)
        {
            return Execute(() => folderApi.GetSpecialFolder(folderType), "RepositoryFolders.GetSpecialFolder").Map<RepositoryFolder>();
        }

        public FolderContents ListContents(string path, IRepositoryUser user)
        {
            // Passing four arguments binds to the overload below with null filters and
            // includeSerializedObject left false. Calling with just two arguments would bind back
            // to this method, because C# prefers the overload with no omitted optional parameters.
            return ListContents(path, user, null, null);
        }

        public FolderContents ListContents(string path, IRepositoryUser user, string propertyName = null, 
                                           string propertyValue = null, bool includeSerializedObject = false)
        {
            var folderModel = Execute(() => folderApi.ListContents(path, propertyName, propertyValue, includeSerializedObject), "RepositoryFolders.ListContents");

            // Maps the server's folder model into the core FolderContents type once Execute has
            // confirmed success.
            return folderModel.Map<FolderContents>();
        }

        public void Move(string path, string newPath, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public void Rename(string path, string newName, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public void Edit(string path, string name, string description, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public ICollection<RepositoryFolder> All()
        {
            // Each server folder is mapped on its own, and ToList materializes the mappings before
            // returning so the caller gets a finished collection.
            return Execute(() => folderApi.All(), "RepositoryFolders.All").Select(x => x.Map<RepositoryFolder>()).ToList();
        }
    }
}
