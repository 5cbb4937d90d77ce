/*
 * Backs the regression-test side panel. It keeps the set of open playlists, opens them from the
 * repository or creates them by name, runs whole playlists or chosen items on a background task,
 * and turns report requests into an OpenReportsRequested event for a host to handle. The commands
 * built in the constructor are the entry points, and their can-execute predicates read
 * IsPlaylistRunning, HasOpenPlaylists and the parameter. A run calls CreateCancellationToken, sets
 * IsPlaylistRunning, awaits a task that calls Run on each playlist or item with a thread token,
 * and ends in PlaylistsFinished, which clears the shared token pair under synchRoot. Cancellation
 * goes through the same token pair and the same PlaylistsFinished reset, and failures are logged
 * and shown in MessagePanelViewModel rather than thrown.
 */
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Playlists;
using QuasaRia.Core.Playlists.Playlists;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security.ClaimTypes.Playlists;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists.EventArgs;
using QuasaRia.UI.WPF.Views.Prompt;
using QuasaRia.UI.WPF.Views.Repository;
using QuasaRia.UI.WPF.Views.SidePanels.Playlists;
using QuasaRia.UI.WPF.Views.Validation;
using QuasaRiaViewModel = QuasaRia.UI.WPF.ViewModels.QuasaRiaViewModel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists
{
    public class RegressionTestPanelViewModel : SidePanelViewModel
    {
        /// <summary>
        /// Raised by OpenReports with the items whose reports should open. OpenBenchmarkReport
        /// passes an OpenBenchmarkReportsEventArgs through this same event, so a handler can tell
        /// the two requests apart by the argument's runtime type.
        /// </summary>
        public event EventHandler<OpenReportsEventArgs> OpenReportsRequested;

        #region Private Members

        private readonly ILogger<RegressionTestPanelViewModel> logger =
            IocContainer.Instance.Get<ILogger<RegressionTestPanelViewModel>>();

        private Dictionary<Guid, RegressionTestViewModel> playlistsById =
            new Dictionary<Guid, RegressionTestViewModel>();

        private bool loaded;
        private bool isPlaylistRunning;
        private string playlistStartTime;
        private bool benchmarksEnabled;
        /// <summary>
        /// Token handed to each Run call; with cancellationTokenSource it describes the current
        /// run. The pair is created, cancelled and cleared only under synchRoot, and both are null
        /// while nothing runs.
        /// </summary>
        private ThreadCancellationToken threadCancellationToken;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Guards the token pair so a cancel never sees one token replaced and the other not.
        /// </summary>
        private object synchRoot = new object();
        /// <summary>
        /// Read through a lambda by each RegressionTestViewModel, so toggling it affects playlists
        /// already open, not only ones added later.
        /// </summary>
        private bool clearResultsIfRunOk;

        #endregion

        #region Constructors

        public RegressionTestPanelViewModel()
        {
            Title = "Playlists";
            // The panel starts hidden; opening, creating or running a playlist sets Visible to
            // true.
            Visible = false;
            IconSource =
                new ImageSourceConverter().ConvertFromInvariantString(
                    "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Playlists/video_playlist-24.png") as
                    ImageSource;
            var claimTypes = new PlaylistClaimTypes();
            var config = IocContainer.Instance.Get<IAppSettings>();
            // Benchmarks are always on in debug builds; otherwise the BenchmarksEnabled setting
            // decides, and it defaults to false when absent.
            BenchmarksEnabled = ConfigurationMode.IsDebug || config.Get<bool>("BenchmarksEnabled", false);

            // Each command pairs a display name and a claim from PlaylistClaimTypes with an
            // action; all but this one and CreateNewPlaylistCommand also get a can-execute
            // predicate.
            OpenPlaylistCommand = new RelayCommand("Open Playlist", claimTypes.OpenPlaylist, o => OpenPlaylist());

            CreateNewPlaylistCommand = new RelayCommand("Create New Playlist", claimTypes.CreateNewPlaylist,
                o => CreateNewPlaylist());

            // The action casts its parameter to RegressionTestViewModel, so the binding must pass
            // a playlist; the predicate only checks that some playlist is open and none is
            // running.
            RunPlaylistCommand = new RelayCommand("Run Playlist", claimTypes.RunPlaylist, RunPlaylist,
                o => HasOpenPlaylists && !IsPlaylistRunning);

            RunAllPlaylistsCommand = new RelayCommand("Run All Open Playlists", claimTypes.RunAllOpenPlaylists,
                o => RunPlaylists(OpenPlaylists), o => HasOpenPlaylists && !IsPlaylistRunning);

            // Item-level runs also need a non-null item and a visible panel, and like the other
            // run commands they are blocked while IsPlaylistRunning is true, so only one run at a
            // time owns the token pair.
            RunPlaylistItemCommand = new RelayCommand("Run Playlist Item", claimTypes.Unsecured, RunPlaylistItem,
                o => !IsPlaylistRunning && o != null && Visible);

            CancelRunningPlaylistCommand = new RelayCommand("Cancel Running Playlists", claimTypes.Unsecured,
                o => CancelRunningPlaylists(), o => IsPlaylistRunning);

            // Blocked during a run, so a playlist cannot be removed and disposed while the
            // background loop may still be calling Run on it.
            ClosePlaylistCommand = new RelayCommand("Close Playlist", claimTypes.Unsecured, ClosePlaylist,
                o => !IsPlaylistRunning);

            OpenReportCommand = new RelayCommand("Open Report", claimTypes.Unsecured, OpenReport,
                o => o != null);

            OpenAllReportsInPlaylistCommand = new RelayCommand("Open All Reports In Playlist", claimTypes.Unsecured,
                OpenAllReportsInPlaylist, CanOpenAllReportsInPlaylist);

            OpenBenchmarkReportCommand = new RelayCommand("Open Benchmark Report", claimTypes.Unsecured,
                OpenBenchmarkReport, CanOpenBenchmarkReport);

            RunPlaylistFromReportCommand = new RelayCommand("Run Playlist From Here", claimTypes.Unsecured,
                RunPlaylistFromReport, o => !IsPlaylistRunning && o != null && Visible);
        }

        #endregion

        #region Public Properties

        #region ViewModels

        public ObservableCollection<RegressionTestViewModel> OpenPlaylists { get; } =
            new ObservableCollection<RegressionTestViewModel>();

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        #endregion

        #region UI Bindings

        /// <summary>
        /// Computed from OpenPlaylists, so it raises no change notice of its own; code that adds or
        /// removes playlists raises it and CanRunPlaylists by hand.
        /// </summary>
        public bool HasOpenPlaylists => OpenPlaylists.Any();

        public bool BenchmarksEnabled
        {
            get => benchmarksEnabled;
            set
            {
                if (benchmarksEnabled != value)
                {
                    benchmarksEnabled = value;
                    RaisePropertyChanged(() => BenchmarksEnabled);
                    // CanRunPlaylists is derived from this value, so its notice is raised here
                    // too.
                    RaisePropertyChanged(() => CanRunPlaylists);
                }
            }
        }

        /// <summary>
        /// True only when at least one playlist is open and benchmarks are enabled.
        /// </summary>
        public bool CanRunPlaylists => HasOpenPlaylists && BenchmarksEnabled;

        /// <summary>
        /// The can-execute predicates of the run, close and cancel commands read this flag.
        /// </summary>
        public bool IsPlaylistRunning
        {
            get => isPlaylistRunning;
            set
            {
                if (isPlaylistRunning != value)
                {
                    isPlaylistRunning = value;
                    RaisePropertyChanged(() => IsPlaylistRunning);
                }
            }
        }

        /// <summary>
        /// Status text holding the run's start time formatted HH:mm:ss; set when a run begins and
        /// reset to null by PlaylistsFinished.
        /// </summary>
        public string PlaylistStartTime
        {
            get => playlistStartTime;
            set
            {
                if (playlistStartTime != value)
                {
                    playlistStartTime = value;
                    RaisePropertyChanged(() => PlaylistStartTime);
                }
            }
        }

        public bool ClearResultsIfRunOk
        {
            get => clearResultsIfRunOk;
            set
            {
                if (clearResultsIfRunOk != value)
                {
                    clearResultsIfRunOk = value;
                    RaisePropertyChanged(() => ClearResultsIfRunOk);
                }
            }
        }

        #endregion

        #region Commands

        public RelayCommand OpenPlaylistCommand { get; private set; }

        public RelayCommand ClosePlaylistCommand { get; private set; }

        public RelayCommand RunPlaylistCommand { get; private set; }

        public RelayCommand RunAllPlaylistsCommand { get; private set; }

        public RelayCommand RunPlaylistItemCommand { get; private set; }

        public RelayCommand RunPlaylistFromReportCommand { get; private set; }

        public RelayCommand CancelRunningPlaylistCommand { get; private set; }

        public RelayCommand DeletePlaylistCommand { get; private set; }

        public RelayCommand CreateNewPlaylistCommand { get; private set; }

        public RelayCommand OpenReportCommand { get; private set; }

        public RelayCommand OpenAllReportsInPlaylistCommand { get; private set; }

        public RelayCommand OpenBenchmarkReportCommand { get; private set; }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Disposes each open playlist view model in turn.
        /// </summary>
        public void Clear()
        {
            foreach (var openPlaylist in OpenPlaylists)
            {
                openPlaylist.Dispose();
            }
        }

        #endregion

        #region Private Methods

        private void Load()
        {
            if (!loaded)
            {
                Clear();

                loaded = true;
            }
        }

        private void OpenPlaylist()
        {
            // Any exception from the open flow is logged and shown in the message panel under the
            // operation name instead of reaching the command.
            ExecuteSafely(OpenPlaylistInternal, "Open Regression Test");
        }

        private void AddPlaylist(Playlist playlist, string parentFolder = null, string fullFolderPath = null)
        {
            // The lambda lets the view model read clearResultsIfRunOk when it needs it rather than
            // a value taken now. Parent folder and path stay null for playlists created in the
            // panel.
            var playlistViewModel = new RegressionTestViewModel(playlist, MessagePanelViewModel, () => clearResultsIfRunOk)
            {
                ParentFolder = parentFolder,
                FullFolderPath = fullFolderPath
            };
            OpenPlaylists.Add(playlistViewModel);

            // Both properties are computed, so the change is announced here explicitly.
            RaisePropertyChanged(() => HasOpenPlaylists);
            RaisePropertyChanged(() => CanRunPlaylists);
        }

        private void ClosePlaylist(object parameter)
        {
            MessagePanelViewModel.Clear();

            // The parameter must be a RegressionTestViewModel; any other type throws
            // InvalidCastException.
            var playlistItem = (RegressionTestViewModel)parameter;

            OpenPlaylists.Remove(playlistItem);
            // The panel creates each playlist view model in AddPlaylist, so it disposes the one it
            // removes.
            playlistItem.Dispose();

            RaisePropertyChanged(() => HasOpenPlaylists);
            RaisePropertyChanged(() => CanRunPlaylists);
        }

        private void CreateNewPlaylist()
        {
            ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    MessagePanelViewModel.Clear();

                    var promptView = new PromptView();
                    promptView.ViewModel.LabelText = "Regression test name: ";
                    // The prompt accepts at most 250 characters for the name.
                    promptView.ViewModel.MaxLength = 250;

                    var uiFactory = IocContainer.Instance.Get<UIFactory>();

                    // Runs when a dialog button is clicked. A blank or whitespace name sets
                    // CanContinue to false with an error message, and whenever the dialog will not
                    // continue, the text is selected so it can be retyped.
                    EventHandler<ButtonClickEventArgs> btnClick = (s, a) =>
                    {
                        if (string.IsNullOrWhiteSpace(promptView.ViewModel.TextValue))
                        {
                            a.CanContinue = false;
                            a.ValidationMessages = new[]
                            {
                                new ValidationMessage
                                {
                                    Level = ValidationLevel.Error, Message = "The new name cannot be blank."
                                }
                            };
                        }

                        if (!a.CanContinue)
                        {
                            promptView.SelectAllInTextBox();
                        }
                    };
                    var viewResult = uiFactory.ShowModalView(promptView, "Regression Test Name", btnClick, null, null, true);

                    // A playlist is created only on a true dialog result with a non-blank name; it
                    // starts with no items and no repository folder.
                    if (viewResult && !string.IsNullOrWhiteSpace(promptView.ViewModel.TextValue))
                    {
                        Visible = true;
                        var playlist = new Playlist
                        {
                            Name = promptView.ViewModel.TextValue
                        };

                        this.AddPlaylist(playlist);
                    }
                }
            }, "Create New Regression Test");
        }

        private bool ValidateSelectedItems(RepositoryView view)
        {
            return true;
        }

        private void RunPlaylist(object parameter)
        {
            var playlist = (RegressionTestViewModel)parameter;

            RunPlaylists(new[] { playlist });
        }

        private void RunPlaylistFromReport(object parameter)
        {
            using (new QuasaRiaWaitCursor())
            {
                var playlistItemViewModel = (RegressionTestItemViewModel)parameter;

                // Pairs each item of the owning playlist with its position so the run can start at
                // the clicked item. Example: for items a, b, c, d and a click on c, the index is
                // 2, and c then d are run in that order.
                var playlistItems = playlistItemViewModel.PlaylistViewModel.PlaylistItems
                    .Select((playlistItem, index) => new
                    {
                        index,
                        playlistItem
                    });
                var playlistItemWithIndex = playlistItems.FirstOrDefault(pli => pli.playlistItem == playlistItemViewModel);
                // If the item is no longer in its playlist's list, nothing runs.
                if (playlistItemWithIndex != null)
                {
                    var itemsToRun = playlistItems.Where(pli => pli.index >= playlistItemWithIndex.index)
                        .OrderBy(pli => pli.index)
                        .Select(pli => pli.playlistItem);

                    this.RunPlaylistItems(itemsToRun);
                }
            }
        }

        private void RunPlaylistItem(object parameter)
        {
            var playlistItemViewModel = (RegressionTestItemViewModel)parameter;

            RunPlaylistItems(new[] { playlistItemViewModel });
        }

        /// <summary>
        /// Runs items chosen by one click: their results are cleared, the panel is marked running
        /// with a fresh token pair, and the work is awaited so the catch and finally blocks run
        /// after the background loop ends. The wait cursor stays until then, since the using block
        /// encloses the await.
        /// </summary>
        private async void RunPlaylistItems(IEnumerable<RegressionTestItemViewModel> items)
        {
            CancellationTokenSource runTokenSource = null;
            using (new QuasaRiaWaitCursor())
            {
                try
                {
                    items.ForEach(i => i.ClearResults());
                    IsPlaylistRunning = true;
                    PlaylistStartTime = $"Playlists started at: {DateTime.Now:HH:mm:ss}";
                    MessagePanelViewModel.Clear();

                    CreateCancellationToken();
                    // Remembers which token source this run created; the finally block compares it
                    // with the field to tell whether this run still owns the panel state.
                    runTokenSource = cancellationTokenSource;

                    //Run the playlist asynchronously
                    await RunPlaylistItemsAsync(items);
                }
                catch (AggregateException ex)
                {
                    // await rethrows the task's first exception unwrapped, so this branch sees an
                    // AggregateException only when one is thrown as such; each flattened inner
                    // exception is logged and the direct inner exceptions are shown.
                    foreach (var innerEx in ex.Flatten().InnerExceptions)
                    {
                        logger.LogError(innerEx, innerEx.Message);
                    }

                    MessagePanelViewModel.SetError(ex.InnerExceptions, null);
                }
                catch (Exception ex)
                {
                    // Covers everything else, including the cancellation exception that await
                    // raises when the task token was cancelled before the task started.
                    logger.LogError(ex, ex.Message);
                    MessagePanelViewModel.SetError(new[] { ex }, null);
                }
                finally
                {
                    // Only the run that still owns the current token source resets state. Example:
                    // run A is cancelled, which clears the fields, then run B starts with a new
                    // source; when A's task ends, A's source differs from B's, so A leaves B
                    // marked as running. If setup fails before CreateCancellationToken while idle,
                    // both sides are null and the reset still happens.
                    if (cancellationTokenSource == runTokenSource)
                    {
                        PlaylistsFinished();
                    }
                }
            }
        }

        private async Task<bool> RunPlaylistItemsAsync(IEnumerable<RegressionTestItemViewModel> playlistItemViewModels)
        {
            // Copied before the task starts because PlaylistsFinished or a newer run may null or
            // replace the field while the loop is still going; each Run call sees the token this
            // run created.
            var runThreadToken = threadCancellationToken;
            // Items run one after another inside a single task. The task token is not read inside
            // the delegate, so cancelling it only stops a task that has not yet started; stopping
            // a loop already under way relies on runThreadToken.
            return await Task.Factory.StartNew(() =>
            {
                if (playlistItemViewModels.Any())
                {
                    var firstPlaylistItemViewModel = playlistItemViewModels.First();
                    var playlist = firstPlaylistItemViewModel.PlaylistViewModel.Playlist;

                    foreach (var playlistItemViewModel in playlistItemViewModels)
                    {
                        playlistItemViewModel.Run(runThreadToken);
                    }
                }

                return true;
            }, cancellationTokenSource.Token);
        }

        private void CreateCancellationToken()
        {
            lock (synchRoot)
            {
                // A new pair per run lets an older run's finally block detect that it no longer
                // owns the panel state.
                cancellationTokenSource = new CancellationTokenSource();
                threadCancellationToken = new ThreadCancellationToken();
            }
        }

        private async Task<bool> RunPlaylistsAsync(IEnumerable<RegressionTestViewModel> playlists)
        {
            // Copied for the same reason as in RunPlaylistItemsAsync: the field may be cleared or
            // replaced while playlists are still running.
            var runThreadToken = threadCancellationToken;
            return await Task.Factory.StartNew(() =>
            {
                // Playlists run in the order given, each to its end before the next starts; a
                // throw from one skips the rest and surfaces at the await.
                foreach (var playlist in playlists)
                {
                    playlist.Run(runThreadToken);
                }

                return true;
            }, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Runs whole playlists: one from RunPlaylistCommand, or every open one from
        /// RunAllPlaylistsCommand. Unlike RunPlaylistItems, it makes the panel visible, calls
        /// ClearPreviousResults on each playlist and holds no wait cursor during the run.
        /// </summary>
        private async void RunPlaylists(IEnumerable<RegressionTestViewModel> playlists)
        {
            CancellationTokenSource runTokenSource = null;
            try
            {
                Visible = true;
                MessagePanelViewModel.Clear();
                // Results are cleared before the token pair exists, so a throw here is reported
                // with runTokenSource still null.
                playlists.ForEach(p => p.ClearPreviousResults());
                CreateCancellationToken();
                runTokenSource = cancellationTokenSource;
                IsPlaylistRunning = true;
                PlaylistStartTime = $"Playlists started at: {DateTime.Now:HH:mm:ss}";

                //Run the playlist asynchronously
                await RunPlaylistsAsync(playlists);
            }
            catch (AggregateException ex)
            {
                foreach (var innerEx in ex.Flatten().InnerExceptions)
                {
                    logger.LogError(innerEx, innerEx.Message);
                }

                MessagePanelViewModel.SetError(ex.InnerExceptions, null);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                MessagePanelViewModel.SetError(new[] { ex }, null);
            }
            finally
            {
                if (cancellationTokenSource == runTokenSource)
                {
                    PlaylistsFinished();
                }
            }
        }

        private void CancelRunningPlaylists()
        {
            lock (synchRoot)
            {
                // Both tokens are cancelled together under the lock; if no run is active, both are
                // null and only the reset below happens.
                if (threadCancellationToken != null && cancellationTokenSource != null)
                {
                    threadCancellationToken.Cancel();
                    cancellationTokenSource.Cancel();
                }
            }

            // The panel's state is reset right away rather than when the background loop finishes.
            // The awaiting run method skips PlaylistsFinished in its finally block later, because
            // its tokens have by then been cleared or replaced by a newer run.
            PlaylistsFinished();

            logger.LogDebug("Run all playlists cancelled.");
        }

        /// <summary>
        /// Clears the token pair under the lock, then tells each open playlist, not just those that
        /// ran, that the run is over, and lowers IsPlaylistRunning so the run commands' predicates
        /// allow a new run.
        /// </summary>
        private void PlaylistsFinished()
        {
            lock (synchRoot)
            {
                //Clean up
                threadCancellationToken = null;
                cancellationTokenSource = null;
            }

            OpenPlaylists.ForEach(p => p.PlaylistFinishedRunning());
            IsPlaylistRunning = false;
            PlaylistStartTime = null;
        }

        /// <summary>
        /// Wraps UI actions so any exception is logged with the operation name and shown in the
        /// message panel instead of escaping the command.
        /// </summary>
        private void ExecuteSafely(Action action, string operation)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var failMessage = "An unexpected error occurred in the regression test panel.  Operation: " + operation;
                logger.LogError(ex, failMessage);

                this.MessagePanelViewModel.SetError(new[] { ex }, failMessage);
            }
        }
        
        /// <summary>
        /// Enabled only for a non-null item that has a benchmark; an argument of any other type
        /// throws on the cast.
        /// </summary>
        private bool CanOpenBenchmarkReport(object parameter)
        {
            var result = false;

            if (parameter != null)
            {
                var playlistItemViewModel = (RegressionTestItemViewModel)parameter;
                result = playlistItemViewModel.Benchmark != null;
            }

            return result;
        }

        private void OpenBenchmarkReport(object parameter)
        {
            var playlistItemViewModel = (RegressionTestItemViewModel)parameter;

            // These args are passed where OpenReportsEventArgs is expected, so they derive from it
            // and travel through the same event.
            var args = new OpenBenchmarkReportsEventArgs
            {
                PlaylistItems = new[] { playlistItemViewModel }
            };

            OpenReports(args);
        }

        private void OpenReport(object parameter)
        {
            var playlistItemViewModel = (RegressionTestItemViewModel)parameter;

            var args = new OpenReportsEventArgs
            {
                PlaylistItems = new[] { playlistItemViewModel }
            };

            OpenReports(args);
        }

        private void OpenReports(OpenReportsEventArgs args)
        {
            // A null argument is rejected by the contract check before any change to the panel.
            Contract.RequiresNotNull(args, nameof(args));

            using (new QuasaRiaWaitCursor())
            {
                MessagePanelViewModel.Clear();
                // With no subscriber, the call only clears the message panel.
                OpenReportsRequested?.Invoke(this, args);
            }
        }

        private void OpenAllReportsInPlaylist(object parameter)
        {
            var playlistViewModel = (RegressionTestViewModel)parameter;

            // Hands over every item of the playlist in one request.
            var args = new OpenReportsEventArgs
            {
                PlaylistItems = playlistViewModel.PlaylistItems
            };

            OpenReports(args);
        }

        private bool CanOpenAllReportsInPlaylist(object parameter)
        {
            var playlistViewModel = (RegressionTestViewModel)parameter;
            // A null parameter, such as when nothing is selected, disables the command instead of
            // throwing.
            return playlistViewModel?.HasPlaylistItems ?? false;
        }

        /// <summary>
        /// Shows a repository browser rooted at the special playlists folder, with the last folder
        /// remembered under the RegressionTests preference key; on confirmation it loads the
        /// selected playlists from QuasaRia Server.
        /// </summary>
        private void OpenPlaylistInternal()
        {
            using (new QuasaRiaWaitCursor())
            {
                MessagePanelViewModel.Clear();

                var view = IocContainer.Instance.Get<RepositoryView>();

                view.ViewModel.CurrentFolderPreferenceKey = CurrentFolderKey.RegressionTests;

                var topFolder = new RepositoryFolderViewModel(
                    IocContainer.Instance.Get<SpecialRepositoryFolders>().SpecialFolder(FolderType.Playlists),
                    view.ViewModel, null);

                view.ViewModel.TopFolders = new[] { topFolder };
                view.ViewModel.SelectedFolder = topFolder;

                EventHandler<ButtonClickEventArgs> btnClick = (s, a) =>
                {
                    a.CanContinue = ValidateSelectedItems(view);
                };

                var uiFactory = IocContainer.Instance.Get<UIFactory>();
                var viewResult = uiFactory.ShowModalView(view, "Open Playlist", btnClick, null, null, true);

                if (viewResult)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        Visible = true;
                        var quasaRiaApi = IocContainer.Instance.Get<QuasaRiaServerApi>();

                        // Every playlist opened in this pass gets the selected folder's id and
                        // path.
                        var repositoryFolderId = view.ViewModel.SelectedFolder.Id.ToString();
                        var folderPath = view.ViewModel.SelectedFolderPath;

                        var validationMessages = new List<ValidationMessage>();

                        var selectedIds = view.ViewModel.SelectedItems.Select(s => s.Id.ToString());
                        var playlistDescriptorRequest = quasaRiaApi.RepositoryObjects.GetRepositoryObjectDescriptors(selectedIds, true);

                        if (playlistDescriptorRequest.ResultOk)
                        {
                            //Deserialize selected playlists
                            var playlistIds = new List<string>();

                            foreach (var playlistDescriptor in playlistDescriptorRequest.Result)
                            {
                                //Prevent the same playlist from being opened before it's closed
                                if (!OpenPlaylists.Any(p => p.Id == playlistDescriptor.Id))
                                {
                                    // Deserialization also returns warnings; each is tied to the
                                    // playlist it came from so the validation dialog can list it
                                    // under that playlist's name.
                                    var playlist = SerializedObject.Deserialize<Playlist>(playlistDescriptor.Id.ToString(),
                                        playlistDescriptor.Name, playlistDescriptor.SerializedObject,
                                        new GenericJsonSerializer<Playlist>(), out var serializationWarnings);

                                    AddPlaylist(playlist, repositoryFolderId, folderPath);

                                    serializationWarnings.ForEach(p => p.ValidatedObject = playlist);

                                    validationMessages.AddRange(serializationWarnings);

                                    // Only playlists actually opened are collected, so ones
                                    // skipped as already open do not get their last-accessed date
                                    // updated.
                                    playlistIds.Add(playlistDescriptor.Id.ToString());
                                }
                            }

                            // The server is not called when every selected playlist was already
                            // open.
                            if (playlistIds.Any())
                            {
                                quasaRiaApi.RepositoryObjects.UpdateLastAccessedDates(playlistIds);
                            }

                            //Show any validation messages
                            if (validationMessages.Any())
                            {
                                var validationView = new ValidationMessagesView(validationMessages);
                                validationView.ViewModel.NameColumnHeader = "Regression Test Name";
                                uiFactory.ShowModalView(validationView, "Validation Messages", null, null, null, false);
                            }

                        }
                        else
                        {
                            // A failed descriptor request opens nothing; the message and the
                            // request result go to the panel and the log.
                            MessagePanelWriter.SetMessageAndLog("Unable to retrieve the regression tests from QuasaRia Server.",
                                MessagePanelViewModel, playlistDescriptorRequest);
                        }

                        // Raised again here so the panel's bindings refresh even when no playlist
                        // was added.
                        RaisePropertyChanged(() => HasOpenPlaylists);
                        RaisePropertyChanged(() => CanRunPlaylists);
                    }
                }
            }
        }

        #endregion
    }
}
