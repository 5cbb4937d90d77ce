using QuasaRia.Core.IoC;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.SecurityInfo;
using System;
using System.Windows;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Helpers.Commands
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Without a canExecute delegate, CanExecute depends only on permissions, which never
        /// change. There is then no reason to subscribe to CommandManager requery events.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }

            remove
            {
                if (canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public string ClaimType { get; private set; }

        public bool HasPermissions => hasPermissions;

        public string ToolTip { get; private set; }

        private readonly Action<Object> execute;
        private readonly Func<Object, bool> canExecute;
        private bool hasPermissions;

        public RelayCommand(string toolTip, string claimType, Action<Object> execute, Func<Object, bool> canExecute = null)
        {
            this.ClaimType = claimType;
            this.execute = execute;
            this.canExecute = canExecute;
            // Permissions are checked once, when the command is built. A later change to the
            // user's claims is not reflected until the command is recreated.
            hasPermissions = ClaimType == new ClaimTypes().Unsecured;
            if (hasPermissions == false)
            {
                // check permissions (if not unsecured)
                var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                hasPermissions = securityInfo.IsPermitted(ClaimType);
            }

            ToolTip = toolTip;
            if (hasPermissions == false)
            {
                // Users without permission see why the command is disabled instead of its normal
                // tooltip.
                ToolTip = "You do not have permissions to use this feature.";
            }
        }

        /// <summary>
        /// Returns true when the user has permission for this command and the optional can-execute check passes.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // Any InvalidOperationException from the delegate makes the command report false
            // rather than failing the requery.
            bool canExecute = false;

            try
            {
                canExecute = hasPermissions;

                // This actually check the can execute of the action.
                if (canExecute && this.canExecute != null)
                {
                    canExecute = this.canExecute(parameter);
                }
            }
            catch (InvalidOperationException)
            {
                // Swallow this exception - occurs when DataGrid is sorting while having selected something
            }

            return canExecute;
        }

        /// <summary>
        /// Triggered through the UI element that this command is bound.
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // Execute does not re-check permissions or canExecute. It relies on the bound control
            // honouring CanExecute.
            execute(parameter);
        }
    }
}
