/*
 * Holds the fields of a password-change form and checks them. Validate checks the old password
 * when OldPasswordRequired is set, checks the new password and its confirmation unless
 * AllowEmptyPassword is set, and checks that the new password and the confirmation match.
 * Passwords are kept as SecureString and converted to plain strings only while being compared.
 * Username and PasswordPolicyDescription each also raise a notification for their Has… companion
 * property. Validate is virtual, so a subclass can add its own step once these checks pass.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Messages;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace QuasaRia.UI.WPF.ViewModels.Passwords
{
    public class ChangePasswordViewModel : QuasaRiaViewModel
    {
        protected SecureString oldPassword;
        public SecureString OldPassword
        {
            get
            {
                return oldPassword;
            }
            set
            {
                this.oldPassword = value;
            }
        }
        protected SecureString newPassword;
        public SecureString NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                this.newPassword = value;
            }
        }
        protected SecureString confirmPassword;
        /// <summary>
        /// Write-only: the confirmation is read only inside Validate.
        /// </summary>
        public SecureString ConfirmPassword
        {
            set
            {
                this.confirmPassword = value;
            }
        }

        private string username;
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                if (this.username != value)
                {
                    this.username = value;
                    RaisePropertyChanged("Username");
                    RaisePropertyChanged("HasUsername");
                }
            }
        }

        public bool HasUsername
        {
            get { return !string.IsNullOrEmpty(this.username); }
        }
        private string passwordPolicyDescription;
        public string PasswordPolicyDescription
        {
            get
            {
                return this.passwordPolicyDescription;
            }
            set
            {
                if (this.passwordPolicyDescription != value)
                {
                    this.passwordPolicyDescription = value;
                    RaisePropertyChanged("PasswordPolicyDescription");
                    RaisePropertyChanged("HasPasswordPolicyDescription");
                }
            }
        }

        public bool HasPasswordPolicyDescription
        {
            get { return !string.IsNullOrEmpty(this.PasswordPolicyDescription); }
        }

        private bool oldPasswordRequired;
        public bool OldPasswordRequired
        {
            get { return this.oldPasswordRequired; }
            set
            {
                if (this.oldPasswordRequired != value)
                {
                    this.oldPasswordRequired = value;
                    RaisePropertyChanged("OldPasswordRequired");
                }
            }
        }

        /// <summary>
        /// When true, blank new and confirmation passwords pass, while the old password is still
        /// checked if it is required.
        /// </summary>
        private bool allowEmptyPassword;

        public bool AllowEmptyPassword
        {
            get
            {
                return allowEmptyPassword;
            }

            set
            {
                if (allowEmptyPassword != value)
                {
                    allowEmptyPassword = value;
                    RaisePropertyChanged("AllowEmptyPassword");
                }
            }
        }

        /// <summary>
        /// Subclasses report unexpected exceptions here in addition to returning a validation
        /// message.
        /// </summary>
        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public ChangePasswordViewModel()
        {
        }

        public virtual IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();

            // Tracks whether each checked field was non-blank; the match check below runs only
            // while this stays true.
            var isNoBlanks = true;

            if (oldPasswordRequired)
            {
                isNoBlanks = ValidatePasswordNotBlank(validationMessages, "Old password is blank.", oldPassword);
            }

            // The call sits on the left of &&, so it always runs and adds its own message even
            // after an earlier blank; for example, a blank old password and a blank new password
            // yield two messages. When AllowEmptyPassword is true the call is skipped and
            // isNoBlanks becomes true, so the match check still runs.
            isNoBlanks = allowEmptyPassword || (ValidatePasswordNotBlank(validationMessages, "New password is blank.", newPassword) && isNoBlanks);

            isNoBlanks = allowEmptyPassword || (ValidatePasswordNotBlank(validationMessages, "Confirm password is blank.", confirmPassword) && isNoBlanks);

            // Both sides turn a null SecureString into null through ?., so a null password and a
            // non-null password count as different.
            if (isNoBlanks &&
                (this.newPassword?.ConvertToUnsecureString() != this.confirmPassword?.ConvertToUnsecureString()))
            {
                // Not checking for blanks, because then they would also not match.
                validationMessages.Add(new ValidationMessage
                {
                    Message = "The new password and its confirmation do not match.",
                    Level = ValidationLevel.Error
                });
            }

            // Returns an empty sequence when every check passes.
            return validationMessages.AsEnumerable();
        }

        private static bool ValidatePasswordNotBlank(List<ValidationMessage> validationMessages, string message, SecureString passwordToCheck)
        {
            var result = true;

            // Whitespace-only passwords count as blank: "  " trims to length zero.
            if (passwordToCheck == null || passwordToCheck.ConvertToUnsecureString().Trim().Length == 0)
            {                
                // Check for blanks, as we don't want them saved - as they could break the domain login.
                validationMessages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = message
                });

                result = false;
            }

            return result;
        }
    }
}
