/*
 * Code-behind for a date member selection control whose only logic is loading its XAML and, when
 * given one, binding a view model as its data context.
 */
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Selections;
using System.Windows;

namespace QuasaRia.UI.WPF.Views.Selections
{
    /// <summary>
    /// Interaction logic for DateMemberSelectionView.xaml
    /// </summary>
    public partial class DateMemberSelectionView : UserControl
    {
        public DateMemberSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor loads the XAML before the data context is set.
        /// </summary>
        public DateMemberSelectionView(DateMemberSelectionViewModel viewModel) : this()
        {
            DataContext = viewModel;
        }
    }
}
