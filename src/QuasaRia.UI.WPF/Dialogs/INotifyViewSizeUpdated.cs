/*
 * Declares a read-write, no-argument Action property for size-update notification.
 */
using System;

namespace QuasaRia.UI.WPF.Dialogs
{
    public interface INotifyViewSizeUpdated
    {
        Action NotifyViewSizeUpdated { get;  set; }
    }
}
