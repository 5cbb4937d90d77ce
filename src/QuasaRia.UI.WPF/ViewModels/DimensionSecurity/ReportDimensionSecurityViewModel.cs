/*
 * Builds two observable lists from an OLAP report's dimension security. Applied items become view
 * models that also receive the report, so they can show their selection. Unapplied items become
 * view models that get only the item.
 */
using System.Collections.ObjectModel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.DimensionSecurity
{
    public class ReportDimensionSecurityViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Appends to both collections without clearing them, so each call adds the report's items
        /// after any already present.
        /// </summary>
        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));

            foreach (var item in report.DimensionSecurity.AppliedSecurityItems)
            {
                AppliedDimensionSecurity.Add(new AppliedDimensionSecurityItemViewModel(item, report));
            }

            foreach (var item in report.DimensionSecurity.UnappliedSecurityItems)
            {
                UnappliedDimensionSecurity.Add(new UnappliedDimensionSecurityItemViewModel(item));
            }
        }

        /// <summary>
        /// Both collections are created once and never replaced, so anything bound to them keeps
        /// the same instance and sees only content changes.
        /// </summary>
        public ObservableCollection<AppliedDimensionSecurityItemViewModel> AppliedDimensionSecurity { get; } =
            new ObservableCollection<AppliedDimensionSecurityItemViewModel>();

        public ObservableCollection<UnappliedDimensionSecurityItemViewModel> UnappliedDimensionSecurity { get; } =
            new ObservableCollection<UnappliedDimensionSecurityItemViewModel>();
    }
}
