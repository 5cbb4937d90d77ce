/*
 * Registers the license held by the Actipro class before handing startup on to the base WPF
 * application.
 */
using QuasaRia.UI.WPF.Resources.Keys;
using System.Windows;

namespace QuasaRia.UI.WPF.Application
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Actipro.RegisterLicense();

            base.OnStartup(e);
        }
    }
}
