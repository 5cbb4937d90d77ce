/*
 * Holds one flag that controls whether calculation expressions are shown.
 */
namespace QuasaRia.UI.WPF.Helpers.Preferences
{
    public class DisplayCalculationExpressionPreference
    {
        public bool DisplayCalcuationExpressions { get; set; }
    }
}
