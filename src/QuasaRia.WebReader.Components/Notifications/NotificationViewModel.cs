/*
 * Holds a notification's exception, report and page-reload offer; the base type reads
 * ComponentType to decide which component renders it.
 */
using QuasaRia.Core.Reports.Olap;
using System;

namespace QuasaRia.WebReader.Components.Notifications;

public class NotificationViewModel : NotificationViewModelBase
{
    public Exception Exception { get; set; }
    public OlapReport Report { get; set; }
    public bool OfferPageReload { get; set; }

    public override Type ComponentType => typeof(Notification);
}
