/*
 * Formats decimal columns as money by placing a currency symbol before or after the digits built
 * by NumericDataFormat's whole-number and decimal steps, then adding its negative and zero
 * sections. The symbol and its position are serialized alongside the inherited numeric settings,
 * and CopyFrom, Equals and GetHashCode each run the numeric version first and then add these two
 * fields. A fixed list of common symbols is exposed alongside.
 */
using System.Collections.Generic;
using System.Globalization;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Currencies 
{
    [DataType(typeof(decimal))]
    [JsonObject(MemberSerialization.OptIn)]
    public class CurrencyDataFormat
        : NumericDataFormat
    {
        public virtual string CurrencySymbol
        {
            get
            {
                return currencySymbol;
            }

            set
            {
                currencySymbol = value;
            }
        }

        public virtual bool DisplayCurrencySymbolAfterValue
        {
            get
            {
                return displayCurrencySymbolAfterValue;
            }

            set
            {
                displayCurrencySymbolAfterValue = value;
            }
        }

        /// <summary>
        /// The .NET string puts the symbol in quotes, so symbol characters are copied as literal
        /// text.
        /// </summary>
        public override string DotNetFormatString
        {
            get
            {
                return BuildCurrencyFormatString("\"" + CurrencySymbol + "\"");
            }
        }

        public override string ExcelFormatString
        {
            get
            {
                // Same quoting as the .NET code, so both strings come out identical.
                var excelSymbol = "\"" + CurrencySymbol + "\"";
                return BuildCurrencyFormatString(excelSymbol);
            }
        }

        public IEnumerable<CurrencySymbol> BuiltInCurrencySymbols
        {
            get
            {
                return builtInCurrencySymbols;
            }
        }

        protected List<CurrencySymbol> builtInCurrencySymbols = new List<CurrencySymbol>();

        [JsonProperty]
        protected string currencySymbol;

        [JsonProperty]
        protected bool displayCurrencySymbolAfterValue;

        public CurrencyDataFormat()
        {
            Category = "Currency";
            Description = "Format numeric values as a currency.";

            // Defaults to the current culture's currency symbol at construction; JSON or CopyFrom
            // can replace it.
            CurrencySymbol = NumberFormatInfo.CurrentInfo.CurrencySymbol;
            builtInCurrencySymbols.Add(new CurrencySymbol("$", "Dollar"));
            builtInCurrencySymbols.Add(new CurrencySymbol("£", "Pound"));
            builtInCurrencySymbols.Add(new CurrencySymbol("€", "Euro"));
            // Two entries share the ¥ symbol and differ only in name.
            builtInCurrencySymbols.Add(new CurrencySymbol("¥", "Chinese (PRC)"));
            builtInCurrencySymbols.Add(new CurrencySymbol("¥", "Japanese"));
        }

        public override void CopyFrom(DataFormat other)
        {
            // The base call copies the numeric settings and throws InvalidCastException first if
            // other is not a NumericDataFormat.
            base.CopyFrom(other);
            var otherCurrencyFormat = (CurrencyDataFormat)other;
            currencySymbol = otherCurrencyFormat.currencySymbol;
            displayCurrencySymbolAfterValue = otherCurrencyFormat.displayCurrencySymbolAfterValue;
        }

        public override bool Equals(object obj)
        {
            bool value = base.Equals(obj);
            if (value)
            {
                var other = obj as CurrencyDataFormat;
                value = value && currencySymbol == other.currencySymbol;
                value = value && displayCurrencySymbolAfterValue == other.displayCurrencySymbolAfterValue;
            }

            return value;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new object[] {
                currencySymbol,
                displayCurrencySymbolAfterValue
            }, base.GetHashCode());
        }

        /// <summary>
        /// No percentage step runs here. With two decimal places, the separator, $ before the value
        /// and parentheses for negatives, the steps give #,##0.00, then "$"#,##0.00, then
        /// "$"#,##0.00;\("$"#,##0.00\), so the negative section repeats the symbol.
        /// </summary>
        private string BuildCurrencyFormatString(string currencySymbol)
        {
            var result = AddDecimalPlacesFormat(WholeNumberFormatString());

            // The parameter shadows the field of the same name; here it is the already quoted
            // symbol.
            result = displayCurrencySymbolAfterValue ? result + currencySymbol : currencySymbol + result;

            result = ApplyNegativeValueFormat(result);
            // Zero handling runs last so its section follows the negative one.
            result = ApplyZeroValueIndicator(result);

            return result;
        }
    }

    public class CurrencySymbol
    {
        public string Symbol { get; private set; }
        public string Name { get; private set; }

        public CurrencySymbol (string symbol, string name)
        {
            Contract.RequiresNotNullOrEmpty(symbol, "symbol");
            Contract.RequiresNotNullOrEmpty(name, "name");
            Symbol = symbol;
            Name = name;
        }
    }
}
