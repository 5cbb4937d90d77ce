/*
 * Lists subscription choices whose Description attributes give the display text. Choose is the
 * first member, so it is the zero default.
 */
using System.ComponentModel;

namespace QuasaRia.UI.WPF.Helpers.Library
{
    public enum SubscriptionOption
    {
        [Description("Please Choose")]
        Choose,
        [Description("Update Library Copy")]
        UpdateLibraryCopy,
        [Description("Unsubscribe")]
        Unsubscribe
    }
}
