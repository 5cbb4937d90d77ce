/*
 * Edits the shared numeric options of a format: decimal places, thousands separator, divisor, and
 * how negative and zero values are shown. The last three are chosen from fixed lists of combo box
 * items built in the constructor, each pairing an enum value with its display text. The selected
 * item is cached in a field and written through to the wrapped NumericDataFormat when it is set.
 * UpdateComboBoxSelectedItems re-derives the three selections from the format's stored values, at
 * construction and after CopyFrom. The report's formatting flags decide whether a warning about
 * zeros is shown.
 */
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Currencies;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats.Numerics
{
    public class NumericDataFormatViewModel : DataFormatViewModel
    {
        /// <summary>
        /// The same object as the format handed to the base; every option property reads and writes
        /// it.
        /// </summary>
        protected NumericDataFormat numericDataFormat;
        public int DecimalPlaces
        {
            get
            {
                return numericDataFormat.DecimalPlaces;
            }
            set
            {
                // Caps the value at 8, so 12 is stored as 8. The comparison uses the capped value,
                // so setting 12 while 8 is stored changes nothing and raises no notice. Only the
                // upper end is limited here.
                var decimalPlaces = Math.Min(8, value);
                if (this.DecimalPlaces != decimalPlaces)
                {
                    numericDataFormat.DecimalPlaces = decimalPlaces;
                    this.RaisePropertyChanged(() => this.DecimalPlaces);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }
        public bool UseThousandsSeparator
        {
            get
            {
                return numericDataFormat.UseThousandsSeparator;
            }
            set
            {
                if (this.UseThousandsSeparator != value)
                {
                    numericDataFormat.UseThousandsSeparator = value;
                    this.RaisePropertyChanged(() => this.UseThousandsSeparator);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }
        /// <summary>
        /// Used for display purposes in a combo box
        /// </summary>
        public class NumericDivisorComboBoxItem
        {
            public NumericDivisior NumericDivisor { get; set; }
            public string DisplayString { get; set; }
        }
        /// <summary>
        /// Cached selection, re-derived from the format's stored divisor whenever
        /// UpdateComboBoxSelectedItems runs.
        /// </summary>
        private NumericDivisorComboBoxItem selectedNumericDivisor;
        public NumericDivisorComboBoxItem NumericDivisor
        {
            get
            {
                return selectedNumericDivisor;
            }
            set
            {
                if (this.NumericDivisor != value)
                {
                    this.selectedNumericDivisor = value;

                    // A null item, such as a cleared combo box, changes the cached selection but
                    // leaves the stored divisor as it was.
                    if (value != null)
                    {
                        numericDataFormat.NumericDivisor = value.NumericDivisor;
                    }

                    this.RaisePropertyChanged(() => this.NumericDivisor);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }
        public ObservableCollection<NumericDivisorComboBoxItem> NumericDivisors { get; } = new ObservableCollection<NumericDivisorComboBoxItem>();
        /// <summary>
        /// Used for display purposes in a combo box
        /// </summary>
        public class NegativeValueIndicatorComboBoxItem
        {
            public NegativeValueIndicator NegativeValueIndicator { get; set; }
            public string DisplayString { get; set; }
        }
        private NegativeValueIndicatorComboBoxItem selectedNegativeValueIndicator;
        public NegativeValueIndicatorComboBoxItem NegativeValueIndicator
        {
            get
            {
                return selectedNegativeValueIndicator;
            }
            set
            {
                if (this.NegativeValueIndicator != value)
                {
                    this.selectedNegativeValueIndicator = value;

                    // As with the divisor, a null item leaves the stored negative indicator
                    // unchanged.
                    if (value != null)
                    {
                        numericDataFormat.NegativeValueIndicator = value.NegativeValueIndicator;
                    }

                    this.RaisePropertyChanged(() => this.NegativeValueIndicator);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }
        public ObservableCollection<NegativeValueIndicatorComboBoxItem> NegativeValueIndicators { get; } = new ObservableCollection<NegativeValueIndicatorComboBoxItem>();

        public class ZeroValueIndicatorComboBoxItem
        {
            public ZeroValueIndicator ZeroValueIndicator { get; set; }
            public string DisplayString { get; set; }
        }
        private ZeroValueIndicatorComboBoxItem selectedZeroValueIndicator;
        /// <summary>
        /// Assigned last in the constructor and read only by ShouldShowZerosWarning.
        /// </summary>
        private Core.Reports.Olap.OlapReport report;

        public ZeroValueIndicatorComboBoxItem ZeroValueIndicator
        {
            get
            {
                return selectedZeroValueIndicator;
            }
            set
            {
                if (this.ZeroValueIndicator != value)
                {
                    this.selectedZeroValueIndicator = value;

                    // A null item leaves the stored zero indicator unchanged.
                    if (value != null)
                    {
                        numericDataFormat.ZeroValueIndicator = value.ZeroValueIndicator;
                    }

                    this.RaisePropertyChanged(() => this.ZeroValueIndicator);
                    // The warning depends on the zero indicator, so it is re-announced with it.
                    this.RaisePropertyChanged(() => this.ShouldShowZerosWarning);
                    this.RaisePropertyChanged(() => this.Example);
                    this.RaisePropertyChanged(() => this.HasExample);
                }
            }
        }
        public ObservableCollection<ZeroValueIndicatorComboBoxItem> ZeroValueIndicators { get; } = new ObservableCollection<ZeroValueIndicatorComboBoxItem>();
        public bool ShouldShowZerosWarning
        {
            get
            {
                // True when this format sets its own zero display, that is anything but Inherit,
                // while the report hides zeros in at least one of detail rows, column totals or
                // totals. For example, Dash with ShowZerosInTotals false gives true.
                return (this.ZeroValueIndicator.ZeroValueIndicator != Core.Olap.Reports.Formatting.DataFormats.Numerics.ZeroValueIndicator.Inherit) &&
                    (!report.Formatting.ShowZerosInDetailRows ||
                    !report.Formatting.ShowZerosInColumnTotals ||
                    !report.Formatting.ShowZerosInTotals);
            }
        }

        public NumericDataFormatViewModel(NumericDataFormat format, Core.Reports.Olap.OlapReport report)
            : base(format)
        {
            numericDataFormat = format;

            // Each list needs an item for every enum value the format can hold, because
            // UpdateComboBoxSelectedItems uses First and throws InvalidOperationException when no
            // item matches.
            NegativeValueIndicators.Add(new NegativeValueIndicatorComboBoxItem()
            {
                NegativeValueIndicator = Core.Olap.Reports.Formatting.DataFormats.Numerics.NegativeValueIndicator.Inherit,
                DisplayString = "Inherit"
            });
            NegativeValueIndicators.Add(new NegativeValueIndicatorComboBoxItem()
            {
                NegativeValueIndicator = Core.Olap.Reports.Formatting.DataFormats.Numerics.NegativeValueIndicator.MinusSign,
                DisplayString = $"Minus Sign: \"-\""
            });
            NegativeValueIndicators.Add(new NegativeValueIndicatorComboBoxItem()
            {
                NegativeValueIndicator = Core.Olap.Reports.Formatting.DataFormats.Numerics.NegativeValueIndicator.Parentheseis,
                DisplayString = $"Parenthesis: \"()\""
            });

            NumericDivisors.Add(new NumericDivisorComboBoxItem()
            {
                NumericDivisor = NumericDivisior.Inherit,
                DisplayString = "Inherit"
            });
            // Divisor labels show the divisor as a number, for example Thousands as 1,000.
            NumericDivisors.Add(new NumericDivisorComboBoxItem()
            {
                NumericDivisor = NumericDivisior.One,
                DisplayString = $"1"
            });
            NumericDivisors.Add(new NumericDivisorComboBoxItem()
            {
                NumericDivisor = NumericDivisior.Thousands,
                DisplayString = $"1,000"
            });
            NumericDivisors.Add(new NumericDivisorComboBoxItem()
            {
                NumericDivisor = NumericDivisior.Millions,
                DisplayString = $"1,000,000"
            });

            ZeroValueIndicators.Add(new ZeroValueIndicatorComboBoxItem()
            {
                ZeroValueIndicator = Core.Olap.Reports.Formatting.DataFormats.Numerics.ZeroValueIndicator.Inherit,
                DisplayString = "Inherit"
            });
            ZeroValueIndicators.Add(new ZeroValueIndicatorComboBoxItem()
            {
                ZeroValueIndicator = Core.Olap.Reports.Formatting.DataFormats.Numerics.ZeroValueIndicator.Zero,
                DisplayString = $"Zeros: \"0\""
            });
            ZeroValueIndicators.Add(new ZeroValueIndicatorComboBoxItem()
            {
                ZeroValueIndicator = Core.Olap.Reports.Formatting.DataFormats.Numerics.ZeroValueIndicator.Dash,
                DisplayString = $"Dash: \"-\""
            });

            // Runs before report is assigned. It raises ZeroValueIndicator but not
            // ShouldShowZerosWarning, so nothing reads the report at this point.
            UpdateComboBoxSelectedItems();

            this.report = report;
        }

        public override void CopyFrom(DataFormat dataFormat)
        {
            base.CopyFrom(dataFormat);
            // After the base copy, the cached selections may no longer match the format, so they
            // are re-matched. Decimal places and the separator need only a notice, because they
            // read the format directly.
            UpdateComboBoxSelectedItems();
            this.RaisePropertyChanged(() => this.DecimalPlaces);
            this.RaisePropertyChanged(() => this.UseThousandsSeparator);
        }

        private void UpdateComboBoxSelectedItems()
        {
            // Each list is matched by enum value; First throws if the stored value has no item,
            // for example a value added to the enum without a list entry.
            this.selectedNegativeValueIndicator = NegativeValueIndicators.First(n => n.NegativeValueIndicator == numericDataFormat.NegativeValueIndicator);
            this.selectedNumericDivisor = NumericDivisors.First(n => n.NumericDivisor == numericDataFormat.NumericDivisor);
            this.selectedZeroValueIndicator = ZeroValueIndicators.First(z => z.ZeroValueIndicator == numericDataFormat.ZeroValueIndicator);

            // The fields were set directly, bypassing the setters, so the notices must be raised
            // here.
            this.RaisePropertyChanged(() => this.NumericDivisor);
            this.RaisePropertyChanged(() => this.NegativeValueIndicator);
            this.RaisePropertyChanged(() => this.ZeroValueIndicator);
        }
    }
}
