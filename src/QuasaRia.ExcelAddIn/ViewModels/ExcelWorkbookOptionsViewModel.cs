/*
 * Backs a panel of options for the active Excel workbook. SetData must run first: it loads the
 * workbook, the report options, the login and planning state and the stored password, and the
 * bound properties and can-execute checks read that snapshot. The unlink commands confirm through
 * a message box from the UIFactory resolved from the IoC container. They do not edit the workbook;
 * they only set flags (UserWantsToUnlinkWorkbook, each report's UserWantsToUnlink) for the caller
 * to act on afterwards. A password change likewise ends up only in PlanningProtectionPassword.
 */
using QuasaRia.Core;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Excel;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Passwords;
using QuasaRia.UI.WPF.Views.Passwords;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    /// <summary>Viewmodel for the Workbook Options.</summary>
    public class ExcelWorkbookOptionsViewModel : QuasaRiaViewModel
    {
        public RelayCommand ShowMetadataWorksheetCommand { get; private set; }

        public RelayCommand UnlinkWorkbookCommand { get; private set; }

        public RelayCommand UnlinkWorksheetCommand { get; private set; }

        public RelayCommand SetPlanningProtectionPasswordCommand { get; private set; }

        public List<ExcelReportOptionsViewModel> Reports { get; private set; }

        /// <summary>
        /// Null-safe, so it is false both before SetData assigns Reports and when the list is
        /// empty.
        /// </summary>
        public bool HasReports => Reports?.Any() == true;

        public bool IsLoggedIn { get; private set; }

        public bool LoggedInButNoReports => IsLoggedIn && !HasReports;

        /// <summary>
        /// Reports only the configuration mode; the metadata command's own can-execute check uses
        /// hasMetadataWorksheet instead.
        /// </summary>
        public bool CanShowMetaDataWorksheet => Core.RuntimeInfo.ConfigurationMode.IsDebug;

        public string TabTitle => $"QuasaRia Reports in \"{activeWorkbook?.Name}\"";

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public bool UserWantsToUnlinkWorkbook { get; private set; }

        public bool ShowFiltersOfSoleReportOnEveryWorksheet { get; set; }

        /// <summary>
        /// Reads Reports without a null check, so it needs SetData to have run. It is true for
        /// exactly one report: one report gives true, zero or two give false.
        /// </summary>
        public bool CanShowFiltersOfSoleReportOnEveryWorksheet => Reports.Count == 1;

        /// <summary>
        /// Null means no password is set, because SetProtectionPassword stores an empty new
        /// password as null.
        /// </summary>
        public string PlanningProtectionPassword { get; private set; }

        public bool IsPlanningConfigured { get; set; }

        public bool CanSetPlanningProtectionPassword => IsPlanningConfigured && HasReports;

        private Workbook activeWorkbook;

        /// <summary>
        /// Cached by SetData and cleared by UnlinkWorkbook, so the two workbook commands are
        /// enabled or disabled without querying Excel again.
        /// </summary>
        private bool hasMetadataWorksheet;

        public ExcelWorkbookOptionsViewModel()
        {
            var claimTypes = new ClaimTypes().Unsecured;

            // Both workbook-level commands can execute only while the cached metadata flag is
            // true.
            ShowMetadataWorksheetCommand = new RelayCommand("Make QuasaRia Metadata Worksheet Visible", claimTypes, p => ShowMetadataWorksheet(), p => HasMetaDataWorksheet());
            UnlinkWorkbookCommand = new RelayCommand("Unlink Workbook from QuasaRia", claimTypes, p => UnlinkWorkbook(), p => HasMetaDataWorksheet());
            // The command can execute only when the parameter is an ExcelReportOptionsViewModel
            // that has not yet been marked for unlinking.
            UnlinkWorksheetCommand = new RelayCommand("Unlink Worksheet from QuasaRia Report", claimTypes, p => UnlinkWorksheet(p), p => p is ExcelReportOptionsViewModel report && !report.UserWantsToUnlink);
            // The can-execute check re-reads CanSetPlanningProtectionPassword, so clearing Reports
            // on unlink disables this command.
            SetPlanningProtectionPasswordCommand = new RelayCommand("Set Planning Input Protection Password", claimTypes, p => SetProtectionPassword(), p => CanSetPlanningProtectionPassword);
        }

        /// <summary>Sets the data for this viewmodel.</summary>
        /// <param name="activeWorkbookVm">Viewmodel of the active workbook.</param>
        /// <param name="reports">Options of the reports in the workbook.</param>
        /// <param name="isLoggedIn">Whether the user is logged in.</param>
        /// <param name="isPlanningConfigured">Whether planning is configured.</param>
        public void SetData(ExcelWorkbookViewModel activeWorkbookVm, IEnumerable<ExcelReportOptionsViewModel> reports, bool isLoggedIn, bool isPlanningConfigured)
        {
            // activeWorkbookVm is dereferenced without a check, so it must not be null.
            activeWorkbook = activeWorkbookVm.Workbook;
            // ToList makes a new list, so the later Reports.Clear in UnlinkWorkbook empties this
            // list and not the caller's sequence.
            Reports = reports.ToList();
            IsLoggedIn = isLoggedIn;

            // The metadata sheet is checked once here; later changes in Excel are not seen until
            // SetData runs again.
            hasMetadataWorksheet = ExcelHelpers.HasMetaDataWorksheet(activeWorkbook);

            ShowFiltersOfSoleReportOnEveryWorksheet = activeWorkbookVm.Options.ShowFiltersOfSoleReportOnEveryWorksheet;

            PlanningProtectionPassword = activeWorkbookVm.Options.PlanningProtectionPassword;
            IsPlanningConfigured = isPlanningConfigured;
        }

        private bool HasMetaDataWorksheet()
        {
            return hasMetadataWorksheet;
        }

        private void ShowMetadataWorksheet()
        {
            // Does nothing when SetData has not yet supplied a workbook.
            if (activeWorkbook != null)
            {
                var error = ExcelHelpers.ShowMetadataWorksheet(activeWorkbook);

                // The helper returns an error text; null or empty counts as success, and any other
                // text becomes a warning in the message panel.
                if (!String.IsNullOrEmpty(error))
                {
                    MessagePanelViewModel.SetWarning(error);
                }
            }
        }

        private void UnlinkWorksheet(object p)
        {
            if (p is ExcelReportOptionsViewModel reportViewModel)
            {
                var res = IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                    "Are you sure you want to permanently remove the link to QuasaRia from this worksheet?",
                    "Unlink Worksheet",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation);

                if (res == MessageBoxResult.Yes)
                {
                    // Only marks the report; the command's can-execute check then turns false for
                    // this report, so it cannot be unlinked twice.
                    reportViewModel.UserWantsToUnlink = true;
                }
            }
        }

        private void UnlinkWorkbook()
        {
            var res = IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                "Are you sure you want to permanently remove all the links to QuasaRia from this entire workbook?",
                "Unlink Workbook",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation);

            if (res == MessageBoxResult.Yes)
            {
                // Clearing the cache disables both workbook commands, and Reports is emptied in
                // place.
                hasMetadataWorksheet = false;
                Reports.Clear();
                // The derived properties compute from Reports, so a bound view only sees the
                // cleared state if each one is raised by hand.
                RaisePropertyChanged(() => Reports);
                RaisePropertyChanged(() => HasReports);
                RaisePropertyChanged(() => LoggedInButNoReports);
                RaisePropertyChanged(() => CanSetPlanningProtectionPassword);

                UserWantsToUnlinkWorkbook = true;
            }
        }

        private void SetProtectionPassword()
        {
            Excel.AddIn.Helpers.WorkbookUtils.ExecuteSafely<ExcelWorkbookOptionsViewModel>(() =>
            {
                // The old password is asked for only when one is already stored. An empty new
                // password is allowed so protection can be removed.
                var changePasswordVm = new ChangePasswordViewModel()
                {
                    OldPasswordRequired = !String.IsNullOrEmpty(PlanningProtectionPassword),
                    AllowEmptyPassword = true
                };
                var changePasswordView = new ChangePasswordView(changePasswordVm);

                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                // ValidateChanges is passed as the button-click callback that can block closing;
                // the result is true only when the user confirmed.
                var needToSetPassword = uiFactory.ShowModalView(changePasswordView, "Change Password", ValidateChanges, null, null, showCancelButton: true, resizeMode: ResizeMode.CanResize);

                if (needToSetPassword)
                {
                    var p = changePasswordView.ViewModel.NewPassword?.ConvertToUnsecureString();
                    // A blank entry becomes null and removes the password. For example, entering
                    // nothing leaves PlanningProtectionPassword null, so the next change asks for
                    // no old password.
                    PlanningProtectionPassword = String.IsNullOrEmpty(p) ? null : p;
                }

                void ValidateChanges(object sender, ButtonClickEventArgs args)
                {
                    try
                    {
                        var validationResults = changePasswordView.ViewModel.Validate().ToList();

                        var oldPassword = changePasswordView.ViewModel.OldPassword?.ConvertToUnsecureString();

                        // Plain-text comparison with the stored password; it is skipped when no
                        // old password is required.
                        if (changePasswordView.ViewModel.OldPasswordRequired && oldPassword != PlanningProtectionPassword)
                        {
                            validationResults.Add(new Core.Validation.ValidationMessage() { Message = "The old password has not been entered correctly.", Level = Core.Validation.ValidationLevel.Error });
                        }

                        // Any message of any level blocks closing, but only the first one is shown
                        // to the user.
                        args.CanContinue = validationResults.Count() == 0;

                        if (!args.CanContinue)
                        {
                            uiFactory.ShowMessageBox(
                                validationResults.First().Message,
                                "Change Protection Password",
                                MessageBoxButton.OK,
                                MessageBoxImage.Stop);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception during validation is shown to the user and keeps the dialog
                        // open instead of accepting the change.
                        uiFactory.ShowErrorDialog(ex);
                        args.CanContinue = false;
                    }
                }
            }, true);
        }
    }
}
