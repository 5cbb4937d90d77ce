/*
 * Loads, shows and saves the permissions that users and groups hold on one or more repository
 * objects. Callers construct it with a single object or a list, then call Initialize to fetch from
 * the API and fill Permissions with one row per user or group. With several objects, a row reads
 * Mixed when their permissions differ. When a folder is included, Validate asks whether to apply
 * changes to subfolders and stores the answer, which Save then uses to choose a plain or a
 * cascading save. Save sends only rows that changed, are enabled and are not Mixed, each carrying
 * one entry per object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using QuasaRia.Core;
using QuasaRia.Core.ApiClient.Models.Permissions;
using QuasaRia.Core.ApiClient.Permissions;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.GenericModels;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.Permissions;
using QuasaRia.Core.Validation;

namespace QuasaRia.UI.WPF.ViewModels.Permissions
{
    public class PermissionsViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Never empty, since both constructors require at least one object. It is stored as given,
        /// so a lazily evaluated sequence is enumerated again by each Count, Select and loop.
        /// </summary>
        private readonly IEnumerable<NameAndId> repositoryObjects;
        private readonly PermissionsApi api;
        private readonly bool includesFolder;
        /// <summary>
        /// Defaults to false and changes only in Validate, and only when includesFolder is true.
        /// </summary>
        private bool applyToSubfolders;

        public string DescriptionText
        {
            get
            {
                string itemsText = "";

                // Up to five objects are listed by name. For example, three objects named A, B and
                // C read "Set permissions for: A, B, C"; six or more read "Multiple items ...".
                if (repositoryObjects.Count() <= 5)
                {
                    itemsText = String.Join(", ", repositoryObjects.Select(x => x.Name));
                }
                else
                {
                    itemsText = "Multiple items ...";
                }

                return $"Set permissions for: {itemsText}";
            }
        }

        public ObservableCollection<PermissionViewModel> Permissions { get; } = 
            new ObservableCollection<PermissionViewModel>();

        public PermissionsViewModel(Guid objectId, string name, PermissionsApi api, bool isFolder = false)
        {
            Contract.Requires<InvalidOperationException>(
                objectId != Guid.Empty, nameof(objectId));
            Contract.RequiresNotNullOrEmpty(name, nameof(name));
            Contract.RequiresNotNull(api, nameof(api));

            // Wrapping the one object in a list lets the rest of the class treat one object and
            // many objects the same way.
            NameAndId repositoryObject = new NameAndId() { Name = name, Id = objectId };
            this.repositoryObjects = new List<NameAndId>() { repositoryObject };

            this.api = api;
            this.includesFolder = isFolder;
        }

        public PermissionsViewModel(
            IEnumerable<NameAndId> repositoryObjects, PermissionsApi api, bool includesFolder = false)
        {
            Contract.RequiresNotNull(repositoryObjects, nameof(repositoryObjects));
            Contract.RequiresNotNull(api, nameof(api));
            Contract.Requires<InvalidOperationException>(repositoryObjects.Any(), 
                "At least 1 repositoryObject must be supplied.");

            this.repositoryObjects = repositoryObjects;
            this.api = api;
            this.includesFolder = includesFolder;
        }

        /// <summary>
        /// Rebuilds Permissions from the server on each call; throws if the API call fails or
        /// returns no result.
        /// </summary>
        public void Initialize()
        {
            var model = LoadPermissionDataFromApi(api);
            LoadPermissionItems(model);
        }

        /// <summary>
        /// If Validate never ran, applyToSubfolders is still false and the non-cascading save is
        /// used.
        /// </summary>
        public void Save()
        {
            var postModel = CreateSaveModel();

            // The flag holds the answer given at the most recent Validate.
            if (applyToSubfolders)
            {
                api.SaveAndCascadePermissions(postModel);
            }
            else
            {
                api.SavePermissions(postModel);
            }
        }

        /// <summary>
        /// Always returns no messages; its only effect is the subfolder question, asked only when a
        /// folder is included. Any answer other than Yes clears the flag.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var factory = IocContainer.Instance.Get<UIFactory>();
            if (includesFolder)
            {
                MessageBoxResult result = factory.ShowMessageBox(
                    "Do you wish to apply these change to all subfolders and their contents?",
                    "Apply To Subfolders",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    applyToSubfolders = true;
                }
                else
                {
                    applyToSubfolders = false;
                }
            }
            

            return Enumerable.Empty<ValidationMessage>();
        }

        private RetrievePermissionsModel LoadPermissionDataFromApi(PermissionsApi api)
        {
            // All object ids go in one request.
            IEnumerable<Guid> ids = repositoryObjects.Select(x => x.Id);
            var result = api.RetrievePermissions(ids);
            // A failed call throws with the text from GetErrorMessage, given a default message; a
            // successful call with a null result also throws.
            if (!result.ResultOk)
            {
                throw new Exception(result.GetErrorMessage("An error occurred while retrieving the permissions."));
            }

            if (result.Result == null)
            {
                throw new Exception("No permissions were retreived from QuasaRia Server.");
            }

            return result.Result;
        }

        private void LoadPermissionItems(RetrievePermissionsModel permissionsModel)
        {
            // Computed once, so every row is built the same way: one object keeps inherited
            // permission text, several objects do not.
            bool isMultipleRepositoryObject = repositoryObjects.Count() > 1;

            Permissions.Clear();

            foreach (var userGroupPermissionModel in permissionsModel.UserGroupPermissions)
            {
                bool isUser = false;
                // Each id is looked up first among groups, then among users. Single throws if the
                // id is in neither list or matches more than one user, and SingleOrDefault throws
                // on duplicate group ids.
                var userGroupModel = permissionsModel.Groups
                    .SingleOrDefault(x => x.Id == userGroupPermissionModel.UserGroupId);
                
                if (userGroupModel == null)
                {
                    isUser = true;
                    userGroupModel = permissionsModel.Users.Single(x => x.Id == userGroupPermissionModel.UserGroupId);
                }

                if (isMultipleRepositoryObject)
                {
                    AddPermissionFromMultipleRepositoryObjects(userGroupPermissionModel, userGroupModel, isUser);
                }
                else
                {
                    AddPermissionFromSingleRepositoryObject(userGroupPermissionModel, userGroupModel, isUser);
                }
            }
        }

        private void AddPermissionFromSingleRepositoryObject(UserGroupPermissionsModel userGroupPermissionModel,
            Core.ApiClient.Models.Security.UserGroups.UserGroupModel userGroupModel, bool isUser)
        {
            // With one object requested, Single demands exactly one object permission per row;
            // none or more throws.
            var objectPermission = userGroupPermissionModel.ObjectPermissions.Single();
            var permissionType = ConvertPermission(objectPermission.Permission);

            var permissionViewModel = new PermissionViewModel()
            {
                UserGroupId = userGroupPermissionModel.UserGroupId,
                CurrentOption = permissionType,
                OriginalOption = permissionType,
                InheritedPermissions = objectPermission.InheritedPermissions,
                IsUser = isUser,
                Name = userGroupModel.Name,
                IsEnabled = !userGroupPermissionModel.IsDisabled
            };

            Permissions.Add(permissionViewModel);
        }

        private void AddPermissionFromMultipleRepositoryObjects(UserGroupPermissionsModel userGroupPermissionModel,
            Core.ApiClient.Models.Security.UserGroups.UserGroupModel userGroupModel, bool isUser)
        {
            // First throws if the row has no object permissions. For example, permission A on all
            // three objects gives A, while A on two and B on one gives Mixed.
            var firstItemPermissionType = userGroupPermissionModel.ObjectPermissions.First().Permission;

            PermissionViewPermissionType permissionType;
            bool allPermissionsSameType = userGroupPermissionModel.ObjectPermissions.All(
                x => x.Permission == firstItemPermissionType);
            
            if (allPermissionsSameType)
            {
                permissionType = ConvertPermission(firstItemPermissionType);
            }
            else
            {
                permissionType = PermissionViewPermissionType.Mixed;
            }

            // One row stands for several objects, so no single object's inherited text is shown.
            var permissionViewModel = new PermissionViewModel()
            {
                UserGroupId = userGroupPermissionModel.UserGroupId,
                CurrentOption = permissionType,
                OriginalOption = permissionType,
                InheritedPermissions = null,
                IsUser = isUser,
                Name = userGroupModel.Name,
                IsEnabled = !userGroupPermissionModel.IsDisabled
            };

            Permissions.Add(permissionViewModel);
        }

        private List<UserGroupPermissionsModel> CreateSaveModel()
        {
            var postModel = new List<UserGroupPermissionsModel>();

            foreach (var item in Permissions)
            {
                // Skips unchanged rows, disabled rows and rows still at Mixed; the Mixed check
                // also keeps ConvertPermission below from throwing. For example, a row loaded as
                // Mixed and left alone is skipped as unchanged, but once changed to a concrete
                // value it is sent.
                if (item.CurrentOption == item.OriginalOption || 
                    !item.IsEnabled ||
                    item.CurrentOption == PermissionViewPermissionType.Mixed) continue;

                // IsDisabled is always sent as false, since only enabled rows get this far.
                var permissionPostModel = new UserGroupPermissionsModel()
                {
                    IsDisabled = false,
                    UserGroupId = item.UserGroupId,
                    ObjectPermissions = new List<UserGroupObjectPermissionModel>()
                };

                // The chosen permission is written for every object, so saving a row that was
                // Mixed makes all objects match.
                foreach (var repositoryObject in repositoryObjects)
                {
                    var objectPermission = new UserGroupObjectPermissionModel()
                    {
                        Permission = ConvertPermission(item.CurrentOption),
                        RepositoryObject = repositoryObject,
                        UserGroupId = item.UserGroupId,
                    };

                    permissionPostModel.ObjectPermissions.Add(objectPermission);
                }

                postModel.Add(permissionPostModel);
            }

            return postModel;
        }

        /// <summary>
        /// The two overloads map between the API and view enums through Mappings; only the
        /// view-to-API direction rejects Mixed.
        /// </summary>
        private static PermissionViewPermissionType ConvertPermission(PermissionType permission)
        {
            return Mappings.Map<PermissionViewPermissionType>(permission);
        }
        
        private static PermissionType ConvertPermission(PermissionViewPermissionType permission)
        {
            if (permission == PermissionViewPermissionType.Mixed)
            {
                throw new InvalidOperationException($"Cannot convert enum Type {PermissionViewPermissionType.Mixed} to {nameof(PermissionType)}");
            }
            
            return Mappings.Map<PermissionType>(permission);
        }
    }
}
