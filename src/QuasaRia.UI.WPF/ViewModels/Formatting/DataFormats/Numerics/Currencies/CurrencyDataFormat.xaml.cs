/*
 * Edits a currency format's symbol and its position relative to the value, on top of the numeric
 * options of its base. The symbol can be changed in two ways that stay in step.
 * SelectedCurrencySymbol picks an entry from the built-in list, which is copied once from the
 * format. CurrencySymbol takes free text and looks up a matching entry, leaving the selection null
 * when none matches. Each change refreshes the example bindings, and CopyFrom re-derives the
 * selection from the format's symbol.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Currencies;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics.Currencies;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics.Currencies
{
    public class CurrencyDataFormatViewModel : NumericDataFormatViewModel
    {
        protected CurrencyDataFormat currencyDataFormat;

        protected CurrencySymbol selectedCurrencySymbol;
        public CurrencySymbol SelectedCurrencySymbol
        {
            get
            {
                return selectedCurrencySymbol;
            }
            set
            {
                if (this.selectedCurrencySymbol != value)
                {
                    this.selectedCurrencySymbol = value;
                    // Clearing the selection keeps the stored symbol text unchanged.
                    if (this.selectedCurrencySymbol != null)
                    {
                        currencyDataFormat.CurrencySymbol = this.selectedCurrencySymbol.Symbol;
                    }

                    // The CurrencySymbol text is announced too, because it now shows the symbol of
                    // the picked entry.
                    this.RaisePropertyChanged(() => this.CurrencySymbol);
                    this.RaisePropertyChanged(() => this.SelectedCurrencySymbol);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return currencyDataFormat.CurrencySymbol;
            }
            set
            {
                if (this.CurrencySymbol != value)
                {
                    currencyDataFormat.CurrencySymbol = value;

                    // Writes the field, not the property, so this lookup does not run the
                    // selection setter and write the symbol again. Text that matches no built-in
                    // symbol is stored as typed, and the selection becomes null.
                    this.selectedCurrencySymbol = BuiltInCurrencySymbols.FirstOrDefault(s => s.Symbol == value);

                    this.RaisePropertyChanged(() => this.CurrencySymbol);
                    this.RaisePropertyChanged(() => this.SelectedCurrencySymbol);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }

        public bool DisplayCurrencySymbolAfterValue
        {
            get
            {
                return currencyDataFormat.DisplayCurrencySymbolAfterValue;
            }
            set
            {
                if (this.DisplayCurrencySymbolAfterValue != value)
                {
                    currencyDataFormat.DisplayCurrencySymbolAfterValue = value;

                    this.RaisePropertyChanged(() => this.DisplayCurrencySymbolAfterValue);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }

        /// <summary>
        /// Gets the built in currency symbols
        /// </summary>
        public ObservableCollection<CurrencySymbol> BuiltInCurrencySymbols { get; } = new ObservableCollection<CurrencySymbol>();

        public CurrencyDataFormatViewModel(CurrencyDataFormat format, OlapReport report)
            : base(format, report)
        {
            this.currencyDataFormat = format;

            currencyDataFormat.BuiltInCurrencySymbols.ForEach(BuiltInCurrencySymbols.Add);

            // Initial selection by exact symbol match; it is null when the format's symbol is not
            // in the list.
            this.selectedCurrencySymbol = BuiltInCurrencySymbols.FirstOrDefault(s => s.Symbol == currencyDataFormat.CurrencySymbol);
        }

        public override void CopyFrom(DataFormat dataFormat)
        {
            base.CopyFrom(dataFormat);
            // After the base copy, the selection is re-matched to the format's current symbol and
            // all three currency properties are re-announced, since their values may have changed
            // without any setter running.
            this.selectedCurrencySymbol = BuiltInCurrencySymbols.FirstOrDefault(s => s.Symbol == currencyDataFormat.CurrencySymbol);

            this.RaisePropertyChanged(() => this.SelectedCurrencySymbol);
            this.RaisePropertyChanged(() => this.CurrencySymbol);
            this.RaisePropertyChanged(() => this.DisplayCurrencySymbolAfterValue);
        }
    }
}
