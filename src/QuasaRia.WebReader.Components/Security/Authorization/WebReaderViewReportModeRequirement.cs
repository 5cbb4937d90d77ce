using QuasaRia.Web.Core.Reports.EmbeddedReport;
using Microsoft.AspNetCore.Authorization;

namespace QuasaRia.WebReader.Components.Security.Authorization;

/// <summary>
/// Met when the circuit's view report mode is <see cref="RequiredViewReportMode"/>; with
/// <see cref="DenyOnRequirementMet"/> the meaning is reversed.
/// </summary>
public class WebReaderViewReportModeRequirement(ViewReportMode requiredViewReportMode, bool denyOnRequirementMet) : IAuthorizationRequirement
{
    public ViewReportMode RequiredViewReportMode { get; } = requiredViewReportMode;

    public bool DenyOnRequirementMet { get; } = denyOnRequirementMet;
}
