/*
 * Base for the view models that edit one data format of a report, plus the factory that picks the
 * matching subclass. It wraps a DataFormat and exposes its example, category and description, each
 * of which reads as null when there is no format, as for the general subclass. Create dispatches
 * on the runtime type of the format, and only the numeric, currency and percentage view models are
 * given the report as well. CopyFrom pushes another format's settings into the wrapped model, and
 * subclasses extend it to refresh their own derived state.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Currencies;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Percentages;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Booleans;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.DateAndTimes;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics.Currencies;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics.Percentages;
using System;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats
{
    public abstract class DataFormatViewModel : QuasaRiaViewModel
    {
        protected DataFormat format;
        public DataFormat Format => format;
        public string Example => format?.Example;
        /// <summary>
        /// True only when Example has a character other than whitespace; a missing format gives a
        /// null example and so false.
        /// </summary>
        public bool HasExample => !string.IsNullOrWhiteSpace(Example);

        public virtual string Category => format?.Category;
        public virtual string Description => format?.Description;

        public DataFormatViewModel(DataFormat format)
        {
            this.format = format;
        }

        public static DataFormatViewModel Create(DataFormat format, OlapReport report)
        {
            Contract.RequiresNotNull(format, nameof(format));

            // The first matching case wins, so a format type that derives from one listed later
            // must stay above it; for example, if a percentage format is also a numeric one,
            // moving the numeric case up would give it the numeric view model.
            switch (format)
            {
                case PercentageDataFormat pctDataFormat:
                    return new PercentageDataFormatViewModel(pctDataFormat, report);
                case CurrencyDataFormat currDataFormat:
                    return new CurrencyDataFormatViewModel(currDataFormat, report);
                case NumericDataFormat numericDataFormat:
                    return new NumericDataFormatViewModel(numericDataFormat, report);
                case TimeDataFormat timeDataFormat:
                    return new TimeDataFormatViewModel(timeDataFormat);
                case DateDataFormat dateDataFormat:
                    return new DateDataFormatViewModel(dateDataFormat);
                case BooleanDataFormat booleanDataFormat:
                    return new BooleanDataFormatViewModel(booleanDataFormat);
                case CustomDataFormat customDataFormat:
                    return new CustomDataFormatViewModel(customDataFormat);
            }

            // Any DataFormat type without a case above ends here.
            throw new NotImplementedException("Unknown Type: " + format.GetType().Name + ".");
        }

        public virtual void CopyFrom(DataFormat dataFormat)
        {
            // Does nothing when there is no wrapped format, as for the general view model.
            Format?.CopyFrom(dataFormat);
        }
    }
}
