/*
 * Decides each view-report-mode requirement by comparing the mode reported by the embedded-mode
 * service with the requirement's required mode. When the requirement's deny flag is set, the
 * outcome is inverted: a match fails and any other mode succeeds.
 */
using System.Threading.Tasks;
using QuasaRia.Web.Core.Reports.EmbeddedReport;
using QuasaRia.WebReader.Components.EmbeddedReports;
using Microsoft.AspNetCore.Authorization;

namespace QuasaRia.WebReader.Components.Security.Authorization;

public class WebReaderViewModeAuthorizationHandler : AuthorizationHandler<WebReaderViewReportModeRequirement>
{
    private readonly IEmbeddedModeService embeddedModeService;

    public WebReaderViewModeAuthorizationHandler(IEmbeddedModeService embeddedModeService)
    {
        this.embeddedModeService = embeddedModeService;
    }

    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        WebReaderViewReportModeRequirement requirement)
    {
        var currentViewReportMode = embeddedModeService.ViewReportMode;
        
        var requirementIsMet = currentViewReportMode == requirement.RequiredViewReportMode;
        
        if (requirement.DenyOnRequirementMet)
        {
            HandleDeny(context, requirement, requirementIsMet);
        }
        else if (currentViewReportMode == requirement.RequiredViewReportMode)
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
    
    private void HandleDeny(
        AuthorizationHandlerContext context,
        WebReaderViewReportModeRequirement requirement,
        bool requirementMet)
    {
        if (requirementMet)
        {
            // Fail marks the whole authorization attempt as failed, so an Embedded match blocks
            // the request even if other requirements succeed.
            context.Fail();
        }
        else
        {
            context.Succeed(requirement);
        }
    }
}
