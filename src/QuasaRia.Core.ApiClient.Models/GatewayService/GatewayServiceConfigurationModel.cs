/*
 * Holds a gateway service's repository identity, its name, its server address and a
 * Microsoft.Extensions.Logging LogLevel.
 */
using System;
using QuasaRia.Core.Repository;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace QuasaRia.Core.ApiClient.Models.GatewayService
{
    [JsonObject]
    public class GatewayServiceConfigurationModel : IRepositoryObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ServerAddress { get; set; }
        public LogLevel LogLevel { get; set; }
    }
}
