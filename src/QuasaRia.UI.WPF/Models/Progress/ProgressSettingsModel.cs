/*
 * Options for a progress display, defaulting to no cancel button and an indeterminate progress
 * bar.
 */
namespace QuasaRia.UI.WPF.Models.Progress
{
	public class ProgressSettingsModel
	{
		public bool ShowCancelButton { get; set; }

		public bool ShowProgressBarIndeterminate { get; set; }

		public ProgressSettingsModel()
		{
			ShowCancelButton = false;
			ShowProgressBarIndeterminate = true;
		}
	}
}
