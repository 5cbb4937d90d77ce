/*
 * Holds the relative paths of the reset-password pages. Two helpers build paths that carry a token
 * or a username as a query-string value, inserted as given.
 */
namespace QuasaRia.SharedClientServices.ResetPassword
{
    public static class ResetPasswordUrls
    {
        public const string Start = "/Account/ResetPassword/Start";
        public const string Initiated = "/Account/ResetPassword/Initiated";

        public static string ResetUrl(string tokenValue)
        {
            return $"/Account/ResetPassword/Reset?Token={tokenValue}";
        }
        public static string Success(string username)
        {
            return $"/Account/ResetPassword/Success?Username={username}";
        }
    }
}
