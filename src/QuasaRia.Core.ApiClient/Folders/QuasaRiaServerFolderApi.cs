/*
 * Client for the server's repository folder endpoints: delete, create, get, list contents, special
 * folders, rename, move, copy and list all. Each method builds a relative URL or an anonymous
 * request object and makes one blocking call through the controller base class. Path and property
 * values are escaped before they go into a query string. Create and delete share the bare base
 * path and are told apart by HTTP verb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.ApiClient.Folders
{
    public class QuasaRiaServerFolderApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/RepositoryFolders/";
        private const string CreateFolderUri = "Api/RepositoryFolders/";
        private const string DeleteFolderUri = "Api/RepositoryFolders/";
        private const string GetFolderUri = "Api/RepositoryFolders/Folder";
        private const string MoveFolderUri = "Api/RepositoryFolders/Move";
        private const string CopyFolderUri = "Api/RepositoryFolders/Copy";
        private const string SpecialFolderUri = "Api/RepositoryFolders/SpecialFolder";
        private const string SpecialFoldersUri = "Api/RepositoryFolders/SpecialFolders";
        private const string ListContentsUri = "Api/RepositoryFolders/ListContents";
        private const string RenameFolderUri = "Api/RepositoryFolders/Rename";
        private const string AllUrl = "Api/RepositoryFolders/All";

        public QuasaRiaServerFolderApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection)
        {
        }

        public QuasaRiaServerApiResult<bool> DeleteFolder(string path)
        {
            // Uri.EscapeDataString turns "Reports/Q1 Sales" into "Reports%2FQ1%20Sales", so the
            // whole path stays one query value.
            string url = $"Api/RepositoryFolders/?path={Uri.EscapeDataString(path)}";
            return ApiDelete(url);
        }

        public QuasaRiaServerApiResult<RepositoryFolderModel> Create(string parentFolderPath, string name, string description = null, bool isSysUser = false)
        {
            // Sent as the POST body; Description may be null and IsSysUser is false unless given.
            var request = new
            {
                ParentFolderPath = parentFolderPath,
                Name = name,
                Description = description,
                IsSysUser = isSysUser
            };

            return ApiPost<RepositoryFolderModel>(CreateFolderUri, request);
        }
        
        public QuasaRiaServerApiResult<RepositoryFolderModel> Get(string folderPath)
        {
            return ApiGet<RepositoryFolderModel>(GetFolderUri + "?folderPath=" + Uri.EscapeDataString(folderPath));
        }

        public QuasaRiaServerApiResult<FolderContentsModel> ListContents(string path, string propertyName = null, string propertyValue = null, bool includeSerializedObject = false)
        {
            var actualPath = path;

            // The path is always sent; the property filter is added only when both name and value
            // are non-blank, so a name without a value is dropped.
            var queryParams = $"path={Uri.EscapeDataString(actualPath)}";

            if (!string.IsNullOrWhiteSpace(propertyName) && !string.IsNullOrWhiteSpace(propertyValue))
            {
                queryParams += $"&propertyName={Uri.EscapeDataString(propertyName)}";
                queryParams += $"&propertyValue={Uri.EscapeDataString(propertyValue)}";
            }

            // bool.ToString yields "True" or "False", e.g. "&includeSerializedObject=False"; pass
            // true to get each item's serialized object, as the gateway lookup in the data
            // provider collection does.
            queryParams += $"&includeSerializedObject={includeSerializedObject.ToString()}";

            return ApiGet<FolderContentsModel>(ListContentsUri + "?" + queryParams);
        }

        public QuasaRiaServerApiResult<RepositoryFolderModel> GetSpecialFolder(FolderType folderType)
        {
            // The enum name goes into the query as is, e.g. FolderType.GatewaysFolder gives
            // "?FolderType=GatewaysFolder".
            return ApiGet<RepositoryFolderModel>(SpecialFolderUri + "?FolderType=" + folderType.ToString());
        }

        public QuasaRiaServerApiResult<IEnumerable<RepositoryFolderModel>> GetSpecialFolders(IEnumerable<FolderType> folderTypes)
        {
            // Enum names are joined with a pipe, so two types become "First|Second" in a single
            // FolderTypes parameter; the value is not URL-escaped.
            var folderTypesString = folderTypes.Select(s => s.ToString()).JoinNonNullOrWhitespace("|");
            return ApiGet<IEnumerable<RepositoryFolderModel>>(SpecialFoldersUri + "?FolderTypes=" + folderTypesString);
        }

        public QuasaRiaServerApiResult<NullApiResult> Rename(string path, string newName)
        {
            var request = new
            {
                Path = path,
                NewName = newName
            };
            // Rename and Move use PUT and expect no payload back; Copy below uses POST and returns
            // the model of the new folder.
            return ApiPut<NullApiResult>(RenameFolderUri, request);
        }

        public QuasaRiaServerApiResult<NullApiResult> Move(string path, string newParentFolder)
        {
            var request = new
            {
                Path = path,
                NewParentFolder = newParentFolder
            };

            return ApiPut<NullApiResult>(MoveFolderUri, request);
        }

        public QuasaRiaServerApiResult<RepositoryFolderModel> Copy(string path, string newParentFolder)
        {
            var request = new
            {
                Path = path,
                NewParentFolder = newParentFolder
            };

            return ApiPost<RepositoryFolderModel>(CopyFolderUri, request);
        }

        public QuasaRiaServerApiResult<List<RepositoryFolderModel>> All()
        {
            return ApiGet<List<RepositoryFolderModel>>(AllUrl);
        }
    }
}
