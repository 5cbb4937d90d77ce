using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports;

using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.ViewModels.NewReport
{
    /// <summary>
    /// Chooses the list item template by view model type: a report template entry or a folder, each
    /// set from XAML.
    /// </summary>
    public class TemplateListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DTForReportTemplate { get; set; }
        public DataTemplate DTForFolder { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ReportRepositoryObjectViewModel)
            {
                return DTForReportTemplate;
            }
            else if (item is RepositoryFolderViewModel)
            {
                return DTForFolder;
            }
            else
            {
                // Any other item falls back to the default selection of DataTemplateSelector.
                return base.SelectTemplate(item, container);
            }
        }
    }
}
