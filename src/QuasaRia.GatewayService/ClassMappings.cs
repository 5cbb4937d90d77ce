/*
 * Defines AutoMapper maps from the gateway configuration model to its view model and from
 * processing state data to its model. Load combines this profile with two core profiles into one
 * mapper and registers it as a singleton.
 */
using AutoMapper;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.ApiClient.Models.GatewayService;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.GatewayService.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.GatewayService;

public class ClassMappings : Profile
{
    public ClassMappings()
    {
        CreateMap<GatewayServiceConfigurationModel, GatewayServiceConfigurationViewModel>();
        CreateMap<ProcessingStateData, ProcessingStateModel>();
    }

    public static void Load(IServiceCollection services)
    {
        var mapper = new MappingsBuilder()
                     .AddProfile<ClassMappings>()
                     .AddProfile<Core.ApiClient.Models.ClassMappings>()
                     .AddProfile<Core.Engine.ClassMappings>()
                     .Build();

        services.AddSingleton(mapper);
    }
}
