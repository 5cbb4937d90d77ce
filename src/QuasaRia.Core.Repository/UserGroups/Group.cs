using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.UserGroups
{
    /// <summary>
    /// A group of users and groups; membership is kept as Member relationships from the group.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Group : UserGroup
    {
        public override string UserGroupType => "Group";
    }
}
