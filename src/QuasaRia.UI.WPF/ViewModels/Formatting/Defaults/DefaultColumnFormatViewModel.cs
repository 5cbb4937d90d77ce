/*
 * Edits the default column format: the base class handles the shared settings, and this class adds
 * column width and a dialog for conditional overrides. Width is tracked by two values: the stored
 * nullable ColumnWidth and a ColumnWidthSetting of Auto or FixedWidth. The UI changes either one
 * freely, and Save reconciles them through SaveColumnWidth. Conditional overrides are edited in a
 * modal ConditionalFormatCollectionViewModel dialog and are written to the column format only when
 * that dialog returns true.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using DataFormat = QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DataFormat;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.Views.Formatting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.Security.ClaimTypes;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Defaults
{
    public class DefaultColumnFormatViewModel : DefaultFormatViewModel
    {
        /// <summary>
        /// Shown when no width is stored, and written by SaveColumnWidth when a fixed width is
        /// chosen without a stored one.
        /// </summary>
        public const int DefaultColumnWidth = 100;

        DefaultColumnFormat defaultColumnFormat;
        /// <summary>
        /// Starts as FixedWidth when a width is stored and Auto otherwise; switching to Auto leaves
        /// the stored width alone until Save.
        /// </summary>
        protected ColumnWidthSetting columnWidthSetting;

        public int ColumnWidth
        {
            get
            {
                if (this.defaultColumnFormat.ColumnWidth.HasValue == false)
                {
                    return DefaultColumnWidth;
                }

                return this.defaultColumnFormat.ColumnWidth.Value;
            }
            set
            {
                // Compared against the getter, so with no stored width, setting 100 equals the
                // shown default and does nothing, leaving the setting on Auto.
                if (this.ColumnWidth != value)
                {
                    this.defaultColumnFormat.ColumnWidth = value;
                    // Typing a width implies a fixed width, so the setting follows and raises its
                    // own change events.
                    this.ColumnWidthSettingValue = ColumnWidthSetting.FixedWidth;

                    RaisePropertyChanged(() => this.ColumnWidth);
                }
            }
        }

        public bool IsColumnWidthSpecified
        {
            get
            {
                return columnWidthSetting == ColumnWidthSetting.FixedWidth;
            }
        }

        public ColumnWidthSetting ColumnWidthSettingValue
        {
            get
            {
                return columnWidthSetting;
            }
            set
            {
                if (columnWidthSetting != value)
                {
                    columnWidthSetting = value;

                    RaisePropertyChanged(() => this.ColumnWidthSettingValue);
                    RaisePropertyChanged(() => this.IsColumnWidthSpecified);
                }
            }
        }

        public RelayCommand ViewConditionalOverridesCommand { get; private set; }

        public DefaultColumnFormatViewModel(DefaultColumnFormat defaultFormat, OlapReport report)
            : base(defaultFormat, report)
        {
            this.defaultColumnFormat = defaultFormat;
            this.columnWidthSetting = defaultColumnFormat.ColumnWidth.HasValue ? ColumnWidthSetting.FixedWidth : ColumnWidthSetting.Auto;
            // Overrides are allowed only when the column format permits at least one selection
            // mode.
            this.AllowsConditionalOverrides = defaultColumnFormat.AllowedSelectionModes.Any();

            ClaimTypes claimTypes = new ClaimTypes();
            this.ViewConditionalOverridesCommand = new RelayCommand("View Conditional Overrides", claimTypes.Unsecured, p => this.ViewConditionalOverrides());
        }

        public override void Save()
        {
            base.Save();
            SaveColumnWidth(this.defaultColumnFormat, this.ColumnWidthSettingValue);
        }

        /// <summary>
        /// Reconciles the width with the setting. Auto clears the stored width to null. Any other
        /// setting keeps a stored width, or stores 100 when none exists; for example, FixedWidth
        /// with a stored 80 keeps 80, and FixedWidth with null stores 100.
        /// </summary>
        public static void SaveColumnWidth(IHasColumnWidth columnFormat, ColumnWidthSetting currentSetting)
        {
            if (currentSetting == ColumnWidthSetting.Auto)
            {
                columnFormat.ColumnWidth = null;
            }
            else if (columnFormat.ColumnWidth == null)
            {
                columnFormat.ColumnWidth = DefaultColumnWidth;
            }
        }

        private void ViewConditionalOverrides()
        {
            var view = IocContainer.Instance.Get<ConditionalFormatCollectionView>();
            // Labels may come from dimensions on either axis; Union drops any dimension present on
            // both.
            var dimensions = report.DownAxis.Dimensions.Union(report.AcrossAxis.Dimensions);
            var conditionalOverridesViewModel = new ConditionalFormatCollectionViewModel();
            conditionalOverridesViewModel.Initialize(this.defaultColumnFormat, this.report, this.AvailableDataFormats(), dimensions);
            view.DataContext = conditionalOverridesViewModel;

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            // The result is nullable; only true saves, so cancelling or closing leaves the column
            // format's list as it was, since the dialog edited clones.
            bool? result = uiFactory.ShowModalView(view, "Conditional Overrides");
            if (result == true)
            {
                view.ViewModel.Save();
            }
        }

        IEnumerable<DataFormat> AvailableDataFormats()
        {
            Type type = typeof(String);
            // Value and planning-input columns get Decimal formats; every other column type gets
            // String formats.
            if (this.DefaultFormatType == DefaultFormatType.ValueColumn || this.DefaultFormatType == DefaultFormatType.PlanningInput)
            {
                type = typeof(Decimal);
            }

            return IocContainer.Instance.Get<DataFormatCollection>().DataFormatsForType(type);
        }
    }
}
