/*
 * Checks a licence when constructed and throws LicenceNotFoundException if it fails, so wrapping
 * code in a using statement guards that block; Dispose does nothing. The checker is resolved from
 * IocContainer.Instance, so the container must be initialised first.
 */
using System.Security.Claims;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security;

namespace QuasaRia.Core.Licencing
{
    public class RequiresLicenceCodeBlock: System.IDisposable
    {
        public RequiresLicenceCodeBlock(LicencedFeature feature, ClaimsPrincipal user)
        {
            var licenceChecker = IocContainer.Instance.Get<ILicencedFeatureChecker>();

            // With a user, the feature must be assigned to that user's id; with null, it only has
            // to exist in the licence at all.
            if (user != null)
            {
                var userId = AuthenticationHelper.GetUserId(user);
                if (!licenceChecker.CheckLicencedFeatureAssigned(feature, userId.ToString()))
                {
                    var username = AuthenticationHelper.GetUsername(user);
                    // The username is read only on failure, just to build the message.
                    throw new LicenceNotFoundException($"The feature {feature} ({feature.ToDescription()}) is not licenced to user '{username}'.");
                }
            }
            else
            {
                if (!licenceChecker.CheckLicencedFeatureExists(feature))
                {
                    throw new LicenceNotFoundException($"The feature {feature} ({feature.ToDescription()}) is not licenced.");
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
