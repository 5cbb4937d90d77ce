/*
 * Runs the add-in's startup once on a thread-pool task and records whether it succeeded. Under a
 * lock, BeginInitialize returns either an already-finished task, the task still running, or a new
 * run of DoInitialization, so a later call can start a failed run again. DoInitialization builds
 * the dependency-injection container from the listed modules and resolves AppInitializer from it
 * before it sets the success flag. Any failure goes to HandleInitError, which stores it in Error
 * and reports it in three separate ways.
 */
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Engine;
using QuasaRia.Core.IoC;

using QuasaRia.Core.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.SharedClientServices;
using QuasaRia.UI.WPF;
using QuasaRia.UI.WPF.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QuasaRia.Excel.AddIn.Helpers
{
    public static class ExcelInitializer
    {
        /// <summary>
        /// Guards initTask so that concurrent BeginInitialize calls cannot start two runs.
        /// </summary>
        private static readonly object locker = new object();
        private static Task initTask;
        /// <summary>
        /// Volatile because DoInitialization writes it on a thread-pool thread outside the lock,
        /// while callers read it from other threads.
        /// </summary>
        private static volatile bool initializationSuccess;
        public static bool InitializationSuccess
        {
            get { return initializationSuccess; }
        }

        /// <summary>
        /// Holds the exception from the most recent failed run and is set only by HandleInitError.
        /// </summary>
        public static Exception Error { get; private set; }

        public static Task BeginInitialize()
        {
            lock (locker)
            {
                if (InitializationSuccess)
                {
                    return Task.CompletedTask;
                }
                // A task that completed without success falls through here, so a call made after a
                // failure starts a new attempt.
                if (initTask != null && !initTask.IsCompleted)
                {
                    return initTask;
                }

                initTask = Task.Run(DoInitialization);
                return initTask;
            }
        }

        private static async Task DoInitialization()
        {
            try
            {
                ApplicationInfoHelper.ConfigureApplicationInfo();

                await Task.Delay(250);
                IServiceCollection services = new ServiceCollection();
                IocContainerFactory.InitializeStaticIocContainer(services);
                var iocLoader = new IocLoader(services);
                iocLoader.RegisterServicesFromIocModules(new QuasaRiaIocModule[]
                {
                    new Core.Olap.IocModule(),
                    new Core.Engine.IocModule(),
                    new Core.Repository.IocModule(),
                    new Core.ApiClient.IocModule(),
                    new SharedClientServices.IocModule(),
                    new UI.WPF.IocModule(),
                    new Excel.AddIn.IocModule()
                });

                await Task.Delay(250);                

                // Runs before BuildServiceProvider, so whatever it changes in the registrations is
                // already in place when the provider is built.
                IocContainer.Instance.ChangeScopedServicesToSingletons();

                // From this point IocContainer.Instance can resolve services, which the
                // AppInitializer lookup below and the logger lookup in HandleInitError both need.
                IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());

                await Task.Delay(250);

                //add switch to enable support for Pen and Touch:
                //https://msdn.microsoft.com/en-us/library/system.windows.input.stylus.enablepointersupport(v=vs.110).aspx
                IocContainer.Instance.Get<AppInitializer>().Initialize();
                AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);

                // Set last, so it becomes true only when every step above has finished without
                // throwing.
                initializationSuccess = true;
            }
            catch (AggregateException ex)
            {
                // Only the first inner exception of an AggregateException is recorded and
                // reported.
                HandleInitError(ex.InnerExceptions.First());
            }
            catch (Exception ex)
            {
                HandleInitError(ex);
            }
        }

        /// <summary>
        /// Each reporting step has its own empty catch, so a failure in tracing, writing the file
        /// or logging never stops the other steps or escapes to the caller.
        /// </summary>
        private static void HandleInitError(Exception ex)
        {
            Error = ex;

            // Trace all exceptions as fatal critical
            try
            {
                System.Diagnostics.Trace.TraceError("QuasaRia Excel Add-In Startup Exception");
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
            catch
            {
            }

            // Write exception to a file on disk
            try
            {
                // TickCount changes the file name from one failure to the next, so earlier error
                // files are usually not overwritten.
                string fileName = $"QuasaRiaExcelError_{Environment.TickCount}.txt";

                string logFilePath = Path.Combine(QuasaRia.Core.ApplicationPaths.Paths.CommonApplicationDataFolder, fileName);

                var sb = new StringBuilder();
                // "F" is the full date and time pattern of the current culture.
                sb.AppendLine("QuasaRia Excel Add-In Startup Exception. Written to log at: " + DateTime.Now.ToString("F"));
                sb.AppendLine(ex.ToString());

                // TrimEnd drops the newline that the last AppendLine leaves behind.
                File.WriteAllText(logFilePath, sb.ToString().TrimEnd());
            }
            catch
            {
            }

            // Log to our log-service
            try
            {
                IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILoggerFactory>()
                    .CreateLogger(typeof(ExcelInitializer)).LogError(ex, "Loading QuasaRia Excel Add-In");
            }
            catch
            {
                // Occurs if the error is even more fundamental, like the IocContainer instance isn't available, so we can't use
                // it to log the error itself. In this scenario, nothing would get logged.
            }
        }
    }
}
