namespace QuasaRia.Core.ApiClient.Models.Security.UserGroups
{
    /// <summary>
    /// Encapsulates a QuasaRia repository group.
    /// </summary>
    /// <seealso cref="UserGroupModel" />
    public class GroupModel : UserGroupModel
    {
    }
}
