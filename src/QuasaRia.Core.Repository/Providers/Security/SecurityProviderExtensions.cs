/*
 * Gives each concrete Repository one RepositorySecurityProvider, created on first request and
 * stored on the repository so later calls share it and its state. Any other IQuasaRiaRepository
 * implementation gets a new provider on every call, so nothing is shared between calls.
 */
using System.Collections.Concurrent;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Repository.Providers.Security
{
    public static class SecurityProviderExtensions
    {
        public static RepositorySecurityProvider RepositorySecurityProvider (this IQuasaRiaRepository repository)
        {
            if (repository is Repository concreteRepository)
            {
                if (concreteRepository.SecurityProvider == null)
                {
                    concreteRepository.SecurityProvider = new RepositorySecurityProvider (repository);
                }
                return concreteRepository.SecurityProvider;
            }
            else
            {
                return new RepositorySecurityProvider (repository);
            }
        }
    }
}
