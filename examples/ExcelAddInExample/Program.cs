// Does Excel's part for the Excel add-in (003): creates the stand-in Excel, starts the add-in as VSTO does
// and clicks the ribbon's Run button.
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using QuasaRia.Excel.AddIn;

namespace ExcelAddInExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var addIn = new ThisAddIn(new Application());
            addIn.OnStartup();
            var ribbon = (Ribbon)addIn.CreateRibbonExtensibilityObject();
            ribbon.OnRunReport(new RunButton());
        }

        /// <summary>
        /// The ribbon's Run button, as Office passes it to the button's callback.
        /// </summary>
        private sealed class RunButton : IRibbonControl
        {
            public string Id => "RunReport";
        }
    }
}
