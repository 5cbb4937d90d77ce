/*
 * Extends the WPF data grid so that a copy first runs the normal grid copy and then passes the
 * clipboard contents through ClipboardHelper.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.Application.Layout
{
    /// <summary>
    /// A WPF Datagrid that has our callback procedures attached
    /// </summary>
    class QuasaRiaDataGrid : DataGrid
    {
        protected override void OnExecutedCopy(ExecutedRoutedEventArgs args)
        {
            base.OnExecutedCopy(args);

            // A failure in the clipboard step is logged as a warning and swallowed, so the copy
            // the base method already made still stands.
            try
            {
                ClipboardHelper.FilterOutHtmlFromClipboard();
            }
            catch (Exception ex)
            {
                var logger = IocContainer.Instance.Get<ILogger<QuasaRiaDataGrid>>();
                logger.LogWarning(ex, "An exception occurred while trying to copy results grid data to the clipboard");
            }
        }
    }

}
