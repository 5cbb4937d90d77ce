/*
 * Stands for inheriting a data format: it wraps no format, so Example is null, and it supplies
 * fixed category and description texts.
 */
namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats
{
    public class GeneralDataFormatViewModel : DataFormatViewModel
    {
        public override string Category => "Inherit";
        public override string Description => "The data format from an inherited format will be applied.";

        public GeneralDataFormatViewModel() : base(null)
        {

        }
    }
}
