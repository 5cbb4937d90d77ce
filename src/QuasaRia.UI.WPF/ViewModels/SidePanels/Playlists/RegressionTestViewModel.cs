/*
 * Wraps a Playlist for the side panel and keeps three views of its items in step: the Playlist
 * model, the observable PlaylistItems list and an Id lookup. The constructor fetches repository
 * descriptors and builds one item view model for each playlist item that still has one;
 * AddPlaylistItem and RemoveReportFromPlaylist update all three views together. Duration,
 * DurationDisplay and StatusCode are computed on each read, and item property changes are relayed
 * so bindings refresh. Commands add or remove reports, save through the server API, with Save
 * falling back to SaveAs when no folder is known, and copy results into benchmarks.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Playlists;
using QuasaRia.Core.Playlists.Playlists;
using QuasaRia.Core.Playlists.Results;
using QuasaRia.Core.Security.ClaimTypes.Playlists;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using QuasaRia.UI.WPF.Views.Repository;

namespace QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists
{
    /// <summary>
    /// Allows the user to run a collection of reports as a playlist.
    /// </summary>
    public class RegressionTestViewModel : QuasaRiaViewModel, IDisposable
    {
        public bool HasPlaylistItems
        {
            // Computed on every read and raises no change notification of its own.
            get { return PlaylistItems.Any(); }
        }
        
        public Guid Id
        {
            get
            {
                return Playlist.Id;
            }
            set
            {
                // Guid.Empty is rejected by contract. The value is written straight into the
                // Playlist, and no change notification is raised.
                Contract.RequiresNotEmpty(value, nameof(value));

                Playlist.Id = value;
            }
        }
        
        /// <summary>
        /// Holds the id of the folder the playlist was saved into, as a string; SaveAs sets it from
        /// SelectedFolder.Id. When it is blank, Save treats the playlist as never saved, and
        /// ToolTip shows the bare name.
        /// </summary>
        public string ParentFolder { get; set; }

        private string fullFolderPath;
        
        public string FullFolderPath
        {
            get => fullFolderPath;
            set
            {
                if (fullFolderPath != value)
                {
                    fullFolderPath = value;
                    RaisePropertyChanged(() => FullFolderPath);
                    // ToolTip is built from this path, so it is raised alongside it.
                    RaisePropertyChanged(() => ToolTip);
                }
            }
        }

        public string ToolTip
        {
            get
            {
                var result = new StringBuilder();

                // With ParentFolder blank the tooltip is just Name; otherwise the folder path and
                // name are joined, so FullFolderPath "Tests\Nightly" and Name "Sales" give
                // "Tests\Nightly\Sales" on Windows.
                if (string.IsNullOrWhiteSpace(ParentFolder))
                {
                    result.Append(Name);
                }
                else
                {
                    result.Append(Path.Combine(FullFolderPath, Name));
                }

                return result.ToString();
            }
        }

        public string Name
        {
            get { return Playlist.Name; }
            set
            {
                // Null and empty names are rejected by contract. The name lives only in
                // Playlist.Name, so the getter always reflects the model.
                Contract.RequiresNotNullOrEmpty(value, nameof(value));

                if (Name != value)
                {
                    Playlist.Name = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// True by default, so a playlist starts shown as expanded.
        /// </summary>
        private bool isExpanded = true;

        private RegressionTestItemViewModel selectedPlaylistItem;

        public RegressionTestItemViewModel SelectedPlaylistItem
        {
            get { return selectedPlaylistItem; }
            set
            {
                // Selection changes are detected by reference. ShowMessagePanel is raised too
                // because it reads HasMessage from the selected item.
                if (!ReferenceEquals(selectedPlaylistItem, value))
                {
                    selectedPlaylistItem = value;
                    RaisePropertyChanged(() => SelectedPlaylistItem);
                    RaisePropertyChanged(() => ShowMessagePanel);

                }
            }
        }

        private bool editingName;
        public bool EditingName
        {
            get { return editingName; }
            set
            {
                if (editingName != value)
                {
                    editingName = value;
                    RaisePropertyChanged(() => EditingName);
                }
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    RaisePropertyChanged(() => IsExpanded);
                }
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Starts at zero and adds each item's Duration, so an empty playlist gives
                // TimeSpan.Zero. Nothing is cached; PlaylistItemPropertyChanged raises this
                // property whenever an item's duration changes.
                var result = new TimeSpan();

                PlaylistItems.ForEach(i =>
                {
                    result += i.Duration;
                });

                return result;
            }
        }

        public string DurationDisplay
        {
            get 
            {
                // Hidden (null) when the total is zero or less, or when the aggregate status is
                // NotRun, which happens as soon as any single item has not run.
                if (Duration.TotalMilliseconds <= 0
                    || StatusCode == StatusCode.NotRun)
                {
                    return null; 
                }

                return $"(Total duration: {Duration.ToSecondsString()})";
            }
        }
        
        /// <summary>
        /// The first status in this list that any item has wins. For example, one RunWithErrors item
        /// and nine RunOK items give RunWithErrors, and one NotRun item outranks everything
        /// else.
        /// </summary>
        public StatusCode StatusCode
        {
            get
            {
                // Each entry in turn costs one scan of the items, so a read can scan the list up
                // to nine times. PlaylistItemDeleted is not ranked here, so deleted items never
                // decide the result while any other item holds a listed status.
                var coresToCheck = new[] { StatusCode.NotRun, StatusCode.Running, StatusCode.RunWithErrors, StatusCode.FormattingDifferent, StatusCode.ValidationMessagesChanged, StatusCode.ColumnsDifferent, StatusCode.DataDifferent, StatusCode.HierarchyDifferent, StatusCode.RunOK };

                foreach (var statusCode in coresToCheck)
                {
                    if (PlaylistItems.Any(i => i.StatusCode == statusCode))
                    {
                        return statusCode;
                    }
                }

                // Reached only when no item holds a listed status, which includes an empty
                // playlist; that case falls through to RunOK.
                if (PlaylistItems.Any())
                {
                    // PlaylistItemDeleted is returned only when every item is deleted. A mix of
                    // deleted items and items with unlisted statuses still gives RunOK.
                    if (PlaylistItems.All(i => i.StatusCode is StatusCode.PlaylistItemDeleted))
                    {
                        return StatusCode.PlaylistItemDeleted;
                    }
                }
                
                return StatusCode.RunOK;
            }
        }

        public RelayCommand AddReportToPlaylistCommand { get; private set; }
        public RelayCommand RemoveReportCommand { get; private set; }
        public RelayCommand SavePlaylistCommand { get; private set; }
        public RelayCommand SavePlaylistAsCommand { get; private set; }
        public RelayCommand SetReportResultAsBenchmarkCommand { get; private set; }
        public RelayCommand SetPlaylistResultAsBenchmarkCommand { get; private set; }
        
        public Playlist Playlist { get; private set; }

        public bool ShowMessagePanel
        {
            // False when nothing is selected.
            get { return SelectedPlaylistItem?.HasMessage ?? false; }
        }

        /// <summary>
        /// Receives errors from ExecuteSafely and from failed loads and saves. It is set to null by
        /// Dispose.
        /// </summary>
        private MessagePanelViewModel MessagePanelViewModel { get; set; }

        public ObservableCollection<RegressionTestItemViewModel> PlaylistItems { get; } = new ObservableCollection<RegressionTestItemViewModel>();

        /// <summary>
        /// Mirrors PlaylistItems keyed by ItemId and is kept in step by AddPlaylistItem and
        /// RemoveReportFromPlaylist. The indexer assignment means a second item with the same
        /// ItemId replaces the lookup entry, while both items stay in the list.
        /// </summary>
        private Dictionary<Guid, RegressionTestItemViewModel> playlistItemsById = new Dictionary<Guid, RegressionTestItemViewModel>();

        /// <summary>
        /// Passed unchanged to every item view model created here. The constructor does not check
        /// it for null.
        /// </summary>
        public Func<bool> ClearResultsIfRunOk
        {
            get; internal set;
        } 
        
        public RegressionTestViewModel(Playlist playlist, MessagePanelViewModel messagePanelViewModel, Func<bool> clearResultsIfRunOk)
        {
            Contract.RequiresNotNull(playlist, nameof(playlist));
            Contract.RequiresNotNull(messagePanelViewModel, nameof(messagePanelViewModel));

            Playlist = playlist;
            MessagePanelViewModel = messagePanelViewModel;
            ClearResultsIfRunOk = clearResultsIfRunOk;

            var quasaRiaServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();

            // Descriptors are requested in a single call for all item ids, converted to strings.
            var itemIds = playlist.PlaylistItems.Select(pli => pli.ItemId.ToString());

            var playlistItemDescriptorsResult = quasaRiaServerApi.RepositoryObjects.GetRepositoryObjectDescriptors(itemIds, true);

            if (playlistItemDescriptorsResult.ResultOk)
            {
                // Keyed by descriptor Id, so each playlist item below can be matched to its
                // descriptor while the playlist's own item order is kept.
                var playlistItemDescriptorsById = playlistItemDescriptorsResult.Result.ToUniqueDictionary(d => d.Id);
                    
                foreach (var playlistItem in playlist.PlaylistItems)
                {
                    // An item with no matching descriptor gets no view model and is only logged at
                    // debug level.
                    if (playlistItemDescriptorsById.TryGetValue(playlistItem.ItemId, out var descriptor))
                    {
                        AddPlaylistItem(playlistItem, descriptor);
                    }
                    else
                    {
                        IocContainer.Instance.Get<IOldLogger>().Debug<RegressionTestViewModel>($"Cannot add playlist item '{playlistItem.ItemId} as it as been removed from the repository.", null);
                    }
                }
            }
            else
            {
                // When the lookup fails, the playlist shows no items and the error goes to the
                // message panel, but the commands below are still created.
                MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the playlist items.", MessagePanelViewModel, playlistItemDescriptorsResult);
            }

            var claimTypes = new PlaylistClaimTypes();
            
            // Adding, removing and saving use the Unsecured claim. The two benchmark commands need
            // their own claims and also have CanExecute predicates.
            AddReportToPlaylistCommand = new RelayCommand("Add Report To Playlist", claimTypes.Unsecured, p => AddReportToPlaylist());
            RemoveReportCommand = new RelayCommand("Remove Report From Playlist", claimTypes.Unsecured, p => RemoveReportFromPlaylist(p));

            SavePlaylistCommand = new RelayCommand("Save Playlist", claimTypes.Unsecured, p => Save());
            SavePlaylistAsCommand = new RelayCommand("Save Playlist As", claimTypes.Unsecured, p => SaveAs());

            SetReportResultAsBenchmarkCommand = new RelayCommand("Save Report Result As Benchmark", claimTypes.SaveReportResultAsBenchmark, p => SaveReportResultAsBenchmark(), p => CanSaveReportResultAsBenchmark());
            SetPlaylistResultAsBenchmarkCommand = new RelayCommand("Save Playlist Result As Benchmark", claimTypes.SavePlaylistResultAsBenchmark, p => SavePlaylistResultAsBenchmark(), p => CanSavePlaylistResultAsBenchmark());
        }

        public RegressionTestItemViewModel GetPlaylistItem(Guid itemId)
        {
            // Returns null for an id that is not in the lookup. Guid.Empty is rejected by contract
            // first.
            Contract.RequiresNotEmpty(itemId, nameof(itemId));

            RegressionTestItemViewModel result = null;

            playlistItemsById.TryGetValue(itemId, out result);

            return result;
        }

        public void ClearPreviousResults()
        {
            // An exception from one item stops the loop, leaving later items uncleared.
            // ExecuteSafely then logs it and shows it in the panel.
            ExecuteSafely(() =>
                          {
                              PlaylistItems.ForEach(p =>
                              {
                                  p.ClearResults();
                              });
                          } );
        }

        // It will be the responsibility of the parent to also call the IDisposable on the messagePanelViewModel and clearResultsIfRunOk.
        private bool disposed;
        public void Dispose()
        {
            // The disposed flag makes repeated calls do nothing.
            if  (!disposed)
            {
                // A copy of the list is iterated because each removal takes the item out of
                // PlaylistItems. Each removal also unsubscribes, removes the item from Playlist
                // and disposes it.
                PlaylistItems.ToList().ForEach(vm => RemoveReportFromPlaylist(vm));

                ClearResultsIfRunOk = null;
                MessagePanelViewModel = null;
                Playlist = null;
                
                disposed = true;
            }
        }

        public void PlaylistFinishedRunning()
        {
            // Item messages are read only through ShowMessagePanel, and
            // PlaylistItemPropertyChanged does not relay them, so this is raised once the run
            // ends.
            RaisePropertyChanged(() => ShowMessagePanel);
        }

        public void Run(ThreadCancellationToken threadCancellationToken)
        {
            // Items run one after another in list order on the caller's thread. The token is
            // handed to each item, and this loop itself never checks it.
            foreach (var pli in PlaylistItems)
            {
                pli.Run(threadCancellationToken);
            }
        }

        private void AddReportToPlaylist()
        {
            ExecuteSafely(() =>
            {
                // The picker is limited to the Reports, UserReports and UserData top folders and
                // opens in the folder remembered under the RegressionTests preference key.
                var view = IocContainer.Instance.Get<RepositoryView>();
                view.ViewModel.CurrentFolderPreferenceKey = CurrentFolderKey.RegressionTests;
                view.ViewModel.TopFolders = IocContainer.Instance.Get<SharedClientServices.SpecialFolders.SpecialRepositoryFolders>()
                    .SpecialFolders(new[] { Core.Repository.Folders.FolderType.Reports, Core.Repository.Folders.FolderType.UserReports, Core.Repository.Folders.FolderType.UserData })
                    .Select(f => new RepositoryFolderViewModel(f, view.ViewModel, null)).ToList();

                QuasaRiaViewModel.ValidateDelegate validate = () =>
                {
                    var validationResults = new List<ValidationMessage>();

                    // Blocks the dialog from closing until at least one item is selected.
                    if (view.ViewModel.SelectedItems.Count() < 1)
                    {
                        validationResults.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = "Please select a report."});
                    }

                    return validationResults;
                };

                if (IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Add Report To Playlist", validate))
                {
                    var quasaRiaServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();

                    // Each selected report is fetched on its own, so one failed lookup skips only
                    // that report.
                    foreach (RepositoryAttributesViewModel selectedReport in view.ViewModel.SelectedItems)
                    {
                        var getResult = quasaRiaServerApi.RepositoryObjects.GetRepositoryObjectDescriptor(selectedReport.Id.ToString(), true);

                        if (getResult.ResultOk)
                        {
                            var playlistItem = new PlaylistItem { ItemId = selectedReport.Id };

                            AddPlaylistItem(playlistItem, getResult.Result);
                        }
                        else
                        {
                            // A result that is not OK but has no errors is skipped without any
                            // message.
                            if (getResult.HasErrors)
                            {
                                MessagePanelWriter.SetMessageAndLog($"An unexpected error occurred while fetching the report named \"{selectedReport.Name}\".", MessagePanelViewModel, getResult);
                            }
                        }
                    }
                }
            });
        }

        private void AddPlaylistItem(PlaylistItem playlistItem, RepositoryObjectDescriptorModel descriptor)
        {
            // Order matters here: the model gets the item first, then the handler is attached
            // before the item joins the observable list, so changes raised once it is visible are
            // relayed. The Id lookup is updated last.
            var result = new RegressionTestItemViewModel(this, playlistItem, descriptor, ClearResultsIfRunOk);

            Playlist.AddPlaylistItem(playlistItem);

            result.PropertyChanged += PlaylistItemPropertyChanged;
            PlaylistItems.Add(result);
            
            playlistItemsById[result.ItemId] = result;
        }
        
        private void RemoveReportFromPlaylist(object parameter)
        {
            ExecuteSafely(() =>
            {
                // The parameter must be a RegressionTestItemViewModel. Any other type makes the
                // cast throw, and ExecuteSafely catches it.
                var playlistItem = (RegressionTestItemViewModel)parameter; 
                // The handler is detached before Dispose, so the disposed item no longer raises
                // into this view model.
                playlistItem.PropertyChanged -= PlaylistItemPropertyChanged;

                Playlist.RemovePlaylistItem(playlistItem.ItemId);
                        
                PlaylistItems.Remove(playlistItem);

                playlistItemsById.Remove(playlistItem.ItemId);
                playlistItem.Dispose();

                // Raised here because removing an item changes the aggregate without any item
                // raising its own StatusCode.
                RaisePropertyChanged(() => StatusCode);
            });
        }

        private void PlaylistItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (RegressionTestItemViewModel)sender;

            // Only Duration and StatusCode are relayed. Other item properties, such as HasMessage,
            // are not.
            switch (e.PropertyName)
            {
                case nameof(RegressionTestItemViewModel.Duration):
                    RaisePropertyChanged(() => Duration);
                    RaisePropertyChanged(() => DurationDisplay);
                    break;
                case nameof(RegressionTestItemViewModel.StatusCode):
                    RaisePropertyChanged(() => StatusCode);
                    break;
            }
        }

        private void Save()
        {
            if (string.IsNullOrWhiteSpace(ParentFolder))
            {
                // This is a new report (never been saved before) so do a save as now instead.
                SaveAs();
                return;
            }

            using (new QuasaRiaWaitCursor())
            {
                // The work runs on a task, but Wait blocks the caller until it finishes, under the
                // wait cursor. ExecuteSafely inside the task catches exceptions, so they are
                // logged and shown rather than surfacing from Wait.
                Task.Factory.StartNew(() =>
                {
                    ExecuteSafely(() =>
                                    {
                                        PlaylistItems.ForEach(pli =>
                                      {
                                          // Every item's benchmark is saved before the playlist
                                          // itself is saved to ParentFolder.
                                          pli.SaveBenchmark();
                                      });

                                        var quasaRiaServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();

                                        var result = quasaRiaServerApi.RepositoryObjects.Save(ParentFolder, Playlist);

                                        if (result.HasErrors)
                                        {
                                            MessagePanelWriter.SetMessageAndLog("An error occurred while saving the playlist.", MessagePanelViewModel, result);
                                        }
                                    });
                }).Wait();
            }
        }

        private void SaveAs()
        {
            ExecuteSafely(() =>
            {
                var view = IocContainer.Instance.Get<SaveRepositoryObjectView>();

                view.ViewModel.CurrentFolderPreferenceKey = CurrentFolderKey.RegressionTests;

                var regressionTestsFolder = new RepositoryFolderViewModel(IocContainer.Instance.Get<SharedClientServices.SpecialFolders.SpecialRepositoryFolders>().SpecialFolder(Core.Repository.Folders.FolderType.RegressionTests),
                                                                          view.ViewModel.RepositoryViewModel,
                                                                          null);

                view.ViewModel.TopFolders = new[] { regressionTestsFolder };
                view.ViewModel.Name = Name;
                    
                bool overwrite = false;
                RepositoryAttributesViewModel existingReportWithSameName = null;

                // Runs on each dialog button click. CanContinue set to false keeps the dialog
                // open, and the captured overwrite and existingReportWithSameName values are read
                // once it closes.
                var buttonClickHandler = new EventHandler<ButtonClickEventArgs>((s, a) =>
                                       {
                                           a.CanContinue = ValidateSaveAsSelections(view, ref overwrite, ref existingReportWithSameName);
                                       });

                if (IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Save Playlist As", buttonClickHandler, null))
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        view.ViewModel.SaveCurrentFolder();

                        // No same-named entry gives a fresh Id, so a new object is saved. A
                        // same-named entry with a confirmed overwrite takes that entry's Id, so
                        // the save replaces it. A same-named entry with this playlist's own Id
                        // keeps the current Id, because the validation asked nothing and overwrite
                        // stayed false.
                        if (existingReportWithSameName == null)
                        {
                            Id = Guid.NewGuid();
                        }
                        else
                        {
                            if (overwrite)
                            {
                                Id = existingReportWithSameName.Id;
                            }
                        }

                        view.ViewModel.SaveCurrentFolder();

                        // Name and folder are updated before Save. ParentFolder is now a non-blank
                        // Guid string, so Save saves directly instead of going back into SaveAs.
                        Name = view.ViewModel.Name;
                        ParentFolder = view.ViewModel.SelectedFolder.Id.ToString();
                        FullFolderPath = view.ViewModel.RepositoryViewModel.SelectedFolderPath;

                        Save();
                    }
                }
            });
        }

        private bool ValidateSaveAsSelections(SaveRepositoryObjectView view, ref bool overwrite, ref RepositoryAttributesViewModel existingPlaylistWithSameName)
        {
            // Returning false keeps the dialog open. The checks run in order: blank name, then
            // leading or trailing whitespace, then a name clash in the selected folder.
            bool result = true;

            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            var playlistName = view.ViewModel.Name;

            if (string.IsNullOrWhiteSpace(playlistName))
            {
                uiFactory.ShowMessageBox("Please enter a name for the playlist.", "Name Missing", MessageBoxButton.OK, MessageBoxImage.Error);
                result = false;
            }
            else if (playlistName.Trim() != playlistName)
            {
                uiFactory.ShowMessageBox("Please do not include spaces at the start or end of the name of the report.", "Name Invalid", MessageBoxButton.OK, MessageBoxImage.Error);
                result = false;
            }
            else
            {
                // Names are compared ignoring case, so "Sales" matches an existing "sales". Only
                // RepositoryObjectViewModel children are compared, and this reference is assigned
                // even when the match is this playlist itself.
                existingPlaylistWithSameName = view.ViewModel.RepositoryViewModel.SelectedFolder.Children.OfType<RepositoryObjectViewModel>().FirstOrDefault(f => f.Name.Equals(playlistName, StringComparison.OrdinalIgnoreCase));

                // A match with this playlist's own Id is accepted without asking. Otherwise the
                // dialog continues only if the user answers Yes.
                if (existingPlaylistWithSameName != null && existingPlaylistWithSameName.Id != Id)
                {
                    var messageBoxResult = uiFactory.ShowMessageBox($"An existing report named \"{playlistName}\" already exists.  Do you want to overwrite it?", "Confirm Replace", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    overwrite = messageBoxResult == MessageBoxResult.Yes;

                    result = overwrite;
                }
            }

            return result;
        }

        private bool CanSavePlaylistResultAsBenchmark()
        {
            // All returns true for an empty list, so an empty playlist enables this command.
            return PlaylistItems.All(p => p.HasResult);
        }

        private void SavePlaylistResultAsBenchmark()
        {
            ExecuteSafely(() =>
                          {
                              using (new QuasaRiaWaitCursor())
                              {
                                  // Copies each item's current Result into its benchmark.
                                  foreach (var pli in PlaylistItems.Where(p => p.HasResult))
                                  {
                                      // Note that we don't save the benchmark here because that is taken care of by the test result viewmodel itself.
                                      pli.SetBenchmark(pli.Result);
                                  }
                              }
                          });
        }

        private bool CanSaveReportResultAsBenchmark()
        {
            // False when nothing is selected.
            return SelectedPlaylistItem?.HasResult ?? false;
        }

        private void SaveReportResultAsBenchmark()
        {
            ExecuteSafely(() =>
                          {
                              using (new QuasaRiaWaitCursor())
                              {
                                  // Note that we don't save the benchmark here because that is taken care of by the test result viewmodel itself.
                                  SelectedPlaylistItem.SetBenchmark(SelectedPlaylistItem.Result);
                              }
                          });
        }

        private void ExecuteSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Frame 1 is the method that called ExecuteSafely, and its name is put into the
                // logged and displayed message.
                var callingMethod = new StackFrame(1, true).GetMethod().Name;

                var message = $"An unexpected error occurred during operation: {callingMethod}";

                IocContainer.Instance.Get<IOldLogger>().Error<RegressionTestViewModel>(message, ex);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }
    }
}
