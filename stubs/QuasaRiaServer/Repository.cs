using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.ObjectProperties;
using QuasaRia.Core.Serialization;

namespace QuasaRiaServer
{
    /// <summary>
    /// Folders, repository objects (with their history), relationships and permissions, kept in
    /// folders.json, objects.json, relationships.json and permissions.json. Folders and objects are
    /// addressed by their id (the "path" the clients send), as the database repository does.
    /// </summary>
    public class Repository
    {
        public const string RelationshipTypeName = "QuasaRia.Core.Repository.Relationships.Relationship, QuasaRia.Core.Repository";
        public static readonly Guid EveryoneGroupId = new Guid("fac2017f-f93e-493d-b9eb-805ee39fd1e8");

        private static readonly string[] PermissionNames = { "Denied", "Read", "CreateModify", "ChangePermissions", "FullControl" };
        private static readonly Dictionary<string, int> RelationshipTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Member"] = 100, ["PlaylistItem"] = 200, ["PlaylistItemBenchmark"] = 300, ["Favorite"] = 400, ["DrillThrough"] = 500, ["SubscribedLibraryItem"] = 600
        };

        private readonly JsonStore store;

        public Repository(JsonStore store)
        {
            this.store = store;
        }

        public JArray Folders => store.List("folders");

        public JArray Objects => store.List("objects");

        public JArray Relationships => store.List("relationships");

        public JArray Permissions => store.List("permissions");

        public void Save()
        {
            store.Save("folders");
            store.Save("objects");
            store.Save("relationships");
            store.Save("permissions");
        }

        public JObject Folder(Guid? id)
        {
            return Folders.OfType<JObject>().FirstOrDefault(f => (Guid?)f["Id"] == id && !(bool)f["Deleted"]);
        }

        public JObject Object(Guid? id)
        {
            return Objects.OfType<JObject>().FirstOrDefault(o => (Guid?)o["Id"] == id);
        }

        public IEnumerable<JObject> ChildFolders(Guid id)
        {
            return Folders.OfType<JObject>().Where(f => (Guid?)f["ParentId"] == id && !(bool)f["Deleted"]);
        }

        public IEnumerable<JObject> ChildObjects(Guid id)
        {
            return Objects.OfType<JObject>().Where(o => (Guid)o["FolderId"] == id && !(bool)o["Deleted"]);
        }

        /// <summary>
        /// The folder of the given type; one that does not exist yet is made under Root (Root
        /// itself on first use), as a repository sets its special folders up.
        /// </summary>
        public JObject SpecialFolder(string folderType, string user)
        {
            JObject folder = Folders.OfType<JObject>().FirstOrDefault(f => (string)f["FolderType"] == folderType && !(bool)f["Deleted"]);
            if (folder == null)
            {
                Guid? parent = folderType == "Root" ? (Guid?)null : (Guid)SpecialFolder("Root", user)["Id"];
                folder = NewFolder(parent, folderType, folderType, null, true, user);
            }

            return folder;
        }

        public JObject NewFolder(Guid? parentId, string name, string folderType, string description, bool special, string user)
        {
            var folder = new JObject
            {
                ["Id"] = Guid.NewGuid(), ["Name"] = name, ["ParentId"] = parentId, ["FolderType"] = folderType,
                ["Deleted"] = false, ["DeletedBy"] = null, ["DateDeleted"] = null, ["ModifiedBy"] = user,
                ["DateModified"] = DateTime.UtcNow, ["Version"] = 1, ["Description"] = description, ["IsSpecial"] = special
            };
            Folders.Add(folder);
            return folder;
        }

        /// <summary>
        /// Stores a new version of an object: the current one moves into its history. Its properties
        /// are read again from the object saved.
        /// </summary>
        public JObject SaveObject(Guid id, string name, Guid folderId, string type, string serializedObject, string comments, string user)
        {
            JObject current = Object(id);
            var saved = new JObject
            {
                ["Id"] = id, ["Name"] = name, ["FolderId"] = folderId, ["Type"] = type ?? (string)current?["Type"],
                ["Version"] = current == null ? 1 : (int)current["Version"] + 1, ["Deleted"] = false, ["DeletedBy"] = null,
                ["DateDeleted"] = null, ["ModifiedBy"] = user, ["DateModified"] = DateTime.UtcNow,
                ["DateLastAccessed"] = DateTime.UtcNow, ["Comments"] = comments,
                ["Properties"] = PropertiesOf(serializedObject), ["SerializedObject"] = serializedObject,
                ["History"] = new JArray()
            };
            if (current != null)
            {
                var history = (JArray)current["History"];
                current.Remove("History");
                history.Add(current);
                saved["History"] = history;
                Objects.Remove(current);
            }

            Objects.Add(saved);
            return saved;
        }

        /// <summary>
        /// The repository properties of a saved object (name: values), read from its
        /// [RepositoryProperty] members as 012's DatabaseRepositoryObjectProvider reads them on save:
        /// an enumerable member gives a value per item, null values none, case-only repeats one. An
        /// object of a type this server does not hold has none; a member that needs the object opened
        /// (a report's schema or axes) is left out.
        /// </summary>
        private static JObject PropertiesOf(string serializedObject)
        {
            var properties = new JObject();
            IRepositoryObject item;
            try
            {
                item = SerializedObject.Deserialize(null, null, typeof(IRepositoryObject), serializedObject, new GenericJsonSerializer<IRepositoryObject>(), null, out _);
            }
            catch (Exception)
            {
                return properties;
            }

            const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (MemberInfo member in item.GetType().GetProperties(Members).Cast<MemberInfo>().Concat(item.GetType().GetFields(Members)))
            {
                RepositoryPropertyAttribute attribute = RepositoryPropertyAttribute.GetAttribute(member);
                if (attribute == null)
                {
                    continue;
                }

                object value;
                try
                {
                    value = member is PropertyInfo property ? property.GetValue(item) : ((FieldInfo)member).GetValue(item);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }

                IEnumerable<object> values = value == null ? new object[0] : attribute is EnumerableRepositoryPropertyAttribute ? ((IEnumerable)value).Cast<object>() : new[] { value };
                foreach (string text in values.Where(v => v != null).Select(v => v.ToString()))
                {
                    var stored = (JArray)(properties[attribute.PropertyName] ??= new JArray());
                    if (!stored.Any(s => string.Equals((string)s, text, StringComparison.OrdinalIgnoreCase)))
                    {
                        stored.Add(text);
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// An object as a RepositoryObjectDescriptorModel; a missing one gives Exists = false.
        /// </summary>
        public JObject Descriptor(JObject stored, bool includeSerializedObject, JObject user)
        {
            if (stored == null)
            {
                return new JObject { ["Exists"] = false };
            }

            var descriptor = (JObject)stored.DeepClone();
            descriptor.Remove("History");
            if (!includeSerializedObject)
            {
                descriptor.Remove("SerializedObject");
            }

            // 014's JsonSerializableDictionary is read as a JSON array of Key/Value pairs.
            descriptor["Properties"] = new JArray(((JObject)stored["Properties"]).Properties().Select(p => new JObject { ["Key"] = p.Name, ["Value"] = p.Value }));
            descriptor["Exists"] = true;
            AddRights(descriptor, user);
            return descriptor;
        }

        /// <summary>
        /// A folder as a RepositoryFolderModel, with its parents when asked (FullPath walks them).
        /// </summary>
        public JObject FolderModel(JObject folder, JObject user, bool withParents)
        {
            var model = (JObject)folder.DeepClone();
            AddRights(model, user);
            JObject parent = Folder((Guid?)folder["ParentId"]);
            if (withParents && parent != null)
            {
                model["ParentFolder"] = FolderModel(parent, user, true);
            }

            return model;
        }

        public JObject Contents(JObject folder, string propertyName, string propertyValue, bool includeSerializedObject, JObject user)
        {
            Guid id = (Guid)folder["Id"];
            IEnumerable<JObject> objects = ChildObjects(id).Where(o => Level(user, (Guid)o["Id"]) >= 1);
            if (!string.IsNullOrWhiteSpace(propertyName) && !string.IsNullOrWhiteSpace(propertyValue))
            {
                objects = objects.Where(o => (o["Properties"]?[propertyName] as JArray)?.Any(v => (string)v == propertyValue) == true);
            }

            return new JObject
            {
                ["Path"] = id.ToString(), ["FolderName"] = folder["Name"], ["Description"] = folder["Description"],
                ["Folders"] = new JArray(ChildFolders(id).Where(f => Level(user, (Guid)f["Id"]) >= 1).Select(f => FolderModel(f, user, false))),
                ["RepositoryObjects"] = new JArray(objects.Select(o => Descriptor(o, includeSerializedObject, user)))
            };
        }

        public void DeleteFolder(JObject folder, string user)
        {
            foreach (JObject child in ChildFolders((Guid)folder["Id"]).ToList())
            {
                DeleteFolder(child, user);
            }

            foreach (JObject o in ChildObjects((Guid)folder["Id"]).ToList())
            {
                MarkDeleted(o, user);
            }

            MarkDeleted(folder, user);
        }

        public void MarkDeleted(JObject item, string user)
        {
            item["Deleted"] = true;
            item["DeletedBy"] = user;
            item["DateDeleted"] = DateTime.UtcNow;
        }

        public JObject CopyFolder(JObject folder, Guid newParentId, string user)
        {
            JObject copy = NewFolder(newParentId, (string)folder["Name"], (string)folder["FolderType"], (string)folder["Description"], false, user);
            foreach (JObject o in ChildObjects((Guid)folder["Id"]).ToList())
            {
                CopyObject(o, (Guid)copy["Id"], user);
            }

            foreach (JObject child in ChildFolders((Guid)folder["Id"]).ToList())
            {
                CopyFolder(child, (Guid)copy["Id"], user);
            }

            return copy;
        }

        public JObject CopyObject(JObject stored, Guid folderId, string user)
        {
            return SaveObject(Guid.NewGuid(), (string)stored["Name"], folderId, (string)stored["Type"], (string)stored["SerializedObject"], (string)stored["Comments"], user);
        }

        public bool IsInside(Guid folderId, Guid possibleAncestorId)
        {
            for (Guid? id = folderId; id != null; id = (Guid?)Folder(id)?["ParentId"])
            {
                if (id == possibleAncestorId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Text of a saved object: SerializedObject, or the gzip-compressed bytes when the client
        /// compressed it (scheme 0).
        /// </summary>
        public static string SerializedText(JObject model)
        {
            string text = Json.S(model, "SerializedObject");
            string compressed = Json.S(model, "CompressedSerializedObject");
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(compressed))
            {
                using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
                using (var reader = new StreamReader(input, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
            }

            return text;
        }

        /// <summary>
        /// The user's permission level (index into PermissionType) on an object or folder: the
        /// highest entry of the user or its groups on the item, else on its nearest folder that has
        /// one. Administrators have full control.
        /// </summary>
        public int Level(JObject user, Guid itemId)
        {
            if (user == null || (bool)user["IsAdmin"])
            {
                return PermissionNames.Length - 1;
            }

            var ids = new HashSet<Guid>(GroupsOf((Guid)user["Id"])) { (Guid)user["Id"] };
            return LevelFor(ids, itemId);
        }

        public int LevelFor(ICollection<Guid> userGroupIds, Guid itemId)
        {
            for (Guid? id = itemId; id != null; id = (Guid?)(Object(id)?["FolderId"] ?? Folder(id)?["ParentId"]))
            {
                var entries = Permissions.OfType<JObject>().Where(p => (Guid)p["RepositoryObjectId"] == id && userGroupIds.Contains((Guid)p["UserGroupId"])).ToList();
                if (entries.Any())
                {
                    return entries.Max(p => PermissionLevel(p["Permission"]));
                }
            }

            return 0;
        }

        public static int PermissionLevel(JToken permission)
        {
            return permission?.Type == JTokenType.Integer ? (int)permission : Math.Max(0, Array.IndexOf(PermissionNames, (string)permission));
        }

        public IEnumerable<Guid> GroupsOf(Guid userId)
        {
            int member = RelationshipTypes["Member"];
            return Relationships.OfType<JObject>()
                .Where(r => (Guid)r["ForeignRepositoryObjectId"] == userId && (int)r["RelationshipType"] == member && !(bool)r["Deleted"])
                .Select(r => (Guid)r["PrimaryRepositoryObjectId"]);
        }

        public JObject AddRelationship(Guid primaryId, Guid foreignId, string type, string user)
        {
            var relationship = new JObject
            {
                ["Id"] = Guid.NewGuid(), ["PrimaryRepositoryObjectId"] = primaryId, ["ForeignRepositoryObjectId"] = foreignId,
                ["RelationshipType"] = RelationshipTypes[type], ["Version"] = 1, ["ModifiedBy"] = user, ["DateModified"] = DateTime.UtcNow,
                ["Deleted"] = false, ["DeletedBy"] = null, ["DateDeleted"] = DateTime.MinValue, ["Comments"] = null
            };
            Relationships.Add(relationship);
            return relationship;
        }

        /// <summary>
        /// Relationships as IRepositoryRelationship: each carries its $type, as the clients read
        /// them with TypeNameHandling.Auto into an interface.
        /// </summary>
        public JArray FindRelationships(Guid? primaryId, Guid? foreignId, string type, bool includeDeleted)
        {
            int? typeNumber = null;
            if (type != null)
            {
                typeNumber = int.TryParse(type, out int number) ? number : RelationshipTypes.TryGetValue(type, out number) ? number : -1;
            }

            var result = new JArray();
            foreach (JObject r in Relationships.OfType<JObject>())
            {
                if ((primaryId == null || (Guid)r["PrimaryRepositoryObjectId"] == primaryId)
                    && (foreignId == null || (Guid)r["ForeignRepositoryObjectId"] == foreignId)
                    && (typeNumber == null || (int)r["RelationshipType"] == typeNumber)
                    && (includeDeleted || !(bool)r["Deleted"]))
                {
                    var output = new JObject { ["$type"] = RelationshipTypeName };
                    output.Merge(r);
                    result.Add(output);
                }
            }

            return result;
        }

        private void AddRights(JObject model, JObject user)
        {
            int level = Level(user, (Guid)model["Id"]);
            model["CanModify"] = level >= 2;
            model["CanChangePermissions"] = level >= 3;
        }
    }
}
