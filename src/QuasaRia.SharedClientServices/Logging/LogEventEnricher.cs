using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using QuasaRia.Core.Security;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// Examples of Serilog Enrichers: https://github.com/serilog/serilog/wiki/Enrichment#other-notes-on-enrichment
    /// </summary>
    public class LogEventEnricher
    {
        /// <summary>
        /// Resolved per scope, so user, server and stored properties reflect the current scope.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        public LogEventEnricher(IServiceProvider serviceProvider) => this.serviceProvider = serviceProvider;

        /// <summary>
        /// Adds the scoped properties to a Serilog event; AddPropertyIfAbsent keeps any value the
        /// event already carries under the same key.
        /// </summary>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            IReadOnlyCollection<KeyValuePair<string, string>> properties = GetAllProperties();
            foreach (var pair in properties)
            {
                // false means values are stored as plain scalars, not destructured.
                var prop = propertyFactory.CreateProperty(pair.Key, pair.Value, false);
                logEvent.AddPropertyIfAbsent(prop);
            }
        }

        // Do not require injection, information will not change once set at application startup.
        public static void EnrichStatic(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            var properties = GetStaticProperties();
            foreach (var pair in properties)
            {
                var prop = propertyFactory.CreateProperty(pair.Key, pair.Value, false);
                logEvent.AddPropertyIfAbsent(prop);
            }
        }

        /// <summary>
        /// Same properties for Application Insights telemetry; here the indexer overwrites any
        /// existing key.
        /// </summary>
        public void Enrich(ISupportProperties telemetryEventWithProperties)
        {
            var properties = GetAllProperties();
            foreach (var pair in properties)
            {
                telemetryEventWithProperties.Properties[pair.Key] = pair.Value;
            }
        }

        // Use this method for Serilog and Application Insights logging sinks. 
        // Note to get scoping working this needs to be Scoped DI not singleton or transient
        private IReadOnlyCollection<KeyValuePair<string, string>> GetAllProperties()
        {
            // For sinks that want [Key, Value] pairs
            var props = new HashSet<KeyValuePair<string, string>>();
            // Add App wide property of FC app type e.g. 'AppName' => 'Cloud'
            props.Add(new KeyValuePair<string, string>("AppName", ApplicationInfo.Instance.ApplicationCode.ToString()));
            // Add App wide property of FC build number
            props.Add(new KeyValuePair<string, string>("AppVersion", ApplicationInfo.Instance.BuildNumber.ToString()));

            // Get the runtime auth state and add it to the log entry. This is useful for support debugging.
            var securityInfo = serviceProvider.GetService<ISecurityInfo>();
            // Username and the security info's machine name are added only when authenticated;
            // otherwise the local machine name is used.
            if (AuthenticationHelper.IsAuthenticated(securityInfo?.ClaimsPrincipal))
            {
                // Add App wide property of FC username.
                var username = AuthenticationHelper.GetUsername(securityInfo.ClaimsPrincipal);
                props.Add(new KeyValuePair<string, string>("Username", username));

                // Add App wide property of FC machine name.
                var machineName = securityInfo.MachineName ?? string.Empty;
                props.Add(new KeyValuePair<string, string>("MachineName", machineName));
            }
            else
            {
                props.Add(new KeyValuePair<string, string>("MachineName", Environment.MachineName));
            }

            var repoProvider = serviceProvider.GetService<IRepositoryServerProvider>();
            // The server URL is added only when a provider exists and reports server info.
            if (repoProvider is { HasServerInfo: true })
            {
                // Add App wide property of FC server URL.
                props.Add(new KeyValuePair<string, string>("QuasaRiaServerUrl", repoProvider.ServerUrl));
            }

            var eventPropertyStore = serviceProvider.GetService<IEventPropertyStore>();
            if (eventPropertyStore != null)
            {
                foreach (var pair in eventPropertyStore.GetEventProperties())
                {
                    // The set removes only identical key/value pairs, so a stored property may
                    // share a key with one above; which wins then depends on the caller: first
                    // added for Serilog, last enumerated for Application Insights.
                    props.Add(pair);
                }
            }

            return props;
        }

        /// <summary>
        /// Startup-time values only, so no service provider is needed; the machine name is always
        /// the local one.
        /// </summary>
        private static IReadOnlyCollection<KeyValuePair<string, string>> GetStaticProperties()
        {
            // For sinks that want [Key, Value] pairs
            return new HashSet<KeyValuePair<string, string>>
            {
                // Add App wide property of FC app type e.g. 'AppName' => 'Cloud'
                new KeyValuePair<string, string>("AppName", ApplicationInfo.Instance.ApplicationCode.ToString()),

                // Add App wide property of FC build number
                new KeyValuePair<string, string>("AppVersion", ApplicationInfo.Instance.BuildNumber.ToString()),

                // Add App wide property of the machine name
                new KeyValuePair<string, string>("MachineName", Environment.MachineName)
            };
        }
    }
}
