/*
 * RowFormatViewModel adds row height editing to FormatViewModel, and
 * SingleFormatStyleRowFormatViewModel adds one format style editor that offers the decimal data
 * formats. Save passes down the chain, with each level saving its own part.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows
{
    public class RowFormatViewModel : FormatViewModel
    {
        protected RowFormat rowFormat;

        protected RowHeightSetting rowHeightSetting;

        /// <summary>
        /// Reads the stored height or, when none is stored,
        /// DefaultRowFormatViewModel.DefaultRowHeight. The setter compares against that effective
        /// value, so assigning the default to a row with no stored height changes nothing; any
        /// other value is stored and switches the setting to FixedHeight.
        /// </summary>
        public int RowHeight
        {
            get => rowFormat.RowHeight ?? DefaultRowFormatViewModel.DefaultRowHeight;
            set
            {
                if (RowHeight != value)
                {
                    rowFormat.RowHeight = value;
                    RowHeightSettingValue = RowHeightSetting.FixedHeight;
                    RaisePropertyChanged(() => RowHeight);
                }
            }
        }

        public bool IsRowHeightSpecified => (rowHeightSetting == RowHeightSetting.FixedHeight);

        public RowHeightSetting RowHeightSettingValue
        {
            get => rowHeightSetting;
            set
            {
                if (rowHeightSetting != value)
                {
                    rowHeightSetting = value;
                    RaisePropertyChanged(() => RowHeightSettingValue);
                    RaisePropertyChanged(() => IsRowHeightSpecified);
                }
            }
        }

        public RowFormatViewModel(RowFormat format, OlapReport report) : base(format, report)
        {
            rowFormat = format;
            // A stored height means fixed; no stored height means Auto.
            rowHeightSetting = format.RowHeight.HasValue ? RowHeightSetting.FixedHeight : RowHeightSetting.Auto;
        }

        public override void Save()
        {
            base.Save();
            // SaveRowHeight receives the setting, so the choice between Auto and a fixed height
            // reaches the model on save.
            DefaultRowFormatViewModel.SaveRowHeight(rowFormat, RowHeightSettingValue);
        }

        /// <summary>
        /// Plain row formats offer no data formats; the subclass below overrides this.
        /// </summary>
        protected override IEnumerable<DataFormat> AvailableDataFormats()
        {
            return Enumerable.Empty<DataFormat>();
        }
    }

    public class SingleFormatStyleRowFormatViewModel : RowFormatViewModel
    {
        protected SingleFormatStyleRowFormat singleFormatStyleRowFormat;

        public FormatStyleViewModel FormatStyle { get; private set; }

        public SingleFormatStyleRowFormatViewModel(SingleFormatStyleRowFormat format, OlapReport report) : base(format, report)
        {
            this.singleFormatStyleRowFormat = format;
            // AvailableDataFormats is virtual and called from this constructor, so a subclass
            // override runs before that subclass's own constructor body.
            FormatStyle = new FormatStyleViewModel(singleFormatStyleRowFormat.FormatStyle, AvailableDataFormats(), report, false);
        }
        public override void Save()
        {
            base.Save();
            FormatStyle.Save();
        }

        /// <summary>
        /// Takes the data formats registered for decimal from the DataFormatCollection in the IoC
        /// container.
        /// </summary>
        protected override IEnumerable<DataFormat> AvailableDataFormats()
        {
            List<DataFormat> result = new List<DataFormat>();
            DataFormatCollection dataFormats = IocContainer.Instance.Get<DataFormatCollection>();
            result.AddRange(dataFormats.DataFormatsForType(typeof(decimal)));
            return result;
        }
    }
}
