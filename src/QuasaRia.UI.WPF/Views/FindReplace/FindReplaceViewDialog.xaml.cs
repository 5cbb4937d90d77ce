/*
 * Code-behind for the find/replace window, an UnminimisableWindow whose constructor focuses a
 * read-only preview text box, sets the title, and opens the window at 400 by 300, centred on
 * screen.
 */
using QuasaRia.UI.WPF.ViewModels.FindReplace;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.FindReplace
{
    /// <summary>
    /// Interaction logic for FindReplaceViewDialog.xaml
    /// </summary>
    public partial class FindReplaceViewDialog : UnminimisableWindow
    {
        public FindReplaceViewModel ViewModel { get; private set; }

        public FindReplaceViewDialog()
        {
            InitializeComponent();

            txtPreview.Focus();
            // Keeps the selection painted in the system highlight colour even after the preview
            // loses focus, so a found match stays visible.
            txtPreview.IsInactiveSelectionHighlightEnabled = true;
            txtPreview.SelectionBrush = SystemColors.HighlightBrush;
            txtPreview.IsReadOnly = true;

            Title = "Find / Replace";
            Width = 400;
            Height = 300;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
