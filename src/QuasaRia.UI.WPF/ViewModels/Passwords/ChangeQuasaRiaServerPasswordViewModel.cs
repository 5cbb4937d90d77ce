/*
 * Changes a password on the server for the user named by the security info. The constructor gets
 * the change service and the username from the IoC container, makes the old password required, and
 * blocks while the password policy is fetched and turned into display text. Validate runs the base
 * checks first and calls the service only if those checks produced no messages. A Validate call
 * that returns no messages has therefore already changed the password.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRia.UI.WPF.ViewModels.Passwords
{
    public class ChangeQuasaRiaServerPasswordViewModel : ChangePasswordViewModel
    {
        private readonly ChangePasswordService changePasswordService;

        public ChangeQuasaRiaServerPasswordViewModel()
        {
            this.changePasswordService = IocContainer.Instance.Get<ChangePasswordService>();
            ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            this.Username = securityInfo.Username;
            this.OldPasswordRequired = true;
            GetPasswordPolicy();
        }

        private void GetPasswordPolicy()
        {
            // Runs the service call on the thread pool and waits on Result, so the constructor
            // does not return until the policy arrives; a failed call surfaces here as an
            // exception.
            Task<Core.ApiClient.Models.Security.QuasaRiaPasswordPolicyModel> taskGetPolicy = Task.Run(() => changePasswordService.GetPasswordPolicy());
            this.PasswordPolicyDescription = Core.ApiClient.Models.Security.PasswordValidator.GeneratePasswordPolicyDescription(taskGetPolicy.Result);
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = base.Validate().ToList();

            if (!validationMessages.Any())
            {
                try
                {
                    // A rejection from the server comes back as an error result and becomes a
                    // validation message; thrown exceptions are handled in the catch below.
                    Task<Core.GenericClasses.IResult> result = Task.Run(() => this.changePasswordService.ChangePassword(this.Username, this.oldPassword.ConvertToUnsecureString(), this.newPassword.ConvertToUnsecureString()));
                    result.Wait();
                    Core.GenericClasses.IResult r = result.Result;
                    if (r.IsError)
                    {
                        validationMessages.Add(new ValidationMessage { Message = r.ErrorMessage, Level = ValidationLevel.Error });
                    }
                }
                catch (Exception ex)
                {
                    const string message = "An unexpected error occurred while changing the password.";
                    // The exception goes to the message panel for detail, while the caller
                    // receives only the generic message.
                    MessagePanelViewModel.SetError(new []{ex},message);
                    validationMessages.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = message,
                    });
                }
            }
            return validationMessages;
        }
    }
}
