/*
 * Code-behind for a member selection control. The constructor that takes a view model binds it and
 * turns on the measure-members context menu of the member list.
 */
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Selections;
using System.Windows;

namespace QuasaRia.UI.WPF.Views.Selections
{
    /// <summary>
    /// Interaction logic for MemberSelectionView.xaml
    /// </summary>
    public partial class MemberSelectionView : UserControl
    {
        public MemberSelectionView()
        {
            InitializeComponent();
        }

        public MemberSelectionView(MemberSelectionViewModel viewModel) : this()
        {
            DataContext = viewModel;
            // Only this constructor enables that menu; the parameterless one leaves the list's
            // default.
            memberListView.ShowMeasureMembersContextMenu = true;
        }

    }
}
