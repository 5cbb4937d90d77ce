using QuasaRia.Core.IoC;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.WebReader.WebApp.DependencyInjection.Core;

namespace QuasaRia.WebReader.WebApp;

public class Program
{
    public static void Main(string[] args)
    {
        ApplicationInfoHelper.ConfigureApplicationInfo();
        LoggingConfigurator.ConfigureInitialStaticLogger();

        var app = WebApplication.CreateBuilder(args).ConfigureReaderWebApp().Build();

        IocContainer.Instance.InjectRootServiceProvider(app.Services);
        QuasaRia.Core.Logging.StaticLoggerFactory.SetLoggerFactory(app.Services.GetRequiredService<ILoggerFactory>());

        app.ConfigureMiddleware();
        app.Run();
    }
}
