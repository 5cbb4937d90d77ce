using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.Applications;
using QuasaRia.SharedClientServices.SSO;

namespace QuasaRiaServer
{
    /// <summary>
    /// Users held in users.json (salted PBKDF2 password hashes) and their bearer and refresh
    /// tokens in tokens.json (stored as SHA-256 hashes). Every path but the anonymous ones needs
    /// "Authorization: Bearer &lt;access token&gt;"; a missing, wrong or expired one gives 401, on
    /// which the clients log in again.
    /// </summary>
    public class Auth
    {
        public const string UserType = "QuasaRia.Core.Repository.UserGroups.User";
        public const string EveryoneGroupType = "QuasaRia.Core.Repository.UserGroups.BuiltInGroups.EveryoneGroup";

        private static readonly HashSet<string> Anonymous = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "/Api/Authentication/Login", "/Api/Authentication/LoginWithRefreshToken", "/Api/Command/ServerInfo", "/Api/GatewayService/Ping",
            "/Api/Authentication/LoginWindowsAuthentication", "/Api/Authentication/LoginWithPritenexRefreshToken", "/Api/SingleSignOn/SignInChallengeResponse", "/SingleSignOn/SignIn"
        };

        // Challenges handed out by the single sign-on page, each good once for a few minutes.
        private readonly Dictionary<string, (Guid UserId, QuasaRiaApplication Application, DateTime Expires)> challenges = new();

        private readonly JsonStore store;
        private readonly Repository repo;
        private readonly IConfiguration settings;

        public Auth(JsonStore store, Repository repo, IConfiguration settings)
        {
            this.store = store;
            this.repo = repo;
            this.settings = settings;
        }

        private JArray Users => store.List("users");

        private JObject Tokens => store.Map("tokens");

        /// <summary>
        /// With no users yet, makes the first administrator from QuasaRiaServer:AdminUser and
        /// QuasaRiaServer:AdminPassword (appsettings, environment or --QuasaRiaServer:AdminPassword=...).
        /// </summary>
        public void EnsureAdministrator()
        {
            if (Users.Count > 0)
            {
                return;
            }

            string password = settings["AdminPassword"];
            if (string.IsNullOrEmpty(password))
            {
                throw new InvalidOperationException("No users yet: give the first administrator's password with the setting QuasaRiaServer:AdminPassword.");
            }

            AddUser(settings["AdminUser"] ?? "Admin", password, true);
        }

        public JObject AddUser(string username, string password, bool isAdmin)
        {
            var user = new JObject { ["Id"] = Guid.NewGuid(), ["Username"] = username, ["IsAdmin"] = isAdmin, ["MustChangePasswordOnNextLogin"] = false };
            SetPassword(user, password);
            Users.Add(user);
            store.Save("users");

            // The user and the Everyone group stand in the repository too: the scheduler looks the
            // run-as user up as a repository object, and group membership is a Member relationship.
            Guid usersFolder = (Guid)repo.SpecialFolder("SecurityUsers", username)["Id"];
            repo.SaveObject((Guid)user["Id"], username, usersFolder, UserType, null, null, username);
            if (repo.Object(Repository.EveryoneGroupId) == null)
            {
                repo.SaveObject(Repository.EveryoneGroupId, "Everyone", (Guid)repo.SpecialFolder("SecurityGroups", username)["Id"], EveryoneGroupType, null, null, username);
            }

            repo.AddRelationship(Repository.EveryoneGroupId, (Guid)user["Id"], "Member", username);
            repo.Save();
            return user;
        }

        public void UseBearerTokens(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                string path = context.Request.Path.Value?.TrimEnd('/') ?? "";
                if (!Anonymous.Contains(path))
                {
                    string header = context.Request.Headers.Authorization.FirstOrDefault() ?? "";
                    JObject user = null;
                    if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                    {
                        lock (store.Sync)
                        {
                            user = UserOfToken(header.Substring(7).Trim(), "access");
                        }
                    }

                    if (user == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        await context.Response.WriteAsync("User is not authenticated.");
                        return;
                    }

                    context.Items["user"] = user;
                }

                await next();
            });
        }

        public void MapAuthentication(IEndpointRouteBuilder app)
        {
            app.On(store, "POST", "Api/Authentication/Login", c =>
            {
                // "Invalid Credentials" is the text the clients look for (ClientSignInService).
                JObject user = UserWithPassword(c.B("Username"), c.B("Password"));
                return user == null ? Json.Fail("Invalid Credentials") : Json.Ok(LoginResult(user));
            });

            // Trades a refresh token (a JSON string body, or an object with RefreshToken) for a new
            // access token: LoginWithRefreshTokenResponse.
            app.On(store, "POST", "Api/Authentication/LoginWithRefreshToken", c =>
            {
                string refreshToken = c.Body?.Type == JTokenType.String ? (string)c.Body : c.B("RefreshToken");
                JObject user = refreshToken == null ? null : UserOfToken(refreshToken, "refresh");
                if (user == null)
                {
                    return Json.Fail("The refresh token is not valid.");
                }

                return Json.Ok(new JObject { ["AccessToken"] = NewToken(user, "access"), ["AccessTokenValidForSeconds"] = AccessSeconds });
            });

            // Windows and Pritenex token logins need identity providers this stand-in does not
            // have: it refuses them as a server without them set up does.
            foreach (string path in new[] { "Api/Authentication/LoginWindowsAuthentication", "Api/Authentication/LoginWithPritenexRefreshToken" })
            {
                app.On(store, "POST", path, c => Json.Fail("This sign-in method is not set up on this server."));
            }

            app.On(store, "GET", "Api/Authentication/MyClaims", c =>
            {
                var claims = new JArray
                {
                    Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", (string)c.User["Username"]),
                    Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", (string)c.User["Id"]),
                    Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod", "QuasaRia"),
                    Claim("http://quasaria.uk/GenericClaims/20151211/QuasaRiaGroupIds", string.Join(",", repo.GroupsOf((Guid)c.User["Id"])))
                };
                if ((bool)c.User["IsAdmin"])
                {
                    claims.Add(Claim("http://quasaria.uk/GenericClaims/20151211/IsQuasaRiaAdmin", "true"));
                }

                return Json.Ok(new JObject { ["Claims"] = claims, ["AuthenticationType"] = "Bearer" });
            });

            app.On(store, "POST", "Api/Authentication/ChangePassword", c =>
            {
                if (!PasswordMatches(c.User, c.B("OldPassword")))
                {
                    return Json.Fail("The old password is not correct.");
                }

                string problem = PolicyProblem(c.B("NewPassword") ?? "", (string)c.User["Username"]);
                if (problem != null)
                {
                    return Json.Fail(problem);
                }

                SetPassword(c.User, c.B("NewPassword"));
                c.User["MustChangePasswordOnNextLogin"] = false;
                store.Save("users");
                return Json.Ok(true);
            });

            app.On(store, "GET", "Api/Authentication/PasswordPolicy", c => Json.Ok(Policy()));
        }

        /// <summary>
        /// Single sign-on as the clients start it (ClientNavigationHelper): a sign-in form at
        /// SingleSignOn/SignIn; the right password sends the browser back to the client's callback
        /// with a challenge, which the client answers (ChallengeResponseHelper) for its token set.
        /// </summary>
        public void MapSingleSignOn(IEndpointRouteBuilder app)
        {
            app.MapMethods("SingleSignOn/SignIn", new[] { "GET", "POST" }, async (HttpContext context) =>
            {
                string callback = context.Request.Query["callback"], deviceName = context.Request.Query["deviceName"];
                if (!Enum.TryParse(context.Request.Query["applicationCode"], out QuasaRiaApplication application) || callback == null
                    || context.Request.Query["hash"] != QueryParameterHasher.ComputeHash(application, callback, deviceName))
                {
                    return Results.BadRequest("The sign-in request is not valid.");
                }

                string username = null, message = null;
                if (HttpMethods.IsPost(context.Request.Method))
                {
                    IFormCollection form = await context.Request.ReadFormAsync();
                    username = form["Username"];
                    lock (store.Sync)
                    {
                        JObject user = UserWithPassword(username, form["Password"]);
                        if (user != null)
                        {
                            string challenge = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                            challenges[challenge] = ((Guid)user["Id"], application, DateTime.UtcNow.AddMinutes(5));
                            return Results.Redirect(QueryHelpers.AddQueryString(callback, "challenge", challenge));
                        }
                    }

                    message = "<p>Username or Password incorrect.</p>";
                }

                return Results.Content("<!DOCTYPE html><html><head><title>QuasaRia Server | Sign in</title></head><body><form method=\"post\">" + message
                    + $"<input name=\"Username\" value=\"{WebUtility.HtmlEncode(username)}\"> <input name=\"Password\" type=\"password\"> <button>Sign In</button></form></body></html>", "text/html");
            });

            // The body is the client's response to one challenge handed out above (a JSON string).
            app.On(store, "POST", "Api/SingleSignOn/SignInChallengeResponse", c =>
            {
                string response = c.Body?.Type == JTokenType.String ? (string)c.Body : null;
                string challenge = challenges.Keys.FirstOrDefault(k => ChallengeResponseHelper.ComputeResponse(challenges[k].Application, k) == response);
                JObject user = null;
                if (challenge != null && challenges[challenge].Expires > DateTime.UtcNow)
                {
                    user = Users.OfType<JObject>().FirstOrDefault(u => (Guid)u["Id"] == challenges[challenge].UserId);
                }

                challenges.Remove(challenge ?? "");
                return user == null ? Json.Fail("The challenge response is not valid.") : Json.Ok(LoginResult(user));
            });
        }

        private JObject UserWithPassword(string username, string password)
        {
            JObject user = Users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Username"], username, StringComparison.OrdinalIgnoreCase));
            return user != null && PasswordMatches(user, password) ? user : null;
        }

        /// <summary>
        /// LoginResultModel with a new token set for the user.
        /// </summary>
        private JObject LoginResult(JObject user)
        {
            return new JObject
            {
                ["MustChangePasswordOnNextLogin"] = user["MustChangePasswordOnNextLogin"],
                ["IdleTimeMinutes"] = settings.GetValue("IdleTimeMinutes", 60),
                ["TokenSet"] = new JObject
                {
                    ["AccessToken"] = NewToken(user, "access"), ["RefreshToken"] = NewToken(user, "refresh"),
                    ["AccessTokenValidForSeconds"] = AccessSeconds
                }
            };
        }

        private int AccessSeconds => settings.GetValue("AccessTokenMinutes", 60) * 60;

        /// <summary>
        /// QuasaRiaPasswordPolicyModel from the QuasaRiaServer:PasswordPolicy settings.
        /// </summary>
        private JObject Policy()
        {
            var policy = new JObject();
            foreach (string name in new[] { "MinimumLength", "MinimumUniqueCharacters", "CommonPasswordsExclusionCount", "NumberOfPreviousPasswordsToExclude", "MinimumPasswordAgeInDays", "MaximumPasswordAgeInDays" })
            {
                policy[name] = settings.GetValue($"PasswordPolicy:{name}", 0);
            }

            foreach (string name in new[] { "RequireUppercaseCharacters", "RequireLowercaseCharacters", "RequireDigits", "RequireSymbols", "MustNotMatchUser" })
            {
                policy[name] = settings.GetValue($"PasswordPolicy:{name}", false);
            }

            return policy;
        }

        private string PolicyProblem(string password, string username)
        {
            JObject p = Policy();
            if (password.Length < (int)p["MinimumLength"] || password.Distinct().Count() < (int)p["MinimumUniqueCharacters"])
            {
                return $"The password needs at least {p["MinimumLength"]} characters, {p["MinimumUniqueCharacters"]} of them different.";
            }

            if (((bool)p["RequireUppercaseCharacters"] && !password.Any(char.IsUpper)) || ((bool)p["RequireLowercaseCharacters"] && !password.Any(char.IsLower))
                || ((bool)p["RequireDigits"] && !password.Any(char.IsDigit)) || ((bool)p["RequireSymbols"] && password.All(char.IsLetterOrDigit)))
            {
                return "The password does not have the kinds of characters the password policy requires.";
            }

            return (bool)p["MustNotMatchUser"] && string.Equals(password, username, StringComparison.OrdinalIgnoreCase) ? "The password must differ from the username." : null;
        }

        private static JObject Claim(string type, string value)
        {
            return new JObject { ["Key"] = type, ["Value"] = value };
        }

        private string NewToken(JObject user, string kind)
        {
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            DateTime expires = kind == "access" ? DateTime.UtcNow.AddSeconds(AccessSeconds) : DateTime.UtcNow.AddDays(settings.GetValue("RefreshTokenDays", 30));
            foreach (JProperty old in Tokens.Properties().Where(t => (DateTime)t.Value["Expires"] < DateTime.UtcNow).ToList())
            {
                old.Remove();
            }

            Tokens[Hash(token)] = new JObject { ["UserId"] = user["Id"], ["Kind"] = kind, ["Expires"] = expires };
            store.Save("tokens");
            return token;
        }

        private JObject UserOfToken(string token, string kind)
        {
            JToken entry = Tokens[Hash(token)];
            if (entry == null || (string)entry["Kind"] != kind || (DateTime)entry["Expires"] < DateTime.UtcNow)
            {
                return null;
            }

            return Users.OfType<JObject>().FirstOrDefault(u => (Guid)u["Id"] == (Guid)entry["UserId"]);
        }

        private static void SetPassword(JObject user, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            user["Salt"] = Convert.ToBase64String(salt);
            user["PasswordHash"] = Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32));
        }

        private static bool PasswordMatches(JObject user, string password)
        {
            if (password == null)
            {
                return false;
            }

            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String((string)user["Salt"]), 100000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String((string)user["PasswordHash"]));
        }

        private static string Hash(string token)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
        }
    }
}
