/*
 * Chooses how a Pritenex data source authenticates, building either a user-token service or a
 * service-credentials service for each call. The choice rests on whether the service provider
 * yields a PritenexRefreshTokenProvider that reports a refresh token. The provider is looked up on
 * every call rather than at construction, so each call sees what the provider resolves at that
 * moment. Settings and the HTTP client are passed through to whichever service is built.
 */
using System;
using System.Net.Http;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models;
using QuasaRia.Core.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
    public class PritenexAuthServiceFactory
    {
        private readonly IAppSettings appSettings;
        private readonly ILogger<PritenexAuthServiceFactory> logger;
        private readonly IServiceProvider serviceProvider;

        public PritenexAuthServiceFactory(IAppSettings appSettings, ILogger<PritenexAuthServiceFactory> logger, IServiceProvider serviceProvider)
        {
            this.appSettings = appSettings;
            this.logger = logger;
            this.serviceProvider = serviceProvider;
        }
        
        public PritenexAuthService CreatePritenexAuthService(PritenexApiDataSource dataSource, HttpClient httpClient)
        {
            PritenexAuthService pritenexAuthService;
            var refreshableTokenProvider = serviceProvider.GetService<PritenexRefreshTokenProvider>();
            
            // Token login needs both a registered provider and a supplied token; when no provider
            // is registered GetService returns null and the service-credentials path is taken.
            if (refreshableTokenProvider != null && refreshableTokenProvider.IsRefreshTokenProvided)
            {
                // A token is accepted only when the data source names a tenant or is an open data
                // source; otherwise the call throws instead of falling back to service
                // credentials.
                if (!(!string.IsNullOrEmpty(dataSource.PritenexTenant) || dataSource.IsOpenDataSource))
                {
                    throw new PritenexTokenException("Pritenex Token Login is not enabled for the data source: " + dataSource.Name + ".");
                }
                
                pritenexAuthService = new PritenexUserTokenAuthService(dataSource, httpClient, appSettings, refreshableTokenProvider.RefreshToken);
            }
            else
            {
                // Without a refresh token the data source's own credentials are used; only this
                // variant receives the logger.
                pritenexAuthService = new PritenexServiceCredentialsAuthService(dataSource, httpClient, appSettings, this.logger);
            }

            return pritenexAuthService;
        }
    }
}
