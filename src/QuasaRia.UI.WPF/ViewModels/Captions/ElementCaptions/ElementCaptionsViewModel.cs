/*
 * Edits the element captions of an OLAP report: a list of captions for dimensions or members, each
 * shown with its own text. SetReport must be called first. It loads clones of the report's
 * captions, records which schema elements they resolved to and starts a library change tracker.
 * The user then edits the list by adding, removing, reordering, cutting, copying and pasting
 * captions, and by picking dimensions. Validate checks the list, and Save writes library changes
 * and then the captions back to the report. Save also raises a captions-changed event that carries
 * the new caption for each element, and the restored caption for each element whose caption was
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions.Elements;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using QuasaRia.UI.WPF.Views.Library;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions
{
    public class ElementCaptionsViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Tags the data this view model puts on the clipboard, so that paste is only enabled for
        /// content copied from this kind of list.
        /// </summary>
        private const string ClipboardIdentifier = "FCElementCaptions";

        /// <summary>
        /// Set by SetReport. Commands that create captions, open the library or paste use it, so
        /// they expect SetReport to have run.
        /// </summary>
        private OlapReport report;

        /// <summary>
        /// Schema elements that had a resolvable caption when the report was loaded. Save compares
        /// this list with the elements still captioned, to find captions that were removed and must
        /// be reset to their default.
        /// </summary>
        private List<OlapElement> originalCaptionElements = new List<OlapElement>();

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public ObservableCollection<OlapElementCaptionViewModel> Captions { get; } = new ObservableCollection<OlapElementCaptionViewModel>();

        /// <summary>
        /// A lazy query over Captions: it is evaluated again each time it is enumerated, so callers
        /// that change Captions while using it take a snapshot first.
        /// </summary>
        public IEnumerable<OlapElementCaptionViewModel> SelectedCaptions
        {
            get { return Captions.Where(c => c.IsSelected); }
        }

        /// <summary>
        /// Dimensions offered in the dimension picker. SetReport fills it without variable
        /// dimensions and sorts it by caption.
        /// </summary>
        public ObservableCollection<Dimension> ReportDimensions { get; } = new ObservableCollection<Dimension>();

        public ElementCaptionsViewModel()
        {
            // Every command below is built with the unsecured claim type, so none of them is
            // limited by a security claim.
            string unsecured = new ClaimTypes().Unsecured;

            AddNewDimensionCaptionCommand = new RelayCommand("Add Dimension Caption",
                unsecured,
                p => AddNewDimensionCaption());

            AddNewMemberCaptionCommand = new RelayCommand("Add New Member Caption",
                unsecured,
                p => AddNewMemberCaption());

            RemoveElementCaptionCommand = new RelayCommand("Remove Caption",
                unsecured,
                p => RemoveElementCaption(p));

            SelectDimensionCommand = new RelayCommand("Selecte Dimension",
                unsecured,
                p => SelectDimension(p),
                p => HasSelectedCaption);

            ViewLibraryCommand = new RelayCommand("View Library",
                unsecured,
                p => ViewLibrary());

            MoveCaptionUpCommand = new RelayCommand(
                "Move Up",
                unsecured,
                p => MoveCaptionUp(),
                p => CanMoveCaptionUp());

            MoveCaptionDownCommand = new RelayCommand(
                "Move Up",
                unsecured,
                p => MoveCaptionDown(),
                p => CanMoveCaptionDown());

            new ClaimTypes();

            CutCommand = new RelayCommand("Cut",
                unsecured,
                p => Cut(),
                p => CanCut());

            CopyCommand = new RelayCommand("Copy",
                unsecured,
                p => Copy(),
                p => CanCopy());

            PasteCommand = new RelayCommand("Paste",
                unsecured,
                p => Paste(),
                p => CanPaste());

            // Connects the cut, copy and paste commands to the clipboard helper's command bindings
            // for this view model.
            ClipboardHelper.RegisterCommandBindings(this, CutCommand, CopyCommand, PasteCommand);
        }

        public void SetReport(OlapReport report)
        {
            ExecuteSafely(() =>
            {
                // Runs inside ExecuteSafely, so a null report is logged and shown in the message
                // panel instead of being thrown.
                Contract.RequiresNotNull(report, nameof(report));

                this.report = report;

                Captions.Clear();

                // A report without the captions plugin loads an empty caption list. The available
                // dimensions are still loaded below.
                if (report.PluginManager.Exists<CaptionsPlugin>())
                {
                    var reportCaptions = report.PluginManager.Get<CaptionsPlugin>().ElementCaptions;

                    foreach (var caption in reportCaptions)
                    {
                        // Resolves the caption's key against the report's schema and cube.
                        // Captions whose element no longer resolves are logged and left out, so
                        // the next Save drops them from the report.
                        var element = caption.ElementCaptionKey.GetElement(report.Schema, report.CubeUniqueName);

                        if (element == null)
                        {
                            IocContainer.Instance.Get<ILogger<ElementCaptionsViewModel>>().LogWarning("Olap element for element caption cannot be found in the schema.  This could happen if a dimension was removed from the catalog or if a member was removed from the database.  This could also happen if the dimension or member was hidden using the Available Dimensions or Available Members features.  The element caption will be removed.");
                            continue;
                        }

                        // Edits are made on a clone, so the plugin's own caption objects stay
                        // unchanged until Save replaces the list.
                        var viewModel = OlapElementCaptionViewModel.Create((ElementCaption)caption.Clone(), report);
                        Captions.Add(viewModel);
                        originalCaptionElements.Add(element);
                    }
                }

                ReportDimensions.Clear();
                var availableDimensions = report.AvailableDimensions();
                // Variable dimensions (member-set and constant) are excluded, so they cannot be
                // picked as a caption target.
                availableDimensions = availableDimensions.Where(d => !(d is MemberSetVariableDimension) && !(d is ConstantVariableDimension));
                ReportDimensions.AddRange(availableDimensions.OrderBy(d => d.Caption));

                // Selects the first caption. If the list is empty, this is null, and the
                // select-dimension command is disabled.
                SelectedCaption = Captions.FirstOrDefault();

                // We want to be able to track changes and mark those items as saved upon completion not when they are loaded the very first time
                libraryChangeTracker = new LibraryChangeTracker(report);
                libraryChangeTracker.TrackChanges(Captions.OfType<ILibraryObjectViewModel>());
            });
        }

        private OlapElementCaptionViewModel selectedCaption;

        public OlapElementCaptionViewModel SelectedCaption
        {
            get { return selectedCaption; }
            // HasSelectedCaption is raised together with SelectedCaption because it drives whether
            // SelectDimensionCommand can run.
            set
            {
                if (selectedCaption != value)
                {
                    selectedCaption = value;
                    RaisePropertyChanged(() => SelectedCaption);
                    RaisePropertyChanged(() => HasSelectedCaption);
                }
            }
        }

        public bool HasSelectedCaption
        {
            get
            {
                return selectedCaption != null;
            }
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();

            // Any messages gathered before an exception are still returned. The exception itself
            // appears in the message panel instead.
            ExecuteSafely(() =>
            {
                foreach (var caption in Captions)
                {
                    messages.AddRange(caption.Validate());
                }

                // The duplicate check runs only when no caption reported its own problem. This
                // avoids comparing elements of captions that are still incomplete.
                if (!messages.Any())
                {
                    // Unique names are compared ignoring case. For example, captions for
                    // "[Region]" and "[REGION]" produce a single warning that lists the name once,
                    // because of the Distinct call.
                    var duplicates = Captions.Select(c => c.Element.UniqueName).FindDuplicates(StringComparison.OrdinalIgnoreCase);

                    if (duplicates.Any())
                    {
                        var duplicateNames = duplicates.Distinct().JoinNonNullOrWhitespace(", ");
                        messages.Add(new ValidationMessage() { Level = ValidationLevel.Warning, Message = $"There are multiple captions defined for the following elements: {duplicateNames}." });
                    }
                }
            });

            return messages.AsEnumerable();
        }

        private LibraryChangeTracker libraryChangeTracker;

        public bool Save()
        {
            var success = true;
            var completed = ExecuteSafely(() =>
            {
                // Library subscriptions and changes are handled first. If any of them fails, the
                // failures are shown as a warning, and the report's captions and the event are
                // left untouched.
                var saveFailures = libraryChangeTracker.HandleChanges(Captions.OfType<ILibraryObjectViewModel>(), MessagePanelViewModel, LibraryObjectProvider.Shared);
                if (saveFailures.Any())
                {
                    var errors = saveFailures.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);
                    MessagePanelViewModel.SetWarning(errors);
                    success = false;
                    return;
                }

                // Holds clones of the captioned elements with their caption override applied. The
                // removed-caption check below compares the originally loaded elements against
                // these clones.
                var caplist = new UniqueList<OlapElement>();

                var reportCaptions = new List<ElementCaption>();
                var elementCaptions = new Dictionary<OlapElement, string>();
                foreach (var vm in Captions)
                {
                    reportCaptions.Add(vm.ElementCaption);

                    var element = (OlapElement)vm.Element.Clone();
                    element.SetCaptionOverride(vm.Caption);

                    caplist.Add(element);

                    // Keyed by element, so when two captions target the same element, the later
                    // caption in list order wins.
                    elementCaptions[element] = vm.Caption;
                }

                // Replaces the plugin's whole caption list with the edited captions, in their
                // current order.
                report.PluginManager.Get<CaptionsPlugin>().SetElementCaptions(reportCaptions);

                // Finds elements that were captioned at load time but are not captioned now. This
                // relies on OlapElement equality between the loaded elements and the clones.
                var changes = originalCaptionElements.Except(caplist);
                // We essentially want to remove the Caption from the OlapElement and reset it using the Properties or member formlua.

                foreach (var dimension in changes.OfType<Dimension>())
                {
                    // A dimension whose caption was removed gets its schema caption back in the
                    // event data.
                    var reportDim = report.Schema.GetDimension(report.CubeUniqueName, dimension.UniqueName);
                    elementCaptions[reportDim] = reportDim.Caption;
                }

                foreach (var member in changes.OfType<Member>())
                {
                    // A member whose caption was removed gets its evaluated default caption back.
                    // Members that the schema no longer returns are skipped.
                    var reportMem = report.Schema.GetMember(report.CubeUniqueName, member.UniqueName, true);
                    if (reportMem != null)
                    {
                        elementCaptions[reportMem] = reportMem.EvaluateMemberCaption().GetValueAsString();
                    }
                }

                report.OnCaptionsChanged(this, new CaptionsChangedEventArgs(elementCaptions));
            });

            // Both flags must be true: success is false when library saving failed, and completed
            // is false when an exception was caught.
            return success && completed;
        }

        public RelayCommand MoveCaptionUpCommand { get; private set; }

        public RelayCommand MoveCaptionDownCommand { get; private set; }

        public RelayCommand AddNewDimensionCaptionCommand
        {
            get;
            set;
        }

        public RelayCommand AddNewMemberCaptionCommand
        {
            get;
            set;
        }

        public RelayCommand RemoveElementCaptionCommand
        {
            get;
            set;
        }

        public RelayCommand SelectDimensionCommand
        {
            get;
            set;
        }

        public RelayCommand ViewLibraryCommand { get; private set; }

        public RelayCommand CutCommand { get; private set; }

        public RelayCommand CopyCommand { get; private set; }

        public RelayCommand PasteCommand { get; private set; }

        private void RemoveElementCaption(object parameter)
        {
            ExecuteSafely(() =>
            {
                var vm = (OlapElementCaptionViewModel)parameter;
                // The index is taken before removal, so selection can move to the item that slides
                // into that position.
                var removeIndex = Captions.IndexOf(vm);
                Captions.Remove(vm);

                if (Captions.Any())
                {
                    // Keeps the selection near the removed item. For example, removing index 2
                    // from three captions leaves two, and Math.Min(2, 1) selects index 1, the new
                    // last item.
                    var selectedIndex = Math.Min(removeIndex, Captions.Count - 1);
                    SelectedCaption = Captions.ElementAt(selectedIndex);
                }
                else
                {
                    SelectedCaption = null;
                }
            });
        }

        private void AddNewMemberCaption()
        {
            ExecuteSafely(() =>
            {
                // A new member caption starts with an empty key and empty text. The user fills
                // them in afterwards, and Validate reports them until then.
                var caption = new MemberCaptionViewModel(new ElementCaption(new MemberElementCaptionKey(), String.Empty), report);
                Captions.Add(caption);
                SelectedCaption = caption;
            });
        }
        private void AddNewDimensionCaption()
        {
            ExecuteSafely(() =>
            {
                // A dimension caption starts the same way, with an empty dimension key and empty
                // caption text.
                var caption = new DimensionCaptionViewModel(new ElementCaption(new DimensionCaptionKey(), String.Empty), report);
                Captions.Add(caption);
                SelectedCaption = caption;
            });
        }

        private void SelectDimension(object parameter)
        {
            ExecuteSafely(() =>
            {
                // The command parameter must implement IHasSettableDimension. It is the caption
                // whose dimension is being picked.
                var viewModel = (IHasSettableDimension)parameter;
                const double minHeight = 500;
                const double minWidth = 300;
                var view = IocContainer.Instance.Get<DimensionTreeView>();
                view.MinHeight = minHeight;
                view.MinWidth = minWidth;
                view.AvailableDimensions = new ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel>(
                    ReportDimensions.Select(d => Generic.Dimensions.DimensionTreeView.DimensionViewModel.Create(d, false, null))
                );
                // Preselects the caption's current dimension in the tree. If there is no match,
                // nothing is selected.
                view.SelectedDimension = view.AvailableDimensions.FirstOrDefault(d => d.Dimension == viewModel.Dimension);
                view.Report = report;

                // The modal view runs this check when the user accepts, and reports an error while
                // no dimension is selected.
                QuasaRiaViewModel.ValidateDelegate validate = () =>
                {
                    var messages = new List<ValidationMessage>();
                    
                    if (view.SelectedDimension == null)
                    {
                        messages.Add(new ValidationMessage() { Level = ValidationLevel.Error, Message = "Please select a field." });
                    }

                    return messages;
                };
                var result = IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Select Field", validate);
                if (result)
                {
                    // The dimension is assigned only when the dialog was accepted, so cancelling
                    // leaves the caption unchanged.
                    viewModel.Dimension = view.SelectedDimension.Dimension;
                }
            });
        }

        private void ViewLibrary()
        {
            ExecuteSafely(() =>
            {
                var libraryProvider = LibraryObjectProvider.Shared;

                Func<IEnumerable<AvailableLibraryObjectViewModel>> availableObjectsFunc = () =>
                {
                    var availableCollection = new List<AvailableLibraryObjectViewModel>();
                    // Only captions with a non-blank name are offered to the library, each with
                    // its current subscription state.
                    foreach (var caption in Captions.Where(e => !string.IsNullOrWhiteSpace(e.Name)))
                    {
                        var availableObject = new AvailableLibraryObject(caption.LibraryObject, libraryProvider);
                        var viewModel = new AvailableLibraryObjectViewModel(availableObject, caption.IsSubscribedFromLibrary) { IsSubscribed = caption.IsSubscribedFromLibrary };
                        availableCollection.Add(viewModel);
                    }

                    return availableCollection;
                };

                LibraryView.ViewLibraryForSubsystem(new LibraryView.SubsystemLibraryArgs<ElementCaption, OlapElementCaptionViewModel>
                {
                    Collection = Captions,
                    LibraryObjectProvider = libraryProvider,
                    Report = report,
                    LibraryChangeTracker = libraryChangeTracker,
                    GetAvailableObjectsFunc = availableObjectsFunc,
                    CreateViewModelFunc = lo => OlapElementCaptionViewModel.Create((ElementCaption)((ICloneable)lo).Clone(), report),
                    SelectedObjectFunc = () => SelectedCaption,
                    SetSelectedObjectAction = vm => { SelectedCaption = vm; }
                });
            });
        }

        private bool CanMoveCaptionUp()
        {
            return Captions.CanMoveUp(SelectedCaptions);
        }

        private void MoveCaptionUp()
        {
            // The selection is copied into a list before the move, because SelectedCaptions is a
            // live query over Captions. After the move, the same items are marked selected again,
            // so repeated moves keep acting on them.
            List<OlapElementCaptionViewModel> oldSelection = SelectedCaptions.ToList();
            Captions.MoveUp(SelectedCaptions);
            oldSelection.ForEach(s => s.IsSelected = true);
        }

        private bool CanMoveCaptionDown()
        {
            return Captions.CanMoveDown(SelectedCaptions);
        }

        private void MoveCaptionDown()
        {
            // The selection is copied and restored here for the same reason as in MoveCaptionUp.
            List<OlapElementCaptionViewModel> oldSelection = SelectedCaptions.ToList();
            Captions.MoveDown(SelectedCaptions);
            oldSelection.ForEach(s => s.IsSelected = true);
        }

        private bool CanCut()
        {
            return SelectedCaptions.Any();
        }

        private void Cut()
        {
            if (CanCut())
            {
                IEnumerable<OlapElementCaptionViewModel> selected = SelectedCaptions;
                // The selected captions are put on the clipboard before any of them are removed.
                ClipboardHelper.CopyToClipboard(selected.Select(c => c.ElementCaption), ClipboardIdentifier);
                // ToList takes a snapshot, because removing items from Captions while enumerating
                // the live selection query would fail. Each removal also clears the message panel
                // and moves the selection.
                foreach (OlapElementCaptionViewModel captionViewModel in selected.ToList())
                {
                    RemoveElementCaption(captionViewModel);
                }
            }
        }

        private bool CanCopy()
        {
            return SelectedCaptions.Any();
        }

        private void Copy()
        {
            ClipboardHelper.CopyToClipboard(SelectedCaptions.Select(c => c.ElementCaption), ClipboardIdentifier);
        }

        private bool CanPaste()
        {
            return ClipboardHelper.CanPaste(ClipboardIdentifier);
        }

        private void Paste()
        {
            ExecuteSafely(() =>
            {
                if (CanPaste())
                {
                    var warnings = new List<string>();
                    var isFirst = true;
                    // Each clipboard caption is checked against the current report. Captions that
                    // can be pasted are added, and captions that cannot are collected as warnings,
                    // so one bad item does not block the rest.
                    foreach (ElementCaption caption in ClipboardHelper.GetFromClipboard<ElementCaption>(ClipboardIdentifier))
                    {
                        var viewModel = OlapElementCaptionViewModel.Create(caption, report);
                        var canPasteMessage = viewModel.CanPasteMessage(report);

                        if (String.IsNullOrWhiteSpace(canPasteMessage))
                        {
                            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                            var resetArgs = new OlapResetNonPersistablesEventArgs(report, securityInfo);
                            // Non-persistable state is reset against the current report and
                            // security info before the caption joins the list.
                            caption.ResetNonPersistables(resetArgs);
                            Captions.Add(viewModel);
                            // Only the first pasted caption becomes selected.
                            if (isFirst)
                            {
                                SelectedCaption = viewModel;
                                isFirst = false;
                            }
                        }
                        else
                        {
                            warnings.Add(canPasteMessage);
                        }
                    }
                    var warningText = warnings.JoinNonNullOrWhitespace(Environment.NewLine);
                    // When at least one caption was rejected, the reasons are listed together in a
                    // single info message.
                    if (!String.IsNullOrEmpty(warningText))
                    {
                        MessagePanelViewModel.SetInfo("Cannot paste the following captions: " + Environment.NewLine + Environment.NewLine + warningText + ".", true);
                    }
                }
            });
        }

        /// <summary>
        /// Every action clears the message panel first, so only messages from the latest action are
        /// shown. Exceptions are logged and shown in the panel instead of being thrown to the
        /// caller, which gets false.
        /// </summary>
        private bool ExecuteSafely(Action action)
        {
            try
            {
                MessagePanelViewModel.Clear();
                action();
                return true;
            }
            catch (Exception ex)
            {
                // Because the panel was cleared first, the error shown here replaces any earlier
                // message.
                IocContainer.Instance.Get<ILogger<ElementCaptionsViewModel>>().LogError(ex, "An unexpected error occurred when editing element captions"); 

                MessagePanelViewModel.SetError(new[] { ex }, null);
                return false;
            }
        }
    }
}
