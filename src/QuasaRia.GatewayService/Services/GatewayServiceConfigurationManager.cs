/*
 * Loads and saves the gateway's configuration file through the file-system repository provider and
 * publishes the result in the shared configuration provider. Whenever either path sets a
 * configuration, the log level switch is updated from it. The file path comes from application
 * settings and falls back to a fixed default.
 */
using System;
using QuasaRia.Core.ApiClient.Models.GatewayService;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.FileSystem.Providers;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.SharedClientServices.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace QuasaRia.GatewayService.Services;

public class GatewayServiceConfigurationManager
{
    /// <summary>
    /// Settings key whose value, when present, replaces the default file path.
    /// </summary>
    private const string RepositoryConfigFileLocationKey = "RepositoryOptions:ConfigurationFile";

    private const string DefaultRepositoryConfigFilePath = @"c:\ProgramData\QuasaRia\GatewayServiceConfig.fcl";

    private readonly GatewayServiceConfigurationProvider serviceConfigurationProvider;
    private readonly IConfiguration configuration;
    private readonly FileSystemRepositoryObjectProvider fileSystemRepositoryObjectProvider;
    private readonly ILogger<GatewayServiceConfigurationManager> logger;

    public GatewayServiceConfigurationManager(GatewayServiceConfigurationProvider serviceConfigurationProvider, IConfiguration configuration, FileSystemRepositoryObjectProvider fileSystemRepositoryObjectProvider, ILogger<GatewayServiceConfigurationManager> logger)
    {
        this.serviceConfigurationProvider = serviceConfigurationProvider;
        this.configuration = configuration;
        this.fileSystemRepositoryObjectProvider = fileSystemRepositoryObjectProvider;
        this.logger = logger;
    }

    public void ConfigureFromFile()
    {
        var configFileLocation = GetConfigFileLocation();

        // When there is no file, Config keeps whatever value it had and only a log line is
        // written.
        if (System.IO.File.Exists(configFileLocation))
        {
            logger.LogInformation("Using config file found at: {ConfigFileLocation}", configFileLocation);

            try
            {
                serviceConfigurationProvider.Config = fileSystemRepositoryObjectProvider.Get<GatewayServiceConfigurationModel>(
                    configFileLocation,
                    new SystemUser(),
                    out _);

                PerformPostConfigurationTasks();
            }
            catch (Exception)
            {
                // A failed read or post-configuration step leaves the service unconfigured, and
                // the exception itself is not logged.
                serviceConfigurationProvider.Config = null;
            }
        }
        else
        {
            logger.LogInformation("No config file found. Looked in: {ConfigFileLocation}", configFileLocation);
        }
    }

    public void SaveAppConfiguration(GatewayServiceConfigurationModel gatewayServiceConfig)
    {
        // ServerAddress must be non-null and Name non-empty; both are checked before anything is
        // written to disk.
        Contract.RequiresNotNull(gatewayServiceConfig.ServerAddress, nameof(gatewayServiceConfig.ServerAddress));
        Contract.RequiresNotNullOrEmpty(gatewayServiceConfig.Name, nameof(gatewayServiceConfig.Name));

        var configFileLocation = GetConfigFileLocation();

        logger.LogInformation("Saving new configuration to {ConfigFileLocation}.", configFileLocation);

        // If Save throws, the provider still holds the previous configuration, because Config is
        // assigned only afterwards.
        fileSystemRepositoryObjectProvider.Save(configFileLocation, gatewayServiceConfig, new SystemUser(), null, true);

        serviceConfigurationProvider.Config = gatewayServiceConfig;

        PerformPostConfigurationTasks();
    }

    private void PerformPostConfigurationTasks()
    {
        // Fails when Config is null, for example when the file read returned null;
        // ConfigureFromFile then catches the failure and leaves Config null.
        Contract.Requires(serviceConfigurationProvider.IsAppConfigured,
            "Should be Configured before calling PerformPostConfigurationTasks");

        // This global switch is also what IndexPageViewModel.LoggingLevel reports.
        LoggingLevelSwitches.QuasaRiaLogLevel = serviceConfigurationProvider.Config.LogLevel;
    }

    private string GetConfigFileLocation()
    {
        var configFileLocation = configuration.GetValue<string>(RepositoryConfigFileLocationKey, DefaultRepositoryConfigFilePath);

        return configFileLocation;
    }
}
