/*
 * Raises CloseRequested with the same argument type that IModalDialog.CloseRequested accepts.
 */
using System;

namespace QuasaRia.UI.WPF.Dialogs
{
    public interface ICanRequestClose 
    {
        event EventHandler<RequestCloseDialogEventArgs> CloseRequested;
    }
}
