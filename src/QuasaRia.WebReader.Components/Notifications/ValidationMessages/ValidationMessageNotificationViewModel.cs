/*
 * Carries a list of validation messages for display and names the component that renders it.
 */
using QuasaRia.Core.Validation;

namespace QuasaRia.WebReader.Components.Notifications.ValidationMessages;

public class ValidationMessageNotificationViewModel : NotificationViewModelBase
{
    public override Type ComponentType => typeof(ValidationMessageNotification);

    public IEnumerable<ValidationMessage> Messages { get; set; } = null!;
}
