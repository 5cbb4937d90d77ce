/*
 * Adds modify and change-permissions flags to the name-and-id contract.
 */
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.ApiClient.Models.Permissions
{
    public interface IHasPermissions : IHasNameAndId
    {
        bool CanModify { get; set; }
        bool CanChangePermissions { get; set; }
    }
}
