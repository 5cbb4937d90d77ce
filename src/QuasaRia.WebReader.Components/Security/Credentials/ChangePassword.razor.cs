/*
 * Renders a change-password form from a hand-built render tree and submits it through the
 * change-password service. Data annotations check the required fields, and a validation-requested
 * handler adds a message when the new and confirm passwords differ; editing a field clears this
 * store's messages for that field only. On a valid submit the Save button becomes a disabled
 * spinner while the service is awaited under a wait cursor. Success clears the fields and posts a
 * notification; failure puts the server's message on the new-password field. Event subscriptions
 * made in OnInitialized are removed in Dispose.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.Security;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.WebReader.Components.WaitCursor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.Security.Credentials;

public class ChangePassword : QuasaRiaServicesComponentBase, IDisposable
{
    [Inject]
    private ISecurityInfo securityInfo { get; set; }

    [Inject]
    private WaitCursorService waitCursorService { get; set; }

    [Inject]
    private PageNotificationsService pageNotificationsService { get; set; }

    [Inject]
    private ChangePasswordService changePasswordService { get; set; }

    /// <summary>
    /// The EditContext tracks this single instance, so ClearFields empties it in place rather than
    /// replacing it.
    /// </summary>
    private ChangePasswordViewModel viewModel = new ChangePasswordViewModel();
    private EditContext editContext;
    private ValidationMessageStore messageStore;

    private bool saving;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, nameof(EditForm.EditContext), editContext);
        // OnValidSubmit runs only after validation leaves no messages, from both the data
        // annotations and the mismatch check.
        builder.AddComponentParameter(2, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext argument is ignored, and the content is rebuilt from component fields on
        // each render.
        builder.AddComponentParameter(3, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        BuildPasswordField(builder, 0, "Existing Password", viewModel.ExistingPassword,
            value => viewModel.ExistingPassword = value, () => viewModel.ExistingPassword);
        // Each field is wrapped in its own region, so the inner sequence numbers 0 to 9 can repeat
        // across the three fields without clashing.
        builder.AddMarkupContent(1, "\n\n    ");

        BuildPasswordField(builder, 2, "New Password", viewModel.NewPassword,
            value => viewModel.NewPassword = value, () => viewModel.NewPassword);
        builder.AddMarkupContent(3, "\n\n    ");

        BuildPasswordField(builder, 4, "Confirm New Password", viewModel.ConfirmNewPassword,
            value => viewModel.ConfirmNewPassword = value, () => viewModel.ConfirmNewPassword);

        // The two button variants use different sequence numbers, 5 and 6, so the diff treats them
        // as separate frames.
        if (saving)
        {
            builder.AddMarkupContent(5, "<button class=\"my-2 btn btn-fc-secondary\" type=\"submit\" disabled><i class=\"fa-solid fa-circle-notch fa-spin\"></i>&nbsp; Save\n        </button>");
        }
        else
        {
            builder.AddMarkupContent(6, "<button class=\"my-2 btn btn-fc-secondary\" type=\"submit\" title=\"Change Password\"><i class=\"fa-solid fa-floppy-disk\"></i>&nbsp; Save\n        </button>");
        }

        builder.AddMarkupContent(7, "<div class=\"mt-2\"></div>\n\n    ");
        builder.OpenComponent<DataAnnotationsValidator>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n    ");
        builder.OpenComponent<ValidationSummary>(10);
        builder.CloseComponent();
    }

    private void BuildPasswordField(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        string value,
        Action<string> setValue,
        Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-2");
        builder.AddMarkupContent(2, $"<label for=\"password-input\" class=\"form-label\">{label}</label>\n        ");
        builder.OpenComponent<InputText>(3);
        builder.AddComponentParameter(4, "id", "password-input");
        builder.AddComponentParameter(5, "type", "password");
        builder.AddComponentParameter(6, "class", "form-control");
        builder.AddComponentParameter(7, nameof(InputText.Value), value);
        // ValueChanged writes typed text into the view model. ValueExpression gives the InputText
        // its FieldIdentifier, which drives validation messages and field-changed events.
        builder.AddComponentParameter(8, nameof(InputText.ValueChanged), EventCallback.Factory.Create(this, setValue));
        builder.AddComponentParameter(9, nameof(InputText.ValueExpression), valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        editContext = new EditContext(viewModel);
        // This store holds only this component's own messages. It is separate from the
        // DataAnnotationsValidator's messages, although ValidationSummary shows both.
        messageStore = new ValidationMessageStore(editContext);

        editContext.OnValidationRequested += HandleValidationRequested;
        editContext.OnFieldChanged += HandleFieldChanged;
    }

    private async Task HandleValidSubmit()
    {
        // Setting saving switches to the disabled spinner button, and this render happens before
        // the first await.
        saving = true;
        // Recall this so we get any locked disabled back to normal.
        StateHasChanged();
        try
        {
            await using var waitCursor = await waitCursorService.CreateWebWaitCursor();
            // The wait cursor is disposed when the try block ends, before finally runs.
            var result = await changePasswordService.ChangePassword(securityInfo.Username, viewModel.ExistingPassword, viewModel.NewPassword);

            if (result.IsSuccess)
            {
                // The fields are Required, so the next submit needs all three entered again.
                viewModel.ClearFields();
                pageNotificationsService.AddInfoNotification("Change Password", $"Your new password has been saved.");
            }
            else
            {
                // The server error stays on NewPassword until that field is edited or the next
                // validation request clears the store.
                messageStore.Add(() => viewModel.NewPassword, result.ErrorMessage);
                editContext.NotifyValidationStateChanged();
                
            }
        }
        finally
        {
            // This also runs when the service throws; the exception still propagates after the
            // button is restored.
            saving = false;
            StateHasChanged();
        }
    }

    private void HandleValidationRequested(object sender, ValidationRequestedEventArgs args)
    {
        // The whole store is cleared on each validation request, which drops earlier server errors
        // as well as the old mismatch message.
        messageStore.Clear();

        // Password changed
        if (!string.Equals(viewModel.NewPassword, viewModel.ConfirmNewPassword))
        {
            // string.Equals is ordinal and treats two nulls as equal. For example, "abc" against
            // "abd" adds this message and blocks submit, while two empty fields are left to the
            // Required messages.
            messageStore.Add(() => viewModel.ConfirmNewPassword, "The Confirm Password must match the Password.");
            editContext.NotifyValidationStateChanged();
        }
    }

    void HandleFieldChanged(object? sender, FieldChangedEventArgs args)
    {
        // For normal validation attribute validation
        // clear any validation messages for the associated field
        var fieldIdentifier = args.FieldIdentifier;
        
        // Only this store's messages for the edited field are removed. For example, editing
        // ConfirmNewPassword drops the mismatch message but keeps a server error on NewPassword.
        this.messageStore.Clear(fieldIdentifier);
    }

    public void Dispose()
    {
        // editContext is still null if the component is disposed before OnInitialized ran.
        if (editContext != null)
        {
            editContext.OnValidationRequested -= HandleValidationRequested;
            editContext.OnFieldChanged -= HandleFieldChanged;
        }
    }
}
