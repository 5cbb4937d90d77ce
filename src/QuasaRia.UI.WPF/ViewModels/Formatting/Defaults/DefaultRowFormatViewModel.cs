/*
 * Edits the default row format, adding row height to the base class's shared settings. Height is
 * tracked as a stored nullable RowHeight plus a RowHeightSetting of Auto or FixedHeight. Save runs
 * the base save and then reconciles the two through SaveRowHeight.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.Views.Formatting;
using System.Windows;

using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Defaults
{
    public class DefaultRowFormatViewModel : DefaultFormatViewModel
    {
        /// <summary>
        /// Shown when no height is stored, and written on save when a fixed height has no stored
        /// value.
        /// </summary>
        public const int DefaultRowHeight = 25;

        DefaultRowFormat defaultRowFormat;
        protected RowHeightSetting rowHeightSetting;

        public int RowHeight
        {
            get
            {
                if (this.defaultRowFormat.RowHeight.HasValue == false)
                {
                    return DefaultRowHeight;
                }

                return this.defaultRowFormat.RowHeight.Value;
            }
            set
            {
                // With no stored height, setting 25 equals the shown default and does nothing, so
                // the setting stays Auto; any other value stores it and switches to FixedHeight.
                if (this.RowHeight != value)
                {
                    this.defaultRowFormat.RowHeight = value;
                    this.RowHeightSettingValue = RowHeightSetting.FixedHeight;

                    RaisePropertyChanged(() => this.RowHeight);
                }
            }
        }

        public bool IsRowHeightSpecified
        {
            get
            {
                return rowHeightSetting == RowHeightSetting.FixedHeight;
            }
        }

        public RowHeightSetting RowHeightSettingValue
        {
            get
            {
                return rowHeightSetting;
            }
            set
            {
                if (rowHeightSetting != value)
                {
                    rowHeightSetting = value;

                    RaisePropertyChanged(() => this.RowHeightSettingValue);
                    RaisePropertyChanged(() => this.IsRowHeightSpecified);
                }
            }
        }

        public DefaultRowFormatViewModel(DefaultRowFormat defaultFormat, OlapReport report)
            : base(defaultFormat, report)
        {
            this.defaultRowFormat = defaultFormat;
            // The initial mode follows whether a height is already stored.
            this.rowHeightSetting = defaultRowFormat.RowHeight.HasValue ? RowHeightSetting.FixedHeight : RowHeightSetting.Auto;
        }

        public override void Save()
        {
            base.Save();
            SaveRowHeight(this.defaultRowFormat, this.RowHeightSettingValue);
        }

        /// <summary>
        /// Auto clears the stored height to null; any other setting keeps a stored height or fills
        /// in 25, so FixedHeight with null becomes 25 and with 30 stays 30.
        /// </summary>
        public static void SaveRowHeight(IHasRowHeight rowFormat, RowHeightSetting currentRowHeightSetting)
        {
            if (currentRowHeightSetting == RowHeightSetting.Auto)
            {
                rowFormat.RowHeight = null;
            }
            else if (rowFormat.RowHeight == null)
            {
                rowFormat.RowHeight = DefaultRowHeight;
            }
        }
    }
}
