/*
 * Adds this application's own services to the container and selects SQLite as the database
 * provider factory.
 */
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.Core.Data;
using QuasaRia.Core.IoC;
using QuasaRia.SharedClientServices;
using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.UI.WPF.Application
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<IModalDialog, ModalDialog>();

            // Singleton, so every resolution shares one panel view model instance and its state.
            services.AddSingleton<RegressionTestPanelViewModel>();

            DbProviderFactoryCollection.UseSQLite();
        }
    }

}
