using System.Windows;
using System.Windows.Controls;

using QuasaRia.UI.WPF.ViewModels.Passwords;

namespace QuasaRia.UI.WPF.Views.Passwords
{
    /// <summary>
    /// Interaction logic for ChangePasswordView.xaml
    /// </summary>
    public partial class ChangePasswordView : UserControl
    {
        public ChangePasswordViewModel ViewModel { get; }
        public ChangePasswordView(ChangePasswordViewModel viewModel)
        {
            // Assigned before InitializeComponent, so the PasswordChanged handlers fired while
            // loading see it.
            ViewModel = viewModel;

            InitializeComponent();

            DataContext = ViewModel;
        }

        // Any kind of mvvm pattern csn create a security risk because strings are immutable
        // and stay around in memory for too long, so passwords are extracted from controls and
        // converted to SecureStrings
        private void OldPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Only the SecurePassword is passed on, never a plain string copy of the password.
            if (ViewModel != null)
            {
                ViewModel.OldPassword = ((PasswordBox)sender).SecurePassword;
            }
        }

        private void NewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.NewPassword = ((PasswordBox)sender).SecurePassword;
            }
        }

        private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ConfirmPassword = ((PasswordBox)sender).SecurePassword;
            }
        }
    }
}
