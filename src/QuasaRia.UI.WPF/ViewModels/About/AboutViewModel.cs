/*
 * Builds the text an About screen displays. Static details come from the shared ApplicationInfo
 * instance, and the signed-in user comes from the injected security info's claims principal. Every
 * property is worked out again on each read, so values always match the current principal and
 * server provider. Nothing is cached, and no change notifications are raised.
 */
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.Helpers;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using System;
using System.Security.Principal;

namespace QuasaRia.UI.WPF.ViewModels.About
{
    public class AboutViewModel : QuasaRiaViewModel
    {
        private readonly ApplicationInfo applicationInfo;
        private readonly ISecurityInfo securityInfo;
        private readonly IRepositoryServerProvider repositoryServerProvider;

        public AboutViewModel(ISecurityInfo securityInfo, IRepositoryServerProvider repositoryServerProvider)
        {
            this.securityInfo = securityInfo;
            this.repositoryServerProvider = repositoryServerProvider;
            this.applicationInfo = ApplicationInfo.Instance;
        }

        public string Copyright
        {
            get { return this.applicationInfo.Copyright; }
        }

        public string VersionText
        {
            // Bitness comes from IntPtr.Size: 4 bytes means a 32-bit process, anything else means
            // 64-bit. For example, build number 5.1 in a 64-bit process gives "Version 5.1
            // (64-bit)".
            get { return "Version " + this.applicationInfo.BuildNumber + " " + string.Format("{0}", (IntPtr.Size == 4 ? " (32-bit)" : "(64-bit)")); }
        }

        public string ApplicationText
        {
            get { return this.applicationInfo.ApplicationName; }
        }

        public string SplashImageURL
        {
            get { return this.applicationInfo.SplashImageURL; }
        }

        public bool IsAuthenticated
        {
            get { return AuthenticationHelper.IsAuthenticated(this.securityInfo.ClaimsPrincipal); }
        }

        public string LoggedInUserText
        {
            get
            {
                // The result stays empty when nobody is authenticated, so a bound label shows
                // nothing. A full name that is blank or only whitespace falls back to the bare
                // username, giving "Logged in User: user1". Otherwise both are shown, as in
                // "Logged in User: Full Name (Username: user1)".
                string Result = string.Empty;
                if (this.IsAuthenticated)
                {
                    Result = "Logged in User: ";
                    System.Security.Claims.ClaimsPrincipal ClaimsPrincipal = this.securityInfo.ClaimsPrincipal;
                    string FullName = AuthenticationHelper.GetFullName(ClaimsPrincipal);
                    string Username = AuthenticationHelper.GetUsername(ClaimsPrincipal);
                    if (string.IsNullOrWhiteSpace(FullName))
                    {
                        Result += Username;
                    }
                    else
                    {
                        Result += FullName + " (Username: " + Username + ")";
                    }
                }
                return Result;
            }
        }

        public Uri ThirdPartyNoticesUrl
        {
            get { return ThirdPartyNoticesHelper.GetServerUrl(this.repositoryServerProvider); }
        }

        public string ThirdPartyNoticesUrlText
        {
            // Gives an empty string instead of null when the helper returns no URL, so bound text
            // never shows null.
            get { return this.ThirdPartyNoticesUrl?.ToString() ?? string.Empty; }
        }
    }
}
