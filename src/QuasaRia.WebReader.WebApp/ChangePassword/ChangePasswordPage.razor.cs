/*
 * Routes /change-password to a page that sets the title and shows a heading. It then centres the
 * credentials ChangePassword component in a narrow column, wrapped in CustomErrorBoundary. Access
 * requires an authenticated user who also satisfies the PasswordAuthOnly policy.
 */
using QuasaRia.WebReader.Components;
using QuasaRia.WebReader.Components.Security.Credentials;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.WebApp.ChangePassword
{
    /// <summary>
    /// Multiple Authorize attributes are combined, so a request must pass the default
    /// authenticated-user check and the PasswordAuthOnly policy together.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "PasswordAuthOnly")]
    [Route("/change-password")]
    public class ChangePasswordPage : QuasaRiaServicesComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "QuasaRia Reader | Change Password");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n\n\n\n");
            builder.AddMarkupContent(4, "<div class=\"row my-4 border-bottom\"><h2>Change Password</h2></div>\n\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row justify-content-center");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-lg-4");
            // Only the form is the boundary's ChildContent, so whatever the boundary handles is
            // limited to the form and not the heading above it.
            builder.OpenComponent<CustomErrorBoundary>(9);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                // The name is fully qualified because, inside namespace
                // QuasaRia.WebReader.WebApp.ChangePassword, a bare ChangePassword resolves to that
                // namespace before the file's using directives are searched.
                contentBuilder.OpenComponent<QuasaRia.WebReader.Components.Security.Credentials.ChangePassword>(11);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
