/*
 * Provides the modal body that shows an absolute link for embedding ReportToEmbed, a checkbox that
 * decides whether the link includes the company and org unit override option, and a copy button.
 * RelativeEmbeddedLink is rebuilt from the report id and the checkbox value on each read. Toggling
 * the checkbox therefore re-renders both the text box and the CopyToClipboard text with the
 * updated link.
 */
using QuasaRia.Core.Reports.Olap;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.Url;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.EmbeddedReports;

public class EmbedViewReportModalContent : QuasaRiaServicesComponentBase
{
    #region Parameters

    /// <summary>
    /// EditorRequired warns when a caller omits it; EmbedLinkReportLiItem supplies it through modal
    /// parameters.
    /// </summary>
    [Parameter, EditorRequired]
    public OlapReport ReportToEmbed { get; set; } = null!;

    #endregion Parameters

    #region Private Properties

    [Inject] private UrlGenerator urlGenerator { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    #endregion Private Properties

    #region Private Fields

    /// <summary>
    /// Starts as true, so the first link shown includes the overrides until the checkbox is
    /// cleared.
    /// </summary>
    public bool IncludeCompanyAndOrgUnitOverrride { get; set; } = true;

    /// <summary>
    /// Returns an absolute URL: UrlGenerator builds a relative link, and NavigationManager resolves
    /// it against the app's base URI.
    /// </summary>
    private string RelativeEmbeddedLink
    {
        get
        {
            // The link is recomputed on every access, and it is read twice per render.
            var relativeLink = urlGenerator.BuildEmbeddedReportUrl(ReportToEmbed.Id, IncludeCompanyAndOrgUnitOverrride);
            return navigationManager.ToAbsoluteUri(relativeLink).ToString();
        }
    }

    #endregion Private Fields

    #region RenderTree

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "form-check mb-3");
        __builder.AddAttribute(2, "title", "Select if you want the report to automatically set the Users Company/Organizational Unit Overrides.");
        __builder.OpenElement(3, "input");
        __builder.AddAttribute(4, "class", "form-check-input");
        __builder.AddAttribute(5, "type", "checkbox");
        __builder.AddAttribute(6, "id", "checkIncludeCompanyAndOrgUnitOverrride");
        // The checkbox state is rendered from the property, and the binder below writes it back,
        // giving two-way binding.
        __builder.AddAttribute(7, "checked", BindConverter.FormatValue(IncludeCompanyAndOrgUnitOverrride));
        // The onchange binder sets the property, and the event triggers a re-render that rebuilds
        // the link.
        __builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IncludeCompanyAndOrgUnitOverrride = value, IncludeCompanyAndOrgUnitOverrride));
        // Tells the renderer that the browser itself updates checked, so diffing does not fight
        // the user's click.
        __builder.SetUpdatesAttributeName("checked");
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n    ");
        __builder.AddMarkupContent(10, "<label class=\"form-check-label\" for=\"checkIncludeCompanyAndOrgUnitOverrride\">\n        Include Company and Org Unit Overrides from Pritenex ERP\n    </label>");
        __builder.CloseElement();

        __builder.AddMarkupContent(11, "\n\n");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "form-group mb-3");
        __builder.AddMarkupContent(14, "<label for=\"reportLink\">Copy this report link to embed the report in a Pritenex Dashboard</label>\n    ");
        __builder.OpenElement(15, "input");
        __builder.AddAttribute(16, "type", "text");
        __builder.AddAttribute(17, "class", "form-control");
        __builder.AddAttribute(18, "id", "reportLink");
        // The text box shows the same absolute link that is passed to the copy button.
        __builder.AddAttribute(19, "value", RelativeEmbeddedLink);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(20, "\n\n<div class=\"mt-1\"></div>\n");
        __builder.OpenComponent<CopyToClipboard>(21);
        // CopyToClipboard receives the link as computed for this render, so it matches the current
        // checkbox state.
        __builder.AddComponentParameter(22, "Text", RelativeEmbeddedLink);
        __builder.AddComponentParameter(23, "ButtonText", "Copy URL to Clipboard");
        __builder.CloseComponent();
    }

    #endregion RenderTree
}
