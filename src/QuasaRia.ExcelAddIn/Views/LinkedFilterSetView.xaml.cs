/*
 * Lists linkable filters, hiding those not visible unless the show-hidden box is checked, and
 * toggles a filter's link when its row is clicked.
 */
using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace QuasaRia.Excel.AddIn.Views;

public partial class LinkedFilterSetView : UserControl
{
    public LinkedFilterSetView()
    {
        this.InitializeComponent();
    }

    private void cvsLinkableFilters_Filter(object sender, FilterEventArgs e)
    {
        if (e.Item is LinkableFilterViewModel filter)
        {
            // A checked box accepts every filter, unchecked only visible ones pass, and a null
            // IsChecked counts as unchecked.
            e.Accepted = this.chkShowHiddenFilters.IsChecked.GetValueOrDefault() || filter.FilterVisible;
        }
    }

    private void chkShowHiddenFilters_Checked(object sender, RoutedEventArgs e)
    {
        this.RefreshCollectionView();
    }

    private void chkShowHiddenFilters_Unchecked(object sender, RoutedEventArgs e)
    {
        this.RefreshCollectionView();
    }

    private void RefreshCollectionView()
    {
        // The filter reruns only on Refresh, and if ItemsSource is not a CollectionView nothing is
        // refreshed.
        var cvFilters = this.lvFilters.ItemsSource as CollectionView;
        cvFilters?.Refresh();
    }

    private void ListViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is ListViewItem clickedItem)
        {
            // Filters that cannot be linked ignore clicks.
            if (clickedItem.Content is LinkableFilterViewModel filter && filter.CanBeLinked)
            {
                filter.IsLinked = !filter.IsLinked;
            }
        }
    }
}
