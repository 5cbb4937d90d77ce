using System;
using System.Windows.Threading;
using QuasaRia.Excel.AddIn.ViewModels;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace QuasaRia.Excel.AddIn
{
    /// <summary>
    /// The add-in Excel loads. On startup it builds the view model the ribbon calls into, which
    /// begins the add-in's initialisation (the IoC container) in the background.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThisAddIn"/> class for the Excel application hosting it.
        /// </summary>
        /// <param name="application">The Excel application.</param>
        public ThisAddIn(Application application)
        {
            this.Application = application;
            Globals.ThisAddIn = this;
            this.Startup += this.ThisAddIn_Startup;
        }

        /// <summary>
        /// Gets the Excel application hosting the add-in.
        /// </summary>
        public Application Application { get; }

        /// <summary>
        /// Gets the dispatcher of the thread Excel started the add-in on.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Gets the view model behind the ribbon; set on startup.
        /// </summary>
        public ExcelAddInViewModel ViewModel { get; private set; }

        /// <summary>
        /// Called by the host for the add-in's ribbon.
        /// </summary>
        /// <returns>The ribbon.</returns>
        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;

            // Excel starts no WPF application; the add-in's WPF code reads Application.Current, so one
            // is made here, kept until Excel ends.
            if (System.Windows.Application.Current == null)
            {
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }

            this.ViewModel = new ExcelAddInViewModel(this);

            // Subscribed after the view model, which logs out on shutdown before it is disposed.
            this.Shutdown += (s, a) => this.ViewModel.Dispose();
            this.ViewModel.BeginInitialize();
        }
    }
}
