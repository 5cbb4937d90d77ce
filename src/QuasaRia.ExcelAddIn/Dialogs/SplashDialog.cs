/*
 * Shows a borderless splash form hosting a SplashView, and passes text and animation calls
 * straight to that view. ExecuteOnShown runs from the Shown event, and ThreadSafeClose closes the
 * form on its own UI thread.
 */
using System;
using System.Windows.Forms;
using QuasaRia.UI.WPF.Views.Splash;

namespace QuasaRia.Excel.AddIn.Dialogs
{
    public partial class SplashDialog : Form
    {
        private readonly SplashView view;
        private Action _executeOnShown;

        public Action ExecuteOnShown
        {
            get { return _executeOnShown; }
            set { _executeOnShown = value; }
        }

        public SplashDialog()
        {
            InitializeComponent();
            view = new SplashView();
            elementHost1.Child = view;
        }

        public void SetSplashText(string text)
        {
            view.SetSplashText(text);
        }

        public void AnimationVisible(bool visible)
        {
            view.AnimationVisible(visible);
        }

        public void ThreadSafeClose()
        {
            // Invoke waits while Close runs on the form's thread. If the handle does not exist
            // yet, nothing happens and the form is not closed.
            if (this.IsHandleCreated)
            {
                this.Invoke(new Action(this.Close));
            }
        }

        private void SplashDialog_Shown(object sender, System.EventArgs e)
        {
            _executeOnShown?.Invoke();
        }
    }
}
