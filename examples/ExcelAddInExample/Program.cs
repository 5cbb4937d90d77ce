// Does Excel's part for the Excel add-in (003): creates the stand-in Excel, selects a cell, starts the add-in as VSTO
// does, waits for the add-in's background start, clicks the ribbon's Open (log-in, licence check, report pick; the
// report goes to the active cell) and then Run, waits for the render and prints the report's cells.
using System;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using QuasaRia.Excel.AddIn;
using QuasaRia.Excel.AddIn.Helpers;

namespace ExcelAddInExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            var application = new Application();
            application.Workbooks.Add();
            application.ActiveSheet.Range["B2"].Select();
            var addIn = new ThisAddIn(application);
            addIn.OnStartup();
            ExcelInitializer.BeginInitialize().Wait();
            var ribbon = (Ribbon)addIn.CreateRibbonExtensibilityObject();
            ribbon.OnAction(new Button("OpenReport"));

            // The run renders in its continuation, after which the view model raises StateChanged; wait for that (at
            // most two minutes) while the dispatcher runs.
            var rendered = new DispatcherFrame();
            addIn.ViewModel.StateChanged += (s, e) => rendered.Continue = false;
            new DispatcherTimer(TimeSpan.FromMinutes(2), DispatcherPriority.Normal, (s, e) => rendered.Continue = false, Dispatcher.CurrentDispatcher);
            ribbon.OnAction(new Button("RunReport"));
            Dispatcher.PushFrame(rendered);

            var report = addIn.ViewModel.ActiveReport;
            if (report?.ReportHasBeenRun != true)
            {
                Console.WriteLine("No report was rendered.");
                return 1;
            }
            var location = report.ReportLocation;
            for (int row = location.TopLeftCell.X; row <= location.BottomRightCell.X; row++)
            {
                var cells = new string[location.BottomRightCell.Y - location.TopLeftCell.Y + 1];
                for (int column = 0; column < cells.Length; column++)
                {
                    cells[column] = (string)((Range)report.Worksheet.Resource.Cells[row, location.TopLeftCell.Y + column]).Text;
                }
                Console.WriteLine(string.Join("\t", cells));
            }
            return 0;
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
