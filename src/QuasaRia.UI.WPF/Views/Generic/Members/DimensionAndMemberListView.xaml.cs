/*
 * Code-behind whose click handler asks the view model to rebuild its available dimensions and then
 * refreshes the dimensions tree.
 */
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;

namespace QuasaRia.UI.WPF.Views.Generic.Members
{
    public partial class DimensionAndMemberListView : UserControl
    {
        public DimensionAndMemberListView()
        {
            InitializeComponent();
        }

        private void ShowAllDimensionsChanged_Click(object sender, RoutedEventArgs e)
        {
            ((DimensionAndMemberListViewModel)DataContext).PopulateAvailableDimensions();
            tvDimensions.Refresh();
        }
    }
}
