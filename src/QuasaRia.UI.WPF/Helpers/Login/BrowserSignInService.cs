/*
 * Signs in through the system browser. A local listener is opened, and the browser is launched at
 * a server SSO URL that carries the listener's address and the machine name. The code waits until
 * the browser callback delivers a challenge, then exchanges that challenge with
 * ClientSignInService for the sign-in result. The listener is disposed as soon as the challenge
 * arrives, before the server exchange.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.IoC;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SSO;
using Microsoft.Extensions.Logging;


namespace QuasaRia.UI.WPF.Helpers.Login {
    public class BrowserSignInService {
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly ClientSignInService clientSignInService;
        private readonly ILogger<BrowserSignInService> logger;

        public BrowserSignInService(IRepositoryServerProvider repositoryServerProvider, ClientSignInService clientSignInService) {
            this.repositoryServerProvider = repositoryServerProvider;
            this.clientSignInService = clientSignInService;
            // The logger is resolved from the global IoC container rather than passed in like the
            // other dependencies.
            this.logger = IocContainer.Instance.Get<ILogger<BrowserSignInService>>();
        }

        
        /// <summary>
        /// The cancellation token only governs the local listener; the final SignIn call is not
        /// given it. If URL creation or waiting throws, the using block still disposes the
        /// listener.
        /// </summary>
        public async Task<ClientSignInResult> SignInViaBrowser(CancellationToken cancellationToken) {
            string challenge;

            using (var listener = new SingleSignOnWebListener(cancellationToken)) {
                LaunchBrowserWithSsoNavigationUrl(listener.ListeningAddress);
                logger.LogDebug("Sign in via browser has been initiated. Listening locally for challenge at: " + listener.ListeningAddress);
                challenge = await listener.ListenForCallbackWithChallenge();
                logger.LogDebug("Challenge received on local listener.");
            }
            var challengeResponse = new SignInRequestChallengeResponse { Challenge = challenge };

            return await clientSignInService.SignIn(challengeResponse);
        }

        private void LaunchBrowserWithSsoNavigationUrl(string listeningAddress) {
            var startInfo = new ProcessStartInfo(CreateSsoNavigationUrl(listeningAddress));

            Process.Start(startInfo);
        }
        

        private string CreateSsoNavigationUrl(string listeningAddress) {
            Contract.Requires(listeningAddress != null, "Expected a listening address");

            // A relative or malformed address throws here, before any browser is launched; a valid
            // one is normalised to the Uri's string form.
            if(Uri.TryCreate(listeningAddress, UriKind.Absolute, out var listeningUri)) {
                listeningAddress = listeningUri.ToString();
            }
            else {
                throw new QuasaRiaException("Could not create valid URI from listening address: " + listeningAddress);
            }

            return ClientNavigationHelper.CreateStartSsoUrl(
                    repositoryServerProvider.ServerUrl, 
                    listeningAddress, 
                    Environment.MachineName);
        }
    }
}
