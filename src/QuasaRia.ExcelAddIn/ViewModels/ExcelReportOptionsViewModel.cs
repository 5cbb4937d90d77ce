/*
 * Holds one worksheet's linked-report details, with Display properties that show empty strings
 * while an unlink is pending. The plain report properties raise no change notifications
 * themselves; toggling UserWantsToUnlink refreshes the unlink flag, the run-all flag and every
 * report property.
 */
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    public class ExcelReportOptionsViewModel : QuasaRiaViewModel
    {
        public string WorksheetName { get; set; }

        public string DisplayReportId => UserWantsToUnlink ? string.Empty : ReportId;

        public string ReportId { get; set; }

        /// <summary>
        /// A ReportVersion of 3 displays as "3"; while unlinking it displays as an empty string,
        /// not "0" or "3".
        /// </summary>
        public string DisplayReportVersion => UserWantsToUnlink ? string.Empty : ReportVersion.ToString();

        public int ReportVersion { get; set; }

        public string DisplayReportName => UserWantsToUnlink ? string.Empty : ReportName;

        public string ReportName { get; set; }

        public string DisplayReportPath => UserWantsToUnlink ? string.Empty : ReportPath;

        public string ReportPath { get; set; }

        private bool isIncludedInRunAll;
        public bool IsIncludedInRunAll
        {
            get => isIncludedInRunAll;
            set
            {
                // Notifies only on a real change, so setting the same value again raises nothing.
                if (isIncludedInRunAll != value)
                {
                    isIncludedInRunAll = value;
                    RaisePropertyChanged(() => this.IsIncludedInRunAll);
                }
            }
        }

        private bool userWantsToUnlink;
        public bool UserWantsToUnlink
        {
            get => userWantsToUnlink;
            set
            {
                if (userWantsToUnlink != value)
                {
                    userWantsToUnlink = value;

                    // Any change of the unlink flag, in either direction, clears run-all
                    // inclusion; turning unlink back off does not restore it.
                    IsIncludedInRunAll = false;

                    RaisePropertyChanged(() => this.UserWantsToUnlink);
                    RaisePropertyChanged(() => this.IsIncludedInRunAll);

                    // The raw report properties never notify on their own, so they and their
                    // Display counterparts are refreshed here.
                    RaisePropertyChanged(() => this.ReportId);
                    RaisePropertyChanged(() => this.DisplayReportId);
                    RaisePropertyChanged(() => this.ReportPath);
                    RaisePropertyChanged(() => this.DisplayReportPath);
                    RaisePropertyChanged(() => this.ReportVersion);
                    RaisePropertyChanged(() => this.DisplayReportVersion);
                    RaisePropertyChanged(() => this.ReportName);
                    RaisePropertyChanged(() => this.DisplayReportName);
                }
            }
        }
    }
}
