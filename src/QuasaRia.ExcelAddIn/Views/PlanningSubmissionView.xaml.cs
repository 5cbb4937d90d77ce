using QuasaRia.Excel.AddIn.ViewModels;
using System.Windows.Controls;

namespace QuasaRia.Excel.AddIn.Views;

/// <summary>
/// Interaction logic for PlanningSubmissionView.xaml
/// </summary>
public partial class PlanningSubmissionView : UserControl
{
    /// <summary>
    /// The private setter keeps the instance bound to DataContext the only one callers see.
    /// </summary>
    internal PlanningSubmissionViewModel ViewModel { get; private set; }

    public PlanningSubmissionView()
    {
        this.InitializeComponent();

        this.ViewModel = new PlanningSubmissionViewModel();
        // Assigned once loaded, after the caller's Initialize, which sets CommonLocation without a
        // change notification.
        this.Loaded += (s, e) => this.DataContext = this.ViewModel;
    }
}
