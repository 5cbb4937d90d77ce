using QuasaRia.Core.IoC;
using QuasaRia.Excel.AddIn.Dialogs.Reports;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn
{
    /// <summary>
    /// The add-in's registrations; ExcelInitializer loads this module last, after the core,
    /// shared and UI modules.
    /// </summary>
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            // Dialogs are hosted in a Windows Forms window owned by Excel.
            services.AddTransient<IModalDialog, WPFHostDialog>();

            IocLoader.RegisterClassesThatImplementType(services, typeof(IocModule).Assembly, typeof(QuasaRiaViewModel));
            IocLoader.RegisterClassesThatImplementType(services, typeof(IocModule).Assembly, typeof(UserControl));
        }
    }
}
