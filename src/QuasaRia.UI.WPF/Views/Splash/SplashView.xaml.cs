using System.Windows.Controls;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Views.Solutions;
using System.Windows;

namespace QuasaRia.UI.WPF.Views.Splash
{
    public partial class SplashView : UserControl
    {
        public string SplashImageURL => ApplicationInfo.Instance.SplashImageURL;

        public SplashView()
        {
            InitializeComponent();
            DataContext = this;
        }


        public void SetSplashText(string text)
        {
            // This is safe to call from a background loading thread, since the update is
            // marshalled to the UI thread.
            Dispatcher.Invoke(() => txtLoading.Text = text);

            //  Need to add a slight delay, otherwise the UI thread
            //  Will be unable to process all the text updates
            System.Threading.Thread.Sleep(100);
        }

        public void AnimationVisible (bool visible)
        {
            Dispatcher.Invoke(() => animation.Visibility = visible ? Visibility.Visible : Visibility.Collapsed);

            //  Need to add a slight delay, otherwise the UI thread
            //  Will be unable to process all the text updates
            System.Threading.Thread.Sleep(100);
        }
    }
}
