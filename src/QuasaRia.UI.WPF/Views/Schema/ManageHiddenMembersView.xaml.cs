using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Schema;

namespace QuasaRia.UI.WPF.Views.Schema
{
    /// <summary>
    /// Interaction logic for ManageHiddenMembersView.xaml
    /// </summary>
    public partial class ManageHiddenMembersView : UserControl, IDisposable
    {
        // For storing column and adorner currently sorted by
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;

        private bool disposedValue;

        public ManageHiddenMembersViewModel ViewModel { get; private set; }

        public ManageHiddenMembersView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<ManageHiddenMembersViewModel>();
            DataContext = ViewModel;
            ViewModel.OnVisibleMembersChanged += ViewModel_OnVisibleMembersChanged;
        }

        private void lvHiddenDimensionHeaderClick(object sender, RoutedEventArgs e)
        {
            HandleHeaderClick(sender);
        }

        /// <summary>
        /// Each header must have a non-null Tag, because the Tag is the sort key passed to the view
        /// model.
        /// </summary>
        private void HandleHeaderClick(object sender)
        {
            var column = sender as GridViewColumnHeader;
            string sortBy = column.Tag.ToString();
            // Removes the indicator from the previously sorted header so that only one header
            // shows an adorner.
            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            // Clicking the same header toggles between ascending and descending. Clicking a new
            // header always starts ascending.
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
            {
                newDir = ListSortDirection.Descending;
            }

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);

            ViewModel.Sort(column.Tag.ToString(), newDir);
        }

        private void lvHiddenDimensionMemberHeaderClick(object sender, RoutedEventArgs e)
        {
            HandleHeaderClick(sender);
        }

        /// <summary>
        /// Only records the sort direction. Nothing is drawn here, so the adorner mainly serves as
        /// the marker of the current sort.
        /// </summary>
        class SortAdorner : Adorner
        {
            public ListSortDirection Direction { get; private set; }

            public SortAdorner(UIElement adornedElement, ListSortDirection dir)
                : base(adornedElement)
            {
                this.Direction = dir;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes the dimension tree each time the control loads.
            tvDimensions.Refresh();
        }

        private void ViewModel_OnVisibleMembersChanged(object sender, EventArgs e)
        {
            // Pushes view model changes into the member list, which needs an explicit update call.
            memberList.MemberListUpdated();
        }

        /// <summary>
        /// Unsubscribes from the view model, which comes from the container and may outlive this
        /// view. Otherwise it would keep this view alive. Calling it more than once has no further
        /// effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (ViewModel != null)
                    {
                        ViewModel.OnVisibleMembersChanged -= ViewModel_OnVisibleMembersChanged;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
