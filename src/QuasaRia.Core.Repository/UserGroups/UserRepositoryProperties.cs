/*
 * String keys for a user's first name, surname and Windows domain username repository properties.
 */
namespace QuasaRia.Core.Repository.UserGroups
{
    public class UserRepositoryProperties
    {
        public const string FirstName = "User.FirstName";
        public const string Surname = "User.Surname";
        public const string WindowsDomainUsername = "User.WindowsDomainUsername";
    }
}
