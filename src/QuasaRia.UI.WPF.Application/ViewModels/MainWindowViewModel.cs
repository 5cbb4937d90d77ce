/*
 * Acts as the main window's view model. It holds the open report tabs and the one in focus. It
 * exposes a large set of relay commands whose can-execute tests read that focus and the login
 * state, and routes their actions to private helpers. Login is lazy: EnsureLoggedIn runs at start
 * and again before most server work, and only a successful sign-in followed by a successful
 * post-login initialisation sets isLoggedIn and the folder permissions the commands depend on.
 * Reports become tabs through AddReportModel, from the home screen, playlists, drill throughs and
 * the event log, and leave through CloseReport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Logging;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SqlServer;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Logging;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.Plugins.Settings;
using QuasaRia.Core.Reports.Settings;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.Data.Repositories;
using QuasaRia.Core.Security.ClaimTypes.Logging;
using QuasaRia.Core.Security.ClaimTypes.Playlists;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Columns;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Hierarchies;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Pivot;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Selections;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Security.ClaimTypes.ReportUsage;
using QuasaRia.Core.Security.ClaimTypes.Repository.Objects;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Web;
using QuasaRia.SharedClientServices.DrillThrough;
using QuasaRia.SharedClientServices.Reports;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.UI.WPF.Application.Helpers;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Excel;
using QuasaRia.UI.WPF.Helpers.ImportExport;
using QuasaRia.UI.WPF.Helpers.Licencing;
using QuasaRia.UI.WPF.Helpers.Login;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.Models.Progress;
using QuasaRia.UI.WPF.Services;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using QuasaRia.UI.WPF.ViewModels.Home;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Passwords;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using QuasaRia.UI.WPF.ViewModels.SidePanels;
using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists;
using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists.EventArgs;
using QuasaRia.UI.WPF.Views.About;
using QuasaRia.UI.WPF.Views.Calculations;
using QuasaRia.UI.WPF.Views.Home;
using QuasaRia.UI.WPF.Views.Options;
using QuasaRia.UI.WPF.Views.Passwords;
using QuasaRia.UI.WPF.Views.Planning;
using QuasaRia.UI.WPF.Views.Progress;
using QuasaRia.UI.WPF.Views.Repository;
using QuasaRia.UI.WPF.Views.Segments;
using QuasaRia.UI.WPF.Views.Validation;
using Humanizer;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.Application.ViewModels
{
    public partial class MainWindowViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Resolved from the container when the view model is built. It is also handed to the login
        /// manager and the drill-through URL helper, so their entries share this logger's category.
        /// </summary>
        private readonly ILogger<MainWindowViewModel> logger = IocContainer.Instance.Get<ILogger<MainWindowViewModel>>();

        /// <summary>
        /// Its ServerInfo is read live by CanChangePassword. EnsureLoggedIn resolves its own
        /// instance from the container to hand to the login manager.
        /// </summary>
        private readonly IRepositoryServerProvider repositoryServerProvider = IocContainer.Instance.Get<IRepositoryServerProvider>();

        /// <summary>
        /// Assigned once in the constructor. Its delegates read ActiveReport each time they are
        /// called, so the same instance keeps working as the focused tab changes.
        /// </summary>
        public FormatCommandsViewModel FormatCommands { get; private set; }

        public SidePanelCollectionViewModel SidePanels { get; } = new SidePanelCollectionViewModel();

        /// <summary>
        /// Backing field for ActiveReport. The setter keeps exactly one PropertyChanged
        /// subscription, on whichever report is current.
        /// </summary>
        private ReportViewModel activeReport;

        public ReportViewModel ActiveReport
        {
            get => activeReport;
            set
            {
                // Reassigning the same report must not subscribe twice or fire every dependent
                // notification again.
                if (activeReport != value)
                {
                    if (activeReport != null)
                    {
                        // Detach from the report losing focus first; otherwise its later property
                        // changes would keep refreshing this window's report bindings.
                        activeReport.PropertyChanged -= UpdateReportControlGui;
                    }

                    activeReport = value;

                    // The store adds the focused report's id to later log events. It is updated on
                    // every switch and cleared when no report is in focus, so log entries never
                    // carry a stale id.
                    IEventPropertyStore logPropertyStore = IocContainer.Instance.Get<IEventPropertyStore>();
                    if (activeReport != null)
                    {
                        activeReport.PropertyChanged += UpdateReportControlGui;
                        logPropertyStore.SetProperty("ReportId", activeReport.Report.Id);
                    }
                    else
                    {
                        logPropertyStore.ClearProperty("ReportId");
                    }

                    // Every property derived from the active report is re-raised at once, because
                    // none of them has a backing field of its own.
                    UpdateReportControlGui(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Report tabs in the order they were opened. Drill throughs depend on this order, because
        /// they prefer a target opened after the source. Each ReportViewModel is also given this
        /// collection when it is built.
        /// </summary>
        public ObservableCollection<ReportViewModel> OpenReports { get; } = new ObservableCollection<ReportViewModel>();

        /// <summary>
        /// The event log report opened by ViewLog, if any. At most one is kept, and CloseReport
        /// clears the field when that tab closes.
        /// </summary>
        private ReportViewModel loggingReport;

        /// <summary>
        /// Every docked document, reports included. AddReportModel and CloseReport add and remove
        /// reports here and in OpenReports together, so the two collections stay aligned.
        /// </summary>
        public ObservableCollection<IDockableViewModel> Documents { get; } = new ObservableCollection<IDockableViewModel>();

        private IDockableViewModel activeDocument;

        public IDockableViewModel ActiveDocument
        {
            get => activeDocument;
            set
            {
                if (activeDocument != value)
                {
                    activeDocument = value;
                    // Only report documents make a report active. Focusing any other kind of
                    // document sets ActiveReport to null, which disables the report-dependent
                    // commands.
                    ActiveReport = activeDocument is ReportViewModel rvm ? rvm : null;
                    RaisePropertyChanged(() => ActiveDocument);
                }
            }
        }

        /// <summary>
        /// Most report commands begin their can-execute test with this check before they
        /// dereference ActiveReport.
        /// </summary>
        public bool HasActiveReport => ActiveReport != null;

        /// <summary>
        /// The &amp;&amp; short-circuits, so ActiveReport is never dereferenced while it is null.
        /// </summary>
        public bool CanRunReport => HasActiveReport && ActiveReport.CanRunReport();

        /// <summary>
        /// Benchmark copies opened from a playlist can never be saved in place, whatever the report
        /// itself allows.
        /// </summary>
        public bool IsActiveReportModifiable => HasActiveReport && !ActiveReport.IsBenchmark && ActiveReport.CanSaveReport();

        /// <summary>
        /// Collapses the report-only parts of the window while no report is focused.
        /// </summary>
        public Visibility ActiveReportVisibility
        {
            get
            {
                if (!HasActiveReport)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// True when the focused report has at least one active parent-child hierarchy. If the
        /// report has no hierarchies plugin, the initial value (true, from HasActiveReport) is
        /// returned unchanged. With no report the result is false.
        /// </summary>
        public bool HasActiveParentChildHierarchy
        {
            get
            {
                var result = HasActiveReport;

                if (result)
                {
                    var hierarchiesPlugin = ActiveReport.Report.PluginManager.Get<HierarchiesPlugin>();
                    if (hierarchiesPlugin != null)
                    {
                        result = hierarchiesPlugin.Hierarchies()
                            .OfType<ParentChildHierarchy>()
                            .Any(h => hierarchiesPlugin.IsActive(h));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the version number.
        /// </summary>
        /// <returns>The version number.</returns>
        public static string Version => $"QuasaRia {ApplicationInfo.Instance.BuildNumber}";

        /// <summary>
        /// Example: a focused report whose tooltip is 'Sales' gives 'Current report: Sales'.
        /// </summary>
        public string CurrentReportString => ActiveReport == null
            ? "No open reports"
            : $"Current report: {ActiveReport.ToolTip}";

        public string ApplicationName => ApplicationInfo.Instance.ApplicationTitle;

        public string DocumentName
        {
            get
            {
                if (!HasActiveReport)
                {
                    return string.Empty;
                }
                return ActiveReport.ReportName;
            }
        }

        /// <summary>
        /// Example: the application title 'QuasaRia' and the report name 'Sales' give 'QuasaRia -
        /// Sales'. With no report in focus only the application title remains.
        /// </summary>
        public string TitleBarText => $"{ApplicationName}{(HasActiveReport ? " - " + DocumentName : "")}";

        /// <summary>
        /// Reads and writes the process-wide WPF render mode, so a change applies to every window
        /// in the application, not just this one.
        /// </summary>
        public RenderMode RenderMode
        {
            get => RenderOptions.ProcessRenderMode;
            set
            {
                if (RenderMode != value)
                {
                    RenderOptions.ProcessRenderMode = value;
                    RaisePropertyChanged(() => RenderMode);
                }
            }
        }

        /// <summary>
        /// Shown until EnsureLoggedIn replaces it with the signed-in user after a successful
        /// initialisation.
        /// </summary>
        private string loggedInUserMessage = "Not logged in.";

        public string LoggedInUserMessage
        {
            get => loggedInUserMessage;
            set
            {
                if (loggedInUserMessage != value)
                {
                    loggedInUserMessage = value;
                    RaisePropertyChanged(() => LoggedInUserMessage);
                }
            }
        }

        private MessagePanelViewModel messagePanelViewModel;

        public MessagePanelViewModel MessagePanelViewModel
        {
            get => messagePanelViewModel;
            set
            {
                if (messagePanelViewModel != value)
                {
                    messagePanelViewModel = value;
                    RaisePropertyChanged(() => MessagePanelViewModel);
                }
            }
        }

        /// <summary>
        /// Read from the application settings on every access. ShowOptionsView raises the change
        /// after options are saved, so the bindings pick up a new value.
        /// </summary>
        public bool AdvancedFeaturesEnabled => IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false);

        public bool IsReader => ApplicationInfo.Instance.IsReader;

        /// <summary>
        /// Whether the password change menu should be enabled (only if a user is logged in and not in OS mode).
        /// </summary>
        public bool CanChangePassword
        {
            get
            {
                // Without a login there is no server state worth checking, so the menu stays
                // disabled.
                if (isLoggedIn)
                {
                    QuasaRiaServerInfo info = this.repositoryServerProvider.ServerInfo;
                    // Server information can still be missing after login, and that case counts as
                    // not allowed.
                    if (info == null)
                    {
                        return false;
                    }

                    // Any authentication type other than QuasaRia's own returns false.
                    return info.ServerAuthenticationType == AuthenticationType.QuasaRia;
                }

                return false;
            }
        }

        public bool CanReorderColumns => !IsReader;

        /// <summary>
        /// Set only near the end of EnsureLoggedIn, after the post-login initialisation succeeds.
        /// Many command tests and actions read it to decide whether server-bound features are
        /// available.
        /// </summary>
        private bool isLoggedIn;

        /// <summary>
        /// Null until DetermineIfCanWriteSpecialReportFolders has run. Callers read it with '??
        /// false', so an unknown permission counts as none.
        /// </summary>
        private bool? canWriteTemplates;

        protected bool? CanWriteTemplates
        {
            get => canWriteTemplates;
            set
            {
                if (canWriteTemplates != value)
                {
                    canWriteTemplates = value;
                    RaisePropertyChanged(() => CanWriteTemplates);
                }
            }
        }

        private bool? canWriteSolutions;

        protected bool? CanWriteSolutions
        {
            get => canWriteSolutions;
            set
            {
                if (canWriteSolutions != value)
                {
                    canWriteSolutions = value;
                    RaisePropertyChanged(() => CanWriteSolutions);
                }
            }
        }

        private bool? canWriteLibrary;

        protected bool? CanWriteLibrary
        {
            get => canWriteLibrary;
            set
            {
                if (canWriteLibrary != value)
                {
                    canWriteLibrary = value;
                    RaisePropertyChanged(() => CanWriteLibrary);
                }
            }
        }

        /// <summary>
        /// Set after login from the provider's server URL. HasQuasaRiaServerAddress is derived from
        /// this field.
        /// </summary>
        private string quasaRiaServerAddress;

        public string QuasaRiaServerAddress
        {
            get => quasaRiaServerAddress;
            set
            {
                if (quasaRiaServerAddress != value)
                {
                    quasaRiaServerAddress = value;
                    RaisePropertyChanged(() => QuasaRiaServerAddress);
                    // HasQuasaRiaServerAddress is derived from this field, so it is raised together
                    // with it.
                    RaisePropertyChanged(() => HasQuasaRiaServerAddress);
                }
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only address counts as absent.
        /// </summary>
        public bool HasQuasaRiaServerAddress => !string.IsNullOrWhiteSpace(quasaRiaServerAddress);

        /// <summary>
        /// Benchmarks are available when the setting is on or in a debug build, but never in reader
        /// mode.
        /// </summary>
        public bool RegressionTestsEnabled =>
            (IocContainer.Instance.Get<IAppSettings>().Get("BenchmarksEnabled", false) || ConfigurationMode.IsDebug) && !IsReader;

        public bool ShowDebuggingFeatures => ConfigurationMode.IsDebug && AdvancedFeaturesEnabled;

        /// <summary>
        /// Captured once at login. CanViewLog reads this copy, not the provider's current value.
        /// </summary>
        private QuasaRiaServerInfo serverInfo;

        /// <summary>
        /// False before login, because serverInfo is only assigned in EnsureLoggedIn.
        /// </summary>
        public bool CanViewLog => serverInfo != null && serverInfo.ClientCanQueryLog;

        /// <summary>
        /// Created in the constructor with a callback that routes its messages to the panel. Runs
        /// and exports check the device licence with it, and the home screen enforces the full
        /// licensing with it.
        /// </summary>
        private readonly LicenseHelper licenseHelper;
        /// <summary>
        /// A new manager is built on each login attempt in EnsureLoggedIn. Logout forwards to it
        /// when one exists.
        /// </summary>
        private ClientLoginManager<MainWindowViewModel> loginManager;

        /// <summary>
        /// Builds each command from a description, the claim type that guards it, an action and an
        /// optional can-execute test. It then bridges the standard WPF commands, hooks the playlist
        /// panel, and creates the licence helper and the format commands. The tests read properties
        /// such as HasActiveReport when they are called, so nothing has to be rebuilt when the
        /// focus changes.
        /// </summary>
        public MainWindowViewModel()
        {
            // The claim-type objects are created once here and shared by the commands below.
            var claimTypes = new ClaimTypes();
            var reportUsageClaimTypes = new ReportUsageClaimTypes();
            var reportDesignClaimTypes = new ReportDesignClaimTypes();
            var objectClaimTypes = new RepositoryObjectsClaimTypes();
            var columnClaimTypes = new ColumnClaimTypes();
            var loggingClaimTypes = new LoggingClaimTypes();

            RunReportCommand = new RelayCommand(
                "Run current report",
                reportUsageClaimTypes.RunReport,
                p =>
                {
                    RunActiveReport();
                },
                p =>
                {
                    return CanRunReport;
                });

            // Enabled whenever any tab is open, even if the focused report itself cannot run.
            RunAllReportsCommand = new RelayCommand(
                "Run reports on all tabs",
                reportUsageClaimTypes.RunAllReports,
                p =>
                {
                    RunAllReports();
                },
                p =>
                {
                    return CanRunAllReports();
                });

            // Like most report commands below, the action uses ActiveReport directly and relies on
            // its HasActiveReport test to stay disabled while no report is focused.
            EditRowsAndColumnsCommand = new RelayCommand(
                "Change how data is oriented in rows and columns, set column captions, hide unneeded columns",
                new PivotClaimTypes().PivotDimensions,
                p =>
                {
                    ActiveReport.ShowRowsAndColumnsDialog();
                },
                p => HasActiveReport);

            // New and Open both lead to the home screen; they differ only in the tab that is
            // preselected.
            NewReportCommand = new RelayCommand(
                "Open an existing report or create a new one",
                reportUsageClaimTypes.NewReport,
                p =>
                {
                    ViewHomeScreen(HomeViewModel.Tabs.Templates);
                },
                p =>
                {
                    return !IsReader;
                });

            // Save needs a modifiable, non-benchmark report. Save As below needs only a focused
            // report.
            SaveReportCommand = new RelayCommand(
                "Save current report",
                reportUsageClaimTypes.SaveReport,
                p =>
                {
                    SaveReport(ActiveReport);
                },
                p =>
                {
                    return IsActiveReportModifiable;
                });

            SaveReportAsCommand = new RelayCommand(
                "Save current report with a new name",
                reportUsageClaimTypes.SaveReportAs,
                p =>
                {
                    SaveReportAs(ActiveReport);
                },
                p =>
                {
                    return HasActiveReport;
                });

            SaveReportAsTemplateCommand = new RelayCommand(
                "Save current report as a 'Template' that will appear as a report design starting point in the template area",
                reportUsageClaimTypes.SaveReportAsTemplate,
                p =>
                {
                    SaveReportAsTemplate(ActiveReport);
                },
                p =>
                {
                    // CanWriteTemplates stays null until the special folders are read after login,
                    // and null counts as no permission.
                    return HasActiveReport && (CanWriteTemplates ?? false);
                });

            // Uses the same claim type as the template save, so one permission covers both
            // templates and solutions.
            SaveReportAsSolutionCommand = new RelayCommand(
                "Save current report as a new 'Solution'. Reserved for use by QuasaRia only",
                reportUsageClaimTypes.SaveReportAsTemplate,
                p =>
                {
                    SaveReportAsSolution(ActiveReport);
                },
                p =>
                {
                    return HasActiveReport && (CanWriteSolutions ?? false);
                });

            // Enabled whenever a report is focused. SaveAllReports then goes through every open
            // tab, not only the focused one.
            SaveAllReportsCommand = new RelayCommand(
                "Save all edited reports",
                reportUsageClaimTypes.SaveAllReports,
                p =>
                {
                    SaveAllReports();
                },
                p =>
                {
                    return HasActiveReport;
                });

            OpenReportCommand = new RelayCommand(
                "Open a report",
                reportUsageClaimTypes.OpenReport,
                p =>
                {
                    ViewHomeScreen(HomeViewModel.Tabs.Reports);
                });

            ChangeReportPermissionsCommand = new RelayCommand(
                "Change report permissions, to control who can see or edit it",
                objectClaimTypes.ChangePermissions,
                p =>
                {
                    ActiveReport.ChangeReportPermissions();
                },
                p =>
                {
                    // The comparison with true handles a null ActiveReport and a false answer in a
                    // single test.
                    return ActiveReport?.CanChangeReportPermissions() == true;
                });

            EditCalculatedMembersCommand = new RelayCommand(
                "Edit Calculations or create new ones for use in this report",
                new CalculationClaimTypes().EditCalculations,
                p =>
                {
                    ActiveReport.ShowCalculatedMembersDialog();
                },
                p =>
                {
                    return HasActiveReport;
                });

            EditCalculatedDimensionsCommand = new RelayCommand(
                "Edit or create calculated fields for use in this report",
                new CalculationClaimTypes().EditCalculations,
                p =>
                {
                    ActiveReport.ShowCalculatedDimensionsDialog();
                },
                p =>
                {
                    return HasActiveReport;
                });

            EditHierarchiesCommand = new RelayCommand(
                "Edit Hierarchies or create new ones for use in this report",
                new HierarchyClaimTypes().EditHierarchies,
                p =>
                {
                    ActiveReport.EditHierarchies();
                },
                p =>
                {
                    return HasActiveReport;
                });

            EditRowTotalsCommand = new RelayCommand(
                "Edit row totaling and subtotaling. Turn on/off expand and collapse behaviour",
                new HierarchyClaimTypes().EditHierarchies,
                p =>
                {
                    ActiveReport.EditRowTotals();
                },
                p =>
                {
                    return HasActiveReport;
                });

            EditColumnTotalsCommand = new RelayCommand(
                "Edit column totaling and subtotaling",
                new HierarchyClaimTypes().EditHierarchies,
                p =>
                {
                    ActiveReport.EditColumnTotals();
                },
                p =>
                {
                    return HasActiveReport;
                });

            // Switches the report between its subtotals and no totals; a report showing a
            // hierarchy is left to the hierarchies editor.
            ToggleTotalsCommand = new RelayCommand(
                "Turn row totals on or off",
                new HierarchyClaimTypes().EditHierarchies,
                p =>
                {
                    // Example: Subtotals becomes None, and any other type the test lets through
                    // becomes Subtotals.
                    ActiveReport.ActiveHierarchyType = ActiveReport.ActiveHierarchyType == HierarchiesPlugin.ReportActiveHierarchyType.Subtotals
                        ? HierarchiesPlugin.ReportActiveHierarchyType.None
                        : HierarchiesPlugin.ReportActiveHierarchyType.Subtotals;
                },
                p =>
                {
                    return HasActiveReport && ActiveReport.ActiveHierarchyType != HierarchiesPlugin.ReportActiveHierarchyType.Hierarchy;
                });

            ManageSelectionsCommand = new RelayCommand(
                "Add, remove or hide the filter selection controls that drive the report",
                new SelectionsClaimTypes().ManageSelections,
                p =>
                {
                    ActiveReport.ShowManageSelectionsDialog();
                },
                p =>
                {
                    return HasActiveReport;
                });

            RemoveCaptionCommand = new RelayCommand(
                "Remove caption on the currently focused column",
                columnClaimTypes.EditColumns,
                p =>
                {
                    ActiveReport.RemoveCaption();
                },
                p =>
                {
                    return HasActiveReport && ActiveReport.CanRemoveCaption();
                });

            SetReportTitleCommand = new RelayCommand(
                "Edit the report title. Drive from parameters within the report",
                reportDesignClaimTypes.EditReportTitle,
                p =>
                {
                    ActiveReport.ShowReportTitleDialog();
                },
                p =>
                {
                    return HasActiveReport;
                });

            SetCaptionCommand = new RelayCommand(
                "Set caption on the currently focused column",
                columnClaimTypes.EditColumns,
                p =>
                {
                    ActiveReport.SetCaption();
                },
                p =>
                {
                    return HasActiveReport && ActiveReport.CanSetCaption();
                });

            ShowRepeatedCaptionsCommand = new RelayCommand(
                "Show Repeated Captions",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ShowRepeatedCaptions();
                },
                p =>
                {
                    // Repeated captions only matter when the across axis has more than one
                    // dimension. With one or none, both caption commands stay disabled.
                    return HasActiveReport && ActiveReport.Report.AcrossAxis.Dimensions.Count > 1;
                });

            HideRepeatedCaptionsCommand = new RelayCommand(
                "Hide Repeated Captions",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.HideRepeatedCaptions();
                },
                p =>
                {
                    return HasActiveReport && ActiveReport.Report.AcrossAxis.Dimensions.Count > 1;
                });

            ReportStatisticsCommand = new RelayCommand(
                "Show Report Statistics breaking down where QuasaRia spent time in the last report run. Helpful for optimizing run times",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ShowReportStatistics();
                },
                p =>
                {
                    // Enabled only when the last run produced statistics. A report that has never
                    // run has no result and stays disabled.
                    if (!HasActiveReport)
                    {
                        return false;
                    }

                    QuasaRia.Core.Reports.Olap.Results.OlapQueryResult result = ActiveReport.LastQueryResult;
                    if (result == null)
                    {
                        return false;
                    }

                    return result.Statistics.Any();
                });

            LaunchWebAdminCommand = new RelayCommand(
                "Go to the QuasaRia Administration portal",
                new RepositoryClaimTypes().EditRepositories,
                p =>
                {
                    LaunchWebAdminPortal();
                },
                p =>
                {
                    return isLoggedIn;
                });

            AboutCommand = new RelayCommand(
                "Find out more about QuasaRia",
                claimTypes.Unsecured,
                p =>
                {
                    ShowAboutDialog();
                });

            ChangePasswordCommand = new RelayCommand(
                "Change your password",
                claimTypes.Unsecured,
                p =>
                {
                    ShowChangePasswordDialog();
                });

            ManageAvailableDimensionsCommand = new RelayCommand(
                "Manage available fields to hide those that might be confusing for your report users",
                reportDesignClaimTypes.ManageAvailableDimensions,
                p =>
                {
                    ActiveReport.ManageAvailableDimensions();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ManageAvailableMembersCommand = new RelayCommand(
                "Manage available field Items to hide individual members within a field from your report users.",
                reportDesignClaimTypes.ManageAvailableMembers,
                p =>
                {
                    ActiveReport.ManageAvailableMembers();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ReportPropertiesCommand = new RelayCommand(
                "Edit report properties. Reserved for QuasaRia only",
                reportDesignClaimTypes.EditReportProperties,
                p =>
                {
                    ActiveReport.EditReportProperties();
                },
                p =>
                {
                    return HasActiveReport;
                });

            EditReportDescriptionCommand = new RelayCommand(
                "Add a report summary and description that holds usage or implementation notes for your users. Force it to display when the report is opened",
                reportDesignClaimTypes.Unsecured,
                p =>
                {
                    ActiveReport.EditReportDescription();
                },
                p =>
                {
                    return HasActiveReport;
                });

            // There is no can-execute test. The clicked drill-through menu item arrives as the
            // parameter, and OnDrillThrough handles anything that goes wrong.
            DrillThroughCommand = new RelayCommand(
                "Follow selected drill through to target report",
                claimTypes.Unsecured,
                p =>
                {
                    OnDrillThrough(p);
                });

            EditDrillThroughsCommand = new RelayCommand(
                "Edit 'Drill Through' targets (either reports or web pages) or create new ones that can be drilled to from this report",
                reportDesignClaimTypes.EditDrillThroughs,
                p =>
                {
                    ActiveReport.EditDrillThroughs();
                },
                p =>
                {
                    return HasActiveReport;
                });

            EditDimensionOrMemberCaptionsCommand = new RelayCommand(
                "Rename fields not just on a column heading but everywhere. Rename individual items within a field",
                reportDesignClaimTypes.EditDimensionOrMemberCaptions,
                p =>
                {
                    ActiveReport.EditDimensionOrMemberCaptions();
                },
                p =>
                {
                    return HasActiveReport;
                });

            TogglePlaylistPanelCommand = new RelayCommand(
                "Toggle Playlist Panel",
                new PlaylistClaimTypes().ViewPlaylists,
                p =>
                {
                    TogglePlaylistPanelVisibility();
                });

            // Both Excel exports are gated only on a focused report. The all-tabs export then uses
            // every open report.
            ExportActiveReportToExcelCommand = new RelayCommand(
                "Export the current report to a Worksheet in Excel",
                reportUsageClaimTypes.ExportReportToExcel,
                p =>
                {
                    ExportActiveReportToExcel();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ExportAllReportsToExcelCommand = new RelayCommand(
                "Export reports from all tabs to a single Workbook in Excel, with a Worksheet for each",
                reportUsageClaimTypes.ExportReportToExcel,
                p =>
                {
                    ExportAllReportsToExcel();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ExportActiveReportToXmlCommand = new RelayCommand(
                "Export the current report to Xml",
                reportUsageClaimTypes.ExportReportToXml,
                p =>
                {
                    ExportActiveReportToXml();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ExportActiveReportToJsonCommand = new RelayCommand(
                "Export the current report to Json",
                reportUsageClaimTypes.ExportReportToJson,
                p =>
                {
                    ExportActiveReportToJson();
                },
                p =>
                {
                    return HasActiveReport;
                });

            OptionsCommand = new RelayCommand(
                "View and edit system session options",
                claimTypes.Unsecured,
                p =>
                {
                    ShowOptionsView();
                },
                p =>
                {
                    return true;
                });

            EditVariablesCommand = new RelayCommand(
                "Edit variables or create new ones for use in this report",
                new VariableClaimTypes().EditVariables,
                p =>
                {
                    ActiveReport.EditVariables(true);
                },
                p =>
                {
                    return HasActiveReport;
                });

            // The three internal tools below also need AdvancedFeaturesEnabled, which is read from
            // the settings on each check.
            GenerateCommonCommand = new RelayCommand(
                "Generate Common Item List for Report. For Internal use by QuasaRia",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.GenerateCommonItemList();
                },
                p =>
                {
                    return HasActiveReport && AdvancedFeaturesEnabled;
                });

            ClearCommonCommand = new RelayCommand(
                "Clear Common Item List for Report. For Internal use by QuasaRia",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ClearCommonItemList();
                },
                p =>
                {
                    return HasActiveReport && AdvancedFeaturesEnabled;
                });

            ViewDebugSqlCommand = new RelayCommand(
                "View report queries. For use diagnosing reporting data issues with QuasaRia",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ViewReportQueries();
                },
                p =>
                {
                    return HasActiveReport && AdvancedFeaturesEnabled;
                });

            ViewSegmentsCommand = new RelayCommand(
                "View epicor segment configuration. Useful to aid setting up Segment field captions",
                claimTypes.Unsecured,
                p =>
                {
                    ViewSegments();
                },
                p =>
                {
                    return isLoggedIn;
                });

            ViewReportDimensionSecurityCommand = new RelayCommand(
                "View report dimension security as configured in the Administration portal",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ViewDimensionSecurity();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ImportContentCommand = new RelayCommand(
                "Import all Content. Used during QuasaRia setup",
                claimTypes.Unsecured,
                p =>
                {
                    // Import needs write rights on the templates, solutions and library folders
                    // together, as set by DetermineIfCanWriteSpecialReportFolders.
                    ImportContent();
                },
                p => CanImportTemplates() && CanImportSolutions() && CanImportLibrary());

            // The content exports need only a login, while the import above also needs write
            // rights.
            ExportContentCommand = new RelayCommand(
                "Export all Content. Reserved for QuasaRia use only",
                claimTypes.Unsecured,
                p =>
                {
                    ExportContent();
                },
                p =>
                {
                    return isLoggedIn;
                });

            ExportTemplatesCommand = new RelayCommand(
                "Export Templates. Reserved for QuasaRia use only",
                claimTypes.Unsecured,
                p =>
                {
                    ExportSpecialReports(FolderType.ReportTemplates);
                },
                p =>
                {
                    return isLoggedIn;
                });

            ExportSolutionsCommand = new RelayCommand(
                "Export Solutions. Reserved for QuasaRia use only",
                claimTypes.Unsecured,
                p =>
                {
                    ExportSpecialReports(FolderType.Solutions);
                },
                p =>
                {
                    return isLoggedIn;
                });

            // ViewLog repeats the login check itself and refuses to open a second log tab.
            ViewLogCommand = new RelayCommand(
                "View system wide QuasaRia event log",
                loggingClaimTypes.ViewLog,
                p =>
                {
                    ViewLog();
                },
                x => CanViewLog);

            EditBucketsCommand = new RelayCommand(
                "Edit aging or future facing buckets or create new ones for use in this report",
                reportDesignClaimTypes.EditBuckets,
                p =>
                {
                    ActiveReport.EditBuckets();
                },
                p =>
                {
                    return HasActiveReport;
                });

            // Enabled only while isLoggedIn is false, so a completed login disables it.
            LoginCommand = new RelayCommand(
                "Login to QuasaRia",
                claimTypes.Unsecured,
                p =>
                {
                    Login();
                },
                p =>
                {
                    return !isLoggedIn;
                });

            ViewLibraryCommand = new RelayCommand(
                "View library of reusable QuasaRia reporting objects such as hierarchies, calculations and captions. Subscribe to existing or create new ones",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ViewLibrary();
                },
                p =>
                {
                    return HasActiveReport;
                });

            ToggleDesignModeCommand = new RelayCommand(
                "Toggle Field Explorer display, to allow addition of items direct to the report",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ToggleDesignMode();
                },
                p =>
                {
                    return HasActiveReport;
                });

            // Has the same action and test as ToggleDesignModeCommand but is kept as its own
            // instance.
            ToggleDesignModeShortcutKeyCommand = new RelayCommand(
                "Toggle Field Explorer display, to allow addition of items direct to the report",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.ToggleDesignMode();
                },
                p =>
                {
                    return HasActiveReport;
                });

            HomeCommand = new RelayCommand(
                "Open a report, or create a new one from a template",
                claimTypes.Unsecured,
                p =>
                {
                    ViewHomeScreen();
                });

            // The parameter is passed on unchanged. LaunchHelp acts on it only when it is a string
            // help path.
            HelpCommand = new RelayCommand(
                "Access the context sensitive online help",
                claimTypes.Unsecured,
                p =>
                {
                    LaunchHelp(p);
                });

            // CanUseChatbot starts false and is switched on by the background check that runs
            // after login.
            ChatCommand = new RelayCommand(
                "Display the AI-based chat help",
                claimTypes.Unsecured,
                p =>
                {
                    ShowChat();
                },
                p =>
                {
                    return CanUseChatbot;
                });

            // Both planning commands depend on state set after login: IsPlanningConfigured, and
            // for diagnosis also the focused report's planning status.
            ManagePlanningScenariosCommand = new RelayCommand(
                "Manage Planning Scenarios",
                claimTypes.Unsecured,
                p =>
                {
                    ManagePlanningScenarios();
                },
                p =>
                {
                    return IsPlanningConfigured;
                });

            DiagnosePlanningSubmissionCommand = new RelayCommand(
                "Explain why there are no submittable cells",
                claimTypes.Unsecured,
                p =>
                {
                    DiagnosePlanningSubmission();
                },
                p =>
                {
                    return CanDiagnosePlanningSubmission;
                });

            // The parameter is a zoom instruction string that ZoomResultsGrid parses.
            ZoomCommand = new RelayCommand(
                "Zoom the results grid in or out",
                claimTypes.Unsecured,
                p =>
                {
                    ZoomResultsGrid(p);
                });

            CopyReportNameCommand = new RelayCommand(
                "Copy the name of the report to the clipboard",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.CopyReportName();
                },
                x => HasActiveReport);

            CopyReportPathNameCommand = new RelayCommand(
                "Copy the path and name of the report to the clipboard",
                claimTypes.Unsecured,
                p =>
                {
                    ActiveReport.CopyReportPathName();
                },
                x => HasActiveReport);

            // The standard WPF New, Save, SaveAs, Open and Close commands are bridged to this view
            // model's commands, so menu gestures and keyboard shortcuts share one enable state and
            // one action.
            var newCommandBinding = new CommandBinding(
                ApplicationCommands.New,
                (o, p) => NewReportCommand.Execute(p),
                (o, e) =>
                {
                    e.CanExecute = NewReportCommand.CanExecute(e.Parameter);
                });

            var saveCommandBinding = new CommandBinding(
                ApplicationCommands.Save,
                (o, p) => SaveReportCommand.Execute(p),
                (o, e) =>
                {
                    e.CanExecute = SaveReportCommand.CanExecute(e.Parameter);
                });

            var saveAsCommandBinding = new CommandBinding(
                ApplicationCommands.SaveAs,
                (o, p) => SaveReportAsCommand.Execute(p),
                (o, e) =>
                {
                    e.CanExecute = SaveReportAsCommand.CanExecute(e.Parameter);
                });

            var openCommandBinding = new CommandBinding(
                ApplicationCommands.Open,
                (o, p) => OpenReportCommand.Execute(p),
                (o, e) =>
                {
                    e.CanExecute = OpenReportCommand.CanExecute(e.Parameter);
                });

            // Close has no relay command of its own. It closes the focused report through
            // CloseReport by content id, with all of CloseReport's prompts.
            var closeCommandBinding = new CommandBinding(
                ApplicationCommands.Close,
                (o, p) => CloseReport(ActiveReport.ContentId),
                (o, e) =>
                {
                    e.CanExecute = HasActiveReport;
                });

            var commandBindings = new[]
            {
                newCommandBinding, saveCommandBinding, saveAsCommandBinding, openCommandBinding, closeCommandBinding
            };

            var mainWindowViewModelType = GetType();
            // Each binding is registered for the view model's runtime type through CommandManager
            // and is also added to this instance's CommandBindings collection.
            commandBindings.ForEach(b =>
            {
                CommandManager.RegisterClassCommandBinding(mainWindowViewModelType, b);
                this.CommandBindings.Add(b);
            });

            // The panel must exist before the licence helper and login manager are created,
            // because their callbacks write to it.
            MessagePanelViewModel = IocContainer.Instance.Get<MessagePanelViewModel>();

            // Playlist panel requests to open reports are handled by OpenPlaylistReports,
            // including requests for benchmark copies.
            SidePanels.PlaylistPanelViewModel.OpenReportsRequested += OpenPlaylistReports;

            // Licence warnings go only to the panel; errors are logged and shown. An empty message
            // is replaced with a marker text so that a blank entry never appears.
            licenseHelper = new LicenseHelper(
                (msg, isWarning) =>
                {
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = "!! LicenseHelper tried to log an empty message.";
                    }

                    if (isWarning)
                    {
                        MessagePanelViewModel.SetWarning(msg);
                    }
                    else
                    {
                        logger.LogError(msg);
                        MessagePanelViewModel.SetError(msg);
                    }
                });

            // The four delegates answer whether a report is focused and whether it has a selected
            // cell, save the focused report's formatting, and supply its message panel. Each is
            // evaluated when called, not here.
            FormatCommands = new FormatCommandsViewModel(
                () => HasActiveReport,
                () => ActiveReport?.HasSelectedCell ?? false,
                () =>
                {
                    ActiveReport.OnSaveFormatting();
                },
                () => ActiveReport.MessagePanelViewModel);
        }

        /// <summary>
        /// Perform startup processing when the UI Application is ready.
        /// Prompts the user to login and step through the initial configuration.
        /// </summary>
        public void OnStart()
        {
            // The home screen opens only after a successful login. A cancelled or failed login
            // leaves the window empty, with LoginCommand enabled.
            EnsureLoggedIn();

            if (isLoggedIn)
            {
                ViewHomeScreen();
            }
        }

        /// <summary>
        /// Does nothing once the user is logged in. Otherwise it builds a login manager, lets it
        /// find the server and sign in, and on success runs the authenticated-user initialisation
        /// under a wait cursor. Only if that initialisation reports no error does it set
        /// isLoggedIn, the user text, the server address and the server info, then run the
        /// planning, folder-permission and chatbot checks. Callers test isLoggedIn again
        /// afterwards.
        /// </summary>
        private void EnsureLoggedIn()
        {
            if (!isLoggedIn)
            {
                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
                ClientSignInService clientSignInService = IocContainer.Instance.Get<ClientSignInService>();
                IRepositoryServerProvider repositoryServerProvider = IocContainer.Instance.Get<IRepositoryServerProvider>();
                var serverUrl = IocContainer.Instance.Get<ServerUrl>();
                // The manager's callbacks send login errors and warnings to the message panel and
                // clear it before each new attempt.
                this.loginManager = new ClientLoginManager<MainWindowViewModel>(uiFactory, clientSignInService, repositoryServerProvider, serverUrl, this.logger)
                {
                    DisplayMessageAction = (messageParams) =>
                    {
                        if (messageParams.IsError)
                        {
                            MessagePanelViewModel.SetError(messageParams.Exceptions, messageParams.Message);
                        }
                        else
                        {
                            MessagePanelViewModel.SetWarning(messageParams.Exceptions, messageParams.Message);
                        }
                    },
                    ClearPreviousErrorAction = () => MessagePanelViewModel.Clear()
                };

                // The login manager performs server discovery and sign-in; only its IsLoggedIn
                // result is checked afterwards.
                this.loginManager.IdentifyQuasaRiaServerAndLogin();

                if (this.loginManager.IsLoggedIn)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        var initResult = IocContainer.Instance.Get<UI.WPF.Helpers.Login.AuthenticatedUserInitialization>().Initialize(this.loginManager.SignInResult, this.licenseHelper);
                        // An initialisation error returns before isLoggedIn is set, so the
                        // server-bound commands stay disabled even though the sign-in itself
                        // succeeded.
                        if (initResult.IsError)
                        {
                            MessagePanelViewModel.SetError(initResult.ErrorMessage);
                            return;
                        }
                        else if (initResult.IsWarning)
                        {
                            MessagePanelViewModel.SetWarning(initResult.WarningMessage);
                        }

                        // From here on, the login counts as complete for every command test.
                        isLoggedIn = true;
                        LoggedInUserMessage = this.loginManager.LoggedInUser;
                        QuasaRiaServerAddress = repositoryServerProvider.ServerUrl;
                        serverInfo = repositoryServerProvider.ServerInfo;
                        // CanViewLog and CanChangePassword depend on the server info just
                        // captured, so their bindings are refreshed explicitly.
                        RaisePropertyChanged(() => CanViewLog);
                        RaisePropertyChanged(() => CanChangePassword);

                        // Planning must be known before any report opens, because each new
                        // ReportViewModel copies IsPlanningConfigured.
                        this.DetermineIfPlanningConfigured();

                        DetermineIfCanWriteSpecialReportFolders();

                        // The chatbot check runs in the background; ChatCommand becomes enabled
                        // when the answer arrives.
                        this.DetermineIfCanUseChatbot();
                    }
                }
            }
        }

        internal void Logout()
        {
            // When no login was ever attempted the manager is null and the call does nothing.
            this.loginManager?.Logout();
        }

        #region Main Commands

        /// <summary>
        /// All command properties are assigned once in the constructor; the private setters are
        /// used only there.
        /// </summary>
        public RelayCommand RunReportCommand { get; private set; }

        public RelayCommand RunAllReportsCommand { get; private set; }

        public RelayCommand EditRowsAndColumnsCommand { get; private set; }

        public RelayCommand NewReportCommand { get; private set; }

        public RelayCommand SaveReportCommand { get; private set; }

        public RelayCommand SaveReportAsCommand { get; private set; }

        public RelayCommand SaveReportAsTemplateCommand { get; private set; }

        public RelayCommand SaveReportAsSolutionCommand { get; private set; }

        public RelayCommand SaveAllReportsCommand { get; private set; }

        public RelayCommand OpenReportCommand { get; private set; }

        public RelayCommand ChangeReportPermissionsCommand { get; private set; }

        public RelayCommand EditCalculatedMembersCommand { get; private set; }

        public RelayCommand EditCalculatedDimensionsCommand { get; private set; }

        public RelayCommand EditHierarchiesCommand { get; private set; }

        public RelayCommand EditRowTotalsCommand { get; private set; }

        public RelayCommand EditColumnTotalsCommand { get; private set; }

        public RelayCommand ManageSelectionsCommand { get; private set; }

        public RelayCommand SetCaptionCommand { get; private set; }

        public RelayCommand RemoveCaptionCommand { get; private set; }

        public RelayCommand ShowRepeatedCaptionsCommand { get; private set; }

        public RelayCommand HideRepeatedCaptionsCommand { get; private set; }

        public RelayCommand SetReportTitleCommand { get; private set; }

        public RelayCommand OptionsCommand { get; private set; }

        public RelayCommand ReportStatisticsCommand { get; private set; }

        public RelayCommand LaunchWebAdminCommand { get; private set; }

        public RelayCommand ToggleTotalsCommand { get; private set; }

        public RelayCommand AboutCommand { get; private set; }

        public RelayCommand ChangePasswordCommand { get; private set; }

        public RelayCommand ManageAvailableDimensionsCommand { get; private set; }

        public RelayCommand ManageAvailableMembersCommand { get; private set; }

        public RelayCommand ReportPropertiesCommand { get; private set; }

        public RelayCommand EditReportDescriptionCommand { get; private set; }

        public RelayCommand DrillThroughCommand { get; private set; }

        public RelayCommand EditDrillThroughsCommand { get; private set; }

        public RelayCommand EditDimensionOrMemberCaptionsCommand { get; private set; }

        public RelayCommand TogglePlaylistPanelCommand { get; private set; }

        public RelayCommand ExportActiveReportToExcelCommand { get; private set; }

        public RelayCommand ExportAllReportsToExcelCommand { get; private set; }

        public RelayCommand ExportActiveReportToXmlCommand { get; private set; }

        public RelayCommand ExportActiveReportToJsonCommand { get; private set; }

        public RelayCommand EditVariablesCommand { get; private set; }

        public RelayCommand GenerateCommonCommand { get; private set; }

        public RelayCommand ClearCommonCommand { get; private set; }

        public RelayCommand ViewDebugSqlCommand { get; private set; }

        public RelayCommand ViewSegmentsCommand { get; private set; }

        public RelayCommand ViewReportDimensionSecurityCommand { get; private set; }

        public RelayCommand ImportContentCommand { get; private set; }

        public RelayCommand ExportContentCommand { get; private set; }

        public RelayCommand ExportTemplatesCommand { get; private set; }

        public RelayCommand ExportSolutionsCommand { get; private set; }

        public RelayCommand ViewLogCommand { get; private set; }

        public RelayCommand EditBucketsCommand { get; private set; }

        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        public RelayCommand ToggleDesignModeCommand { get; private set; }

        public RelayCommand ToggleDesignModeShortcutKeyCommand { get; private set; }

        public RelayCommand HomeCommand { get; private set; }

        public RelayCommand HelpCommand { get; private set; }

        public RelayCommand ChatCommand { get; private set; }

        public RelayCommand ManagePlanningScenariosCommand { get; private set; }

        public RelayCommand DiagnosePlanningSubmissionCommand { get; private set; }

        public RelayCommand ZoomCommand { get; private set; }

        public RelayCommand CopyReportNameCommand { get; private set; }

        public RelayCommand CopyReportPathNameCommand { get; private set; }
        #endregion

        #region Main Commands Action Handlers

        /// <summary>
        /// True when at least one report tab is open.
        /// </summary>
        internal bool CanRunAllReports()
        {
            return OpenReports.Any();
        }

        /// <summary>
        /// Runs and exports first check the device licence. When the check fails nothing happens
        /// here, and any message comes through the licence helper's callback.
        /// </summary>
        private void RunActiveReport()
        {
            ExecuteSafely(
                () =>
                {
                    if (licenseHelper.CheckUserDevice())
                    {
                        ActiveReport.RunReport();
                    }
                });
        }

        private void RunAllReports()
        {
            ExecuteSafely(
                () =>
                {
                    if (licenseHelper.CheckUserDevice())
                    {
                        // Reports run in tab order, each inside a logging scope that carries its
                        // id, so their log entries can be told apart.
                        foreach (var report in OpenReports)
                        {
                            using (logger.BeginScope("ReportId", report.Report.Id))
                            {
                                report.RunReport();
                            }
                        }
                    }
                });
        }

        private void ExportActiveReportToXml()
        {
            ExecuteSafely(
                () =>
                {
                    if (licenseHelper.CheckUserDevice())
                    {
                        ActiveReport.ExportToXml();
                    }
                });
        }

        private void ExportActiveReportToJson()
        {
            ExecuteSafely(
                () =>
                {
                    if (licenseHelper.CheckUserDevice())
                    {
                        ActiveReport.ExportToJson();
                    }
                });
        }

        private void ExportActiveReportToExcel()
        {
            ExecuteSafely(
                () =>
                {
                    if (licenseHelper.CheckUserDevice())
                    {
                        // The single report is wrapped in a list so that one export path serves
                        // both the single-report and the all-tabs command.
                        this.ExportReportsToExcel(new List<ReportViewModel> { ActiveReport });
                    }
                });
        }

        /// <summary>
        /// Exports every open tab to one workbook, one worksheet per report.
        /// </summary>
        private void ExportAllReportsToExcel()
        {
            ExecuteSafely(
                () =>
                {
                    if (licenseHelper.CheckUserDevice())
                    {
                        this.ExportReportsToExcel(this.OpenReports);
                    }
                });
        }

        /// <summary>
        /// Exports only when every report already has results. Any report that has not run is
        /// started and the user is told to export again, so a call on unrun reports only triggers
        /// the runs. Once all reports have run, it checks hierarchy depth and then exports inside a
        /// cancellable progress dialog, reporting a cancellation or an error to the panel.
        /// </summary>
        private void ExportReportsToExcel(IEnumerable<ReportViewModel> reports)
        {
            // Make sure the report has been run...
            var allReportsHaveBeenRun = true;
            foreach (var report in reports)
            {
                if (!report.ReportHasBeenRun)
                {
                    allReportsHaveBeenRun = false;

                    // The loop carries on after starting a run, so every unrun report is started
                    // in a single pass.
                    report.RunReport();
                    // The wording depends on how many reports were passed, and the message is set
                    // again for each unrun report.
                    if (reports.Count() > 1)
                    {
                        MessagePanelViewModel.SetInfo("Some reports had not been run, running them now. Export again when complete.", closeAutomatically: true);
                    }
                    else
                    {
                        MessagePanelViewModel.SetInfo("The report had not been run, running it now. Export again when complete.", closeAutomatically: true);
                    }
                }
            }

            if (allReportsHaveBeenRun)
            {
                using (new QuasaRiaWaitCursor())
                {
                    try
                    {
                        // Make sure all hierarchies aren't too deep...
                        CheckHierarchyDepth(reports);

                        // Show the user a progress bar...
                        ProgressDialog progressDialog =
                            new ProgressDialog(
                                null,
                                new ProgressSettingsModel
                                {
                                    ShowCancelButton = true,
                                    ShowProgressBarIndeterminate = false
                                });

                        Action progressAction =
                            () =>
                            {
                                progressDialog.DisplayProgressPercentage(0, "Starting Export...");

                                Action<int, string> ts =
                                    (tabIndex, tabName) =>
                                    {
                                        // Example with 3 reports: 100 / 3 is 33 in integer
                                        // division, so index 1 gives 0%, index 2 gives 33% and
                                        // index 3 gives 66%, before the final 100%.
                                        int progress = (100 / reports.Count()) * (tabIndex - 1);
                                        progressDialog.DisplayProgressPercentage(progress, $"Exporting sheet {tabIndex}: {tabName} ...");
                                    };

                                // Export to Excel...
                                ExcelHelpers.ExportToExcel(reports.Select(r => new ReportResults(r.Report, r.LastQueryResult)), ts);

                                progressDialog.DisplayProgressPercentage(100, "Export Complete");
                                // Keeps the 'Export Complete' state for half a second before the
                                // action returns.
                                Thread.Sleep(500);
                            };

                        // A cancelled run gets an info message and a reported error is shown. An
                        // exception that escapes is caught below and logged as a warning.
                        var result = progressDialog.DoWork(progressAction);
                        if (result.Cancelled)
                        {
                            MessagePanelViewModel.SetInfo("Export cancelled", true);
                        }
                        else if (result.Error != null)
                        {
                            MessagePanelViewModel.SetError(new Exception[] { result.Error });
                        }
                    }
                    catch (Exception ex)
                    {
                        var logMsg = "An unexpected error occurred while exporting a report to Excel.";
                        this.logger.LogWarning(ex, logMsg);
                        MessagePanelViewModel.SetError(new Exception[] { ex }, logMsg);
                    }
                }
            }
        }

        private void CheckHierarchyDepth(IEnumerable<ReportViewModel> reports)
        {
            // Each report yields a warning string or null. The non-blank warnings are joined into
            // one auto-closing info message, and the export goes on regardless.
            IEnumerable<string> warnings = reports.Select(r => ExcelHelpers.CheckHierarchyDepth(r.Report));
            if (warnings.Any(w => w != null))
            {
                MessagePanelViewModel.SetInfo(warnings.JoinNonNullOrWhitespace(", "), closeAutomatically: true);
            }
        }

        /// <summary>
        /// Returns true only when the tab was actually removed. For a running report the user must
        /// answer Yes to stop it and close. For a changed report the user is asked Yes, No or
        /// Cancel: Yes saves (through Save As when the report cannot be saved in place), No
        /// discards the changes, and Cancel keeps the tab open. An unknown content id returns false
        /// without any prompt.
        /// </summary>
        internal bool CloseReport(string contentId)
        {
            bool result = false;

            // result is a captured local, so the outcome set inside the lambda reaches the return.
            // An exception caught by ExecuteSafely leaves it false.
            ExecuteSafely(() =>
            {
                var report = OpenReports.FirstOrDefault(r => r.ContentId == contentId);

                if (report != null)
                {
                    var allowClose = true;

                    if (report.ReportInProgress)
                    {
                        allowClose = IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                                         report.Report.Name + " is currently in progress. Do you wish to stop it and close the report?",
                                         "Report In Progress",
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question)
                                     == MessageBoxResult.Yes;

                        if (allowClose)
                        {
                            report.CancelRunningReport();
                        }
                    }

                    // When the user declines to stop a running report, allowClose is already
                    // false, so the save prompt is skipped too.
                    if (allowClose && report.ReportChanged)
                    {
                        var answer = IocContainer.Instance.Get<UIFactory>().ShowMessageBox(
                            report.Report.Name + " has changed. Do you wish to save your changes?",
                            "Save Changes",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question);

                        if (answer == MessageBoxResult.Yes)
                        {
                            if (report.CanSaveReport())
                            {
                                SaveReport(report);
                            }
                            else
                            {
                                // After Save As the tab closes only if the save cleared
                                // ReportChanged. A cancelled Save As dialog keeps the report open.
                                SaveReportAs(report);
                                allowClose = !report.ReportChanged;
                            }
                        }
                        else if (answer == MessageBoxResult.Cancel)
                        {
                            // Only Cancel prevents the close; answering No closes without saving.
                            allowClose = false;
                        }
                    }

                    if (allowClose)
                    {
                        // Forgetting the log report lets ViewLog open a new one later.
                        if (report == loggingReport)
                        {
                            loggingReport = null;
                        }

                        OpenReports.Remove(report);
                        Documents.Remove(report);

                        // The handler is detached before disposing, so the closed report keeps no
                        // reference back to this view model.
                        report.CloseRequested -= OnReportCloseRequested;
                        report.Dispose();

                        // ActiveReport is cleared here only when no tabs remain. Otherwise it
                        // changes only when ActiveDocument is set.
                        if (!OpenReports.Any())
                        {
                            ActiveReport = null;
                        }

                        result = true;
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Handler for the active report's PropertyChanged, also called by the ActiveReport setter.
        /// It re-raises every property derived from the active report, whatever actually changed.
        /// </summary>
        private void UpdateReportControlGui(object sender, EventArgs args)
        {
            RaisePropertyChanged(() => ActiveReport);

            RaisePropertyChanged(() => CurrentReportString);

            RaisePropertyChanged(() => HasActiveReport);

            RaisePropertyChanged(() => CanRunReport);

            RaisePropertyChanged(() => IsActiveReportModifiable);

            RaisePropertyChanged(() => ActiveReportVisibility);

            RaisePropertyChanged(() => ApplicationName);

            RaisePropertyChanged(() => DocumentName);

            RaisePropertyChanged(() => TitleBarText);

            RaisePropertyChanged(() => HasActiveParentChildHierarchy);

            RaisePropertyChanged(() => CanPlanningBeEnabled);
            RaisePropertyChanged(() => DiagnosePlanningSubmissionCommand);
        }

        /// <summary>
        /// Opens the reports chosen on the home screen. It fetches their descriptors from the
        /// server in one call and keeps the caller's descriptor for any id the server did not
        /// return. It then opens the reports, focuses the first, lists validation messages in a
        /// modal view, and records access dates. A failed fetch only reports a message.
        /// </summary>
        private void OpenAllReports(IEnumerable<RepositoryObjectDescriptorModel> reportDescriptors, RepositoryFolderModel folder)
        {
            EnsureLoggedIn();

            if (isLoggedIn)
            {
                using (new QuasaRiaWaitCursor())
                {
                    QuasaRiaServerRepositoryObjectsApi reportsApi = IocContainer.Instance.Get<QuasaRiaServerRepositoryObjectsApi>();

                    var validationMessages = new List<ValidationMessage>();

                    IEnumerable<string> reportIds = reportDescriptors.Select(r => r.Id.ToString());
                    QuasaRiaServerApiResult<IEnumerable<RepositoryObjectDescriptorModel>> results = reportsApi.GetRepositoryObjectDescriptors(reportIds, true);
                    if (results.ResultOk)
                    {
                        var reportDescriptorList = results.Result.ToList();
                        foreach (var r in reportDescriptors)
                        {
                            var descriptor = r;

                            // Example: three ids are sent and two descriptors come back; the third
                            // is appended from the caller's own descriptor, so its open is still
                            // attempted.
                            if (!reportDescriptorList.Select(d => d.Id).Contains(r.Id))
                            {
                                descriptor.Id = r.Id;
                                descriptor.Name = r.Name;
                                reportDescriptorList.Add(descriptor);
                            }
                        }

                        // After finding the details of the reports, open them...
                        System.Collections.Generic.List<ReportViewModel> openedReports
                            = OpenAllReports(reportDescriptorList, validationMessages, folder);

                        // Reports are opened in name order, so the first entry is the first
                        // licensed report by name.
                        var firstReport = openedReports.FirstOrDefault();
                        if (firstReport != null)
                        {
                            ActiveDocument = firstReport;
                        }

                        if (validationMessages.Any())
                        {
                            var view = new ValidationMessagesView(validationMessages);
                            // The name column is headed with the description of the source
                            // folder's report type.
                            view.ViewModel.NameColumnHeader = folder.GetReportType().ToDescription();
                            IocContainer.Instance.Get<UIFactory>().ShowModalView(
                                view,
                                "Validation Messages",
                                null,
                                null,
                                null,
                                false,
                                ResizeMode.CanResize,
                                false);
                        }

                        if (firstReport != null)
                        {
                            // Update the last accessed date for each one.
                            reportsApi.UpdateLastAccessedDates(openedReports.Select(m => m.Report.Id.ToString()));

                            // Only the first opened report shows its description automatically,
                            // even if other reports opened here are also set to show theirs.
                            if (firstReport.Report.Properties.AlwaysShowOnOpen)
                            {
                                firstReport.EditReportDescription();
                            }
                        }
                    }
                    else
                    {
                        // The report type description is lower-cased for the message sentence.
                        var type = folder.GetReportType().ToDescription().ToLower();
                        string message = $"Could not retrieve the {type} from QuasaRia Server.";
                        MessagePanelWriter.SetMessageAndLog(
                            message,
                            MessagePanelViewModel,
                            results);
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes each descriptor with a licence check, in name order. Unlicensed reports are
        /// skipped with an info message. Licensed ones become tabs through AddReportModel with the
        /// design view hidden, and their validation messages are tagged with the report and added
        /// to the caller's list.
        /// </summary>
        private List<ReportViewModel> OpenAllReports(
            List<RepositoryObjectDescriptorModel> descriptors,
            List<ValidationMessage> validationMessages,
            RepositoryFolderModel folder)
        {
            var reportDeserializationService = IocContainer.Instance.Get<IReportDeserializationService>();

            var reportModels = new List<ReportViewModel>();
            foreach (var reportDescriptor in descriptors.OrderBy(d => d.Name))
            {
                ReportDeserializationResult openReportResult = reportDeserializationService.CheckReportLicenceAndDeserialize(reportDescriptor);

                // The scope adds the report id to log entries. A null report gives a null id.
                using (logger.BeginScope("ReportId", openReportResult.Report?.Id))
                {
                    if (!openReportResult.IsReportLicenced)
                    {
                        // Report that the module isn't licensed...
                        MessagePanelViewModel.SetInfo($"The {openReportResult.ModuleShortCode} module used by this report is not currently licenced.", true);
                    }
                    else
                    {
                        // Folder paths are shown with backslashes. The report type comes from the
                        // folder, and SaveReport later uses it to choose between an in-place save
                        // and Save As.
                        var model = new ReportViewModel(openReportResult.Report, OpenReports, IsReader)
                        {
                            ParentFolder = reportDescriptor.FolderId.ToString(),
                            FullFolderPath = folder.FullPath().Replace('/', '\\'),
                            ReportName = reportDescriptor.Name,
                            CanChangePermissions = reportDescriptor.CanChangePermissions,
                            CanModify = reportDescriptor.CanModify,
                            ReportType = folder.GetReportType(),
                            IsPlanningConfigured = IsPlanningConfigured
                        };

                        // Passing false hides the report design view when the tab opens.
                        AddReportModel(model, (int)openReportResult.DeserializeElapsedTime.TotalMilliseconds, false);

                        reportModels.Add(model);

                        openReportResult.ValidationMessages.ForEach(m =>
                        {
                            m.ValidatedObject = openReportResult.Report;
                        });
                        validationMessages.AddRange(openReportResult.ValidationMessages);
                    }
                }
            }

            return reportModels;
        }

        /// <summary>
        /// A report asking to close goes through CloseReport, so the same prompts apply as for the
        /// Close command.
        /// </summary>
        private void OnReportCloseRequested(object sender, EventArgs e)
        {
            Contract.RequiresNotNull(sender, nameof(sender));

            var report = (ReportViewModel)sender;
            this.CloseReport(report.ContentId);
        }

        private bool isPlanningConfigured;

        public bool IsPlanningConfigured
        {
            get => isPlanningConfigured;

            set
            {
                if (IsPlanningConfigured != value)
                {
                    isPlanningConfigured = value;
                    RaisePropertyChanged(() => IsPlanningConfigured);
                }
            }
        }

        /// <summary>
        /// True when planning is already on in the report. Otherwise it asks the planning service
        /// whether scenarios exist for this report, and it makes that call on every read.
        /// </summary>
        public bool CanPlanningBeEnabled
        {
            get
            {
                if (!HasActiveReport)
                {
                    return false;
                }

                if (this.ActiveReport.IsPlanningEnabledInReport)
                {
                    return true;
                }

                PlanningClientService planningClientService = IocContainer.Instance.Get<PlanningClientService>();
                return planningClientService.AreScenariosAvailable(this.ActiveReport.Report);
            }
        }

        /// <summary>
        /// Diagnosis is offered only when the focused report has run with planning enabled and
        /// produced no planning input cells.
        /// </summary>
        public bool CanDiagnosePlanningSubmission =>
            IsPlanningConfigured &&
            HasActiveReport &&
            ActiveReport.ReportHasBeenRun &&
            ActiveReport.IsPlanningEnabledInReport &&
            !ActiveReport.AnyPlanningInputCells;

        /// <summary>
        /// Opens a playlist's items one at a time and remembers the first successful tab, which
        /// gets the focus. A failure in one item is collected and does not stop the others; all
        /// collected errors are shown together at the end. OpenBenchmarkReportsEventArgs switches
        /// every item to its stored benchmark copy.
        /// </summary>
        private void OpenPlaylistReports(object sender, OpenReportsEventArgs args)
        {
            EnsureLoggedIn();

            if (isLoggedIn)
            {
                var validationMessages = new List<ValidationMessage>();

                ReportViewModel firstReport = null;

                var openingBenchmarkReports = args is OpenBenchmarkReportsEventArgs;

                var exceptions = new List<Exception>();
                foreach (RegressionTestItemViewModel playlistItem in args.PlaylistItems)
                {
                    try
                    {
                        // The result is null when the item could not be opened, and only a
                        // non-null result becomes firstReport.
                        var openedReport = OpenPlaylistReport(validationMessages, openingBenchmarkReports, playlistItem);
                        if (firstReport == null)
                        {
                            firstReport = openedReport;
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }

                if (firstReport != null)
                {
                    ActiveDocument = firstReport;
                }

                if (validationMessages.Any())
                {
                    var view = new ValidationMessagesView(validationMessages);
                    view.ViewModel.NameColumnHeader = "Report Name";
                    IocContainer.Instance.Get<UIFactory>().ShowModalView(
                        view,
                        "Validation Messages",
                        null,
                        null,
                        null,
                        false,
                        ResizeMode.CanResize,
                        false);
                }

                if (exceptions.Any())
                {
                    var logMsg = "An unexpected error occurred while opening a playlist report.";
                    // The message changes with the count: one error or several.
                    if (exceptions.Count > 1)
                    {
                        logMsg = "Multiple unexpected errors occurred while opening playlist reports.";
                    }
                    MessagePanelViewModel.SetError(exceptions, logMsg);
                }
            }
        }

        /// <summary>
        /// Fetches the item's folder, then its serialized report, either from the benchmark or
        /// fresh from the server. It deserializes it, builds the view model and adds the tab.
        /// Returns null when the folder or the report could not be fetched or the serialized text
        /// is blank; those failures go to the message panel instead of being thrown.
        /// </summary>
        private ReportViewModel OpenPlaylistReport(List<ValidationMessage> validationMessages, bool openingBenchmarkReports, RegressionTestItemViewModel playlistItem)
        {
            ReportViewModel reportModel = null;

            // Open the folder of the report...
            QuasaRiaServerApi reportsApi = IocContainer.Instance.Get<QuasaRiaServerApi>();
            QuasaRiaServerApiResult<RepositoryFolderModel> folderResult = reportsApi.Folders.Get(playlistItem.RepositoryObject.Descriptor.FolderId.ToString());
            if (folderResult.ResultOk)
            {
                string serializedReport = null;

                // Benchmark mode uses the serialized report stored with the benchmark, so the
                // server's current version is not fetched.
                if (openingBenchmarkReports)
                {
                    serializedReport = playlistItem.Benchmark.SerializedReport;
                    var canModify = playlistItem.RepositoryObject.CanModify;
                    var canChangePermissions = playlistItem.RepositoryObject.CanChangePermissions;
                }
                else
                {
                    // Open the report from the folder...
                    QuasaRiaServerApiResult<RepositoryObjectDescriptorModel> reportResult = reportsApi.RepositoryObjects.GetRepositoryObjectDescriptor(
                        playlistItem.RepositoryObject.Id.ToString(),
                        true);

                    if (reportResult.ResultOk)
                    {
                        RepositoryObjectDescriptorModel report = reportResult.Result;
                        serializedReport = report.SerializedObject;
                        var canModify = report.CanModify;
                        var canChangePermissions = report.CanChangePermissions;
                    }
                    else
                    {
                        MessagePanelWriter.SetMessageAndLog(
                            "An unexpected error occurred while retrieving the playlist report.",
                            MessagePanelViewModel,
                            reportResult);
                    }
                }

                // Blank text covers both a failed report fetch and an empty stored report; in
                // either case no tab is opened.
                if (!string.IsNullOrWhiteSpace(serializedReport))
                {
                    RepositoryFolderModel folder = folderResult.Result;

                    ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();

                    var serializer = new OlapReportSerializer();
                    // Only the deserialization step is timed, and the figure goes into the log
                    // line written by AddReportModel.
                    var stopwatch = Stopwatch.StartNew();
                    // Validation messages from deserialization come back through the out
                    // parameter.
                    var report = SerializedObject.Deserialize<OlapReport>(
                        playlistItem.ItemId.ToString(),
                        playlistItem.RepositoryObject.Name,
                        serializedReport,
                        serializer,
                        securityInfo,
                        out IEnumerable<ValidationMessage> validationMessagesResult);
                    stopwatch.Stop();

                    reportModel = OpenPlaylistReport(playlistItem, report, folder, openingBenchmarkReports);

                    // Each message is pointed at the opened report so that the validation list can
                    // name it.
                    validationMessagesResult
                        .ForEach(m =>
                        {
                            m.ValidatedObject = reportModel.Report;
                        });
                    validationMessages.AddRange(validationMessagesResult);

                    // Playlist opens keep the default design-view setting, unlike home-screen and
                    // drill-through opens.
                    AddReportModel(reportModel, (int)stopwatch.ElapsedMilliseconds);
                }
            }
            else
            {
                MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the report's folder.", MessagePanelViewModel, folderResult);
            }

            return reportModel;
        }

        /// <summary>
        /// Builds the view model and preloads results: the item's last results if it has any,
        /// replaced by the benchmark's results when opening benchmarks. The chosen results are
        /// cloned through ICloneable, refreshed, and attached as the tab's last query result.
        /// </summary>
        private ReportViewModel OpenPlaylistReport(RegressionTestItemViewModel playlistItem, OlapReport report, RepositoryFolderModel folder, bool openingBenchmarkReports)
        {
            var model = new ReportViewModel(report, OpenReports, IsReader)
            {
                ParentFolder = folder.Id.ToString(),
                FullFolderPath = folder.FullPath(),
                IsBenchmark = openingBenchmarkReports,
              CanModify = playlistItem.RepositoryObject.CanModify,
              CanChangePermissions = playlistItem.RepositoryObject.CanChangePermissions,
                ReportType = folder.GetReportType(),
                IsPlanningConfigured = IsPlanningConfigured
            };

            OlapQueryResult queryResult = null;
            var hideColumnsWithoutDataFlag = false;

            if (playlistItem.LastQueryResult != null)
            {
                // Show the last results...
                queryResult = (OlapQueryResult)((ICloneable)playlistItem.LastQueryResult).Clone();
                // The hide-empty-columns flag comes from the report specification stored with
                // those results.
                hideColumnsWithoutDataFlag = queryResult.ReportSpec.HideColumnsWithoutData;
            }

            if (openingBenchmarkReports)
            {
                queryResult = (OlapQueryResult)((ICloneable)playlistItem.Benchmark.ReportResults).Clone();
                // For benchmarks the flag is read from the report's own settings instead.
                hideColumnsWithoutDataFlag = HideColumnsWithoutDataSettingFromReport(report);
            }

            if (queryResult != null)
            {
                // Rebuilds the visible result view with the chosen flag before attaching it.
                queryResult.RefreshResultsView(hideColumnsWithoutDataFlag);
                model.LastQueryResult = queryResult;

                // A normal open of an item that has a benchmark sizes its columns to the
                // benchmark's headers, so the two line up when compared.
                if (playlistItem.HasBenchmark && !openingBenchmarkReports)
                {
                    // Allign column resizes to the benchmark...
                    model.ResetColumns(((OlapQueryResult)playlistItem.Benchmark.ReportResults).ColumnHeaders);
                }
            }

            return model;
        }

        /// <summary>
        /// Falls back to a newly created setting when the report has no settings plugin or no such
        /// setting, so in that case the default value decides.
        /// </summary>
        private bool HideColumnsWithoutDataSettingFromReport(OlapReport report)
        {
            HideColumnsWithoutDataSetting hideColumnsWithoutDataSetting =
                report.PluginManager.GetIfExists<ReportSettingsPlugin>()?.Get<HideColumnsWithoutDataSetting>()
                ?? new HideColumnsWithoutDataSetting();

            return hideColumnsWithoutDataSetting.HideColumnsWithoutData;
        }

        /// <summary>
        /// Adds a report tab. Reports other than performance reports get a name that is unique per
        /// module, by appending a counter. The close request is then wired, the design view hidden
        /// if asked, and the report added to both collections before the open is logged.
        /// </summary>
        private void AddReportModel(ReportViewModel model, int elapsedMilliseconds, bool canShowDesignViewAtOpen = true)
        {
            if (model.ReportType != ReportType.Performance)
            {
                var reportName = model.Report.Name;
                var reportModuleName = model.Report.Module.Name;
                Func<ReportViewModel, bool> reportFilter = r =>
                    r.ReportName == reportName
                    && r.Report.Module.Name == reportModuleName;
                // reportFilter reads reportName each time it runs, so every pass of the loop tests
                // the latest candidate name.
                var isReportNameUnique = !this.OpenReports.Any(reportFilter);
                var reportDuplicateNumber = 1;
                // Example: opening 'Sales' while 'Sales' and 'Sales 1' are open in the same module
                // tries 'Sales 1', then 'Sales 2', which is free.
                while (!isReportNameUnique)
                {
                    reportName = $"{model.Report.Name} {reportDuplicateNumber}";
                    isReportNameUnique = !this.OpenReports.Any(reportFilter);
                    reportDuplicateNumber++;
                }

                // The chosen name is written to the report model, not to the view model's
                // ReportName.
                model.Report.Name = reportName;
            }

            // CloseReport removes this handler, so each tab added here is meant to leave through
            // CloseReport.
            model.CloseRequested += OnReportCloseRequested;

            if (!canShowDesignViewAtOpen)
            {
                model.ReportDesignViewModel.Visible = false;
            }

            OpenReports.Add(model);
            Documents.Add(model);

            logger.LogInformation($"Opened report '{model.ReportName}'. Deserialization took {elapsedMilliseconds}ms. ReportType={model.ReportType.ToDescription()}");
        }

        /// <summary>
        /// Runs an action and turns any exception into a logged error and a message panel entry.
        /// The exception does not propagate, so the caller continues as if the action had returned.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                MessagePanelViewModel.SetError(new Exception[] { ex });
            }
        }

        /// <summary>
        /// False when not logged in, when the data providers have no connection dimension, or when
        /// that dimension has no members. ViewHomeScreen stops without opening the home screen in
        /// that case.
        /// </summary>
        private bool VerifyAvailableConnections()
        {
            bool result = false;
            if (isLoggedIn)
            {
                ConnectionDimension connectionDimension = IocContainer.Instance.Get<IDataProviderCollection>().ConnectionDimension;
                result = connectionDimension?.Members.Any() == true;
            }

            return result;
        }

        /// <summary>
        /// Saves in place only when the report is already in the repository, is modifiable and is a
        /// performance report. Every other case goes through Save As. Example: a template opened
        /// from the home screen goes to Save As even when the user may modify it.
        /// </summary>
        private void SaveReport(ReportViewModel reportViewModel)
        {
            ExecuteSafely(() =>
            {
                if (!reportViewModel.IsReportInRepository|| !reportViewModel.CanModify || reportViewModel.ReportType != ReportType.Performance)
                {
                    SaveReportAs(reportViewModel);
                    RaisePropertyChanged(() => CurrentReportString);
                    return;
                }

                using (new QuasaRiaWaitCursor())
                {
                    // The in-place save always uses the comment 'Incremental change'.
                    reportViewModel.Save("Incremental change");
                    // Clearing ReportChanged after the save stops CloseReport from asking again.
                    reportViewModel.ReportChanged = false;
                }
            });
        }

        /// <summary>
        /// Solutions start the dialog at the solutions special folder, and the saved report is
        /// typed Solution.
        /// </summary>
        private void SaveReportAsSolution(ReportViewModel reportViewModel)
        {
            SaveReportAsSpecialReport(
                reportViewModel,
                CurrentFolderKey.Solutions,
                FolderType.Solutions,
                ReportType.Solution,
                "Save Report Solution");
        }

        /// <summary>
        /// Templates start the dialog at the report templates special folder, and the saved report
        /// is typed Template.
        /// </summary>
        private void SaveReportAsTemplate(ReportViewModel reportViewModel)
        {
            SaveReportAsSpecialReport(
                reportViewModel,
                CurrentFolderKey.Templates,
                FolderType.ReportTemplates,
                ReportType.Template,
                "Save Report Template");
        }

        /// <summary>
        /// Shows the save dialog rooted at a single special folder and remembers the last folder
        /// under the given preference key. The chosen report type is passed on to the save. Saving
        /// as a solution also shows a notice that such reports can be overwritten by updates.
        /// </summary>
        private void SaveReportAsSpecialReport(
            ReportViewModel reportViewModel,
            CurrentFolderKey currentFolderKey,
            FolderType folderType,
            ReportType reportType,
            string saveAsDialogTitle)
        {
            ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    var view = IocContainer.Instance.Get<SaveRepositoryObjectView>();
                    view.ViewModel.CurrentFolderPreferenceKey = currentFolderKey;
                    RepositoryFolderModel specialFolder = IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolder(folderType);
                    var folderVM = new RepositoryFolderViewModel(specialFolder, view.ViewModel.RepositoryViewModel, null);
                    view.ViewModel.TopFolders = new[] { folderVM };

                    // ShowSaveAsDialog sets the same name again from the report's current name.
                    view.ViewModel.Name = reportViewModel.ReportName;

                    // Ask the user where the save it...
                    ShowSaveAsDialog(reportViewModel, view, new[] { folderVM }, saveAsDialogTitle, reportType);

                    if (reportType == ReportType.Solution)
                    {
                        MessagePanelViewModel.SetInfo("Please be aware that changes to Solution reports may get overwritten during system updates. You are advised to save as normal reports", closeAutomatically: true);
                    }
                }
            });
        }

        /// <summary>
        /// Save As for normal reports. The dialog is rooted at the reports, user reports and user
        /// data folders, and the result is saved as a performance report.
        /// </summary>
        private void SaveReportAs(ReportViewModel reportViewModel)
        {
            ExecuteSafely(() =>
            {
                var view = IocContainer.Instance.Get<SaveRepositoryObjectView>();
                view.ViewModel.CurrentFolderPreferenceKey = CurrentFolderKey.Reports;

                IEnumerable<RepositoryFolderModel> topRepositoryDirectories = this.OpenAndSaveTopFolders();
                var topFolders = new List<RepositoryFolderViewModel>();
                foreach (RepositoryFolderModel folder in topRepositoryDirectories)
                {
                    topFolders.Add(new RepositoryFolderViewModel(folder, view.ViewModel.RepositoryViewModel, null));
                }

                // Ask the user where the save it...
                ShowSaveAsDialog(reportViewModel, view, topFolders, "Save Report", ReportType.Performance);
            });
        }

        /// <summary>
        /// Shows the modal save dialog and, if it is confirmed, assigns the report's id, name and
        /// folder and saves it. The validation handler runs before the dialog may close and sets
        /// overwrite and existingReportWithSameName, which this method reads afterwards.
        /// </summary>
        private void ShowSaveAsDialog(
            ReportViewModel reportViewModel,
            SaveRepositoryObjectView view,
            IEnumerable<RepositoryFolderViewModel> topFolders,
            string title,
            ReportType reportType)
        {
            view.ViewModel.TopFolders = topFolders;

            view.ViewModel.Name = reportViewModel.ReportName;

            var overwrite = false;
            RepositoryAttributesViewModel existingReportWithSameName = null;

            // The lambda captures the two locals and passes them by ref, so the values set during
            // validation are visible here after the dialog closes.
            EventHandler<ButtonClickEventArgs> saveAsValidationHandler =
                (s, a) => { a.CanContinue = ValidateSaveAsSelections(reportViewModel, view, ref overwrite, ref existingReportWithSameName); };

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            if (uiFactory.ShowModalView(view, title, saveAsValidationHandler, null, null, true, ResizeMode.CanResize, false))
            {
                using (new QuasaRiaWaitCursor())
                {
                    // Set report id....
                    if (existingReportWithSameName != null)
                    {
                        // Overwriting takes the existing object's id, so the save replaces that
                        // object. A name match that is this report itself leaves overwrite false
                        // and keeps the current id, which is already that id.
                        if (overwrite)
                        {
                            reportViewModel.Report.Id = existingReportWithSameName.Id;
                        }
                    }
                    else
                    {
                        // With no name clash in the folder, the report is saved as a new object
                        // under a fresh id, even if it came from elsewhere in the repository.
                        reportViewModel.Report.Id = Guid.NewGuid();
                    }

                    // Set name...
                    reportViewModel.ReportName = view.ViewModel.Name;

                    RepositoryFolderViewModel folder = view.ViewModel.SelectedFolder;

                    // Write rights are checked only after the dialog closes. Without them nothing
                    // is saved and an error box is shown, leaving ReportChanged as it was.
                    if (folder.CanModify)
                    {
                        QuasaRiaServerApi reportsApi = IocContainer.Instance.Get<QuasaRiaServerApi>();
                        reportViewModel.ParentFolder = folder.Id.ToString();

                        // Save the report to the server...
                        reportViewModel.Save(view.ViewModel.Comment);
                        // Path, benchmark flag and report type are updated only after Save
                        // returns, so an exception from the save leaves them unchanged.
                        reportViewModel.FullFolderPath = view.ViewModel.RepositoryViewModel.SelectedFolderPath;
                        reportViewModel.IsBenchmark = false;
                        reportViewModel.ReportType = reportType;

                        // Set current folder so it displays next time we open up the Save As dialog...
                        view.ViewModel.SaveCurrentFolder();

                        RaisePropertyChanged(() => CurrentReportString);
                        reportViewModel.ReportChanged = false;
                    }
                    else
                    {
                        uiFactory.ShowMessageBox("You don't have permission to add items to this folder", "Save Report",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the dialog's name and folder before it may close. A blank name, a name with
        /// spaces at either end, or no selected folder is rejected. A case-insensitive match with a
        /// different object asks whether to overwrite. Returns whether the dialog may close.
        /// </summary>
        private static bool ValidateSaveAsSelections(
            ReportViewModel reportViewModel,
            SaveRepositoryObjectView view,
            ref bool overwrite,
            ref RepositoryAttributesViewModel existingReportWithSameName)
        {
            var canContinue = true;

            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            // Make sure they didn't leave the name blank...
            string proposedReportName = view.ViewModel.Name;
            if (string.IsNullOrWhiteSpace(proposedReportName))
            {
                uiFactory.ShowMessageBox("Please enter a name for the report.", "Name Missing", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                canContinue = false;
            }
            else if (proposedReportName.Trim() != proposedReportName)
            {
                // Example: ' Sales' and 'Sales ' are rejected, while 'Sales Q1' passes.
                uiFactory.ShowMessageBox("Please do not include spaces at the start or end of the name of the report.",
                    "Name Invalid", MessageBoxButton.OK, MessageBoxImage.Error);
                canContinue = false;
            }
            else
            {
                // Check if report with the same name already exists...
                RepositoryFolderViewModel folder = view.ViewModel.RepositoryViewModel.SelectedFolder;

                if (folder != null)
                {
                    // Only objects already loaded as children of the selected folder are compared,
                    // by name and ignoring case, so 'sales' matches 'Sales'.
                    existingReportWithSameName =
                        folder.Children.OfType<RepositoryObjectViewModel>()
                            .FirstOrDefault(
                                f => f.Name.Equals(proposedReportName, StringComparison.OrdinalIgnoreCase));
                    if (existingReportWithSameName != null)
                    {
                        // Saving over the report's own stored copy needs no confirmation.
                        if (existingReportWithSameName.Id != reportViewModel.Report.Id)
                        {
                            var confirmReplace = uiFactory.ShowMessageBox(
                                "An existing report named \"" + proposedReportName + "\" already exists.  Do you want to overwrite it?",
                                "Confirm Replace",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            // Answering No keeps the dialog open so the user can choose another
                            // name.
                            overwrite = confirmReplace == MessageBoxResult.Yes;
                            canContinue = overwrite;
                        }
                    }
                }
                else
                {
                    uiFactory.ShowMessageBox("Please select a folder for the report.", "Folder Missing",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    canContinue = false;
                }
            }

            return canContinue;
        }

        /// <summary>
        /// Clears the panel once, then runs SaveReport on each tab. Reports that cannot be saved in
        /// place open one Save As dialog each, in tab order.
        /// </summary>
        private void SaveAllReports()
        {
            ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    MessagePanelViewModel.Clear();
                    foreach (ReportViewModel report in OpenReports)
                    {
                        SaveReport(report);
                    }
                }
            });
        }

        /// <summary>
        /// Clears earlier messages and shows the About box in a fixed-size window.
        /// </summary>
        private void ShowAboutDialog()
        {
            ExecuteSafely(() =>
            {
                MessagePanelViewModel.Clear();
                var view = new AboutView();
                IocContainer.Instance.Get<UIFactory>().ShowModalView(
                    view,
                    "About QuasaRia",
                    null,
                    null,
                    null,
                    false,
                    ResizeMode.NoResize,
                    false);
            });
        }

        /// <summary>
        /// The OK handler checks the password change before the dialog may close.
        /// </summary>
        private void ShowChangePasswordDialog()
        {
            ExecuteSafely(() =>
            {
                MessagePanelViewModel.Clear();

                var viewModel = new ChangeQuasaRiaServerPasswordViewModel();
                var view = new ChangePasswordView(viewModel);
                UIFactory factory = IocContainer.Instance.Get<UIFactory>();
                factory.ShowModalView(
                    view,
                    "Change Password",
                    (s, e) => this.OnChangePasswordOk(view, e),
                    null,
                    null,
                    false,
                    ResizeMode.NoResize,
                    false);
            });
        }

        /// <summary>
        /// OK handler for the password dialog: the dialog may close only when CheckForError on the
        /// password view model allows it. The flag is set to true first, so an exception caught by
        /// ExecuteSafely leaves the dialog free to close.
        /// </summary>
        private void OnChangePasswordOk(object sender, ButtonClickEventArgs e)
        {
            e.CanContinue = true;
            ExecuteSafely(() =>
            {
                var view = (ChangePasswordView)sender;
                e.CanContinue = MessagePanelWriter.CheckForError(view.ViewModel);
            });
        }

        /// <summary>
        /// Either open reports if report drill through or open url if url drill.
        /// </summary>
        /// <param name="parameter">
        /// The item that was clicked.
        /// </param>
        private void OnDrillThrough(object parameter)
        {
            try
            {
                // Clearing first means each drill starts with an empty message panel.
                MessagePanelViewModel.Clear();

                // The parameter must be a drill-through menu item; anything else fails the cast
                // and is handled by the catch below.
                var drillThroughMenuItem = (DrillThroughMenuItemViewModel)parameter;
                DrillThroughBase drillThrough = drillThroughMenuItem.DrillThrough;

                // Build the current context as an OlapTuple...
                OlapTuple contextTuple = DrillThroughTupleObtainer.GetDrillThroughTuple(ActiveReport.SelectedCell.Cell);

                // Place the context and report id in the args so it can be accessed in the target...
                var eventArgs = new DrillThroughEventArgs(drillThrough, contextTuple, ActiveReport.Report);

                // Either open report or url...
                if (drillThrough is DrillThroughToReport reportDrill)
                {
                    ExecuteDrillThroughToReport(reportDrill, eventArgs);
                }
                else if (drillThrough is DrillThroughToUrl urlDrill)
                {
                    ExecuteDrillThroughToUrl(urlDrill, eventArgs);
                }
                else
                {
                    // Only report and URL drill throughs are handled. Any other type becomes an
                    // error through the catch below.
                    throw new ArgumentOutOfRangeException("Unable to handle the drill through '" + drillThrough.Caption + "' which is of unrecognised type " + drillThrough.GetType().FullName + ".");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "An unexpected error occurred during a Drill Through.");
                MessagePanelViewModel.SetError(new Exception[] { ex });
            }
        }

        /// <summary>
        /// Find target report in the open reports,
        /// then prepare and execute the drill.
        /// </summary>
        /// <param name="drillThrough">
        /// The drill.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void ExecuteDrillThroughToReport(DrillThroughToReport drillThrough, DrillThroughEventArgs args)
        {
            // The source is captured now, because setting ActiveDocument to the target below also
            // changes ActiveReport.
            ReportViewModel sourceReportModel = ActiveReport;

            Guid targetReportId = drillThrough.TargetReportId;

            var validationMessages = new List<ValidationMessage>();

            ReportViewModel targetReportModel = null;

            // A candidate must have the target id and sit after the active report in tab order.
            // Example: with tabs [A, T, Source, T'], where T and T' are both copies of the target,
            // T' is chosen because it is the one after the source.
            Func<ReportViewModel, bool> targetIsOpen = r
                 => r.Report.Id == targetReportId
                    && this.OpenReports.IndexOf(r) > this.OpenReports.IndexOf(this.ActiveReport);

            IOrderedEnumerable<ReportViewModel> openedTargetReports;

            if (!drillThrough.AlwaysOpenNewReport)
            {
                // Look for the target report in the collection of open reports...
                openedTargetReports = this.OpenReports.Where(targetIsOpen).OrderBy(r => this.OpenReports.IndexOf(r));

                // Two or more later copies only add an info message; the nearest one is still
                // chosen.
                if (openedTargetReports.Count() > 1)
                {
                    validationMessages.Add(ValidationMessage.Info("More than one target report is open.  The next one that was opened will be chosen to drill to."));
                }

                // If the target has not been opened after the source report, look for any other open instance of it...
                if (!openedTargetReports.Any())
                {
                    // Fallback: any other open copy, earliest tab first. The source itself is
                    // excluded, so a report that drills to itself with no other copy open loads a
                    // fresh one.
                    openedTargetReports = this.OpenReports
                        .Where(r => r.Report.Id == targetReportId && r != this.ActiveReport)
                        .OrderBy(r => this.OpenReports.IndexOf(r));
                }

                targetReportModel = openedTargetReports.FirstOrDefault();
            }

            // AlwaysOpenNewReport skips the search and loads a fresh copy every time.
            if (drillThrough.AlwaysOpenNewReport || targetReportModel == null)
            {
                // Target is not currently open, load it in off the repository...
                using (var cursor = new QuasaRiaWaitCursor())
                {
                    try
                    {
                        // Get the repository object descriptor for the report...
                        QuasaRiaServerApi reportsApi = IocContainer.Instance.Get<QuasaRiaServerApi>();
                        QuasaRiaServerApiResult<RepositoryObjectDescriptorModel> descriptorResult = reportsApi.RepositoryObjects.GetRepositoryObjectDescriptor(
                            targetReportId.ToString(),
                            true);

                        if (descriptorResult.ResultOk)
                        {
                            RepositoryObjectDescriptorModel reportDescriptor = descriptorResult.Result;

                            // Open the target report (report will be null if it couldn't be deserialized)
                            targetReportModel = OpenDrillThroughTargetReport(validationMessages, reportDescriptor);
                        }
                        else
                        {
                            MessagePanelWriter.SetMessageAndLog(
                                descriptorResult.Errors,
                                MessagePanelViewModel,
                                descriptorResult);
                        }
                    }
                    catch (CubeNotFoundException)
                    {
                        // A missing cube becomes a warning; any other exception reaches
                        // OnDrillThrough's handler.
                        MessagePanelViewModel.SetWarning("The cube used by the target report has been removed from the catalog. The target report should be deleted from the repository and any drill throughs to that report should also be removed.");
                    }
                }
            }

            // Drill...
            if (targetReportModel != null)
            {
                using (new QuasaRiaWaitCursor())
                {
                    // The target report is set on the args before the source prepares them, and
                    // the target tab is focused before the drill itself runs.
                    args.SetTargetReport(targetReportModel.Report);
                    ActiveReport.PrepareForDrillThroughToReport(args);

                    // Show target report...
                    ActiveDocument = targetReportModel;
                }

                // Drill...
                IEnumerable<ValidationMessage> drillValidationMessages =
                    targetReportModel.ExecuteDrillThroughFromReport(args);
                // Drill validation messages are collected with the others; none of them is shown
                // to the user, only logged.
                if (drillValidationMessages != null
                    && drillValidationMessages.Any())
                {
                    validationMessages.AddRange(drillValidationMessages);
                }
            }

            if (validationMessages.Any())
            {
                // The header names the source's name and content id and the target's name and id;
                // the target name is blank when nothing was opened.
                var sb = new StringBuilder(
                    $"Validation messages when drilling from '{sourceReportModel.ReportName}' (Id: {sourceReportModel.ContentId} to '{targetReportModel?.ReportName}' (Id: {targetReportId}).");
                sb.AppendLine();
                sb.AppendLine();

                foreach (ValidationMessage msg in validationMessages)
                {
                    sb.AppendLine($"{msg.Level}: {msg.Message}");
                }

                // Not displayed to the user, only logged...
                logger.LogWarning(sb.ToString());
            }
        }

        /// <summary>
        /// Deserializes a drill target with a licence check. Validation messages are kept even when
        /// deserialization succeeds. A missing or deleted report adds an error message and a
        /// warning, and an unlicensed module adds an info message; both cases return null.
        /// </summary>
        private ReportViewModel OpenDrillThroughTargetReport(
            List<ValidationMessage> validationMessages,
            RepositoryObjectDescriptorModel reportDescriptor)
        {
            ReportViewModel result = null;

            var reportDeserializationService = IocContainer.Instance.Get<IReportDeserializationService>();
            ReportDeserializationResult openReportResult = reportDeserializationService.CheckReportLicenceAndDeserialize(reportDescriptor);
            OlapReport report = openReportResult.Report;
            if (openReportResult.IsReportLicenced)
            {
                // There can be validation message even when deserialization succeeded
                if (openReportResult.ValidationMessages != null &&
                    openReportResult.ValidationMessages.Any())
                {
                    validationMessages.AddRange(openReportResult.ValidationMessages);
                }

                if (report != null && !reportDescriptor.Deleted)
                {
                    // Drill targets are typed SelfPopulatingDrillThrough and get no folder or name
                    // settings, unlike home-screen opens.
                    result = new ReportViewModel(report, OpenReports, IsReader)
                    {
                        CanModify = reportDescriptor.CanModify,
                        CanChangePermissions = reportDescriptor.CanChangePermissions,
                        IsPlanningConfigured = IsPlanningConfigured,
                        ReportType = ReportType.SelfPopulatingDrillThrough,
                    };

                    AddReportModel(result, (int)openReportResult.DeserializeElapsedTime.TotalMilliseconds, false);

                    // Only the opened target's last-accessed date is updated.
                    IocContainer.Instance.Get<QuasaRiaServerApi>().RepositoryObjects.UpdateLastAccessedDates(new[] { reportDescriptor.Id.ToString() });
                }
                else
                {
                    string msg = "The target report cannot be found in the repository. The target report may have been deleted outside or the source report was imported without all of the reports that it can drill to.";
                    validationMessages.Add(ValidationMessage.Error(msg));
                    MessagePanelViewModel.SetWarning(msg);
                }
            }
            else
            {
                // Report that the module isn't licensed...
                MessagePanelViewModel.SetInfo($"The {openReportResult.ModuleShortCode} module used by this drill is not currently licenced.", true);
            }

            return result;
        }

        /// <summary>
        /// The helper returns message text only when something needs reporting. With an exception
        /// the text becomes an error, otherwise a warning; null means nothing is shown.
        /// </summary>
        private void ExecuteDrillThroughToUrl(DrillThroughToUrl drillThrough, DrillThroughEventArgs args)
        {
            string messageText = ReportDrillThroughHelper.ExecuteDrillThroughToUrl(drillThrough, args, logger, out Exception exception);
            if (messageText != null)
            {
                if (exception != null)
                {
                    MessagePanelViewModel.SetError(new Exception[] { exception }, messageText);
                }
                else
                {
                    MessagePanelViewModel.SetWarning(messageText);
                }
            }
        }

        private void TogglePlaylistPanelVisibility()
        {
            // Always sets the panel visible; calling it again does not hide it.
            SidePanels.PlaylistPanelViewModel.Visible = true;
        }

        /// <summary>
        /// Saves the options only when the dialog is confirmed, then refreshes
        /// AdvancedFeaturesEnabled, since that value is read from settings that may have changed.
        /// </summary>
        private void ShowOptionsView()
        {
            ExecuteSafely(() =>
            {
                OptionsView view = IocContainer.Instance.Get<OptionsView>();

                var optionsConfirmed = IocContainer.Instance.Get<UIFactory>().ShowModalView(
                    view,
                    "Options",
                    null,
                    null,
                    null,
                    true,
                    ResizeMode.CanResize,
                    false);
                if (optionsConfirmed)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        view.ViewModel.Save();
                        RaisePropertyChanged(() => AdvancedFeaturesEnabled);
                    }
                }
            });
        }

        /// <summary>
        /// Shows the segment configuration view modally. Its command is enabled only after login.
        /// </summary>
        private void ViewSegments()
        {
            ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    SegmentProviderCollectionView view =
                        IocContainer.Instance.Get<SegmentProviderCollectionView>();

                    IocContainer.Instance.Get<UIFactory>().ShowModalView(
                        view,
                        "Segments",
                        null,
                        null,
                        null,
                        false,
                        ResizeMode.CanResize,
                        false);
                }
            });
        }

        /// <summary>
        /// Logs in if needed, then opens the configured server address as a process start. A blank
        /// address gives a warning instead.
        /// </summary>
        private void LaunchWebAdminPortal()
        {
            ExecuteSafely(() =>
            {
                EnsureLoggedIn();
                if (isLoggedIn)
                {
                    ServerUrl url = IocContainer.Instance.Get<ServerUrl>();
                    if (string.IsNullOrWhiteSpace(url.Url))
                    {
                        MessagePanelViewModel.SetWarning("The QuasaRia Server address has not been configured.");
                    }
                    else
                    {
                        Process.Start(url.Url);
                    }
                }
            });
        }

        /// <summary>
        /// Each import check needs a login plus a known, true write right; a null permission counts
        /// as false.
        /// </summary>
        private bool CanImportTemplates()
        {
            return isLoggedIn && (CanWriteTemplates ?? false);
        }

        private bool CanImportSolutions()
        {
            return isLoggedIn && (CanWriteSolutions ?? false);
        }

        private bool CanImportLibrary()
        {
            return isLoggedIn && (CanWriteLibrary ?? false);
        }

        /// <summary>
        /// Called after login; each report opened later copies the value.
        /// </summary>
        private void DetermineIfPlanningConfigured()
        {
            var planningClientService = IocContainer.Instance.Get<PlanningClientService>();
            this.IsPlanningConfigured = planningClientService.IsPlanningConfigured();
        }

        /// <summary>
        /// Fetches the signed-in user's special folders again and sets the write permissions of
        /// the templates, solutions and library folders from them; a folder the user cannot see
        /// gives false.
        /// </summary>
        private void DetermineIfCanWriteSpecialReportFolders()
        {
            var specialFolders = IocContainer.Instance.Get<SpecialRepositoryFolders>();
            // Initialize fetches the special folders again, so the flags reflect current server
            // rights each time the home screen opens.
            specialFolders.Initialize();

            // A folder that comes back null gives false.
            CanWriteTemplates = specialFolders.SpecialFolder(FolderType.ReportTemplates)?.CanModify ?? false;
            CanWriteSolutions = specialFolders.SpecialFolder(FolderType.Solutions)?.CanModify ?? false;
            CanWriteLibrary = specialFolders.SpecialFolder(FolderType.CommonLibraries)?.CanModify ?? false;
        }

        /// <summary>
        /// The top folders offered when opening and saving reports: the shared reports folder and
        /// the user's own report and data folders, those the user can see.
        /// </summary>
        private IEnumerable<RepositoryFolderModel> OpenAndSaveTopFolders()
        {
            return IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolders(
                new[] { FolderType.Reports, FolderType.UserReports, FolderType.UserData });
        }

        /// <summary>
        /// Runs the availability check on a pool thread so the login is not held up. Only the
        /// property update is sent to the UI thread through the dispatcher. An exception is logged
        /// and leaves CanUseChatbot unchanged.
        /// </summary>
        private void DetermineIfCanUseChatbot()
        {
            // Check for chatbot availability in the background after login...
            Task.Run(
                async () =>
                {
                    try
                    {
                        var chatbotService = IocContainer.Instance.Get<ChatbotClientService>();
                        bool canUseChatbot = await chatbotService.DetermineIsChatbotAvailable();

                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            CanUseChatbot = canUseChatbot;
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Error during DetermineIfCanUseChatbot");
                    }
                });
        }

        /// <summary>
        /// Clears the panel, then lets the import helper write its progress and results into it.
        /// </summary>
        private void ImportContent()
        {
            ExecuteSafely(() =>
            {
                MessagePanelViewModel.Clear();
                ImportExportHelper.ImportContent(this.MessagePanelViewModel);
            });
        }

        private void ExportContent()
        {
            ExecuteSafely(
                () =>
                {
                    MessagePanelViewModel.Clear();
                    ImportExportHelper.ExportContent(string.Empty, this.MessagePanelViewModel);
                });
        }

        /// <summary>
        /// Lets the user pick items from one special folder and exports them; a single selection
        /// also passes its name to the exporter. The dialog will not close without a selection, and
        /// a missing folder ends with an info message.
        /// </summary>
        private void ExportSpecialReports(FolderType folderType)
        {
            ExecuteSafely(() =>
            {
                MessagePanelViewModel.Clear();
                RepositoryFolderModel folder = IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolder(folderType);
                if (folder == null)
                {
                    MessagePanelViewModel.SetInfo($"You do not have permissions to read the Report Templates folder.", closeAutomatically: true);
                    return;
                }

                var view = IocContainer.Instance.Get<RepositoryView>();
                view.ViewModel.TopFolders = new[]
                {
                    new RepositoryFolderViewModel(folder, view.ViewModel, null)
                };
                view.ViewModel.AllowShowHistory = false;

                EventHandler<ButtonClickEventArgs> closingHandler = (s, a) =>
                {
                    // Keeps the dialog open, with a prompt, until at least one item is selected.
                    a.CanContinue = view.ViewModel.SelectedItems.Any();
                    if (!a.CanContinue)
                    {
                        view.ViewModel.MessagePanelViewModel.SetInfo("Please select an item to export.", closeAutomatically: true);
                    }
                };

                // The dialog title is 'Export' plus the folder type's description, humanized to
                // title case.
                if (IocContainer.Instance.Get<UIFactory>().ShowModalView(
                    view,
                    $"Export {folderType.Description()}".Humanize(LetterCasing.Title),
                    closingHandler,
                    null,
                    null,
                    true,
                    ResizeMode.CanResize,
                    false))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        IEnumerable<RepositoryAttributesViewModel> selectedItems = view.ViewModel.SelectedItems;
                        if (selectedItems.Any())
                        {
                            string singleReportName = null;
                            // Example: one selected item passes its name; two or more pass null.
                            if (selectedItems.Count() == 1)
                            {
                                singleReportName = selectedItems.First().Name;
                            }

                            IEnumerable<Guid> ids = selectedItems.Select(i => i.Id);
                            RepositoryFolderModel selectedFolder = view.ViewModel.SelectedFolder.Folder;

                            ImportExportHelper.Export(ids, singleReportName, selectedFolder, this.MessagePanelViewModel);
                        }
                        else
                        {
                            MessagePanelViewModel.SetInfo("No templates were selected to be exported.", closeAutomatically: true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Opens the server's event log as a report: it fetches the logging database connection,
        /// builds the log report, adds it as a tab, runs it and focuses it. A second call while the
        /// log tab is open returns without refocusing it.
        /// </summary>
        private void ViewLog()
        {
            ExecuteSafely(() =>
            {
                MessagePanelViewModel.Clear();

                EnsureLoggedIn();
                if (!isLoggedIn)
                {
                    MessagePanelViewModel.SetInfo("Please login to view the QuasaRia Event Log.", closeAutomatically: true);
                    return;
                }

                // CloseReport clears loggingReport, which is what allows a later call to open the
                // log again.
                if (loggingReport != null)
                {
                    return;
                }

                QuasaRiaServerLoggingApi loggingApi = IocContainer.Instance.Get<QuasaRiaServerLoggingApi>();

                QuasaRiaServerApiResult<SqlServerDatabaseConnectionModel> result = loggingApi.LoggingConnection();
                if (result.ResultOk)
                {
                    // The API's connection model is mapped to the core connection type that the
                    // log report is built on.
                    DatabaseConnection modelDatabaseConnection = result.Result.Map<DatabaseConnection>();

                    ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();

                    OlapReport report = LoggingReport.Get(modelDatabaseConnection, securityInfo);
                    this.loggingReport = new ReportViewModel(
                                              report,
                                              OpenReports,
                                              IsReader) { ReportType = ReportType.Template };

                    // The elapsed time is 0 because nothing was deserialized; the design view is
                    // hidden.
                    AddReportModel(loggingReport, 0, false);

                    this.loggingReport.RunReport();

                    this.ActiveDocument = loggingReport;
                }
                else
                {
                    MessagePanelWriter.SetMessageAndLog(
                        "An unexpected error occurred while retrieving the repository connection for the logging report.",
                        MessagePanelViewModel,
                        result);
                }
            });
        }

        /// <summary>
        /// Reuses EnsureLoggedIn, which does nothing once the user is logged in.
        /// </summary>
        private void Login()
        {
            EnsureLoggedIn();
        }

        /// <summary>
        /// Shows the home dialog after several checks: login, licence enforcement, the connection
        /// check and the folder-permission refresh. If the login, licence or connection check
        /// fails, it returns, showing only the messages those steps produce. When the dialog is
        /// confirmed, it saves the view's state and opens the selected reports from the selected
        /// folder.
        /// </summary>
        private void ViewHomeScreen(HomeViewModel.Tabs? selectedTab = null)
        {
            void Action()
            {
                using (new QuasaRiaWaitCursor())
                {
                    EnsureLoggedIn();
                    if (!isLoggedIn)
                    {
                        return;
                    }

                    // A failed licence check stops here; any message comes through the licence
                    // helper's callback.
                    if (!licenseHelper.EnforceAllLicencing())
                    {
                        return;
                    }

                    // A server licence warning is shown but does not block the home screen.
                    if (!string.IsNullOrEmpty(licenseHelper.ServerWarning))
                    {
                        MessagePanelViewModel.SetWarning(licenseHelper.ServerWarning);
                    }

                    if (!VerifyAvailableConnections())
                    {
                        return;
                    }

                    DetermineIfCanWriteSpecialReportFolders();

                    var view = IocContainer.Instance.Get<HomeView>();
                    if (selectedTab.HasValue)
                    {
                        view.ViewModel.SelectedTab = selectedTab.Value;
                    }

                    // In reader mode the solutions and templates tabs are not shown.
                    view.ViewModel.CanViewSolutions = !IsReader;
                    view.ViewModel.CanViewTemplates = !IsReader;
                    view.ViewModel.NewReportViewModel.CanWriteTemplates = CanWriteTemplates ?? false;
                    view.ViewModel.NewReportViewModel.AdvancedFeaturesEnabled = AdvancedFeaturesEnabled;

                    IEnumerable<RepositoryFolderModel> topRepositoryDirectories = OpenAndSaveTopFolders();
                    var topFolders = new List<RepositoryFolderViewModel>();
                    foreach (RepositoryFolderModel folder in topRepositoryDirectories)
                    {
                        // Null folder entries are skipped, so only folders that came back are
                        // shown.
                        if (folder != null)
                        {
                            topFolders.Add(new RepositoryFolderViewModel(folder, view.ViewModel.RepositoryViewModel, null));
                        }
                    }

                    view.ViewModel.RepositoryViewModel.TopFolders = topFolders.AsEnumerable();

                    var closeComfirmationHandler = new EventHandler<ButtonClickEventArgs>((s, a) =>
                    {
                        // The home view decides whether it may close, given the reports that are
                        // already open.
                        a.CanContinue = view.ViewModel.CanClose(OpenReports.Select(r => r.Report));
                    });

                    if (IocContainer.Instance.Get<UIFactory>().ShowModalView(
                        view,
                        "QuasaRia Home",
                        closeComfirmationHandler,
                        null,
                        null,
                        true,
                        ResizeMode.CanResize,
                        false))
                    {
                        // SaveState runs only when the dialog is confirmed, and reports open only
                        // if something was selected.
                        view.ViewModel.SaveState();

                        if (view.ViewModel.SelectedItems.Any())
                        {
                            var selectedReports = view.ViewModel.SelectedItems;
                            OpenAllReports(selectedReports, view.ViewModel.SelectedFolder);
                        }
                    }
                }
            }

            ExecuteSafely(Action);
        }

        /// <summary>
        /// Only a string parameter launches help; any other value just shows and hides the wait
        /// cursor.
        /// </summary>
        private void LaunchHelp(object documentId)
        {
            void Action()
            {
                using (new QuasaRiaWaitCursor())
                {
                    if (documentId is string helpPath)
                    {
                        ContextSensitiveHelp.LaunchHelp(helpPath);
                    }
                }
            }

            ExecuteSafely(Action);
        }

        private void ShowChat()
        {
            ExecuteSafely(() =>
            {
                this.SidePanels.ChatbotPanelViewModel.ShowChat();
            });
        }

        /// <summary>
        /// Adds the dimension to the focused report's selections; an error goes to the message
        /// panel.
        /// </summary>
        internal void AddDimensionToSelections(Dimension dimension)
        {
            this.ExecuteSafely(() =>
            {
                this.ActiveReport.AddDimensionToSelections(dimension);
            });
        }

        /// <summary>
        /// Shows the scenarios dialog and then, whatever its result, sends the current scenario
        /// list to every open report.
        /// </summary>
        private void ManagePlanningScenarios()
        {
            this.ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
                    var planningScenariosView = IocContainer.Instance.Get<PlanningScenariosView>();
                    uiFactory.ShowModalView(
                        planningScenariosView,
                        "Manage Planning Scenarios",
                        null,
                        null,
                        null,
                        false,
                        ResizeMode.CanResize,
                        false);

                    using (new QuasaRiaWaitCursor())
                    {
                        IEnumerable<PlanningScenario> scenarios = planningScenariosView.ViewModel.Scenarios();

                        this.OpenReports.ForEach(
                            report =>
                            {
                                report.PlanningScenariosChanged(scenarios);
                            });
                    }
                }
            });
        }

        /// <summary>
        /// Lists each report-wide reason that planning submission is unavailable as a warning, or a
        /// single info message when there is none, in a modal view.
        /// </summary>
        private void DiagnosePlanningSubmission()
        {
            ExecuteSafely(() =>
            {
                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

                // Check for any valid reasons...
                var messages = PlanningValidityHelper.CheckReportForPlanningValidity(this.ActiveReport.Report, false).ToList()
                    .Select(m => new ValidationMessage { Level = ValidationLevel.Warning, Message = m }).ToList();

                // If no valid reasons found, let the user know...
                if (!messages.Any())
                {
                    messages.Add(new ValidationMessage { Level = ValidationLevel.Info, Message = "There are no universal reasons why submission isn't possible in this report. Please right-click on a value cell and ask again." });
                }

                // Show messages to the user...
                var view = new ValidationMessagesView(messages);
                uiFactory.ShowModalView(view, "Diagnose Planning Submission", null, null, null, false, ResizeMode.CanResize, false);
            });
        }

        /// <summary>
        /// Parses commands such as '+10', '-25' or '=150': the first character picks the operation
        /// and the rest is a percentage. '+' adds and caps at 2.5, '-' subtracts and floors at 0.5,
        /// and '=' sets the value directly. Example: a scale of 2.4 with '+25' gives min(2.65, 2.5)
        /// = 2.5. Null, one-character or unparsable strings and unknown operators throw
        /// ArgumentException.
        /// </summary>
        private void ZoomResultsGrid(object p)
        {
            string s = p as string;
            if (s != null && s.Length > 1)
            {
                if (!double.TryParse(s.Substring(1), out double arg))
                {
                    throw new ArgumentException("p");
                }

                switch (s[0])
                {
                    case '+':
                        ResultsGridZoomScale = Math.Min(ResultsGridZoomScale + (arg / 100), 2.5);
                        break;
                    case '-':
                        ResultsGridZoomScale = Math.Max(ResultsGridZoomScale - (arg / 100), 0.5);
                        break;
                    case '=':
                        // '=' is not clamped, so '=300' gives 3.0.
                        ResultsGridZoomScale = arg / 100;
                        break;
                    default:
                        throw new ArgumentException("p");
                }
            }
            else
            {
                throw new ArgumentException("p");
            }
        }

        /// <summary>
        /// 1.0 means 100%. ZoomResultsGrid keeps '+' and '-' results between 0.5 and 2.5.
        /// </summary>
        private double resultsGridZoomScale = 1.0;

        public double ResultsGridZoomScale
        {
            get => resultsGridZoomScale;

            set
            {
                if (resultsGridZoomScale != value)
                {
                    resultsGridZoomScale = value;
                    RaisePropertyChanged(() => ResultsGridZoomScale);
                }
            }
        }

        private bool canUseChatbot;

        /// <summary>
        /// Set by the background chatbot check through the dispatcher; ChatCommand's can-execute
        /// test reads it.
        /// </summary>
        public bool CanUseChatbot
        {
            get => canUseChatbot;

            set
            {
                if (canUseChatbot != value)
                {
                    canUseChatbot = value;
                    RaisePropertyChanged(() => CanUseChatbot);
                }
            }
        }
        #endregion
    }
}
