/*
 * Base for groups that exist without being created by a user; ToRepositoryObjectDescriptor builds
 * the stored record for such a group inside the given groups folder.
 */
using System;
using QuasaRia.Core.Serialization;

namespace QuasaRia.Core.Repository.UserGroups.BuiltInGroups
{
    public abstract class BuiltInGroup : Group
    {
        public RepositoryObjectDescriptor ToRepositoryObjectDescriptor(Guid groupsFolderId)
        {
            return new RepositoryObjectDescriptor()
            {
                Id = Id,
                Name = Name,
                DateLastAccessed = DateTime.Now,
                Deleted = false,
                FolderId = groupsFolderId,
                SerializedObject = new GenericJsonSerializer<Group>().Serialize(this)
            };
        }
    }
}
