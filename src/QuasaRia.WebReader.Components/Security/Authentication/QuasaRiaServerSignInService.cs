using System.IdentityModel.Tokens.Jwt;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.WebReader.Components.Security.Licencing;

namespace QuasaRia.WebReader.Components.Security.Authentication;

/// <summary>
/// Signs in on the QuasaRia Server for this browser: the browser identifier is the device name.
/// </summary>
public class QuasaRiaServerSignInService(ClientSignInService clientSignInService, BrowserIdentifierProvider browserIdentifierProvider)
{
    public Task<ClientSignInResult> SignIn(string challenge)
    {
        return clientSignInService.SignIn(new SignInRequestChallengeResponse { Challenge = challenge, DeviceName = DeviceName });
    }

    public Task<ClientSignInResult> SignIn(JwtSecurityToken pritenexRefreshToken)
    {
        return clientSignInService.SignIn(new SignInRequestPritenexToken { PritenexRefreshToken = pritenexRefreshToken, DeviceName = DeviceName });
    }

    private string DeviceName => browserIdentifierProvider.BrowserIdentifier.ToString();
}
