/*
 * Asks a dialog to close, and says whether to treat the close as Cancel rather than OK.
 */
using System;

namespace QuasaRia.UI.WPF.Dialogs
{
    public class RequestCloseDialogEventArgs : EventArgs
    {
        public static RequestCloseDialogEventArgs Empty = new RequestCloseDialogEventArgs();

        public bool CloseAsCancel { get; set; }
    }
}
