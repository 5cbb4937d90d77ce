/*
 * Code-behind for the login dialog: it resolves its LoginViewModel from the IoC container and
 * relays UI events into it. On every change the password is copied into the view model as a
 * SecureString, and text and password fields select their contents on focus. The two hyperlinks
 * open their URI through the operating system and report failures in the view model's message
 * panel. The dialog closes in two ways: Close raises CloseRequested marked as cancel, while the
 * change-server button first sets a flag on the view model and then raises it with empty
 * arguments. Each measure pass also invokes NotifyViewSizeUpdated.
 */
using QuasaRia.Core.ApiClient.Models;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Login;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QuasaRia.UI.WPF.Views.Login
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl, ICanRequestClose, INotifyViewSizeUpdated
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginView"/> class.
        /// </summary>
        public LoginView()
        {
            InitializeComponent();
            // This runs after InitializeComponent, and the same instance becomes the DataContext
            // that the handlers below cast back to LoginViewModel.
            this.ViewModel = IocContainer.Instance.Get<LoginViewModel>();
            this.DataContext = ViewModel;
        }

        public LoginViewModel ViewModel { get; private set; }

        #region ICanRequestClose Members

        /// <summary>
        /// Raised when the view needs to be closed.
        /// </summary>
        public event EventHandler<RequestCloseDialogEventArgs> CloseRequested;

        #endregion ICanRequestClose Members

        /// <summary>
        /// Set by the host and invoked after every measure pass of this view.
        /// </summary>
        public Action NotifyViewSizeUpdated { get; set; }

        /// <summary>
        /// Close the dialog.
        /// </summary>
        public void Close()
        {
            // CloseAsCancel lets handlers tell this close apart from the change-server close,
            // which sends RequestCloseDialogEventArgs.Empty.
            CloseRequested?.Invoke(this, new RequestCloseDialogEventArgs { CloseAsCancel = true });
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so SecurePassword is pushed into the view
            // model by hand; nothing is copied while no DataContext is set.
            if (this.DataContext != null)
                ((LoginViewModel)this.DataContext).Password = ((PasswordBox)sender).SecurePassword;
        }

        /// <summary>
        /// Selecting everything on focus lets typing replace the current value.
        /// </summary>
        private void TextboxGotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }


        private void PasswordBoxGotFocus(object sender, RoutedEventArgs e)
        {
            ((PasswordBox)sender).SelectAll();
        }

        /// <summary>
        /// Request navigation to uri specified in hyperlink control
        /// </summary>
        private void ResetPasswordHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Passes the absolute URI to Process.Start so the system opens it; any exception
                // is caught and shown in the message panel rather than propagating.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            catch (Exception ex)
            {
                ViewModel.MessagePanelViewModel.SetError(ex, "An error occurred opening the link '" + (e.Uri.AbsoluteUri) + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Request navigation to uri specified in hyperlink control
        /// </summary>
        private void DownloadHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                // The update hint uses a fixed short name for the one application code tested here
                // and ApplicationName otherwise; it is only shown if Process.Start did not throw.
                string appName = ApplicationInfo.Instance.ApplicationCode == Core.Applications.QuasaRiaApplication.BelbezoExcel ? "Excel" : ApplicationInfo.Instance.ApplicationName;
                ViewModel.MessagePanelViewModel.SetInfo("Close " + appName + " and then launch the downloaded file to install the update.", false);
            }
            catch (Exception ex)
            {
                ViewModel.MessagePanelViewModel.SetError(ex, "An error occurred opening the link '" + (e.Uri.AbsoluteUri) + "': " + ex.Message);
            }
        }

        private void ChangeServerAddressButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the event is raised so that CloseRequested handlers can
            // already read it.
            ViewModel.ChangeServerAddressButtonClicked = true;
            CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base size is returned unchanged; the callback runs after every measure, whether
            // or not the size changed.
            Size size = base.MeasureOverride(constraint);
            NotifyViewSizeUpdated?.Invoke();
            return size;
        }
    }
}
