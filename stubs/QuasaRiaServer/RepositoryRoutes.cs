using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace QuasaRiaServer
{
    /// <summary>
    /// Api/RepositoryFolders, Api/RepositoryObjects, Api/Relationships and Api/Permissions, with the
    /// paths, queries and bodies that 007's folder, object, relationship and permission APIs send.
    /// </summary>
    public static class RepositoryRoutes
    {
        public static void MapRepository(this IEndpointRouteBuilder app, JsonStore store, Repository repo)
        {
            // Folders
            app.On(store, "POST", "Api/RepositoryFolders", c =>
            {
                JObject parent = repo.Folder(Json.Id(c.B("ParentFolderPath")));
                string name = c.B("Name");
                if (parent == null || string.IsNullOrWhiteSpace(name))
                {
                    return Json.Fail("A parent folder and a name are required.");
                }

                if (repo.Level(c.User, (Guid)parent["Id"]) < 2)
                {
                    return Results.StatusCode(403);
                }

                if (repo.ChildFolders((Guid)parent["Id"]).Any(f => string.Equals((string)f["Name"], name, StringComparison.OrdinalIgnoreCase)))
                {
                    return Results.Conflict($"A folder named '{name}' already exists.");
                }

                JObject folder = repo.NewFolder((Guid)parent["Id"], name, "UserFolder", c.B("Description"), false, c.UserName);
                repo.Save();
                return Json.Ok(repo.FolderModel(folder, c.User, true));
            });
            app.On(store, "DELETE", "Api/RepositoryFolders", c => Change(repo, c, repo.Folder(Json.Id(c.Q("path"))), 2, f =>
            {
                if ((bool)f["IsSpecial"])
                {
                    return Json.Fail("Special folders can't be deleted.");
                }

                repo.DeleteFolder(f, c.UserName);
                return Json.Ok(true);
            }));
            app.On(store, "GET", "Api/RepositoryFolders/Folder", c => Read(repo, c, repo.Folder(Json.Id(c.Q("folderPath"))), f => repo.FolderModel(f, c.User, true)));
            app.On(store, "GET", "Api/RepositoryFolders/ListContents", c => Read(repo, c, repo.Folder(Json.Id(c.Q("path"))),
                f => repo.Contents(f, c.Q("propertyName"), c.Q("propertyValue"), c.QBool("includeSerializedObject"), c.User)));
            app.On(store, "GET", "Api/RepositoryFolders/SpecialFolder", c => Special(repo, c, new[] { c.Q("FolderType") }, false));
            app.On(store, "GET", "Api/RepositoryFolders/SpecialFolders", c => Special(repo, c, (c.Q("FolderTypes") ?? "").Split('|'), true));
            app.On(store, "GET", "Api/RepositoryFolders/All", c => Json.Ok(new JArray(repo.Folders.OfType<JObject>()
                .Where(f => !(bool)f["Deleted"] && repo.Level(c.User, (Guid)f["Id"]) >= 1).Select(f => repo.FolderModel(f, c.User, false)))));
            app.On(store, "PUT", "Api/RepositoryFolders/Rename", c => Change(repo, c, repo.Folder(Json.Id(c.B("Path"))), 2, f =>
            {
                if (repo.ChildFolders((Guid)f["ParentId"]).Any(s => s != f && string.Equals((string)s["Name"], c.B("NewName"), StringComparison.OrdinalIgnoreCase)))
                {
                    return Results.Conflict($"A folder named '{c.B("NewName")}' already exists.");
                }

                Touch(f, c);
                f["Name"] = c.B("NewName");
                return Results.Ok();
            }, true));
            app.On(store, "PUT", "Api/RepositoryFolders/Move", c => Change(repo, c, repo.Folder(Json.Id(c.B("Path"))), 2, f =>
            {
                JObject target = repo.Folder(Json.Id(c.B("NewParentFolder")));
                if (target == null || repo.IsInside((Guid)target["Id"], (Guid)f["Id"]))
                {
                    return Json.Fail("The folder can't be moved there.");
                }

                Touch(f, c);
                f["ParentId"] = target["Id"];
                return Results.Ok();
            }, true));
            app.On(store, "POST", "Api/RepositoryFolders/Copy", c => Change(repo, c, repo.Folder(Json.Id(c.B("Path"))), 1, f =>
            {
                JObject target = repo.Folder(Json.Id(c.B("NewParentFolder")));
                if (target == null || repo.IsInside((Guid)target["Id"], (Guid)f["Id"]) || repo.Level(c.User, (Guid)target["Id"]) < 2)
                {
                    return Json.Fail("The folder can't be copied there.");
                }

                return Json.Ok(repo.FolderModel(repo.CopyFolder(f, (Guid)target["Id"], c.UserName), c.User, true));
            }));

            // Repository objects
            app.On(store, "DELETE", "Api/RepositoryObjects", c => Change(repo, c, Live(repo, c.Q("path")), 2, o =>
            {
                repo.MarkDeleted(o, c.UserName);
                return Json.Ok(true);
            }));
            app.On(store, "GET", "Api/RepositoryObjects/RepositoryObject", c =>
                Json.Ok(repo.Descriptor(repo.Object(Json.Id(c.Q("path"))), c.QBool("includeSerializedObject"), c.User)));
            app.On(store, "GET", "Api/RepositoryObjects/RepositoryObjectByNameAndPath", c =>
            {
                Guid? folderId = Json.Id(c.Q("parentFolder"));
                JObject found = repo.Objects.OfType<JObject>().LastOrDefault(o => (Guid?)o["FolderId"] == folderId && (string)o["Name"] == c.Q("objectName") && !(bool)o["Deleted"]);
                return Json.Ok(repo.Descriptor(found, c.QBool("includeSerializedObject"), c.User));
            });
            app.On(store, "GET", "Api/RepositoryObjects/RepositoryObjects", c => Json.Ok(new JArray(c.QAll("paths")
                .Select(p => repo.Object(Json.Id(p))).Where(o => o != null).Select(o => repo.Descriptor(o, c.QBool("includeSerializedObject"), c.User)))));
            app.On(store, "GET", "Api/RepositoryObjects/History", c =>
            {
                JObject o = repo.Object(Json.Id(c.Q("path")));
                int.TryParse(c.Q("version"), out int version);
                IEnumerable<JObject> versions = o == null ? Enumerable.Empty<JObject>() : ((JArray)o["History"]).OfType<JObject>().Append(o);
                return Json.Ok(new JArray(versions.Where(v => version <= 0 || (int)v["Version"] == version)
                    .Select(v => repo.Descriptor(v, c.QBool("includeSerializedObject"), c.User))));
            });
            app.On(store, "GET", "Api/RepositoryObjects/FindRepositoryObjectsByType", c => Json.Ok(new JArray(repo.Objects.OfType<JObject>()
                .Where(o => (string)o["Type"] == c.Q("type") && !(bool)o["Deleted"] && repo.Level(c.User, (Guid)o["Id"]) >= 1)
                .Select(o => repo.Descriptor(o, c.QBool("includeSerializedObject"), c.User)))));
            app.On(store, "PUT", "Api/RepositoryObjects/Rename", c => Change(repo, c, Live(repo, c.B("path")), 2, o =>
            {
                Touch(o, c);
                o["Name"] = c.B("newName");
                return Results.Ok();
            }, true));
            app.On(store, "PUT", "Api/RepositoryObjects/Move", c => Change(repo, c, Live(repo, c.B("path")), 2, o =>
            {
                JObject target = repo.Folder(Json.Id(c.B("newParentFolder")));
                if (target == null || repo.Level(c.User, (Guid)target["Id"]) < 2)
                {
                    return Json.Fail("The object can't be moved there.");
                }

                Touch(o, c);
                o["FolderId"] = target["Id"];
                return Results.Ok();
            }, true));
            app.On(store, "POST", "Api/RepositoryObjects/Copy", c => Change(repo, c, Live(repo, c.B("path")), 1, o =>
            {
                JObject target = repo.Folder(Json.Id(c.B("newParentFolder")));
                if (target == null || repo.Level(c.User, (Guid)target["Id"]) < 2)
                {
                    return Json.Fail("The object can't be copied there.");
                }

                repo.CopyObject(o, (Guid)target["Id"], c.UserName);
                return Results.Ok();
            }));
            app.On(store, "PUT", "Api/RepositoryObjects/Import", c => Import(repo, c));
            app.On(store, "PUT", "Api/RepositoryObjects/ImportContent", c => (bool)c.User["IsAdmin"] ? Import(repo, c) : Results.StatusCode(403));
            app.On(store, "POST", "Api/RepositoryObjects/UpdateLastAccessedDates", c =>
            {
                foreach (JToken id in (c.Body as JArray) ?? new JArray())
                {
                    JObject o = repo.Object(Json.Id((string)id));
                    if (o != null)
                    {
                        o["DateLastAccessed"] = DateTime.UtcNow;
                    }
                }

                repo.Save();
                return Results.Ok();
            });

            // Relationships
            app.On(store, "GET", "Api/Relationships/Primary", c => Json.Ok(repo.FindRelationships(Json.Id(c.Q("primaryRepositoryObjectId")), null, null, c.QBool("includedDeleted"))));
            app.On(store, "GET", "Api/Relationships/ByType", c => Json.Ok(repo.FindRelationships(null, null, c.Q("relationshipType"), c.QBool("includedDeleted"))));
            app.On(store, "GET", "Api/Relationships/PrimaryByType", c => Json.Ok(repo.FindRelationships(Json.Id(c.Q("primaryRepositoryObjectId")), null, c.Q("relationshipType"), c.QBool("includedDeleted"))));
            app.On(store, "GET", "Api/Relationships/Foreign", c => Json.Ok(repo.FindRelationships(null, Json.Id(c.Q("foreignRepositoryObjectId")), null, c.QBool("includedDeleted"))));
            app.On(store, "GET", "Api/Relationships/ForeignByType", c => Json.Ok(repo.FindRelationships(null, Json.Id(c.Q("foreignRepositoryObjectId")), c.Q("relationshipType"), c.QBool("includedDeleted"))));

            // Permissions
            app.On(store, "GET", "Api/Permissions", c => Json.Ok(RetrievePermissions(repo, c)));
            app.On(store, "POST", "Api/Permissions", c => SavePermissions(repo, c, false));
            app.On(store, "POST", "Api/Permissions/SaveAndCascadePermissions", c => SavePermissions(repo, c, true));
            app.On(store, "GET", "Api/Permissions/HasPermission", c =>
            {
                Guid userGroupId = Json.Id(c.Q("userGroupId")) ?? Guid.Empty;
                var ids = new HashSet<Guid>(repo.GroupsOf(userGroupId)) { userGroupId };
                return Json.Ok(repo.LevelFor(ids, Json.Id(c.Q("repositoryObjectId")) ?? Guid.Empty) >= Repository.PermissionLevel(c.Q("permissionType")));
            });
        }

        private static JObject Live(Repository repo, string id)
        {
            JObject o = repo.Object(Json.Id(id));
            return o != null && !(bool)o["Deleted"] ? o : null;
        }

        private static IResult Read(Repository repo, Call c, JObject item, Func<JObject, JObject> result)
        {
            if (item == null)
            {
                return Json.Fail("The folder was not found.");
            }

            return repo.Level(c.User, (Guid)item["Id"]) >= 1 ? Json.Ok(result(item)) : Results.StatusCode(403);
        }

        /// <summary>
        /// Runs a change on a found item the user has the given permission level on, then saves.
        /// </summary>
        private static IResult Change(Repository repo, Call c, JObject item, int level, Func<JObject, IResult> change, bool notSpecial = false)
        {
            if (item == null)
            {
                return Json.Fail("The item was not found.");
            }

            if (notSpecial && item["IsSpecial"]?.Value<bool>() == true)
            {
                return Json.Fail("Special folders can't be changed.");
            }

            if (repo.Level(c.User, (Guid)item["Id"]) < level)
            {
                return Results.StatusCode(403);
            }

            IResult result = change(item);
            repo.Save();
            return result;
        }

        private static void Touch(JObject item, Call c)
        {
            item["ModifiedBy"] = c.UserName;
            item["DateModified"] = DateTime.UtcNow;
        }

        private static IResult Special(Repository repo, Call c, IEnumerable<string> types, bool many)
        {
            var folders = types.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => repo.SpecialFolder(t, c.UserName)).ToList();
            repo.Save();
            if (!folders.Any())
            {
                return Json.Fail("A folder type is required.");
            }

            return many ? Json.Ok(new JArray(folders.Select(f => repo.FolderModel(f, c.User, true)))) : Json.Ok(repo.FolderModel(folders[0], c.User, true));
        }

        /// <summary>
        /// Saves SaveRepositoryObjectModels: Path is the folder id, Id the object's id (new when
        /// empty), ObjectTypeFullName its type.
        /// </summary>
        private static IResult Import(Repository repo, Call c)
        {
            var models = (c.Body as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            foreach (JObject model in models)
            {
                JObject folder = repo.Folder(Json.Id(Json.S(model, "Path")));
                if (folder == null || string.IsNullOrWhiteSpace(Json.S(model, "Name")))
                {
                    return Json.Fail($"Object '{Json.S(model, "Name")}' needs a name and an existing folder (Path).");
                }

                Guid id = Json.Id(Json.S(model, "Id")) ?? Guid.NewGuid();
                if (repo.Level(c.User, repo.Object(id) == null ? (Guid)folder["Id"] : id) < 2)
                {
                    return Results.StatusCode(403);
                }
            }

            foreach (JObject model in models)
            {
                repo.SaveObject(Json.Id(Json.S(model, "Id")) ?? Guid.NewGuid(), Json.S(model, "Name"), Json.Id(Json.S(model, "Path")).Value,
                    Json.S(model, "ObjectTypeFullName"), Repository.SerializedText(model), Json.S(model, "Comments"), c.UserName);
            }

            repo.Save();
            return Results.Ok();
        }

        private static JObject RetrievePermissions(Repository repo, Call c)
        {
            var ids = c.QAll("ids").Select(Json.Id).Where(id => id != null).ToList();
            var entries = repo.Permissions.OfType<JObject>().Where(p => ids.Contains((Guid)p["RepositoryObjectId"]));
            var userGroups = entries.GroupBy(p => (Guid)p["UserGroupId"]).Select(g => new JObject
            {
                ["UserGroupId"] = g.Key, ["IsDisabled"] = false,
                ["ObjectPermissions"] = new JArray(g.Select(p => new JObject
                {
                    ["UserGroupId"] = g.Key, ["Permission"] = Repository.PermissionLevel(p["Permission"]), ["InheritedPermissions"] = null,
                    ["RepositoryObject"] = new JObject
                    {
                        ["Id"] = p["RepositoryObjectId"],
                        ["Name"] = (repo.Object((Guid)p["RepositoryObjectId"]) ?? repo.Folder((Guid)p["RepositoryObjectId"]))?["Name"]
                    }
                }))
            });
            return new JObject
            {
                ["UserId"] = c.User["Id"], ["UserGroupPermissions"] = new JArray(userGroups),
                ["Users"] = Members(repo, c, "SecurityUsers", "User"), ["Groups"] = Members(repo, c, "SecurityGroups", "Group")
            };
        }

        private static JArray Members(Repository repo, Call c, string folderType, string kind)
        {
            return new JArray(repo.ChildObjects((Guid)repo.SpecialFolder(folderType, c.UserName)["Id"])
                .Select(o => new JObject { ["Id"] = o["Id"], ["Name"] = o["Name"], ["UserGroupType"] = kind }));
        }

        /// <summary>
        /// Replaces the entries of each (user or group, object) pair sent; "Denied" (shown as
        /// Inherit) removes the entry. Cascading also sets them on everything inside a folder.
        /// </summary>
        private static IResult SavePermissions(Repository repo, Call c, bool cascade)
        {
            var sent = (c.Body as JArray)?.OfType<JObject>().SelectMany(m => (Json.T(m, "ObjectPermissions") as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).ToList()
                       ?? new List<JObject>();
            foreach (JObject op in sent)
            {
                Guid objectId = Json.Id(Json.S(Json.T(op, "RepositoryObject") as JObject, "Id")) ?? Guid.Empty;
                if (repo.Level(c.User, objectId) < 3)
                {
                    return Results.StatusCode(403);
                }
            }

            foreach (JObject op in sent)
            {
                Guid userGroupId = Json.Id(Json.S(op, "UserGroupId")) ?? Guid.Empty;
                Guid objectId = Json.Id(Json.S(Json.T(op, "RepositoryObject") as JObject, "Id")) ?? Guid.Empty;
                int level = Repository.PermissionLevel(Json.T(op, "Permission"));
                foreach (Guid id in cascade ? Inside(repo, objectId).Prepend(objectId) : new[] { objectId })
                {
                    foreach (JObject old in repo.Permissions.OfType<JObject>().Where(p => (Guid)p["UserGroupId"] == userGroupId && (Guid)p["RepositoryObjectId"] == id).ToList())
                    {
                        repo.Permissions.Remove(old);
                    }

                    if (level > 0)
                    {
                        repo.Permissions.Add(new JObject { ["UserGroupId"] = userGroupId, ["RepositoryObjectId"] = id, ["Permission"] = level, ["ModifiedBy"] = c.UserName });
                    }
                }
            }

            repo.Save();
            return Results.Ok();
        }

        private static IEnumerable<Guid> Inside(Repository repo, Guid folderId)
        {
            return repo.ChildObjects(folderId).Select(o => (Guid)o["Id"])
                .Concat(repo.ChildFolders(folderId).SelectMany(f => Inside(repo, (Guid)f["Id"]).Prepend((Guid)f["Id"])));
        }
    }
}
