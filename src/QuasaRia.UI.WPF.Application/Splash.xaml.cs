/*
 * Shows a splash window that builds the dependency-injection container and the main window view
 * model on a background task once its content has rendered, reporting progress text along the way.
 * Any startup exception is caught inside that task and leaves the view model null. The render
 * handler treats a null view model as failure: it shows the log folder and closes. On success it
 * shows the main window, forces it to render, closes the splash and then starts the view model.
 */
using QuasaRia.UI.WPF.Application.Helpers;
using QuasaRia.UI.WPF.Application.ViewModels;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.IoC;
using QuasaRia.SharedClientServices.Logging;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System.Reflection;
using QuasaRia.Core.CommonInterfaces.Application;
using Application = System.Windows.Application;
using QuasaRia.UI.WPF.Helpers;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace QuasaRia.UI.WPF.Application
{
    public partial class Splash : Window
    {
        /// <summary>
        /// Application info is configured before InitializeComponent. Loading waits for
        /// ContentRendered so that the splash is already visible before any work begins.
        /// </summary>
        public Splash()
        {
            ApplicationInfoHelper.ConfigureApplicationInfo();

            InitializeComponent();

            this.ContentRendered += Splash_ContentRendered;
        }

        private void NotifyLoadingStep(string step)
        {
            splashView.SetSplashText(step);
        }

        /// <summary>
        /// Carries the load outcome back to the UI thread; a null MainWindowViewModel tells the
        /// caller that loading failed.
        /// </summary>
        private class LoadResults
        {
            public MainWindowViewModel MainWindowViewModel { get; set; }

            public DatabaseConnection ActiveRepositoryDatabaseConnection { get; set; }
        }

        private async Task<LoadResults> LoadAsync()
        {
            // Runs on a thread-pool task so the splash window stays responsive while the modules
            // load.
            return await Task.Factory.StartNew(() =>
                {
                    var loadResults = new LoadResults();

                    try
                    {
                        // Logging is configured first so that later failures, including container
                        // setup, can be logged.
                        LoggingConfigurator.ConfigureInitialStaticLogger();

                        Log.Information("Starting {App} in {Assembly} ...", ApplicationInfo.Instance.ApplicationName, Assembly.GetExecutingAssembly().GetName().FullName);

                        NotifyLoadingStep("Loading Modules...");

                        var services = new ServiceCollection();

                        // The static container is initialized with the collection before the
                        // modules add to it, and the provider is built only after every module has
                        // registered.
                        IocContainerFactory.InitializeStaticIocContainer(services);

                        LoadIocModules(services);

                        NotifyLoadingStep("Initializing...");

                        IocContainer.Instance.ChangeScopedServicesToSingletons();

                        IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());

                        // Resolved only once the root provider has been injected into the
                        // container.
                        IocContainer.Instance.Get<AppInitializer>().Initialize();

                        NotifyLoadingStep("Creating Main Window...");

                        // Created on the background thread; an exception before this point leaves
                        // the result's view model null.
                        var mainWindowViewModel = new MainWindowViewModel();
                        loadResults.MainWindowViewModel = mainWindowViewModel;
                    }
                    catch (Exception ex)
                    {
                        // The exception is swallowed after being written out, so the caller can
                        // detect failure only through the null view model.
                        ex.WriteStartupExceptionOut();
                    }

                    return loadResults;
                }
            );
        }

        private async void Splash_ContentRendered(object sender, EventArgs e)
        {
            // Awaiting inside this async void handler resumes on the UI thread, where windows can
            // be created.
            var loadResults = await LoadAsync();

            if (loadResults.MainWindowViewModel == null)
            {
                MessageBox.Show("An error occurred while loading, please check for a log file in this directory for more details: " + Core.Logging.FolderHelper.GetDefaultLogFileFolderForApp(),
                    "Error While Loading", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            }
            else
            {
                // Showing the main window before closing the splash keeps a window open, so a
                // shutdown mode tied to the last window does not end the application.
                var mainWindow = new MainWindow();
                var app = System.Windows.Application.Current;
                app.MainWindow = mainWindow;
                mainWindow.ViewModel = loadResults.MainWindowViewModel;
                mainWindow.Show();

                // Force a render here before calling OnStart
                var frame = new DispatcherFrame();
                // The Render-priority callback stops the pushed frame, so PushFrame pumps messages
                // until pending render work has been processed.
                await Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                    new DispatcherOperationCallback(delegate (object parameter)
                    {
                        frame.Continue = false;
                        return null;
                    }), null);
                Dispatcher.PushFrame(frame);

                // An empty Background-priority invoke lets queued higher-priority work run first,
                // and Sleep(0) yields the thread.
                app.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                System.Threading.Thread.Sleep(0);

                Close();

                // Runs last, after the main window has rendered and the splash has closed.
                loadResults.MainWindowViewModel.OnStart();
            }
        }

        private void LoadIocModules(IServiceCollection services)
        {
            // Modules are handed to the loader in this order, with this application's IocModule
            // last.
            var modules = new QuasaRiaIocModule[]
                              {
                                  new QuasaRia.Core.Olap.IocModule(),
                                  new QuasaRia.Core.Engine.IocModule(),
                                  new QuasaRia.Core.Repository.IocModule(),
                                  new QuasaRia.Core.ApiClient.IocModule(),
                                  new QuasaRia.UI.WPF.IocModule(),
                                  new QuasaRia.SharedClientServices.IocModule(),
                                  new IocModule()
                              };

            var loader = new IocLoader(services);
            loader.RegisterServicesFromIocModules(modules);
        }
    }
}
