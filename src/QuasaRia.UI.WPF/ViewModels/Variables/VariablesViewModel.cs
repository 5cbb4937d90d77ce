/*
 * Edits the variable dimensions of an OLAP report and writes them back to the report's
 * VariablesPlugin. SetReport must run first: it stores the report, loads each stored variable into
 * a view model in Dimensions, and snapshots the library objects in a LibraryChangeTracker.
 * Related-member and member-set variables that point at the same report dimension are merged into
 * one grouped view model, and Save splits them back into one variable each. Commands create,
 * delete, reorder and copy variables or open the library, and most of them report failures through
 * ExecuteSafely in MessagePanelViewModel. Validate and ValidationSelection give validation
 * messages and jump from a message to the object it names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.Annotations;
using QuasaRia.Core.Collections;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using QuasaRia.UI.WPF.Views.Library;

namespace QuasaRia.UI.WPF.ViewModels.Variables
{
    public class VariablesViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Null until SetReport runs; Save, the create commands and the field dialog all
        /// dereference it.
        /// </summary>
        private OlapReport report;
        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();
        public ObservableCollection<VariableDimensionViewModel> Dimensions { get; } = new ObservableCollection<VariableDimensionViewModel>();

        private VariableDimensionViewModel selectedDimension;
        /// <summary>
        /// View models built by SetReport, kept in plugin order. Outside design mode Save uses this
        /// list so that loaded variables keep their stored order even if the user has moved them in
        /// Dimensions.
        /// </summary>
        private readonly List<VariableDimensionViewModel> viewModelsInOrder = new List<VariableDimensionViewModel>();

        public bool HasSelectedDimension => selectedDimension != null;

        public VariableDimensionViewModel SelectedDimension
        {
            get => selectedDimension;
            set
            {
                // Validate is called on the dimension being left only for its side effects,
                // because its returned messages are discarded here.
                if (selectedDimension != value)
                {
                    selectedDimension?.Validate();
                    selectedDimension = value;

                    RaisePropertyChanged(() => SelectedDimension);
                    RaisePropertyChanged(() => HasSelectedDimension);
                }
            }
        }

        private bool designMode;

        public bool DesignMode => designMode;

        private LibraryChangeTracker libraryChangeTracker;

        public bool AdvancedFeaturesEnabled { get; private set; }

        /// <summary>
        /// At most one as-of-date dimension may exist. Adding or removing items in Dimensions does
        /// not refresh this on its own, so the create and delete paths raise its change by hand.
        /// </summary>
        public bool CanCreateNewAsOfDateVariableDimension => AdvancedFeaturesEnabled && Dimensions.Any(vm => vm is AsOfDateVariableDimensionViewModel) == false;

        public RelayCommand CreateNewRelatedMemberVariableDimensionCommand { get; private set; }
        public RelayCommand CreateNewMemberSetVariableDimensionCommand { get; private set; }
        public RelayCommand CreateNewConstantVariableDimensionCommand { get; private set; }
        public RelayCommand CreateNewSqlParameterVariableDimensionCommand { get; private set; }
        public RelayCommand CreateNewAsOfDateVariableDimensionCommand { get; private set; }
        public RelayCommand DeleteDimensionCommand { get; private set; }
        public RelayCommand MoveDimensionUpCommand { get; private set; }
        public RelayCommand MoveDimensionDownCommand { get; private set; }
        public RelayCommand CutCommand { get; private set; }
        public RelayCommand CopyCommand { get; private set; }
        public RelayCommand PasteCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        public VariablesViewModel()
        {
            var claims = new VariableClaimTypes();

            // Commands that add single-member or member-set variables check the AddVariableMember
            // claim, while the dimension-level create commands below check AddVariableDimension.
            // None of the create commands has a canExecute.
            CreateNewRelatedMemberVariableDimensionCommand = new RelayCommand("Create new single member variable.", claimType: claims.AddVariableMember, execute: parameter => CreateNewRelatedMemberVariable());
            CreateNewMemberSetVariableDimensionCommand = new RelayCommand("Create new member set variable.", claimType: claims.AddVariableMember, execute: parameter => CreateNewMemberSetVariable());
            CreateNewConstantVariableDimensionCommand = new RelayCommand("Create new constant variable dimension.", claimType: claims.AddVariableDimension, execute: parameter => CreateNewConstantVariableDimension());
            CreateNewSqlParameterVariableDimensionCommand = new RelayCommand("Create new SQL parameter dimension.", claimType: claims.AddVariableDimension, execute: parameter => CreateNewSqlParameterVariableDimension());
            CreateNewAsOfDateVariableDimensionCommand = new RelayCommand("Create new As Of Date parameter dimension", claimType: claims.AddVariableDimension, execute: parameter => CreateNewAsOfDateVariableDimension());
            // The dimension to delete comes from the command parameter, not from
            // SelectedDimension, although canExecute only checks that something is selected.
            DeleteDimensionCommand = new RelayCommand("Delete all variables in dimension", claimType: claims.DeleteVariableDimension, execute: DeleteDimension, canExecute: parameter => HasSelectedDimension);
            MoveDimensionUpCommand = new RelayCommand("Move Up", claimType: claims.Unsecured, execute: parameter => MoveDimensionUp(), canExecute: parameter => CanMoveDimensionUp());
            MoveDimensionDownCommand = new RelayCommand("Move Down", claimType: claims.Unsecured, execute: parameter => MoveDimensionDown(), canExecute: parameter => CanMoveDimensionDown());

            var unsecured = new ClaimTypes();
            CutCommand = new RelayCommand("Cut", claimType: unsecured.Unsecured, execute: parameter => Cut(), canExecute: parameter => CanCut());
            CopyCommand = new RelayCommand("Copy", claimType: unsecured.Unsecured, execute: parameter => Copy(), canExecute: parameter => CanCopy());
            PasteCommand = new RelayCommand("Paste", claimType: unsecured.Unsecured, execute: parameter => Paste(), canExecute: parameter => CanPaste());

            ViewLibraryCommand = new RelayCommand("View Library", claimType: unsecured.Unsecured, execute: parameter => ViewLibrary());
            
            // The cut, copy and paste commands are passed with this view model to
            // ClipboardHelper.RegisterCommandBindings.
            ClipboardHelper.RegisterCommandBindings(this, CutCommand, CopyCommand, PasteCommand);

            // Read once at construction, defaulting to false when the setting is absent, so
            // changing the setting does not affect an open editor.
            AdvancedFeaturesEnabled = IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false);
        }

        public void SetReport([NotNull] OlapReport report, bool designMode = false)
        {
            ExecuteSafely(() =>
            {
                // This check runs inside ExecuteSafely, so a null report shows up in the message
                // panel rather than throwing to the caller.
                Contract.RequiresNotNull(report, nameof(report));

                this.report = report;
                // Set before any view model is built, because Create and CreateViewModelForLibrary
                // read DesignMode and expect it to match the parameter.
                this.designMode = designMode;

                // A report without a VariablesPlugin loads as an empty list and still gets a
                // selection attempt and a change tracker.
                var variables = report.PluginManager.GetIfExists<VariablesPlugin>();

                if (variables != null)
                {
                    foreach (var variable in variables.AllVariables())
                    {
                        // Create returns null when the variable was merged into an existing
                        // grouped view model, or when it is a SQL variable outside design mode.
                        // Such variables get no entry in either list.
                        var viewModel = Create(report, designMode, variable);

                        if (viewModel != null)
                        {
                            viewModelsInOrder.Add(viewModel);
                            // Each view model is added to Dimensions before the next variable is
                            // processed, so a later related-member or member-set variable on the
                            // same dimension finds it and merges into it.
                            Dimensions.Add(viewModel);
                        }
                    }
                }

                SelectedDimension = Dimensions.FirstOrDefault();
                // This runs only after every variable has been loaded, because a related member
                // may refer to a variable that comes later in the plugin's order.
                UpdateRelatedMemberVariableMembers();

                // The tracker is built after the view models exist, so its baseline is exactly the
                // loaded library objects. Save in design mode compares the current objects against
                // this baseline.
                libraryChangeTracker = new LibraryChangeTracker(report);
                var libraryObjects = Dimensions.SelectMany(d => d.LibraryObjectViewModels()).ToList();
                libraryChangeTracker.TrackChanges(libraryObjects);
            });
        }

        /// <summary>
        /// Picks the view model type from the runtime type of the stored variable. The result is
        /// null when the variable needs no new entry in Dimensions.
        /// </summary>
        private VariableDimensionViewModel Create(OlapReport report, bool designMode, VariableDimension dimension)
        {
            var members = dimension.Members;
            VariableDimensionViewModel viewModel = null;
            if (dimension is SqlVariableDimension)
            {
                if (designMode) //only create sql variables in design mode
                {
                    viewModel = new SqlVariableDimensionViewModel(report, dimension, members);
                }
            }
            else if (dimension is ConstantVariableDimension)
            {
                viewModel = new ConstantVariableDimensionViewModel(report, dimension, members);
            }
            else if (dimension is RelatedMemberDimension || 
                     dimension is MemberSetVariableDimension)
            {
                // The branch guarantees the dimension is one of the two types, so when the
                // RelatedMemberDimension cast yields null the MemberSetVariableDimension cast
                // succeeds.
                Dimension relatedDimension = (dimension as RelatedMemberDimension)?.RelatedDimension ?? ((MemberSetVariableDimension)dimension).RelatedDimension;

                // The match relies on a grouped view model exposing the related report dimension
                // as its Dimension. For example, with variables A and B both on Region, A creates
                // the group and B finds it here.
                viewModel = Dimensions.FirstOrDefault(d => d.Dimension == relatedDimension);
                if (viewModel == null)
                {
                    // Uses the DesignMode field, which SetReport has already set to the same value
                    // as the parameter.
                    viewModel = new VariableMembersGroupedByDimensionViewModel(report, relatedDimension, members, DesignMode);
                }
                else
                {
                    var member = (IVariableMember)(dimension as RelatedMemberDimension)?.VariableMember ??
                                 ((MemberSetVariableDimension)dimension).VariableMember;

                    ((VariableMembersGroupedByDimensionViewModel)viewModel).AddMember(member);
                    // Returning null after the merge stops the caller from adding the same grouped
                    // view model to Dimensions a second time.
                    viewModel = null;
                }
            }
            else if (dimension is AsOfDateVariableDimension)
            {
                var date = dimension as AsOfDateVariableDimension;
                viewModel = new AsOfDateVariableDimensionViewModel(report, date, members);
            }
            else
            {
                // Inside SetReport this exception is caught by ExecuteSafely. Loading stops at
                // this variable, the ones before it stay loaded, and nothing after it is loaded.
                throw new NotImplementedException($"Unknown type: {dimension.GetType().Name}.");
            }
            return viewModel;
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            // The UniqueList collects each dimension's messages.
            var result = new UniqueList<ValidationMessage>();

            // If something throws, ExecuteSafely shows the error and the messages gathered so far
            // are still returned.
            ExecuteSafely(() =>
            {
                foreach (var dimension in Dimensions)
                {
                    result.AddRange(dimension.Validate());
                }

                // Names are compared with OrdinalIgnoreCase, so the names "Rate" and "rate"
                // produce a duplicate-name error.
                foreach (var duplicateName in Dimensions.Select(d => d.Name).FindDuplicates(StringComparison.OrdinalIgnoreCase))
                {
                    var message = $"There is more than one variable with the name {duplicateName}.";
                    result.Add(new ValidationMessage { Message = message, Level = ValidationLevel.Error });
                }
            });

            return result;
        }

        /// <summary>
        /// Moves the selection to whatever a validation message points at. That object may be a
        /// dimension view model or a member view model inside one.
        /// </summary>
        public void ValidationSelection(ValidationMessage vm)
        {
            INameable nameable = vm.ValidatedObject;
            VariableDimensionViewModel vdvm = nameable as VariableDimensionViewModel;
            if (vdvm != null)
            {
                // The result is null if the view model has since been removed from Dimensions,
                // which clears the selection.
                SelectedDimension = Dimensions.FirstOrDefault(d => d == vdvm);
            }
            else
            {
                nameable = vm.ValidatedObject;
                VariableMemberViewModel vvm = nameable as VariableMemberViewModel;
                if (vvm != null)
                {
                    // SelectedDimension can be null here if no dimension contains the member, and
                    // the member is then not selected.
                    SelectedDimension = Dimensions.FirstOrDefault(d => d.Members.Contains(vvm));
                    if (SelectedDimension != null)
                    {
                        SelectedDimension.SelectedMember = vvm;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when library changes fail to save in design mode, and in that case
        /// the plugin is left untouched. Every view model's own Save has already run by then. This
        /// method is not wrapped in ExecuteSafely, so exceptions reach the caller.
        /// </summary>
        public bool Save()
        {
            bool success = true;
            var plugin = report.PluginManager.Get<VariablesPlugin>();

            var viewModelsToSave = new List<VariableDimensionViewModel>();
            var dimensionsToSave = new List<VariableDimension>();

            if (DesignMode)
            {
                // In design mode SQL variables are on screen, so the current display order,
                // including any moves the user made, is saved as it stands.
                viewModelsToSave.AddRange(Dimensions);
            }
            else
            {
                // Outside design mode the view models from load time that still exist are saved in
                // their load order, followed by any created since. SQL variables were never shown,
                // so they are taken from the plugin as they stand.
                viewModelsToSave.AddRange(viewModelsInOrder.Where(vm => Dimensions.Contains(vm)));
                // Items created in this session were never added to viewModelsInOrder, so Except
                // yields exactly those, in display order.
                viewModelsToSave.AddRange(Dimensions.Except(viewModelsInOrder));
                dimensionsToSave.AddRange(plugin.AllVariables().OfType<SqlVariableDimension>());
            }

            foreach (var viewModel in viewModelsToSave)
            {
                viewModel.Save();

                // Plain variable view models contribute their own dimension. A grouped view
                // model's Dimension is the report dimension, not a VariableDimension, so it falls
                // through to be split per member.
                if (viewModel.Dimension is VariableDimension vd)
                {
                    dimensionsToSave.Add(vd);
                    continue;
                }

                // Splitting puts one stored variable on each member. For example, a Region group
                // with two single members and one member set yields three dimensions: both
                // related-member ones first, then the member-set one, whatever the order of the
                // members on screen.
                foreach (var member in viewModel.Members.OfType<RelatedMemberVariableViewModel>())
                {
                    var relatedMemberVariableMember = (RelatedMemberVariableMember)member.Member;
                    var variableDimension = new RelatedMemberDimension { VariableMember = relatedMemberVariableMember };
                    dimensionsToSave.Add(variableDimension);
                }

                foreach (var member in viewModel.Members.OfType<MemberSetVariableMemberViewModel>())
                {
                    var memberSetVariableMember = (MemberSetVariableMember)member.Member;
                    var variableDimension = new MemberSetVariableDimension { VariableMember = memberSetVariableMember };
                    dimensionsToSave.Add(variableDimension);
                }
            }

            if (DesignMode)
            {
                // Library changes are only published in design mode, and only by comparing current
                // library objects against the snapshot from SetReport.
                var currentViewModels = Dimensions.SelectMany(d => d.LibraryObjectViewModels());
                var saveFailures = libraryChangeTracker.HandleChanges(currentViewModels, MessagePanelViewModel, LibraryObjectProvider.ClientModel);

                if (saveFailures.Any())
                {
                    // The errors of all failures are joined one per line into a single warning.
                    // The save stops before the plugin is updated.
                    var message = saveFailures.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);
                    MessagePanelViewModel.SetWarning(message);
                    success = false;
                }
            }

            if (success)
            {
                if (dimensionsToSave.Any())
                {
                    // After the plugin is replaced, the constant members are passed on to the
                    // calculation and hierarchies plugins, if the report has them.
                    plugin.SetVariables(dimensionsToSave);

                    var constantMembers = dimensionsToSave.SelectMany(x => x.Members).OfType<ConstantVariableMember>();
                    report.PluginManager.GetIfExists<CalculationPlugin>()?.UpdateVariables(constantMembers);
                    report.PluginManager.GetIfExists<HierarchiesPlugin>()?.UpdateVariables(constantMembers);
                }
                else
                {
                    // With nothing left to save the plugin is removed. Outside design mode any
                    // stored SQL variables count as something to save, so they keep the plugin
                    // alive.
                    report.PluginManager.Remove<VariablesPlugin>();
                }
            }

            return success;
        }

        private void CreateNewSqlParameterVariableDimension()
        {
            // New dimensions are not added to viewModelsInOrder, so outside design mode Save
            // places them after the loaded ones.
            var dimension = new SqlVariableDimensionViewModel(report);

            Dimensions.Add(dimension);
            SelectedDimension = dimension;

            // The new dimension starts with one empty member, added after selection.
            dimension.AddNewVariableMember();
        }

        private void CreateNewConstantVariableDimension()
        {
            var dimension = new ConstantVariableDimensionViewModel(report);

            Dimensions.Add(dimension);
            SelectedDimension = dimension;

            dimension.AddNewVariableMember();
        }

        private void CreateNewAsOfDateVariableDimension()
        {
            // When an as-of-date dimension already exists, the command only selects it instead of
            // creating a second one.
            var dimension = Dimensions.OfType<AsOfDateVariableDimensionViewModel>().FirstOrDefault();
            if (dimension == null)
            {
                dimension = new AsOfDateVariableDimensionViewModel(report);
                Dimensions.Add(dimension);
            }

            SelectedDimension = dimension;

            RaisePropertyChanged(nameof(CanCreateNewAsOfDateVariableDimension));
        }

        /// <summary>
        /// Adds one related-member variable on a report dimension the user picks. It goes into the
        /// grouped view model for that dimension, which is created if needed.
        /// </summary>
        private void CreateNewRelatedMemberVariable()
        {
            ExecuteSafely(() =>
            {
                var selectedDimension = AskDimensionForNewMemberVariable();
                if (selectedDimension != null)
                {
                    var viewModel = Dimensions.OfType<VariableMembersGroupedByDimensionViewModel>().FirstOrDefault(d => d.Dimension == selectedDimension);

                    // wasCreated is true when a grouped view model for the chosen dimension
                    // already exists in Dimensions.
                    bool wasCreated = viewModel != null;
                    if (!wasCreated)
                    {
                        viewModel = new VariableMembersGroupedByDimensionViewModel(report, selectedDimension, DesignMode);
                    }

                    // A new group is added to Dimensions only after a member has been chosen, so
                    // cancelling the member choice leaves no empty group behind.
                    bool wasNewMemberSelected = viewModel.SelectNewRelatedMember();
                    if (wasNewMemberSelected)
                    {
                        if (!wasCreated)
                        {
                            Dimensions.Add(viewModel);
                        }

                        SelectedDimension = viewModel;
                    }
                }
            });
        }

        /// <summary>
        /// Unlike the related-member path there is no second choice here: the group is added at
        /// once and a new set member is always appended.
        /// </summary>
        private void CreateNewMemberSetVariable()
        {
            ExecuteSafely(() =>
            {
                var selectedDimension = AskDimensionForNewMemberVariable();
                if(selectedDimension != null)
                {
                    var viewModel = Dimensions.OfType<VariableMembersGroupedByDimensionViewModel>().FirstOrDefault(d => d.Dimension == selectedDimension);
                    if(viewModel == null)
                    {
                        viewModel = new VariableMembersGroupedByDimensionViewModel(report, selectedDimension, DesignMode);
                        Dimensions.Add(viewModel);
                    }

                    viewModel.AddNewSetVariableMember();

                    SelectedDimension = viewModel;
                }
            });
        }

        /// <summary>
        /// Shows a modal tree of the report's dimensions and returns the one the user picked. It
        /// returns null when the dialog is cancelled or nothing is selected.
        /// </summary>
        private Dimension AskDimensionForNewMemberVariable()
        {
            var view = IocContainer.Instance.Get<DimensionTreeView>();
            view.MinHeight = 500;
            view.MinWidth = 300;

            var availableDimensions = report.AvailableDimensions();
            var variables = availableDimensions.OfType<VariableDimension>();
            // Variable dimensions are removed from the list, so a new member variable can only be
            // based on a real report dimension.
            var dimensions = availableDimensions.Except(variables);


            view.AvailableDimensions = new ObservableCollection<DimensionViewModel>(dimensions.Select(d => DimensionViewModel.Create(d, false, null)));
            view.Report = report;

            QuasaRiaViewModel.ValidateDelegate validateFunc = () =>
            {
                var validationMessages = new List<ValidationMessage>();
                // While no field is selected, the dialog's validator reports an informational
                // prompt.
                if (view.SelectedDimension == null)
                {
                    validationMessages.Add(new ValidationMessage { Level = ValidationLevel.Info, Message = "Please select a field."});
                }
                return validationMessages;
            };

            var ui = IocContainer.Instance.Get<UIFactory>();
            var dialogResult = ui.ShowModalView(view, "Select Field For Variable", validateFunc, resizeMode: ResizeMode.CanResize);

            Dimension selectedDimension = null;
            if (dialogResult)
            {
                selectedDimension = view.SelectedDimension?.Dimension;
            }

            return selectedDimension;
        }

        private void DeleteDimension(object parameter)
        {
            ExecuteSafely(() =>
            {
                // The removed view model is not taken out of viewModelsInOrder. Save filters that
                // list through Dimensions.Contains, so a deleted variable is not written.
                var dimension = (VariableDimensionViewModel)parameter;
                Dimensions.Remove(dimension);
                dimension.Dispose();
                // After a delete, selection falls back to the first remaining dimension, or to
                // null when the list is empty.
                SelectedDimension = Dimensions.FirstOrDefault();

                RaisePropertyChanged(nameof(CanCreateNewAsOfDateVariableDimension));
            });
        }

        private bool CanMoveDimensionUp()
        {
            // Only the selected dimension moves. Outside design mode a move of a loaded dimension
            // does not change the order Save writes.
            return Dimensions.CanMoveUp(new[] { SelectedDimension });
        }

        private void MoveDimensionUp()
        {
            Dimensions.MoveUp(new[] { SelectedDimension });
        }
        
        private bool CanMoveDimensionDown()
        {
            return Dimensions.CanMoveDown(new[] { SelectedDimension });
        }

        private void MoveDimensionDown()
        {
            Dimensions.MoveDown(new[] { SelectedDimension });
        }
        
        /// <summary>
        /// A related-member variable may refer to another related-member variable through
        /// RelatedMember. This rewires each such reference to the member instance held by the
        /// matching view model under the dictionary's equality, so edits made through the view
        /// model reach the referencing variable.
        /// </summary>
        private void UpdateRelatedMemberVariableMembers()
        {
            ExecuteSafely(() =>
            {
                //find all members
                var memberLookup = new Dictionary<RelatedMemberVariableMember, VariableMemberViewModel>();
                foreach (var dimension in Dimensions.OfType<VariableMembersGroupedByDimensionViewModel>())
                {
                    foreach (var member in dimension.AllMembers.OfType<RelatedMemberVariableViewModel>())
                    {
                        // If two view models hold equal members, the later one wins as the lookup
                        // value.
                        memberLookup[(RelatedMemberVariableMember)member.Member] = member;
                    }
                }

                //map member to its newer version
                foreach (var member in memberLookup.Keys)
                {
                    if (member.RelatedMember is RelatedMemberVariableMember && 
                        memberLookup.TryGetValue((RelatedMemberVariableMember) member.RelatedMember, out var newMember))
                    {
                        member.RelatedMember = (RelatedMemberVariableMember) newMember.Member;
                    }
                }
            });
        }
        
        private bool CanCut()
        {
            // With nothing selected every clipboard check is false.
            return SelectedDimension?.CanCutMembers() ?? false;
        }

        private void Cut()
        {
            // The check is repeated so that a call made without going through canExecute does
            // nothing when nothing is selected.
            if (CanCut())
            {
                SelectedDimension.CutMembers();
            }
        }

        private bool CanCopy()
        {
            return SelectedDimension?.CanCopyMembers() ?? false;
        }

        private void Copy()
        {
            if (CanCopy())
            {
                SelectedDimension.CopyMembers();
            }
        }

        private bool CanPaste()
        {
            return SelectedDimension?.CanPasteMembers() ?? false;
        }

        private void Paste()
        {
            if (CanPaste())
            {
                SelectedDimension.PasteMembers();
            }
        }

        /// <summary>
        /// Opens the library view for variables, giving it Dimensions, the change tracker and
        /// callbacks to read and set the selection and to build view models for objects taken from
        /// the library.
        /// </summary>
        private void ViewLibrary()
        {
            Func<IEnumerable<AvailableLibraryObjectViewModel>> getAvailableObjects = () =>
            {
                var list = new List<AvailableLibraryObjectViewModel>();

                // Dimensions with blank names are left out of the list of available objects. Each
                // remaining object is wrapped with its current subscription flag.
                foreach (var item in Dimensions.Where(e => !string.IsNullOrWhiteSpace(e.Name)).SelectMany(d => d.LibraryObjectViewModels()))
                {
                    var avlo = new AvailableLibraryObjectViewModel(new AvailableLibraryObject(item.LibraryObject, LibraryObjectProvider.ClientModel), item.IsSubscribedFromLibrary)
                    {
                        IsSubscribed = item.IsSubscribedFromLibrary
                    };

                    list.Add(avlo);
                }

                return list.AsEnumerable();
            };

            var args = new LibraryView.SubsystemLibraryArgs<VariableDimension, VariableDimensionViewModel>
            {
                Collection = Dimensions,
                LibraryObjectProvider = LibraryObjectProvider.ClientModel,
                Report = report,
                LibraryChangeTracker = libraryChangeTracker,
                GetAvailableObjectsFunc = getAvailableObjects,
                CreateViewModelFunc = lo => CreateViewModelForLibrary(report, designMode, (VariableDimension)lo),
                SelectedObjectFunc = () => SelectedDimension,
                SetSelectedObjectAction = (vm) => SelectedDimension = vm
            };

            LibraryView.ViewLibraryForSubsystem(args);
        }

        /// <summary>
        /// For related-member and member-set objects, this merges the object into Dimensions
        /// itself, marks the member as subscribed and tracks it, then returns null. For other types
        /// it returns the view model from Create, leaving it to the caller to add.
        /// </summary>
        private VariableDimensionViewModel CreateViewModelForLibrary(OlapReport report, bool designMode, VariableDimension lo)
        {
            VariableDimensionViewModel viewModel = null;

            var relatedMemberVariable = lo as RelatedMemberDimension;
            var memberSetVariable = lo as MemberSetVariableDimension;
            if (relatedMemberVariable != null || memberSetVariable != null)
            {
                Dimension relatedDimension = relatedMemberVariable?.RelatedDimension ?? memberSetVariable.RelatedDimension;

                var vm = (VariableMembersGroupedByDimensionViewModel)Dimensions.FirstOrDefault(d => d.Dimension == relatedDimension);
                VariableMemberViewModel member;
                if (vm == null)
                {
                    // A new group is built from the library object's own members, added to
                    // Dimensions and selected.
                    vm = new VariableMembersGroupedByDimensionViewModel(report, relatedDimension, lo.Members, DesignMode);
                    Dimensions.Add(vm); 
                    SelectedDimension = vm;

                    // The member to mark is the last one in the new group, which is the one built
                    // from the library object's members.
                    member = vm.Members.Last();
                    vm.SelectedMember = member;
                }
                else
                {
                    var variableMember = (IVariableMember)relatedMemberVariable?.VariableMember ??
                                         memberSetVariable.VariableMember;

                    member = vm.AddMember(variableMember);
                }
                // Either path ends with the member flagged as coming from the library, and the
                // group is told so its subscription display refreshes.
                member.IsSubscribedFromLibrary = true;

                vm.RaiseIsSubscribedPropertyChanged();

                // Registers the new member with the tracker, as SetReport does for loaded objects,
                // so Save in design mode sees it in the comparison.
                libraryChangeTracker.TrackChanges(new List<ILibraryObjectViewModel> { (ILibraryObjectViewModel)member });
            }
            else
            {
                viewModel = Create(report, designMode, lo);
            }

            return viewModel;
        }

        private void ExecuteSafely([NotNull] Action action)
        {
            try
            {
                // The message panel is cleared first so it shows only this action's outcome. Any
                // exception is logged and shown, and the caller carries on as if the action had
                // returned.
                MessagePanelViewModel.Clear();

                action.Invoke();
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<VariablesViewModel>("An unexpected error occurred when editing variables", ex);
                MessagePanelViewModel.SetError(new[] { ex }, null);
            }
        }
    }
}
