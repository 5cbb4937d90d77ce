/*
 * Exposes a ReportFormatting's grid display settings for binding: grid lines, alternate row
 * colours and the default header fill. Each setter acts only when the value changes. It calls
 * reportStatusFn, writes the value to the formatting, raises notifications for the property and
 * the brushes or visibility that depend on it, and then calls updateGridFn to redraw. The two
 * colour wrappers send their edits through those same setters. OnSaveFormatting lets callers
 * refresh after the formatting was changed elsewhere.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.Application.ViewModels
{
	/// <summary>
	/// This represents formatting not held within the ReportFormatting but nevertheless used by the report display such as grid line colour/ alternate 
	/// row colour.
	/// </summary>
	public class GridPropertiesViewModel : QuasaRiaViewModel
	{
		ReportFormatting formatting;
		Action updateGridFn;
		Action reportStatusFn;

		ColorWrapperViewModel gridLineColorWrapper;
		ColorWrapperViewModel alternateRowColorWrapper;

		public bool ShowGridLines
		{
			get => formatting.ShowGridLines;

			set
			{
				// Assigning the current value does nothing: there is no status callback, no
				// notification and no redraw.
				if (ShowGridLines != value)
				{
					using (new QuasaRiaWaitCursor())
					{
						// reportStatusFn runs before the new value is written to the formatting.
						reportStatusFn();
						formatting.ShowGridLines = value;
						RaisePropertyChanged(() => ShowGridLines);
						RaisePropertyChanged(() => GridLinesVisibility);
						// The brush also depends on ShowGridLines, so it is raised too. It becomes
						// null when the grid lines are hidden.
						RaisePropertyChanged(() => GridLineColorBrush);
						updateGridFn();
					}
				}
			}
		}

		public string GridLineColor
		{
			get => formatting.GridLineColor;

			set
			{
				if (GridLineColor != value)
				{
					using (new QuasaRiaWaitCursor())
					{
						reportStatusFn();
						formatting.GridLineColor = value;
						RaisePropertyChanged(() => GridLineColor);
						RaisePropertyChanged(() => GridLineColorBrush);
						updateGridFn();
					}
				}
			}
		}

		public ColorWrapperViewModel GridLineColorWrapper { get => gridLineColorWrapper; }

		/// <summary>
		/// Null when the grid lines are hidden or the colour is the fully transparent #00FFFFFF.
		/// Otherwise it is a solid brush of GridLineColor.
		/// </summary>
		public Brush GridLineColorBrush { get => ColorToBrush(ShowGridLines, GridLineColor); }

		public DataGridGridLinesVisibility GridLinesVisibility
		{
			get => ShowGridLines
						? DataGridGridLinesVisibility.All
						: DataGridGridLinesVisibility.None;
		}

		public bool ShowAlternateRowColors
		{
			get => formatting.ShowAlternateRowColors;

			set
			{
				if (ShowAlternateRowColors != value)
				{
					using (new QuasaRiaWaitCursor())
					{
						reportStatusFn();
						formatting.ShowAlternateRowColors = value;
						RaisePropertyChanged(() => ShowAlternateRowColors);
						RaisePropertyChanged(() => AlternateRowColorBrush);
						updateGridFn();
					}
				}
			}
		}

		public string AlternateRowColor
		{
			get => formatting.AlternatingRowColor;

			set
			{
				if (AlternateRowColor != value)
				{
					using (new QuasaRiaWaitCursor())
					{
						reportStatusFn();
						formatting.AlternatingRowColor = value;
						RaisePropertyChanged(() => AlternateRowColor);
						RaisePropertyChanged(() => AlternateRowColorBrush);
						updateGridFn();
					}
				}
			}
		}

		public ColorWrapperViewModel AlternateRowColorWrapper { get => alternateRowColorWrapper; }

		public string DefaultHeaderColor
		{
			// Returns null when there is no column header default format; DefaultHeaderColorNotNull exposes
			// that for binding.
			get => formatting.DefaultFormat(DefaultFormatType.DefaultColumnHeader, true)?.FormatStyle.FillColorArgb;
		}

		public bool DefaultHeaderColorNotNull { get => DefaultHeaderColor != null; }

		public Brush AlternateRowColorBrush { get => ColorToBrush(ShowAlternateRowColors, AlternateRowColor); }

		public GridPropertiesViewModel(ReportFormatting formatting, Action reportStatusFn, Action updateGridFn)
		{
			Contract.RequiresNotNull(formatting, nameof(formatting));
			Contract.RequiresNotNull(reportStatusFn, nameof(reportStatusFn));
			Contract.RequiresNotNull(updateGridFn, nameof(updateGridFn));

			this.formatting = formatting;
			this.reportStatusFn = reportStatusFn;
			this.updateGridFn = updateGridFn;

			// The wrappers read through the getters and write value.ToString() through the
			// setters, so wrapper edits get the same change check, status callback and redraw.
			gridLineColorWrapper = new ColorWrapperViewModel(() => GridLineColor, (value) => GridLineColor = value.ToString());
			alternateRowColorWrapper = new ColorWrapperViewModel(() => AlternateRowColor, (value) => AlternateRowColor = value.ToString());
		}

		/// <summary>
		/// Raises only DefaultHeaderColor. The grid-line and alternate-row properties are not
		/// re-raised here.
		/// </summary>
		public void OnSaveFormatting()
		{
			using (new QuasaRiaWaitCursor())
			{
				reportStatusFn();
				// Saved formatting can change the column header fill, so the header colour is raised
				// again before the grid redraws.
				RaisePropertyChanged(() => DefaultHeaderColor);
				updateGridFn();
			}
		}

		private Brush ColorToBrush(bool featureEnabled, string colorCode)
		{
			Brush brush = null;

			if (featureEnabled)
			{
				// This is an exact, case-sensitive string match, so any other spelling of the
				// transparent value goes to ColorConverter and yields a brush.
				if (colorCode != "#00FFFFFF")
				{
					brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorCode));
				}
			}
			
			return brush;
		}
	}
}
