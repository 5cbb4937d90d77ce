/*
 * Builds request URLs and bodies for the server's permission endpoints and hands them to the base
 * class's synchronous get and post helpers. Retrieving permissions for one object goes through the
 * multi-object overload, which repeats the ids query parameter once per id. Saving posts a list of
 * user-group permission models to either the plain or the cascading endpoint. The permission check
 * sends group, object and permission type as query values and reads back a boolean.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.ApiClient.Models.Permissions;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Security.Permissions;

namespace QuasaRia.Core.ApiClient.Permissions
{
    public class PermissionsApi : QuasaRiaServerControllerApi
    {
        private const string PermissionsUrl = "Api/Permissions";
        private const string CascadePermissionsUrl = "Api/Permissions/SaveAndCascadePermissions";
        private const string HasPermissionUrl = "Api/Permissions/HasPermission";
        const string idParameterName = "ids";

        public PermissionsApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }
        
        public QuasaRiaServerApiResult<RetrievePermissionsModel> RetrievePermissions(Guid objectId)
        {
            // Wraps the single id in a one-element array so both overloads build the URL the same
            // way.
            return RetrievePermissions(new[] { objectId });
        }
        
        
        public QuasaRiaServerApiResult<RetrievePermissionsModel> RetrievePermissions(IEnumerable<Guid> objectIds)
        {
            string url = ConstructUrlForRetrievePermissions(objectIds);
            return ApiGet<RetrievePermissionsModel>(url);
        }
        
        public QuasaRiaServerApiResult<NullApiResult> SavePermissions(List<UserGroupPermissionsModel> saveModel)
        {
            string url = PermissionsUrl;
            return ApiPost<NullApiResult>(url, saveModel);
        }
        
        /// <summary>
        /// Sends the same body shape as SavePermissions; only the endpoint differs.
        /// </summary>
        public QuasaRiaServerApiResult<NullApiResult> SaveAndCascadePermissions(List<UserGroupPermissionsModel> saveModel)
        {
            string url = CascadePermissionsUrl;
            return ApiPost<NullApiResult>(url, saveModel);
        }

        public QuasaRiaServerApiResult<bool> HasPermission(Guid userGroupId, Guid repositoryObjectId, PermissionType permissionType)
        {
            string url = ConstructUrlForHasPermissions(userGroupId, repositoryObjectId, permissionType);
            return ApiGet<bool>(url);
        }

        static string ConstructUrlForRetrievePermissions(IEnumerable<Guid> objectIds)
        {
            // Join places the separator between ids only, so for ids a and b it gives "a&ids=b",
            // and the next line yields "Api/Permissions?ids=a&ids=b". An empty sequence gives
            // "Api/Permissions?ids=" with no value.
            string id_params = string.Join("&" + idParameterName + "=", objectIds);
            return PermissionsUrl + "?" + idParameterName + "=" + id_params;
        }
        
        static string ConstructUrlForHasPermissions(Guid userGroupId, Guid repositoryObjectId, PermissionType permissionType)
        {
            // Guids are written in their default hyphenated form, and permissionType is written by
            // the enum's ToString, which is its member name for a defined value.
            string url_parameters = $"userGroupId={userGroupId}&repositoryObjectId={repositoryObjectId}&permissionType={permissionType}";
            return HasPermissionUrl + "?" + url_parameters;
        }

    }
}
