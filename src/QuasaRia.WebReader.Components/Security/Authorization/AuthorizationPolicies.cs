using QuasaRia.SharedClientServices.Authorization;
using QuasaRia.Web.Core.Reports.EmbeddedReport;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.WebReader.Components.Security.Authorization;

public static class AuthorizationPolicies
{
    public const string ViewReportModeIsNormal = nameof(ViewReportModeIsNormal);
    
    public const string ViewReportModeIsEmbedded = nameof(ViewReportModeIsEmbedded);
    
    public const string DenyWhenViewReportModeIsEmbedded = nameof(DenyWhenViewReportModeIsEmbedded);
    
    public static IServiceCollection AddAuthorizationWithPolicies(this IServiceCollection services)
    {
        services.AddAuthorization(ConfigurePolicies);

        // Use transient, since we inject within the handler
        services.AddTransient<IAuthorizationHandler, WebReaderViewModeAuthorizationHandler>();

        return services;
    }

    public static void ConfigurePolicies(AuthorizationOptions options)
    {
        // These Support the request parameters from Dynamics sending the View Report Mode as a server side redirect query param
        QuasaRia.SharedClientServices.Authorization.AuthorizationPolicies.ConfigureSharedClientPolicies(options);
        
        // This policy means that the User is in Normal Reading View Mode
        options.AddPolicy(ViewReportModeIsNormal, policy => {
            policy.AddRequirements(new WebReaderViewReportModeRequirement(ViewReportMode.Normal, false));
        });
        
        // This policy means that the User is in Embedded View Mode of them viewing an embedded report model item
        options.AddPolicy(ViewReportModeIsEmbedded, policy => {
            policy.AddRequirements(new WebReaderViewReportModeRequirement(ViewReportMode.Embedded, false));
        });
        
        // If User is ViewMode = Embedded Model, Deny the request, used for preventing a function or action when in embed model
        options.AddPolicy(DenyWhenViewReportModeIsEmbedded, policy =>
        {
            policy.AddRequirements(new WebReaderViewReportModeRequirement(ViewReportMode.Embedded, true));
        });
    }
}
