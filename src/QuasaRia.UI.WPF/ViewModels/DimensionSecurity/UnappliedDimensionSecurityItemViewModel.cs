/*
 * View model for a security item that is not applied to the report; it shows the item selection's
 * dimension names joined with a comma and a space by JoinNonNullOrWhitespace.
 */
using QuasaRia.Core;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.DimensionSecurity;

namespace QuasaRia.UI.WPF.ViewModels.DimensionSecurity
{
    public class UnappliedDimensionSecurityItemViewModel : DimensionSecurityItemViewModel
    {
        public string DimensionNames => item.Selection.DimensionNames.JoinNonNullOrWhitespace(", ");

        public UnappliedDimensionSecurityItemViewModel(DimensionSecurityItem item) : base(item)
        {
        }
    }
}
