// Does Excel's part for the Excel add-in (003): creates the stand-in Excel, starts the add-in as VSTO does, waits
// for the add-in's background start, clicks the ribbon's Open (log-in, licence check, report pick) and then Run.
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using QuasaRia.Excel.AddIn;
using QuasaRia.Excel.AddIn.Helpers;

namespace ExcelAddInExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var application = new Application();
            application.Workbooks.Add();
            var addIn = new ThisAddIn(application);
            addIn.OnStartup();
            ExcelInitializer.BeginInitialize().Wait();
            var ribbon = (Ribbon)addIn.CreateRibbonExtensibilityObject();
            ribbon.OnOpenReport(new Button("OpenReport"));
            ribbon.OnRunReport(new Button("RunReport"));
        }

        /// <summary>
        /// A ribbon button, as Office passes it to the button's callback.
        /// </summary>
        private sealed class Button : IRibbonControl
        {
            public Button(string id)
            {
                this.Id = id;
            }

            public string Id { get; }
        }
    }
}
