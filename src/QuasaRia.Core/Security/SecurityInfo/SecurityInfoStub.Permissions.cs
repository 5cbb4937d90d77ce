namespace QuasaRia.Core.Security.SecurityInfo
{
    public partial class SecurityInfoStub
    {
        /// <summary>
        /// The stub permits every claim type, as <see cref="UserSecurityInfo"/> does.
        /// </summary>
        public bool IsPermitted(string claimType)
        {
            return true;
        }
    }
}
