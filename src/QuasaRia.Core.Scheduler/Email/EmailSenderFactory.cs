/*
 * Turns stored send-email settings into a ready EmailSender, picking an authentication path from
 * the settings' type. The basic path connects and, unless the settings are anonymous, logs in with
 * a username and password. The OAuth 2.0 path first fetches a discovery document and requests a
 * client-credentials token from its token endpoint, then connects and authenticates with that
 * token. Each path builds the from address from its own settings, takes the logger from the IoC
 * container, and returns a sender that holds the open connection.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Email;
using QuasaRia.Core.Repository.SystemSettings;
using MailKit.Net.Smtp;
using Microsoft.Extensions.Logging;
using MimeKit;
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace QuasaRia.Core.Scheduler.Email
{
    public static class EmailSenderFactory
    {
        public static async Task<EmailSender> CreateAsync(SendEmailSettings sendEmailSettings)
        {
            // None throws, so a caller cannot get a sender when no settings are configured. An
            // unknown type throws NotImplementedException carrying the type's name.
            switch (sendEmailSettings.SendEmailAuthType)
            {
                case SendEmailAuthType.None:
                    throw new System.InvalidOperationException("There are no send email settings configured.");

                case SendEmailAuthType.SMTPBasicAuth:
                    return CreateEmailSender(sendEmailSettings.SmtpBasicAuthSettings);

                case SendEmailAuthType.SMTPOAuth20:
                    return await CreateEmailSender(sendEmailSettings.SmtpOAuth20Settings);

                default:
                    throw new NotImplementedException(sendEmailSettings.SendEmailAuthType.ToString());
            }
        }

        private static async Task<EmailSender> CreateEmailSender(SmtpOAuth20Settings smtpOAuth20Settings)
        {
            ILogger<EmailSender> logger = IocContainer.Instance.Get<ILogger<EmailSender>>();
            logger.LogDebug($"Preparing to send emails from server '{smtpOAuth20Settings.EmailHost}:{smtpOAuth20Settings.Port}'.");

            SmtpClient smtpClient = await CreateSmtpClient(smtpOAuth20Settings);

            MailboxAddress fromAddress = new MailboxAddress("QuasaRia Server", smtpOAuth20Settings.Mailbox);

            return new EmailSender(smtpClient, fromAddress, logger);
        }

        private static EmailSender CreateEmailSender(SmtpSettings smtpSettings)
        {
            ILogger<EmailSender> logger = IocContainer.Instance.Get<ILogger<EmailSender>>();
            logger.LogDebug($"Preparing to send emails from server '{smtpSettings.ServerAddress}:{smtpSettings.Port}'.");

            SmtpClient smtpClient = CreateSmtpClient(smtpSettings);

            MailboxAddress fromAddress = new MailboxAddress("QuasaRia Server", smtpSettings.FromEmailAddress);

            return new EmailSender(smtpClient, fromAddress, logger);
        }

        private static SmtpClient CreateSmtpClient(SmtpSettings smtpSettings)
        {
            var client = new SmtpClient();
            client.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            client.CheckCertificateRevocation = false;
            // SecureSocketOptions.Auto lets MailKit choose SSL on connect for port 465, and
            // STARTTLS where the server offers it.
            client.Connect(smtpSettings.ServerAddress, smtpSettings.Port, MailKit.Security.SecureSocketOptions.Auto);
            // Removing XOAUTH2 keeps Authenticate(username, password) from choosing that
            // mechanism, which would send the password as an OAuth token.
            client.AuthenticationMechanisms.Remove("XOAUTH2");

            // With anonymous authentication the client stays connected but never logs in.
            if (!smtpSettings.AnonymousAuthentication)
            {
                client.Authenticate(smtpSettings.Username, smtpSettings.Password);
            }

            return client;
        }

        private static async Task<SmtpClient> CreateSmtpClient(SmtpOAuth20Settings smtpOAuth20Settings)
        {
            // The token is requested before connecting, so a discovery or token failure throws
            // without opening an SMTP connection.
            string accessToken = await GetAccessToken(smtpOAuth20Settings);

            SmtpClient client = new SmtpClient();
            client.Connect(smtpOAuth20Settings.EmailHost, smtpOAuth20Settings.Port, MailKit.Security.SecureSocketOptions.Auto);

            // The mailbox serves as the SASL OAuth user name here and as the from address.
            var oauth2 = new MailKit.Security.SaslMechanismOAuth2(smtpOAuth20Settings.Mailbox, accessToken);
            client.Authenticate(oauth2);

            return client;
        }

        private static async Task<string> GetAccessToken(SmtpOAuth20Settings smtpOAuth20Settings)
        {
            HttpClient client = new HttpClient();

            // Get discovery endpoint information
            var discoDocRequest = new DiscoveryDocumentRequest
            {
                Address = smtpOAuth20Settings.WellKnownUri,
                Policy = DiscoveryPolicy()
            };

            // Any discovery error, including a failed issuer-name check, throws with the error
            // type and message and keeps the library's inner exception.
            DiscoveryDocumentResponse discoResponse = await client.GetDiscoveryDocumentAsync(discoDocRequest);
            if (discoResponse.IsError)
            {
                throw new Exception(
                    $"The Well Known endpoint ({smtpOAuth20Settings.WellKnownUri}) returned an error: {discoResponse.ErrorType} {discoResponse.Error}",
                    discoResponse.Exception);
            }

            // The token endpoint comes from the discovery document, not from the settings. Scopes
            // is passed through as given.
            var tokenRequest = new ClientCredentialsTokenRequest
            {
                Address = discoResponse.TokenEndpoint,
                GrantType = "client_credentials",
                ClientId = smtpOAuth20Settings.ClientId,
                ClientSecret = smtpOAuth20Settings.ClientSecret,
                Scope = smtpOAuth20Settings.Scopes
            };

            TokenResponse response = await client.RequestClientCredentialsTokenAsync(tokenRequest);

            if (response.IsError)
            {
                throw new Exception(
                    $"The Token Authentication request ({discoResponse.TokenEndpoint}) returned an error: {response.ErrorType} {response.Error}",
                    response.Exception);
            }

            // A response that reports no error but carries an empty token still fails here, rather
            // than later at SMTP authentication.
            if (string.IsNullOrEmpty(response.AccessToken))
            {
                throw new InvalidOperationException("Expected an AccessToken from the token authentication request.");
            }

            return response.AccessToken;
        }

        private static DiscoveryPolicy DiscoveryPolicy()
        {
            // The issuer name must match the discovery address, but the endpoints may sit on hosts
            // other than that address.
            return new DiscoveryPolicy
            {
                ValidateIssuerName = true,
                ValidateEndpoints = false
            }; ;
        }
    }
}
