/*
 * Helpers for Excel workbooks and for guarding calls into Excel. Worksheet lookups walk the COM
 * Worksheets collection inside WithComCleanup and compare names case-sensitively. ExecuteSafely
 * logs and reports any exception and then swallows it. ExecuteSafelyForCOM turns a COMException
 * into a false result, and Retry repeats an action on COMException with a short pause. Every log
 * call creates its logger from the IoC container's logger factory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.Excel.AddIn.Helpers
{
    public static class WorkbookUtils
    {
        public static Worksheet GetWorksheet(string sheetName, Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            Contract.RequiresNotNullOrEmpty(sheetName, nameof(sheetName));
            Contract.RequiresNotNull(workbook, nameof(workbook));

            using (var sheets = workbook.Worksheets.WithComCleanup())
            {
                foreach (Worksheet worksheet in sheets.Resource)
                {
                    if (worksheet.Name == sheetName)
                    {
                        // The matching sheet is returned unreleased, so releasing it is left to
                        // the caller, while each sheet passed over is released here. Returns null
                        // when no name matches.
                        return worksheet;
                    }
                    else
                    {
                        worksheet.ReleaseComObject();
                    }
                }
            }
            return null;
        }

        public static bool HasWorksheet(string sheetName, Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            using (var sheets = workbook.Worksheets.WithComCleanup())
            {
                foreach (Worksheet worksheet in sheets.Resource.ComLinq<Worksheet>())
                {
                    if (worksheet.Name == sheetName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static List<string> WorksheetNames(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            var worksheets = new List<string>();
            
            using (var sheets = workbook.Worksheets.WithComCleanup())
            {
                foreach (Worksheet worksheet in sheets.Resource.ComLinq<Worksheet>())
                {
                    worksheets.Add(worksheet.Name);
                }
            }
            return worksheets;
        }

        public static void ExecuteSafely<T>(Action action, bool notifyUser = true)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Logging and the error dialog are guarded as well, so a failure while reporting
                // is dropped and ExecuteSafely never throws.
                try
                {
                    GetLogger().LogError(e, e.Message);
                    if (notifyUser)
                    {
                        IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(e);
                    }
                }
                catch {}
            }
        }
        public static bool ExecuteSafelyForCOM(Action action, string logMessageOnFail)
        {
            bool success = true;
            try
            {
                action();
            }
            catch (COMException ex)
            {
                GetLogger().LogWarning(ex, logMessageOnFail);
                success = false;
            }
            return success;
        }

        public static void Retry<T>(Action action, int maxRetries = 5)
        {
            COMException lastException = null;
            // With maxRetries 5, attempts run from 0 to 4. A success sets attempt to 5 to leave
            // the loop, and a failure on attempt 4 rethrows after its 100 ms sleep. With
            // maxRetries 0 or less, the action never runs.
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    action();
                    attempt = maxRetries;
                }
                catch (COMException ex)
                {
                    // Logs a failure only when its message differs from the previous one, so
                    // repeated identical errors are logged once.
                    if (ex.Message != lastException?.Message)
                    {
                        GetLogger().LogWarning(ex, ex.Message);
                    }
                    lastException = ex;
                    System.Threading.Thread.Sleep(100);
                    if (attempt == maxRetries - 1)
                    {
                        throw;
                    }
                }
            }
        }

        public static bool UserIsEditing(Microsoft.Office.Interop.Excel.Application excelApp)
        {
            // Toggling Interactive off and on serves as a probe: if the change throws, the catch
            // reports that the user is editing. When Interactive is already false, the probe is
            // skipped and the result is false.
            if (excelApp.Interactive)
            {
                try
                {
                    // Check the focused element. Reset the focus if needed 
                    IInputElement focusedElement = System.Windows.Application.Current.Dispatcher.CheckAccess()
                        ? Keyboard.FocusedElement
                        : null;
                    excelApp.Interactive = false;
                    excelApp.Interactive = true;
                    // Restores WPF keyboard focus. It is captured only on the WPF dispatcher
                    // thread, since Keyboard must be used from that thread.
                    if (focusedElement != null)
                    {
                        Keyboard.Focus(focusedElement);
                    }
                }
                catch
                {
                    return true;
                }
            }
            return false;
        }

        private static Microsoft.Extensions.Logging.ILogger GetLogger()
        {
            return IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(typeof(WorkbookUtils));
        }
    }
}
