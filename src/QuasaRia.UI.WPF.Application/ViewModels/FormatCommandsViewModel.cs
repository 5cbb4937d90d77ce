/*
 * Runs the formatting commands for the active report. Three kinds of command exist: ones that open
 * the formatting dialog on a chosen tab, ones that toggle bold, italic or underline on the
 * selected column, and one that applies a predefined styling to the whole report. Each command
 * takes a ReportViewModel as its parameter, and its CanExecute calls the delegates the caller
 * supplies. The dialog commands go through DisplayFormattingView, which shows the dialog again
 * until a save succeeds or the user cancels. The toggles and the styling command go through
 * ExecuteSafely, which clears the message panel and reports any exception there.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Formatting;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Formatting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.Application.ViewModels
{
	public class FormatCommandsViewModel : QuasaRiaViewModel
	{
		private Func<bool> hasActiveReportFunc;
		private Action onSave;
		private Func<MessagePanelViewModel> getMessagePanelViewModelFunc;
		private string selectedStyling;
		/// <summary>
		/// Set by every assignment to SelectedStyling. It is cleared only after a styling is
		/// applied, and ApplySelectedStyling does nothing while it is false.
		/// </summary>
		private bool stylingChanged;

		public string SelectedStyling
		{
			get => selectedStyling;

			set
			{
				selectedStyling = value;
				// Assigning the same string again still marks a change, so the next apply runs
				// again.
				stylingChanged = true;
			}
		}

		public IEnumerable<string> FormattingStyles
		{
			// Produces one description string per Stylings value. ApplySelectedStyling maps the
			// selected string back through GetValueFromDescription.
			get => from e in Enum.GetValues(typeof(ReportFormatting.Stylings)).Cast<ReportFormatting.Stylings>() select e.ToDescription();
		}

		public RelayCommand EditFormattingCommand { get; private set; }

		public RelayCommand EditDefaultValueColumnFormatsCommand { get; private set; }
		public RelayCommand EditDefaultLabelColumnFormatsCommand { get; private set; }
		public RelayCommand EditAllDefaultColumnFormatsCommand { get; private set; }

		public RelayCommand FormatCurrentColumnCommand { get; private set; }
		public RelayCommand ToggleCurrentColumnBoldCommand { get; private set; }
		public RelayCommand ToggleCurrentColumnItalicCommand { get; private set; }
		public RelayCommand ToggleCurrentColumnUnderlineCommand { get; private set; }

		public RelayCommand ApplySelectedStylingCommand { get; private set; }

		/// <summary>
		/// hasSelectedCellFunc is neither null-checked nor stored. Only the CanExecute lambdas of
		/// the three toggle commands capture it.
		/// </summary>
		public FormatCommandsViewModel(Func<bool> hasActiveReportFunc, Func<bool> hasSelectedCellFunc, Action onSave, Func<MessagePanelViewModel> getMessagePanelViewModelFunc)
		{
			Contract.RequiresNotNull(hasActiveReportFunc, nameof(hasActiveReportFunc));
			Contract.RequiresNotNull(onSave, nameof(onSave));
			Contract.RequiresNotNull(getMessagePanelViewModelFunc, nameof(getMessagePanelViewModelFunc));

			this.hasActiveReportFunc = hasActiveReportFunc;
			this.onSave = onSave;
			this.getMessagePanelViewModelFunc = getMessagePanelViewModelFunc;

			var unsecuredClaimType = new ClaimTypes().Unsecured;

			// Formatting window
			EditFormattingCommand = new RelayCommand("Edit or create new formats such as Defaults, Column and Conditional. Specify colours, fonts, column widths, decimal places, display as % ages etc",
																							 unsecuredClaimType,
																							 p => EditColumnFormats(p),
																							 p => hasActiveReportFunc());

			EditDefaultValueColumnFormatsCommand = new RelayCommand("Edit the default format used to display data columns", unsecuredClaimType,
																															p => EditDefaultValueColumnFormats(p), p => hasActiveReportFunc());

			EditDefaultLabelColumnFormatsCommand = new RelayCommand("Edit the default format used to display label columns", unsecuredClaimType,
																															p => EditDefaultLabelColumnFormats(p), p => hasActiveReportFunc());

			EditAllDefaultColumnFormatsCommand = new RelayCommand("Edit the default format applied to ALL columns", unsecuredClaimType,
																														p => EditAllDefaultColumnFormats(p), p => hasActiveReportFunc());
			// Formatting the current column ...
			FormatCurrentColumnCommand = new RelayCommand("Format the current column", unsecuredClaimType, p => FormatCurrentColumn(p), p => hasActiveReportFunc());
			// The toggles are enabled by a selected cell, not by an active report. ExecuteSafely
			// still checks hasActiveReportFunc, so without an active report the toggles do
			// nothing.
			ToggleCurrentColumnBoldCommand = new RelayCommand("Toggle current column Bold", unsecuredClaimType, p => ToggleCurrentColumnBold(p), p => hasSelectedCellFunc());
			ToggleCurrentColumnItalicCommand = new RelayCommand("Toggle current column Italic", unsecuredClaimType, p => ToggleCurrentColumnItalic(p), p => hasSelectedCellFunc());
			ToggleCurrentColumnUnderlineCommand = new RelayCommand("Toggle current column Underline", unsecuredClaimType, p => ToggleCurrentColumnUnderline(p), p => hasSelectedCellFunc());

			// Apply the selected styling
			ApplySelectedStylingCommand = new RelayCommand("Apply the selected style to the whole report", unsecuredClaimType,
																										 p => ApplySelectedStyling(p), p => hasActiveReportFunc());
		}

		public class Font : QuasaRiaViewModel
		{
			public string Name { get => FontFamily.Name; }
			public System.Drawing.FontFamily FontFamily { get; private set; }
		}

		/// <summary>
		/// This updates the specified formatting property only the current selected column.
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="formattingAction"></param>
		private void FormatCurrentColumnProperty(object parameter, Action<FormatStyle> formattingAction)
		{
			ExecuteSafely(() =>
			{
				using (new QuasaRiaWaitCursor())
				{
					var reportViewModel = (ReportViewModel)parameter;
					var report = reportViewModel.Report;
					var formatting = report.Formatting;

					// Finds the selected column's format, passing true when the selected cell is a
					// value cell and false otherwise. The action edits that format's default
					// FormatStyle in place, then the format is saved back and the report view
					// refreshes.
					var placedFormat = formatting.ColumnFormat(reportViewModel.SelectedHeaderTuple, reportViewModel.SelectedCell.CellType == CellType.Value);
					formattingAction(placedFormat.DefaultFormat.FormatStyle);
					formatting.SavePlacedFormat(placedFormat);
					reportViewModel.OnSaveFormatting();
				}
			});
		}

		/// <summary>
		/// This updates the formatting using the styling.
		/// </summary>
		/// <param name="parameter"></param>
		private void ApplySelectedStyling(object parameter)
		{
			ExecuteSafely(() =>
			{
				using (new QuasaRiaWaitCursor())
				{
					// If SelectedStyling has not been assigned since the last successful apply,
					// the command is a no-op.
					if (stylingChanged)
					{
						var reportViewModel = (ReportViewModel)parameter;
						var report = reportViewModel.Report;
						var formatting = report.Formatting;

						// If the description does not match any Stylings value, nothing is applied
						// and the flag stays set.
						if (EnumExtensions.GetValueFromDescription(selectedStyling, out ReportFormatting.Stylings style))
						{
							formatting.ApplyPredefinedStyle(style);
							formatting.ShowGridLines = !formatting.ShowGridLines;						// ApplyPredefinedStyle changes real value so update so toggle it here
							formatting.ShowAlternateRowColors = !formatting.ShowAlternateRowColors;

							// The setters act only when the value differs. Assume
							// ApplyPredefinedStyle sets ShowGridLines to true; the line above
							// flips it to false, and this assigns !false = true. That differs from
							// the flipped value, so if GridProperties wraps this same formatting
							// object, its setter writes true back and raises the notifications.
							reportViewModel.GridProperties.ShowGridLines = !formatting.ShowGridLines;	// Now cause the notifications to occur...
							reportViewModel.GridProperties.ShowAlternateRowColors = !formatting.ShowAlternateRowColors;

							reportViewModel.OnSaveFormatting();
							// The flag is cleared only on success, so a failed mapping or an
							// exception leaves the apply pending.
							stylingChanged = false;
						}
					}
				}
			});
		}

		private void FormatCurrentColumn(object parameter)
		{
			// The view model is captured so the initializer can select the column format for the
			// selected header tuple, or create one.
			var reportViewModel = (ReportViewModel)parameter;

			DisplayFormattingView(parameter, (vm, report) =>
			{
				vm.SetReport(report, FormattingViewModel.VisibleTabs.ColumnFormats);
				vm.SelectOrCreateColumnFormatViewModel(reportViewModel.SelectedHeaderTuple);
			});
		}

		/// <summary>
		/// Opens the default formats tab with the value-column default selected. The label and
		/// all-column variants below differ only in the DefaultFormatType.
		/// </summary>
		private void EditDefaultValueColumnFormats(object parameter)
			=> DisplayFormattingView(parameter, (vm, report) =>
			{
				vm.SetReport(report, FormattingViewModel.VisibleTabs.DefaultColumnFormats);
				vm.SetSelectedDefaultFormat(DefaultFormatType.ValueColumn);
			});

		private void EditDefaultLabelColumnFormats(object parameter)
			=> DisplayFormattingView(parameter, (vm, report) =>
			{
				vm.SetReport(report, FormattingViewModel.VisibleTabs.DefaultColumnFormats);
				vm.SetSelectedDefaultFormat(DefaultFormatType.LabelColumn);
			});

		private void EditAllDefaultColumnFormats(object parameter)
			=> DisplayFormattingView(parameter, (vm, report) =>
			{
				vm.SetReport(report, FormattingViewModel.VisibleTabs.DefaultColumnFormats);
				vm.SetSelectedDefaultFormat(DefaultFormatType.Column);
			});

		/// <summary>
		/// Opens the column formats tab with no format preselected.
		/// </summary>
		private void EditColumnFormats(object parameter)
			=> DisplayFormattingView(parameter, (vm, report) =>
			{
				vm.SetReport(report, FormattingViewModel.VisibleTabs.ColumnFormats);
			});

		/// <summary>
		/// Displays the FormattingView, after apppropriately intitializing the FormattingViewModel.
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="inititializer"></param>
		private void DisplayFormattingView(object parameter, Action<FormattingViewModel, OlapReport> inititializer)
		{
			// With no active report, the call returns without clearing the message panel or
			// showing anything.
			if (hasActiveReportFunc())
			{
				var messagePanelViewModel = getMessagePanelViewModelFunc();

				try
				{
					messagePanelViewModel.Clear();

					var reportViewModel = (ReportViewModel)parameter;
					// The view is resolved once and reused on every pass of the loop (canReuseView
					// is true), so edits remain when a save fails.
					var formattingView = IocContainer.Instance.Get<FormattingView>();
					inititializer(formattingView.ViewModel, reportViewModel.Report);

					var formattingDialog = IocContainer.Instance.Get<UIFactory>();

					var saved = false;

					// OK with a failed Save shows the dialog again. OK with a successful Save
					// calls onSave and ends the loop. Cancel ends it without saving.
					while (!saved)
					{
						// User my cancel without saving
						if (formattingDialog.ShowModalView(view: formattingView, title: "Edit Formats", okButtonClicked: null, cancelButtonClicked: null,
							validationSelectionHandler: null, showCancelButton: true, resizeMode: System.Windows.ResizeMode.CanResize, canReuseView: true))
						{
							saved = formattingView.ViewModel.Save();

							if (saved)
							{
								onSave?.Invoke();
							}
						}
						else
						{
							saved = true;
						}
					}
				}
				catch (Exception ex)
				{
					// Exceptions from the initializer, the dialog or Save are logged and shown in
					// the message panel instead of propagating, and the loop ends.
					IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILogger<FormatCommandsViewModel>>().LogError(ex, ex.Message);
					messagePanelViewModel.SetError(new[] { ex });
				}
			}
		}

		private void ToggleCurrentColumnBold(object parameter)
		{
			// Keeps the italic part and flips only the bold part: Regular or Inherit becomes Bold,
			// Bold becomes Regular, Italic becomes BoldItalic, and BoldItalic becomes Italic. An
			// unknown style throws, and ExecuteSafely reports it.
			FormatCurrentColumnProperty(parameter, formatStyle =>
			{
				var font = formatStyle.Font;
				var fontStyle = font.FontStyle;

				switch (fontStyle)
				{
					case FontStyle.Bold:
						font.FontStyle = FontStyle.Regular;
						break;
					case FontStyle.BoldItalic:
						font.FontStyle = FontStyle.Italic;
						break;
					case FontStyle.Inherit:
					case FontStyle.Regular:
						font.FontStyle = FontStyle.Bold;
						break;
					case FontStyle.Italic:
						font.FontStyle = FontStyle.BoldItalic;
						break;
					default:
						throw new NotImplementedException($"Unknown FontStyle: {fontStyle}.");
				}
			});
		}

		private void ToggleCurrentColumnUnderline(object parameter)
		{
			FormatCurrentColumnProperty(parameter, formatStyle =>
			{
				var font = formatStyle.Font;
				var underlineType = font.UnderlineType;

				// Inherit or None becomes Single, and Single becomes None. Any other underline
				// type is left unchanged, but the format is still saved and the grid refreshed.
				switch (underlineType)
				{
					case UnderlineType.Inherit:
					case UnderlineType.None:
						font.UnderlineType = UnderlineType.Single;
						break;
					case UnderlineType.Single:
						font.UnderlineType = UnderlineType.None;
						break;
					default:
						return;
				}
			});
		}

		private void ToggleCurrentColumnItalic(object parameter)
		{
			FormatCurrentColumnProperty(parameter, formatStyle =>
			{
				var font = formatStyle.Font;
				var fontStyle = font.FontStyle;

				// Mirrors the bold toggle but flips the italic part. For example, Bold becomes
				// BoldItalic and Italic becomes Regular.
				switch (fontStyle)
				{
					case FontStyle.Bold:
						font.FontStyle = FontStyle.BoldItalic;
						break;
					case FontStyle.BoldItalic:
						font.FontStyle = FontStyle.Bold;
						break;
					case FontStyle.Inherit:
					case FontStyle.Regular:
						font.FontStyle = FontStyle.Italic;
						break;
					case FontStyle.Italic:
						font.FontStyle = FontStyle.Regular;
						break;
					default:
						throw new NotImplementedException($"Unknown FontStyle: {fontStyle}.");
				}
			});
		}

		private void ExecuteSafely(Action action)
		{
			// Applies the same active-report guard and error reporting as DisplayFormattingView,
			// for actions that need no dialog.
			if (hasActiveReportFunc())
			{
				var messagePanelViewModel = getMessagePanelViewModelFunc();

				try
				{
					messagePanelViewModel.Clear();
					action();
				}
				catch (Exception ex)
				{
					IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILogger<FormatCommandsViewModel>>().LogError(ex, ex.Message);
					messagePanelViewModel.SetError(new[] { ex });
				}
			}
		}
	}
}
