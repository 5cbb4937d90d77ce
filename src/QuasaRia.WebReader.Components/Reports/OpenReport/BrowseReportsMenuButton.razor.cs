/*
 * Renders a "Browse Reports" menu button on every page except the root, login and token-login
 * paths, and opens the report selector in a custom-layout modal when clicked. The reference to the
 * opened modal is kept so that any navigation closes it and forces a re-render, because whether
 * the button shows depends on the current URI. The LocationChanged subscription made in
 * OnInitialized is removed again in Dispose.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.Reports.OpenReport
{
    public class BrowseReportsMenuButton : QuasaRiaServicesComponentBase, IDisposable
    {
        [CascadingParameter]
        public IModalService Modal { get; set; }

        [Inject]
        private NavigationManager navigationManager { get; set; }

        private IModalReference modalReference;

        private bool RenderComponent
        {
            get
            {
                var uri = navigationManager.ToBaseRelativePath(navigationManager.Uri);
                if (string.IsNullOrEmpty(uri) || uri == "/" || uri == "login" || uri == "login-pritenex-token")
                {
                    return false;
                }

                return true;
            }
        }
        
        
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (RenderComponent)
            {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "nav-button");
            __builder.AddAttribute(2, "title", "Browse Reports");
            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "type", "button");
            __builder.AddAttribute(5, "class", "btn btn-sm btn-fc-outline-menu");
            __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowModal));
            __builder.AddMarkupContent(7, "<i class=\"fa fa-bars fa-lg\"></i>&nbsp; Browse Reports\n        ");
            __builder.CloseElement();
            __builder.CloseElement();
            }
        }
        protected override void OnInitialized()
        {
            navigationManager.LocationChanged += NavigationManager_OnLocationChanged;
        }
        /// <summary>
        /// Closes any open modal so the selector does not stay over the new page. Clearing the
        /// reference means a later navigation will not close it again. StateHasChanged re-runs the
        /// URI check for the new location.
        /// </summary>
        private void NavigationManager_OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            if (modalReference is not null)
            {
                modalReference.Close();
                modalReference = null;
            }

            StateHasChanged();
        }

        private void ShowModal()
        {
            var options = new ModalOptions
            {
                UseCustomLayout = true,
                AnimationType = ModalAnimationType.FadeInOut
            };

            // Modal comes from a cascading parameter, so a modal provider must exist higher in the
            // tree. The returned reference is the one that NavigationManager_OnLocationChanged
            // closes.
            this.modalReference = Modal.Show<SelectReportItemViewModalContent>("Browse Reports", options);
        }

        void IDisposable.Dispose()
        {
            navigationManager.LocationChanged -= NavigationManager_OnLocationChanged;
        }

    }
}
