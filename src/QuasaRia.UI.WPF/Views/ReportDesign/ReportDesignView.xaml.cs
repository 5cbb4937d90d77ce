/*
 * Wraps a dimension tree and re-raises its events, so outer code subscribes here rather than to
 * the tree. It also follows whichever ReportDesignViewModel is its data context, moving the
 * DimensionsRefreshed subscription from the old model to the new one, so each refresh reloads the
 * tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.ReportDesign;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;

namespace QuasaRia.UI.WPF.Views.ReportDesign
{
    /// <summary>
    /// Interaction logic for ReportDesignView.xaml
    /// </summary>
    public partial class ReportDesignView : UserControl
    {
        public event EventHandler<DimensionSelectedEventArgs> DimensionDoubleClicked;
        public event EventHandler<DimensionSelectedEventArgs> AddDimensionToSelectionsRequested;

        public ReportDesignView()
        {
            InitializeComponent();

            tvDimensions.DimensionDoubleClicked += OnDimensionDoubleClicked;
            tvDimensions.AddDimensionToSelectionsRequested += OnAddDimensionToSelectionsRequested;
            // A request to add a dimension to columns is raised as DimensionDoubleClicked, so
            // listeners handle both the same way.
            tvDimensions.AddDimensionToColumnsRequested += OnDimensionDoubleClicked;
            tvDimensions.ShowDimensionContextMenu = true;
            
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDimensionDoubleClicked(object sender, DimensionSelectedEventArgs args)
        {
            DimensionDoubleClicked?.Invoke(sender, args);
        }
        private void OnAddDimensionToSelectionsRequested(object sender, DimensionSelectedEventArgs args)
        {
            AddDimensionToSelectionsRequested?.Invoke(sender, args);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old model first stops a replaced model from still refreshing this
            // tree, and from keeping the view reachable through its handler.
            ReportDesignViewModel reportDesignViewModel = e.OldValue as ReportDesignViewModel;
            if (reportDesignViewModel != null)
            {
                reportDesignViewModel.DimensionsRefreshed -= OnDimensionsRefreshed;
            }

            reportDesignViewModel = e.NewValue as ReportDesignViewModel;
            if (reportDesignViewModel != null)
            {
                reportDesignViewModel.DimensionsRefreshed += OnDimensionsRefreshed;
            }

        }
        private void OnDimensionsRefreshed(object sender, EventArgs e)
        {
            tvDimensions.Refresh();
        }
    }
}
