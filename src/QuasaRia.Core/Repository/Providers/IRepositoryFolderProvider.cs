/*
 * Defines the contract a repository backend meets for folder storage. Folders are addressed either
 * by a path string or by a parent path plus a name. Most members take the acting IRepositoryUser,
 * so an implementation can scope the work to that user. Exists, GetSpecialFolder and All take no
 * user.
 */
using QuasaRia.Core.Repository.Folders;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Providers;

public interface IRepositoryFolderProvider
{
    bool DeleteFolder(string path, IRepositoryUser user);
    /// <summary>
    /// Optional arguments default to FolderType.NormalFolder, a null description and a null id.
    /// </summary>
    RepositoryFolder Create(string parentFolderPath, string name, IRepositoryUser user, FolderType folderType = FolderType.NormalFolder, string description = null, Guid? id = null);
    RepositoryFolder CreateFolderForNewUser(IRepositoryUser newUser, IRepositoryUser createdBy);
    RepositoryFolder Get(string folderPath, IRepositoryUser user);
    RepositoryFolder Get(string parentFolderPath, string name, IRepositoryUser user);
    FolderContents ListContents(string path, IRepositoryUser user);
    /// <summary>
    /// Both ListContents overloads accept (path, user). A call with only those two arguments binds
    /// to the two-parameter overload, because C# prefers a candidate that needs no default values.
    /// </summary>
    FolderContents ListContents(string path, IRepositoryUser user, string propertyName = null, string propertyValue = null, bool includeSerializedObject = false);
    RepositoryFolder GetSpecialFolder(FolderType folderType);
    void Rename(string path, string newName, IRepositoryUser user);
    void Edit(string path, string name, string description, IRepositoryUser user);
    void Move(string path, string newPath, IRepositoryUser user);
    RepositoryFolder Copy(string path, string newPath, IRepositoryUser user);
    bool Exists(string parentFolderPath, string name);
    ICollection<RepositoryFolder> All();
}
