/*
 * Exposes one root group as a bindable property and mirrors it into a one-item collection, so a
 * tree that binds to a list of roots can show it. Setting RootGroup runs the change callback,
 * which replaces the collection's contents.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Generic.UserGroups;

namespace QuasaRia.UI.WPF.Views.Generic.UserGroups
{
    public partial class UserGroupTreeView : UserControl
    {
        public static readonly DependencyProperty rootGroupProperty
            = DependencyProperty.Register("RootGroup",
                typeof(GroupViewModel), typeof(UserGroupTreeView),
                new FrameworkPropertyMetadata
                {
                    PropertyChangedCallback = RootGroupChanged
                });

        public UserGroupTreeView()
        {
            InitializeComponent();
        }

        public GroupViewModel RootGroup
        {
            get => (GroupViewModel)GetValue(rootGroupProperty);
            set => SetValue(rootGroupProperty, value);
        }

        public ObservableCollection<GroupViewModel> RootGroups { get; set; } =
            new ObservableCollection<GroupViewModel>();

        /// <summary>
        /// Clearing first keeps at most the newest value in RootGroups; a null value, or one that
        /// is not a GroupViewModel, is still added, as a null entry.
        /// </summary>
        private static void RootGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeView = (UserGroupTreeView)d;
            treeView.RootGroups.Clear();
            treeView.RootGroups.Add(e.NewValue as GroupViewModel);
        }
    }
}
