/*
 * Shows a modal library browser for a report and merges the objects the user newly subscribes to
 * into a caller's collection. The constructor takes the RepositoryViewModel created by the
 * embedded repository view, switches off import/export, copy/paste and renaming, hides its folder
 * tree, and routes its item double-clicks to the LibraryViewModel. ViewLibraryForSubsystem
 * resolves a LibraryView, loads it through SetReport and shows it. On a true result it clones each
 * newly subscribed object, wraps it through the callbacks in SubsystemLibraryArgs, replaces or
 * adds it in the collection, and starts change tracking. Dispose detaches the double-click
 * handler.
 */
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.Views.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Library
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    public partial class LibraryView : UserControl, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryView"/> class.
        /// </summary>
        public LibraryView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates repositoryView; the cast assumes
            // that view already holds a RepositoryViewModel as its DataContext.
            ViewModel.RepositoryViewModel = (ViewModels.Repository.RepositoryViewModel)repositoryView.DataContext;
            ViewModel.RepositoryViewModel.CanImportExport = false;
            ViewModel.RepositoryViewModel.CanCopyPaste = false;
            ViewModel.RepositoryViewModel.CanRenameObjects = false;
            repositoryView.ItemDoubleClicked += ViewModel.OnItemDoubleClicked;
            ViewModel.RepositoryViewModel.FolderTreeVisible = false;
            this.DataContext = ViewModel;
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public LibraryViewModel ViewModel { get; } = new LibraryViewModel();

        #region Public

        public static bool ViewLibraryForSubsystem<T, K>(SubsystemLibraryArgs<T, K> args)
        {
            bool modified = false;
            // The single provider from args is wrapped in a one-element array to match what
            // SetReport takes.
            LibraryObjectProvider[] libraryObjectProviders = new[] { args.LibraryObjectProvider };

            LibraryView libraryView = IocContainer.Instance.Get<LibraryView>();
            libraryView.ViewModel.SetReport(args.Report, args.GetAvailableObjectsFunc, libraryObjectProviders, true);

            // Blocks until the modal view closes; only a true result runs the merge below.
            bool refresh = IocContainer.Instance.Get<UIFactory>().ShowModalView(libraryView, "View Library", null, null, null, true, ResizeMode.CanResize);
            if (refresh)
            {
                using (new QuasaRiaWaitCursor())
                {
                    // modified becomes true whenever the dialog returned true, even if nothing was
                    // newly subscribed. The dictionary built next keys existing items by Name,
                    // skipping items that are not ILibraryObjectViewModel or whose name is blank;
                    // ToDictionary throws if two kept items share a name.
                    modified = true;

                    // Get previous objects.
                    Dictionary<string, ILibraryObjectViewModel> prevObjects = args.Collection.OfType<ILibraryObjectViewModel>().Where((vm) => !String.IsNullOrWhiteSpace(vm.Name)).ToDictionary((vm) => vm.Name);

                    // Need to add the new objects.
                    List<ILibraryObjectViewModel> updatedObjects = new List<ILibraryObjectViewModel>();
                    // One event-args object, carrying the report and the current security info, is
                    // shared by the reset of every clone.
                    ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                    OlapResetNonPersistablesEventArgs eventArgs = new OlapResetNonPersistablesEventArgs(args.Report, securityInfo);
                    // Only objects flagged IsNewlySubscribed are merged, and each is cloned so
                    // that the view models added below wrap a copy rather than the library view's
                    // own object.
                    foreach (var avm in libraryView.ViewModel.AvailableLibraryObjects.Where((vm) => vm.IsNewlySubscribed))
                    {
                        // The cast requires every subscribed library object to implement
                        // ICloneable.
                        var clone = ((ICloneable)avm.LibraryObject).Clone();
                        // This is necessary so that plugin types in the clone get set correctly
                        LibraryPlugin.ResetLibraryObjectNonPersistables((ILibraryObject)clone, eventArgs);
                        var viewModel = (ILibraryObjectViewModel)args.CreateViewModelFunc((ILibraryObject)clone);
                        // A null from CreateViewModelFunc skips the object, which is then neither
                        // added nor tracked.
                        if (viewModel != null)
                        {
                            viewModel.IsSubscribedFromLibrary = true;
                            updatedObjects.Add(viewModel);
                            // Matching is by Name. For example, a re-subscribed object named Sales
                            // removes the old Sales item, and the new one is appended at the end
                            // of the collection.
                            if (prevObjects.TryGetValue(viewModel.Name, out ILibraryObjectViewModel prevViewModel))
                            {
                                var prevObject = (K)prevViewModel;
                                // Whether the old item was selected is read before it is removed,
                                // so the replacement can take over that selection.
                                bool isSelected = prevObject.Equals(args.SelectedObjectFunc());
                                args.Collection.Remove(prevObject);
                                args.Collection.Add((K)viewModel);

                                // We need to select the new one if prev one was selected.
                                if (isSelected)
                                {
                                    args.SetSelectedObjectAction((K)viewModel);
                                }
                            }
                            else
                            {
                                // A brand-new object is selected at once; when several are merged,
                                // each later selection overrides the earlier one.
                                args.Collection.Add((K)viewModel);
                                args.SetSelectedObjectAction((K)viewModel);
                            }
                        }
                    }

                    // Start tracking new objects changes.
                    args.LibraryChangeTracker.TrackChanges(updatedObjects);

                    // Refresh plugin.
                    args.Report.PluginManager.GetIfExists<LibraryPlugin>()?.CheckSubscribedObjectsInRepository();
                }
            }

            // True exactly when the dialog returned true; change tracking and the plugin's
            // subscription check have then run over the merged view models.
            return modified;
        }

        /// <summary>
        /// Dispose data.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // Removes the handler the constructor attached; the disposed flag makes later
                // calls do nothing.
                repositoryView.ItemDoubleClicked -= ViewModel.OnItemDoubleClicked;
                disposed = true;
            }
        }

        /// <summary>
        /// Bundles the caller's collection of K items with the callbacks ViewLibraryForSubsystem
        /// uses to build a view model from a cloned library object and to read and set the
        /// selection.
        /// </summary>
        public class SubsystemLibraryArgs<T, K>
        {
            /// <summary>
            /// Items are removed from and appended to this collection directly; only items that are
            /// ILibraryObjectViewModel with a non-blank Name can be replaced.
            /// </summary>
            public ObservableCollection<K> Collection { get; set; }
            public LibraryObjectProvider LibraryObjectProvider { get; set; }
            public OlapReport Report { get; set; }
            public LibraryChangeTracker LibraryChangeTracker { get; set; }
            public Func<IEnumerable<AvailableLibraryObjectViewModel>> GetAvailableObjectsFunc { get; set; }
            /// <summary>
            /// The result is cast to ILibraryObjectViewModel, and returning null skips the object.
            /// </summary>
            public Func<ILibraryObject, K> CreateViewModelFunc { get; set; }
            public Func<K> SelectedObjectFunc { get; set; }
            public Action<K> SetSelectedObjectAction { get; set; }
        }
        #endregion Public

        /// <summary>
        /// Handle the item double click and execute the add object to library command, if it can be executed.
        /// </summary>
        /// <param name="sender">The object firing the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnAvailableItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // CanExecute is checked first, so a double-click does nothing while the command is
            // unavailable.
            if (ViewModel.AddObjectToLibraryCommand.CanExecute(null))
            {
                ViewModel.AddObjectToLibraryCommand.Execute(null);
            }
        }

        private bool disposed;
    }
}
