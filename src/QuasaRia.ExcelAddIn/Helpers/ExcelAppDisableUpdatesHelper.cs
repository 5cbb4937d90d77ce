/*
 * Turns off Excel's interactivity, automatic calculation, screen updating and events around bulk
 * work, shows the wait cursor, and later restores these settings. Calls nest through a shared
 * counter. DisableExcelAppUpdates changes settings only on the first call of a nesting, and
 * EnableExcelAppUpdates restores them only when the count returns to zero, so each Disable needs
 * exactly one matching Enable. The static flags record which changes went through, so only those
 * are undone. The saved calculation mode and keyboard focus carry over from the first call to the
 * last.
 */
using System;
using System.Threading;
using QuasaRia.Core.Contracts;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.Excel.AddIn.Helpers
{
    public static class ExcelAppDisableUpdatesHelper
    {
        /// <summary>
        /// Nesting depth. For Disable, Disable, Enable, Enable the count runs 1, 2, 1, 0. Only the
        /// first Disable changes Excel and only the final Enable restores it.
        /// </summary>
        private static int excelAppDisableUpdatesNestingCount;
        private static bool setNonInteractive;
        private static bool changedCalcMode;
        /// <summary>
        /// Calculation mode seen before it was forced to manual. It is written back on restore.
        /// </summary>
        private static XlCalculation calcMode;
        private static bool setScreenUpdating;
        private static bool disabledEvents;
        private static bool changedCursor;
        private static System.Windows.IInputElement focusedElement;
        public static void DisableExcelAppUpdates(ComObjectWrapper<Application> excelApp)
        {
            // Only the outermost call captures state and changes settings. Inner calls just raise
            // the count.
            if (Interlocked.Increment(ref excelAppDisableUpdatesNestingCount) == 1)
            {
                // Focus is read only when on the WPF dispatcher thread. On any other thread it
                // stays null, and no focus is restored later.
                focusedElement = System.Windows.Application.Current.Dispatcher.CheckAccess() ? System.Windows.Input.Keyboard.FocusedElement : null;//Try to get the currently focused element so it doesn't lose focus when Excel focuses on its window.
                // The bool returned by each wrapped COM call is stored and decides whether
                // EnableExcelAppUpdates undoes that one change.
                setNonInteractive = WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.Interactive = false; }, "Could not set ExcelApp.Interactive to false");
                //Turn off automatic calculation
                calcMode = XlCalculation.xlCalculationAutomatic;
                // If this read fails, calcMode keeps Automatic, and a later restore sets
                // Automatic.
                WorkbookUtils.ExecuteSafelyForCOM(() => { calcMode = excelApp.Resource.Calculation; }, "Could not retrieve current ExcelApp.Calculation value");
                changedCalcMode = WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.Calculation = XlCalculation.xlCalculationManual; }, "Could not set ExcelApp.Calculation to manual");
                setScreenUpdating = WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.ScreenUpdating = false; }, "Could not set ExcelApp.ScreenUpdating to false");
                disabledEvents = WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.EnableEvents = false; }, "Could not set ExcelApp.EnableEvents to false");
                changedCursor = WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.Cursor = XlMousePointer.xlWait; }, "Could not set ExcelApp.Cursor to wait cursor");
            }
        }

        public static void EnableExcelAppUpdates(ComObjectWrapper<Application> excelApp)
        {
            // The check runs before the decrement, so an unmatched Enable throws instead of
            // driving the count below zero.
            Contract.Requires<InvalidOperationException>(excelAppDisableUpdatesNestingCount > 0, "More calls to EnableExcelAppUpdates than to DisableExcelAppUpdates");
            // Restore happens only when the outermost pairing closes.
            if (Interlocked.Decrement(ref excelAppDisableUpdatesNestingCount) == 0)
            {
                if (setNonInteractive)
                {
                    WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.Interactive = true; }, "Could not restore ExcelApp.Interactive to true");
                }
                if (changedCalcMode)
                {
                    // Writes back the mode captured by the first Disable, not a fixed value.
                    WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.Calculation = calcMode; }, $"Could not restore ExcelApp.Calculation to {calcMode}");
                }
                if (setScreenUpdating)
                {
                    WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.ScreenUpdating = true; }, "Could not restore ExcelApp.Interactive to true");
                }
                if (disabledEvents)
                {
                    WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.EnableEvents = true; }, "Could not restore ExcelApp.EnableEvents to true");
                }
                if (changedCursor)
                {
                    WorkbookUtils.ExecuteSafelyForCOM(() => { excelApp.Resource.Cursor = XlMousePointer.xlDefault; }, "Could not restore ExcelApp.Cursor to default cursor");
                }
                //Attempt to ensure keyboard selection didn't get stuck / removed
                if (focusedElement != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    System.Windows.Input.Keyboard.Focus(focusedElement);
                    focusedElement = null;
                }
            }
        }
    }
}
