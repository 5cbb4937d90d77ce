/*
 * Report selector item layouts, either a card view or a list view.
 */
namespace QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;

public enum ReportSelectorItemDisplayMode
{
    CardView, ListView
}
