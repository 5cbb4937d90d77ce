/*
 * Shows dimensions through the DisplayDimensions collection, rebuilding it whenever
 * ShowAllAttributes changes or the search text is edited. Both triggers call
 * UpdateDisplayDimensions, which currently only empties the collection. The clear-search handler
 * resets the text box, and that reset flows back through the search handler.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;

namespace QuasaRia.UI.WPF.Views.Generic.Dimensions;

public partial class DimensionListView : UserControl
{
    public bool ShowAllAttributes
    {
        get { return (bool)this.GetValue(ShowAllAttributesProperty); }
        set { this.SetValue(ShowAllAttributesProperty, value); }
    }

    /// <summary>
    /// Static so the property registration can use it; it casts the owner back to this view and
    /// refreshes its list.
    /// </summary>
    private static PropertyChangedCallback updateDisplayDimensionsCallback =
        (DependencyObject d, DependencyPropertyChangedEventArgs args) =>
        {
            var ctrl = (DimensionListView)d;
            ctrl.UpdateDisplayDimensions();
        };

    /// <summary>
    /// Defaults to false and binds two-way, so a plain binding writes changes back to the source.
    /// </summary>
    public static readonly DependencyProperty ShowAllAttributesProperty =
        DependencyProperty.Register(
            "ShowAllAttributes",
            typeof(bool),
            typeof(DimensionListView),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                updateDisplayDimensionsCallback));

    public ObservableCollection<Dimension> DisplayDimensions { get; } = new ObservableCollection<Dimension>();


    public DimensionListView()
    {
        this.InitializeComponent();
    }

    private void UpdateDisplayDimensions()
    {
        DisplayDimensions.Clear();
    }

    private void SearchTextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateDisplayDimensions();
    }

    /// <summary>
    /// Emptying the text raises TextChanged when it was not already empty, which refreshes the
    /// list.
    /// </summary>
    private void ClearSearchText(object sender, RoutedEventArgs e)
    {
        txtSearch.Text = string.Empty;
    }
}
