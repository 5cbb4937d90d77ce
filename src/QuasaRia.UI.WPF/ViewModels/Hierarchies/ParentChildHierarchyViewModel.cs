/*
 * Edits a parent/child hierarchy as a tree of node view models and writes that tree back into the
 * underlying ParentChildHierarchy model. The constructor builds RootNodes from the model's root
 * nodes and wires the commands. Adding, moving, drag and drop, cut/copy/paste and member mass
 * input change only the view-model tree, mostly setting HasChanged as they go. AssembleHierarchy
 * then copies the tree's order, child lists, submittable flags and unique names into the model,
 * and CommitChangesToHierarchy processes it. Validate checks the calculations in the tree and the
 * root-level rules, and runs ParentChildHierarchyValidator against cached schema members only when
 * those checks pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using GongSolutions.Wpf.DragDrop;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.FindReplace;
using QuasaRia.UI.WPF.Views.Validation;
using QuasaRia.UI.WPF.Views.FindReplace;
using QuasaRia.UI.WPF.Views.Formatting.Hierarchies;
using QuasaRia.Core;
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Hierarchies;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.MemberSelection;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    public partial class ParentChildHierarchyViewModel : HierarchyViewModel, IDropTarget, ILibraryObjectViewModel
    {
        /// <summary>
        /// Parsed from a command parameter by GetInsertionPointForNewNode. Sibling is the enum's
        /// default value, so a parameter that is null or does not parse is treated as Sibling.
        /// </summary>
        public enum AddNodeLocation
        {
            Sibling,
            Child
        };

        /// <summary>
        /// Starting code value and caption for new calculated members, and the starting value for
        /// new wildcard and label members; the user fills these in afterwards.
        /// </summary>
        public const string InitialNameValue = "";
        public const string InitialCaptionValue = "";

        /// <summary>
        /// Unique name that ConfigureNewCalculatedMember gives new calculated members, and the code
        /// value given to new range nodes. For aggregated nodes, RecursiveUpdateNodes later
        /// rebuilds the unique name under the dimension from the name part.
        /// </summary>
        public const string InitialUniqueName = "FC_ToBeReplaced";

        private readonly ILogger<ParentChildHierarchyViewModel> logger;

        private HierarchiesViewModel hierarchiesViewModel;
        /// <summary>
        /// The same object as the base Hierarchy, held under its concrete type. Clone and
        /// SetHierarchy re-read it so that the two stay in step.
        /// </summary>
        private ParentChildHierarchy parentChildHierarchy;
        /// <summary>
        /// Backing field for SelectedNode. GetInsertionPointForNewNode and the clipboard methods
        /// read it directly, without the setter's validate, expand and notify side effects.
        /// </summary>
        private HierarchyNodeViewModel selectedNode;
        private DimensionViewModel selectedDimension;
        /// <summary>
        /// Snapshot of the members passed in by the member panel, taken by
        /// RefreshMembersInSelectedDimension before schema members are appended to that list.
        /// </summary>
        private List<MemberViewModel> membersInSelectedDimension;
        private IEnumerable<MemberViewModel> selectedMembers;
        private bool parentFirst;
        /// <summary>
        /// Clipboard format name that embeds the dimension's unique name, so nodes copied here can
        /// be pasted only where the format name matches.
        /// </summary>
        private string fcClipboardIdentifier;
        /// <summary>
        /// Running number for label node unique names. AssembleHierarchy resets it to 0 before
        /// walking the tree, so labels are numbered in tree order on each assembly.
        /// </summary>
        private int uniqueNameCounter;
        private bool addToHierarchyExpanded;
        /// <summary>
        /// Library subscription state at construction time. SubscriptionStatusChanged compares it
        /// with the current isSubscribedFromLibrary value.
        /// </summary>
        protected bool wasOriginallySubscribed;
        /// <summary>
        /// Tracks how long the pointer has hovered over one aggregated node during a drag, so
        /// DragOver can toggle that node's expansion.
        /// </summary>
        private DropTarget dropTarget;
        /// <summary>
        /// Member list from the schema for this dimension. It is assigned only in
        /// GetMemberListForValidation, after a successful fetch, and is reused on every later call.
        /// </summary>
        private List<Member> schemaMembersCache;
        private bool showAllAddHierarchyNodeOptions;
        private bool customizeRollups;
        /// <summary>
        /// Node types whose IsSubmittable flag RecursiveReAssembleHierarchy recomputes from their
        /// ancestors; nodes of other types keep their own flag.
        /// </summary>
        private readonly HierarchyNodeType[] nodeTypesToSetIsSubmittable;

        /// <summary>
        /// Top level of the editable tree. Nodes in it have a null ParentNode, and the move, drop
        /// and add code uses that null to choose between RootNodes and a parent's ChildrenNodes.
        /// </summary>
        public ObservableCollection<HierarchyNodeViewModel> RootNodes { get; }

        /// <summary>
        /// An enumerable of MemberViewModel objects representing the members selected in the member selection tree.  May be null.
        /// </summary>
        public IEnumerable<MemberViewModel> SelectedMembers
        {
            get => selectedMembers;
            set
            {
                // Notifies only when the reference changes, so assigning the same sequence again
                // raises nothing.
                if (selectedMembers != value)
                {
                    selectedMembers = value;
                    RaisePropertyChanged(() => SelectedMembers);
                }
            }
        }

        /// <summary>
        /// Derived view models can override this to return true. Doing so disables the add, move,
        /// cut, paste and member-add commands and makes CanEditSelectedNode false.
        /// </summary>
        public virtual bool ReadOnly => false;

        public bool AddToHierarchyExpanded
        {
            get => addToHierarchyExpanded;
            set
            {
                // No equality check here: every assignment raises PropertyChanged, even when the
                // value is the same.
                addToHierarchyExpanded = value;
                RaisePropertyChanged(() => AddToHierarchyExpanded);
            }
        }

        [TrackChangeProperty]
        public override string Name
        {
            get => base.Name;
            set
            {
                SetName(value, out _);
            }
        }
        [TrackChangeProperty]
        public bool ParentFirst
        {
            get => parentFirst;
            set
            {
                parentFirst = value;
                RaisePropertyChanged(() => ParentFirst);
            }
        }
        public DimensionViewModel SelectedDimension => selectedDimension;

        public HierarchyNodeViewModel SelectedNode
        {
            get => selectedNode;
            set
            {
                if (selectedNode != value)
                {
                    // The node losing selection is validated first, then leaves editing mode, so
                    // only the newly selected node is in editing mode.
                    if (selectedNode != null)
                    {
                        // Validate against the previous selected node before changing the selected node.
                        // This will force the validation formatting to be shown.
                        selectedNode.Validate();
                        // Editing is switched off before selection is cleared, which keeps
                        // CommitChangesToModel focused on the one node that is still in editing
                        // mode.
                        selectedNode.IsEditing = false;
                        selectedNode.IsSelected = false;
                    }

                    selectedNode = value;

                    if (selectedNode != null)
                    {
                        selectedNode.IsSelected = true;
                        // The newly selected node enters editing mode right away;
                        // CommitChangesToModel later commits its edits.
                        selectedNode.IsEditing = true;

                        // Expand all parent nodes
                        for (var parentNode = selectedNode.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                        {
                            parentNode.IsExpanded = true;
                        }
                    }

                    // Only these four dependents are raised here; the CanAdd properties are raised
                    // by ShowAllAddHierarchyNodeOptions.
                    RaisePropertyChanged(() => SelectedNode);
                    RaisePropertyChanged(() => HasSelectedNode);
                    RaisePropertyChanged(() => CanEditSelectedNode);
                    RaisePropertyChanged(() => SelectedNodeIsAggregatedNode);
                }
            }
        }

        public bool SelectedNodeIsAggregatedNode => SelectedNode is HierarchyAggregatedNodeViewModel;

        /// <summary>
        /// False when nothing is selected, so a missing selection counts the same as a selected
        /// root node in the CanAdd rules below.
        /// </summary>
        public bool SelectedNodeHasParentNode => SelectedNode?.HasParentNode == true;
        public bool HasSelectedNode => SelectedNode != null;
        public bool CanEditSelectedNode => HasSelectedNode && !ReadOnly;
        public override string HierarchyIcon => @"pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Hierarchies/hierarchies-24.png";
        /// <summary>
        /// isSubscribedFromLibrary is set in the constructor from LibraryPlugin; this stays false
        /// until that value moves away from the one captured at construction.
        /// </summary>
        public bool SubscriptionStatusChanged => wasOriginallySubscribed != isSubscribedFromLibrary;
        public Guid Id => parentChildHierarchy.Id;
        public ILibraryObject LibraryObject => parentChildHierarchy;
        /// <summary>
        /// Walks the whole tree on every read and returns a new list in pre-order (each node before
        /// its children), with calculated members from any depth.
        /// </summary>
        public IEnumerable<CalculatedMember> CalculatedMembers
        {
            get
            {
                var result = new List<CalculatedMember>();
                DiscoverCalcs(result, RootNodes);
                return result;
            }
        }

        public MessagePanelViewModel MessagePanelViewModel { get; }

        #region Commands

        public RelayCommand ExpandCollapseAllCommand { get; private set; }

        public RelayCommand AddAggregationNodeCommand { get; private set; }

        public RelayCommand AddCalculationNodeCommand { get; private set; }

        public RelayCommand AddRangeNodeCommand { get; private set; }

        public RelayCommand AddWildCardNodeCommand { get; private set; }

        public RelayCommand AddLabelNodeCommand { get; private set; }

        public RelayCommand MoveNodeUpCommand { get; private set; }

        public RelayCommand MoveNodeDownCommand { get; private set; }

        public RelayCommand MoveNodeShallowerCommand { get; private set; }

        public RelayCommand MoveNodeDeeperCommand { get; private set; }

        public RelayCommand RefreshMembersCommand { get; private set; }

        public RelayCommand MemberDoubleClickedCommand { get; private set; }

        public RelayCommand AddSelectedMembersCommand { get; private set; }

        public RelayCommand EditHierarchyDepthFormattingCommand { get; private set; }

        public RelayCommand FindReplaceCommand { get; private set; }

        public RelayCommand HierarchyReportCommand { get; private set; }

        public RelayCommand CutCommand { get; private set; }

        public RelayCommand CopyCommand { get; private set; }

        public RelayCommand PasteCommand { get; private set; }

        #endregion

        /// <summary>
        /// All ten CanAdd properties depend on this flag, so each one is raised whenever the flag
        /// actually changes.
        /// </summary>
        public bool ShowAllAddHierarchyNodeOptions
        {
            get => showAllAddHierarchyNodeOptions;
            set
            {
                if (showAllAddHierarchyNodeOptions != value)
                {
                    showAllAddHierarchyNodeOptions = value;
                    RaisePropertyChanged(nameof(ShowAllAddHierarchyNodeOptions));
                    RaisePropertyChanged(nameof(CanAddSiblingAggregatedNode));
                    RaisePropertyChanged(nameof(CanAddSiblingCalculatedNode));
                    RaisePropertyChanged(nameof(CanAddSiblingLabelNode));
                    RaisePropertyChanged(nameof(CanAddSiblingRangeNode));
                    RaisePropertyChanged(nameof(CanAddSiblingWildCardNode));
                    RaisePropertyChanged(nameof(CanAddChildAggregatedNode));
                    RaisePropertyChanged(nameof(CanAddChildCalculatedNode));
                    RaisePropertyChanged(nameof(CanAddChildLabelNode));
                    RaisePropertyChanged(nameof(CanAddChildRangeNode));
                    RaisePropertyChanged(nameof(CanAddChildWildCardNode));
                }
            }
        }

        /// <summary>
        /// With the show-all flag off, aggregation, calculation and label siblings are offered only
        /// at root level, and range and wildcard siblings only under a parent. For example, a leaf
        /// selected under an aggregation offers a sibling range but not a sibling aggregation.
        /// Child nodes need an aggregated node to be selected; aggregation, calculation and label
        /// children also need the show-all flag.
        /// </summary>
        public bool CanAddSiblingAggregatedNode => ShowAllAddHierarchyNodeOptions || !SelectedNodeHasParentNode;
        public bool CanAddSiblingCalculatedNode => ShowAllAddHierarchyNodeOptions || !SelectedNodeHasParentNode;
        public bool CanAddSiblingLabelNode => ShowAllAddHierarchyNodeOptions || !SelectedNodeHasParentNode;
        public bool CanAddSiblingRangeNode => ShowAllAddHierarchyNodeOptions || SelectedNodeHasParentNode;
        public bool CanAddSiblingWildCardNode => ShowAllAddHierarchyNodeOptions || SelectedNodeHasParentNode;
        public bool CanAddChildAggregatedNode => ShowAllAddHierarchyNodeOptions && SelectedNodeIsAggregatedNode;
        public bool CanAddChildCalculatedNode => ShowAllAddHierarchyNodeOptions && SelectedNodeIsAggregatedNode;
        public bool CanAddChildLabelNode => ShowAllAddHierarchyNodeOptions && SelectedNodeIsAggregatedNode;
        public bool CanAddChildRangeNode => SelectedNodeIsAggregatedNode;
        public bool CanAddChildWildCardNode => SelectedNodeIsAggregatedNode;
        /// <summary>
        /// Virtual so that derived view models can hide the rollup customisation option.
        /// </summary>
        public virtual bool CanCustomizeRollups => true;

        /// <summary>
        /// Starts from IncludesAnyCustomRollupRecursive over the model's nodes. A change is pushed
        /// to every node so that each one can show or hide its aggregation options.
        /// </summary>
        public bool CustomizeRollups
        {
            get => customizeRollups;
            set
            {
                if (customizeRollups != value)
                {
                    customizeRollups = value;
                    RaisePropertyChanged(nameof(CustomizeRollups));
                    RaiseShowAggregationsOptionsEventRecursive(RootNodes);
                }
            }
        }

        /// <summary>
        /// Copied from the owning HierarchiesViewModel in the constructor; nothing here keeps the
        /// two in step afterwards.
        /// </summary>
        public bool IsPlanningEnabledInReport { get; set; }

        /// <summary>
        /// Factory that picks the bill-of-materials view model when the hierarchy is that subtype,
        /// and this class for any other parent/child hierarchy.
        /// </summary>
        public static ParentChildHierarchyViewModel Create(OlapReport report, ParentChildHierarchy hierarchy,
            HierarchiesViewModel hierarchiesViewModel)
        {
            switch (hierarchy)
            {
                case BillOfMaterialsHierarchy billOfMaterialsHierarchy:
                    return new BillOfMaterialsHierarchyViewModel(report, billOfMaterialsHierarchy, hierarchiesViewModel);

                default:
                    return new ParentChildHierarchyViewModel(report, hierarchy, hierarchiesViewModel);
            }
        }

        public ParentChildHierarchyViewModel(OlapReport report, ParentChildHierarchy hierarchy, HierarchiesViewModel hierarchiesViewModel)
            : base(report, hierarchy)
        {
            // The logger is resolved from the IoC container rather than injected.
            logger = IocContainer.Instance.Get<ILogger<ParentChildHierarchyViewModel>>();
            this.hierarchiesViewModel = hierarchiesViewModel;
            parentChildHierarchy = hierarchy;
            IsPlanningEnabledInReport = hierarchiesViewModel.IsPlanningEnabledInReport;
            MessagePanelViewModel = new MessagePanelViewModel();
            dropTarget = new DropTarget();
            // Nodes holding members take their submittable flag from their ancestors when the
            // hierarchy is assembled; aggregation nodes are set by the user.
            nodeTypesToSetIsSubmittable = new[] { HierarchyNodeType.Leaf, HierarchyNodeType.Range, HierarchyNodeType.Wild };
            // Nodes are pasted only into hierarchies of the same dimension.
            fcClipboardIdentifier = "FCHierNodeFormat." + hierarchy.GetDimension()?.UniqueName;
            // The same subscription value goes into both fields, so SubscriptionStatusChanged
            // starts out false.
            isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(hierarchy.Id, report);
            wasOriginallySubscribed = isSubscribedFromLibrary;
            // The backing field is set directly, so no change notification and no per-node rollup
            // event fire while the node view models do not exist yet.
            customizeRollups = IncludesAnyCustomRollupRecursive(hierarchy.RootNodes);
            parentFirst = hierarchy.ParentFirst;

            // With no dimension, selectedDimension stays null. The member, wildcard, label and
            // validation code reads SelectedDimension.Dimension.
            var dimension = hierarchy.GetDimension();
            if (dimension != null)
            {
                selectedDimension = DimensionViewModel.Create(dimension);
            }

            // Each root node view model is created with a null parent node, matching the RootNodes
            // rule that top-level nodes have no ParentNode.
            RootNodes = new ObservableCollection<HierarchyNodeViewModel>(hierarchy.RootNodes.Select(n => HierarchyNodeViewModel.Create(n, null, this, report)));

            // Every command here uses the Unsecured claim from HierarchyClaimTypes; what can be
            // done is limited by the CanExecute predicates and ReadOnly instead.
            var unsecured = new HierarchyClaimTypes().Unsecured;
            ExpandCollapseAllCommand = new RelayCommand("Expand or Collapse All", unsecured, ExpandCollapseAll);
            AddAggregationNodeCommand = new RelayCommand("Add Aggregation Node", unsecured, AddAggregationNode, p => !ReadOnly);
            AddCalculationNodeCommand = new RelayCommand("Add Calculation Node", unsecured, AddCalculationNode, p => !ReadOnly);
            AddRangeNodeCommand = new RelayCommand("Add Code Range Node", unsecured, AddRangeNode, p => !ReadOnly);
            AddWildCardNodeCommand = new RelayCommand("Add Wildcard Node", unsecured, AddWildCardNode, p => !ReadOnly);
            AddLabelNodeCommand = new RelayCommand("Add Label Node", unsecured, AddLabelNode, p => !ReadOnly);
            // Move commands take no parameter. Their CanExecute predicates check ReadOnly, the
            // selection and the node's position in its sibling collection.
            MoveNodeUpCommand = new RelayCommand("Move Up", unsecured, p => MoveNodeUp(), p => CanMoveNodeUp());
            MoveNodeDownCommand = new RelayCommand("Move Down", unsecured, p => MoveNodeDown(), p => CanMoveNodeDown());
            MoveNodeShallowerCommand = new RelayCommand("Move Out", unsecured, p => MoveNodeShallower(), p => CanMoveNodeShallower());
            MoveNodeDeeperCommand = new RelayCommand("Move In", unsecured, p => MoveNodeDeeper(), p => CanMoveNodeDeeper());
            RefreshMembersCommand = new RelayCommand("Refresh Members", unsecured, RefreshMembersInSelectedDimension);
            MemberDoubleClickedCommand = new RelayCommand("Add Member", unsecured, OnMemberDoubleClicked);
            // Enabled only when the view model is editable and SelectedMembers is non-null and has
            // at least one member.
            AddSelectedMembersCommand = new RelayCommand("Add Selected Members", unsecured, p => AddSelectedMembersToHierarchy(), p => !ReadOnly && SelectedMembers?.Any() == true);
            EditHierarchyDepthFormattingCommand = new RelayCommand("Edit Depth Formatting", unsecured, p => EditHierarchyDepthFormatting());
            FindReplaceCommand = new RelayCommand("Find and Replace", unsecured, p => FindReplace(), p => CanFindReplaceInCalcs);
            HierarchyReportCommand = new RelayCommand("Hierarchy Report", unsecured, p => CheckHierarchyForMissingElements(), p => CanRunHierarchyReport);
            CutCommand = new RelayCommand("Cut", unsecured, p => CutNode(), p => !ReadOnly && CanCutNode());
            CopyCommand = new RelayCommand("Copy", unsecured, p => CopyNode(), p => CanCopyNode());
            PasteCommand = new RelayCommand("Paste", unsecured, p => PasteNode(), p => !ReadOnly && CanPasteNode());

            // Binds the application's cut, copy and paste input to these three commands for this
            // view model.
            ClipboardHelper.RegisterCommandBindings(this, CutCommand, CopyCommand, PasteCommand);
        }

        /// <summary>
        /// The order of steps matters. First each subtree is rebuilt into the model, which sets
        /// child lists and submittable flags and rejects childless aggregation nodes. Next the root
        /// list is replaced, then UpdateUniqueName runs, then aggregation and label member names
        /// are regenerated. Both failure paths throw HierarchyException, which
        /// EditHierarchyDepthFormatting and CheckHierarchyForMissingElements catch and show to the
        /// user.
        /// </summary>
        public override void AssembleHierarchy()
        {
            foreach (var node in RootNodes)
            {
                // Root nodes start with no submittable ancestor, so a root leaf, range or wildcard
                // node becomes submittable.
                RecursiveReAssembleHierarchy(node, false);
            }

            parentChildHierarchy.RootNodes = RootNodes.Select(n => n.HierarchyNode);

            var dim = parentChildHierarchy.GetDimension();

            UpdateUniqueName();

            if (dim != null)
            {
                //reset nameCounter before recursion
                uniqueNameCounter = 0;
                foreach (var node in RootNodes)
                {
                    RecursiveUpdateNodes(node, dim);
                }
            }
            else
            {
                // Reached only after the tree has already been written into the model, so a
                // missing dimension still leaves the rebuilt child lists in place.
                throw new HierarchyException("Hierarchy must have some items selected from a dimension");
            }
        }

        public override void CommitChangesToModel()
        {
            // Only the selected node is committed, because the SelectedNode setter keeps only that
            // node in editing mode.
            selectedNode?.CommitChanges();
        }

        public override void CommitChangesToHierarchy()
        {
            // ProcessHierarchy runs before ParentFirst is copied, so the processing sees the
            // ParentFirst value the model already had.
            var h = (ParentChildHierarchy)Hierarchy;
            h.ProcessHierarchy();
            h.ParentFirst = parentFirst;
        }

        /// <summary>
        /// The calculated members in the tree are validated against the plugin's calculations
        /// together with those in the tree, so references between new calculations resolve.
        /// Messages about a calculated member are moved onto the ParentChildNode holding it, so
        /// that SelectValidationErrorNode can select it. The structural checks follow. The
        /// schema-level ParentChildHierarchyValidator runs only when no message of any level has
        /// been produced so far.
        /// </summary>
        public override IEnumerable<ValidationMessage> Validate()
        {
            var retVal = new List<ValidationMessage>();

            var hierarchies = hierarchiesViewModel.Hierarchies.Select(h => h.Hierarchy);
            var calcPlugin = report.PluginManager.Get<CalculationPlugin>();
            // MembersUnderDesign builds a List of CalculatedMember, so this cast from IEnumerable
            // of Member succeeds.
            var calcsUnderDesign = (IEnumerable<CalculatedMember>)MembersUnderDesign();
            var cals = calcPlugin.CalculatedMembers.Union(calcsUnderDesign);
            CalculatedMemberValidator validator = new CalculatedMemberValidator(report, cals, selectedDimension.Dimension);
            foreach (var cvm in calcsUnderDesign)
            {

                var validationMessages = validator.Validate(cvm, true);
                foreach (var validationMessage in validationMessages)
                {
                    if (validationMessage.ValidatedObject is CalculatedMember)
                    {
                        // Searches root by root and stops at the first node whose member matches.
                        // If no node matches, the message keeps the calculated member as its
                        // object.
                        HierarchyNodeViewModel nodeFound = null;
                        var rootNodeIter = RootNodes.GetEnumerator();
                        while (nodeFound == null && rootNodeIter.MoveNext())
                        {
                            nodeFound = RecursiveFindNodeForCalc(rootNodeIter.Current, (CalculatedMember)validationMessage.ValidatedObject);
                        }

                        validationMessage.ValidatedObject = nodeFound?.HierarchyNode ?? validationMessage.ValidatedObject;
                    }
                }
                retVal.AddRange(validationMessages);
            }

            if (!RootNodes.Any())
            {
                retVal.Add(new ValidationMessage()
                {
                    Level = ValidationLevel.Error,
                    Message = string.Format("The Parent/Child hierarchy '{0}' does not have any nodes.", Name),
                    ValidatedObject = this
                });
            }

            // All returns true on an empty sequence, so a hierarchy with no nodes gets both this
            // error and the empty-hierarchy error above.
            if (RootNodes.All(x => x.IsHidden || x.HierarchyNode.NodeType == HierarchyNodeType.Label))
            {
                retVal.Add(new ValidationMessage()
                {
                    Level = ValidationLevel.Error,
                    Message = string.Format("The Parent/Child hierarchy '{0}' should contain at least 1 node that is not a label node or is hidden.", Name),
                    ValidatedObject = this
                });
            }


            if (!retVal.Any())
            {
                //Only do this check if past CalculatedMembers validation
                var members = GetMemberListForValidation(new ThreadCancellationToken());
                var valWorker = new ParentChildHierarchyValidator();
                valWorker.Validate(parentChildHierarchy, hierarchies, members);
                retVal.AddRange(valWorker.ValidationMessages);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the cached list when there is one. Otherwise it fetches the dimension's members
        /// for the report's current selections, drops calculated members owned by hierarchies,
        /// applies the constant-member handling, and caches the result. A failed fetch is logged
        /// and leaves the cache unset, so the next call fetches again.
        /// </summary>
        internal IEnumerable<Member> GetMemberListForValidation(ThreadCancellationToken token)
        {
            var memberList = schemaMembersCache;
            if (memberList == null)
            {
                var dim = SelectedDimension.Dimension;
                var selections = report.Selections.SelectionsInOrder();
                var args = new GetMembersArgs(
                    report.CubeUniqueName,
                    dim,
                    selections,
                    token.CancellationToken);

                try
                {
                    var members = report.Schema.GetMembers(args);
                    // Where is deferred; Except evaluates it while the new list is filled, so the
                    // filter runs once against the fetched members.
                    var calcs = members.OfType<CalculatedMember>().Where(m =>
                        m.Owner.IsOwnedByHierarchy());
                    // we cannot use flattened hierarchy calc cals as part of the validation source list
                    memberList = new List<Member>(members.Except(calcs));
                    MemberHelper.HandleConstantMembers(memberList,
                        dim); // a validation concern that will go away in some way once contants are better understood
                    schemaMembersCache = memberList;
                }
                catch (Exception e)
                {
                    logger.LogError(e,
                        $"An unexpected error occurred while checking the database members for {dim.UniqueName}.");
                }
            }

            return memberList.AsEnumerable();
        }

        /// <summary>
        /// Depth-first search, with each node tested before its children. It compares node members
        /// with the calculated member using ==, and it descends only into aggregated nodes. Returns
        /// null when no node in the subtree matches.
        /// </summary>
        private HierarchyNodeViewModel RecursiveFindNodeForCalc(HierarchyNodeViewModel thisNode, CalculatedMember calcMember)
        {
            HierarchyNodeViewModel retVal = null;
            if (thisNode.HierarchyNode.Member == calcMember)
            {
                retVal = thisNode;
            }
            else if (thisNode is HierarchyAggregatedNodeViewModel aggList)
            {
                var childIter = thisNode.ChildrenNodes.GetEnumerator();
                while (retVal == null && childIter.MoveNext())
                {
                    retVal = RecursiveFindNodeForCalc(childIter.Current, calcMember);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same depth-first shape as RecursiveFindNodeForCalc, but it returns the first node, in
        /// pre-order, whose HasValidationErrors is true.
        /// </summary>
        private HierarchyNodeViewModel RecursiveFindFirstNodeError(HierarchyNodeViewModel thisNode)
        {
            HierarchyNodeViewModel retVal = null;
            if (thisNode.HasValidationErrors)
            {
                retVal = thisNode;
            }
            else if (thisNode is HierarchyAggregatedNodeViewModel aggList)
            {
                var childIter = thisNode.ChildrenNodes.GetEnumerator();
                while (retVal == null && childIter.MoveNext())
                {
                    retVal = RecursiveFindFirstNodeError(childIter.Current);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Collects the calculated members of every node at every depth, in pre-order. The result
        /// is a List of CalculatedMember returned as IEnumerable of Member, which Validate relies
        /// on when it casts it back.
        /// </summary>
        public IEnumerable<Member> MembersUnderDesign()
        {
            var result = new List<CalculatedMember>();
            foreach (var node in RootNodes)
            {
                RecursiveGetCalculations(node, result);
            }
            return result;
        }

        public override void SelectValidationErrorNode(ValidationMessage vm)
        {
            // Only messages whose object is a ParentChildNode lead to a selection; messages about
            // the view model itself, such as the empty-hierarchy error, are ignored.
            var hnvm = vm.ValidatedObject as ParentChildNode;

            if (hnvm != null)
            {
                var foundVm = FindNodeViewModel(hnvm);
                if (foundVm != null)
                {
                    // Expand all parent nodes
                    for (var parentNode = foundVm.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                    {
                        parentNode.IsExpanded = true;
                    }

                    // The setter expands the ancestors as well. Setting SelectedNode validates the
                    // previously selected node before the switch.
                    SelectedNode = foundVm;
                }
            }
        }

        public void FindReplace()
        {
            // The search list holds only calculation nodes, so the item's view model is cast
            // straight to a calculated node view model when a match is selected.
            Action<ISearchAndReplaceAction> selectAction = delegate(ISearchAndReplaceAction searchableItem)
                {
                    SelectedNode = ((HierarchyCalculatedNodeViewModel)searchableItem.ViewModel);
                };


            var vm = new FindReplaceViewDialog();

            // Pre-order flattening: the nodes appear in the order they are shown in a fully
            // expanded tree.
            List<HierarchyNodeViewModel> nodeList = new List<HierarchyNodeViewModel>();
            foreach (var nvm in RootNodes)
            {
                RecursiveFlattenNodes(nvm, nodeList);
            }

            // This local hides the field of the same name; it records whether the walk has reached
            // the selected node yet.
            HierarchyNodeViewModel selectedNode = null;
            ISearchAndReplaceAction initialItem = null;

            var searchableItems = new List<ISearchAndReplaceAction>();

            foreach (HierarchyNodeViewModel nodeViewModel in nodeList)
            {
                if (SelectedNode == nodeViewModel)
                {
                    selectedNode = nodeViewModel;
                }

                if (nodeViewModel is HierarchyCalculatedNodeViewModel calcNode)
                {
                    searchableItems.Add(new ExpressionSearch {ViewModel = calcNode,ConditionalCalc = false});
                    // The starting item is the first calculation node at or after the selected
                    // node in pre-order. For example, with A (aggregation), B (calculation), C
                    // (selected leaf), D (calculation), the search starts at D. With nothing
                    // selected, or no calculation after the selection, it starts at the first
                    // calculation.
                    if (initialItem == null && selectedNode != null)
                    {
                        initialItem = searchableItems.Last();
                    }
                }
            }

            if (searchableItems.Any())
            {
                var context = new FindReplaceViewModel(searchableItems, initialItem ?? searchableItems.First(), selectAction);
                context.SetReport(report);
                vm.DataContext = context;
                vm.ShowDialog();
                // Settings are saved after the modal dialog closes, whatever way it was closed.
                context.SaveSettings();
            }
            else
            {
                IocContainer.Instance.Get<UIFactory>().ShowMessageBox("There are no calculations in the hierarchy.", "Cannot Find/Replace", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        /// <summary>
        /// Flattens the whole tree on every call and returns the view model that wraps the given
        /// model node, or null when none does.
        /// </summary>
        public HierarchyNodeViewModel FindNodeViewModel(ParentChildNode pcn)
        {
            List<HierarchyNodeViewModel> nodeList = new List<HierarchyNodeViewModel>();
            foreach (var nvm in RootNodes)
            {
                RecursiveFlattenNodes(nvm, nodeList);
            }

            return nodeList.FirstOrDefault(n => n.HierarchyNode == pcn);
        }

        #region Drag & Drop

        /// <summary>
        /// The checks run in order and the first match decides the effect. No drag info, a drop
        /// onto the dragged item itself, or a drop onto one of its own descendants is refused. A
        /// centre drop is allowed only onto an aggregated node that is not the source's current
        /// parent. Any other position is an insert between items. After the effect is set, hovering
        /// over one aggregated node for more than 1500 ms toggles its expansion, and moving onto a
        /// node of any other type resets the timer.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            DragDropHelper.DragOver<ParentChildHierarchyViewModel>(() =>
            {
                var source = dropInfo.Data as HierarchyNodeViewModel;
                var target = dropInfo.TargetItem as HierarchyNodeViewModel;

                if (dropInfo.DragInfo == null)
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
                else if (dropInfo.Data == dropInfo.TargetItem)
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
                else if (IsSourceAParentOfTarget(source, target))
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
                else if (dropInfo.TargetItem != null && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    // If the target node is not an aggregated node then it cannot be inserted into
                    if (!(target is HierarchyAggregatedNodeViewModel))
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                    // If the item is being dropped back into the node it came from then ignore it
                    else if (target == source.ParentNode)
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        dropInfo.Effects = DragDropEffects.Move;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    }
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }

                // The hover timing runs regardless of the effect chosen above, so a refused drop
                // target can still expand or collapse.
                var parentNode = target as HierarchyAggregatedNodeViewModel;
                if (parentNode == null)
                {
                    dropTarget.Clear();
                }
                else
                {
                    if (dropTarget.ShouldToggleExpansion(parentNode))
                    {
                        parentNode.IsExpanded = !parentNode.IsExpanded;
                        dropTarget.Clear();
                    }
                }
            });
        }

        /// <summary>
        /// Hover timer for auto-expansion during a drag. For example, the first call for node X at
        /// 0 s returns false and starts the timer, a call at 1.0 s returns false, and a call at 1.6
        /// s returns true. The caller then toggles X and calls Clear, and the next call restarts
        /// the interval.
        /// </summary>
        public class DropTarget
        {
            private const int RequiredHoverTimeInMilliseconds = 1500;

            private HierarchyAggregatedNodeViewModel target;
            private DateTime hoverStarted;

            public bool ShouldToggleExpansion(HierarchyAggregatedNodeViewModel target)
            {
                bool retVal = false;

                if (this.target == target)
                {
                    // The comparison is strict: exactly 1500 ms does not yet toggle.
                    retVal = DateTime.UtcNow - hoverStarted > TimeSpan.FromMilliseconds(RequiredHoverTimeInMilliseconds);
                }
                else
                {
                    // A different target restarts the interval from now; the target is stored
                    // below in both branches.
                    hoverStarted = DateTime.UtcNow;
                }

                this.target = target;
                return retVal;
            }

            public void Clear()
            {
                target = null;
                // After Clear the stored target is null. DragOver calls ShouldToggleExpansion only
                // with a non-null node, so the next call always starts a new interval.
                hoverStarted = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Handles a move in one of two ways: to the end of the root list, or relative to a target
        /// item. Every path first removes the source from its current collection and proceeds only
        /// if that removal succeeded. The node's ParentNode is then updated to match its new
        /// collection. Afterwards the old parent is validated, because it may now have no children,
        /// which RecursiveReAssembleHierarchy rejects. Exceptions are logged and not rethrown, so a
        /// failed drop leaves whatever partial move had happened.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                var source = dropInfo.Data as HierarchyNodeViewModel;
                var target = dropInfo.TargetItem as HierarchyNodeViewModel;

                logger.LogDebug($"Hierarchy Dragging.Source: '{source?.Caption}', Target: '{target?.Caption}', Insert Position: {dropInfo.InsertPosition}.");

                if (source != null && !IsSourceAParentOfTarget(source, target))
                {
                    var parentNode = source.ParentNode;

                    if (dropInfo.TargetItem == null && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.None))
                    {
                        //
                        // This is the case where the item is being dragged into the last 10 pixels, so it should be inserted at the root level at the end of the list
                        //

                        bool succeeded = false;

                        var currentParentNode = source.ParentNode;
                        if (currentParentNode == null)
                        {
                            // Remove the source from the root level list of nodes
                            succeeded = RootNodes.Remove(source);
                        }
                        else
                        {
                            // Remove the source from the existing parent nodes child nodes list of nodes
                            succeeded = currentParentNode.ChildrenNodes.Remove(source);
                        }

                        if (succeeded)
                        {
                            source.ParentNode = null;
                            // Add it back at the end of the root nodes list
                            RootNodes.Add(source);
                        }
                    }
                    else if (target != null)
                    {
                        // First remove the source from the existing list, be it a root level node or within another aggregation node
                        bool succeeded = RootNodes.Remove(source);
                        if (!succeeded)
                        {
                            succeeded = source.ParentNode?.ChildrenNodes.Remove(source) == true;
                        }

                        if (succeeded)
                        {
                            // If the item was inserted into another aggregated node, add it at the end of the existing list of child nodes for that aggregated node
                            if (target is HierarchyAggregatedNodeViewModel aggNodeViewModel && dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                            {
                                target.ChildrenNodes.Add(source);
                                source.ParentNode = aggNodeViewModel;
                            }
                            else // Otherwise, allow the native drag and drop implementation to figure out where the dropped node should be inserted
                            {
                                // For an insert before or after the target, the source joins the
                                // target's sibling collection: the root list when the target has
                                // no parent, otherwise the target parent's children. The cast
                                // expects parents to be aggregated nodes, which is the only kind
                                // the add and move paths here make into parents.
                                HierarchyAggregatedNodeViewModel newParentNode = null;
                                var collection = RootNodes;
                                if (target.ParentNode != null)
                                {
                                    collection = target.ParentNode.ChildrenNodes;
                                    newParentNode = (HierarchyAggregatedNodeViewModel)target.ParentNode;
                                }

                                // DragDropHelper works out the index from the drop info's insert
                                // position within the chosen collection.
                                DragDropHelper.DropItem(new DragDropInfo<HierarchyNodeViewModel>(source, collection, dropInfo));
                                source.ParentNode = newParentNode;
                            }

                            // Update UI (show selected node index, show siblings properly, etc)
                            SelectedNode = source;
                            // The moved node may now have a different submittable ancestor, so its
                            // submittable display is refreshed.
                            source.IsSubmittableChanged();
                            target.Validate();
                        }
                        dropTarget.Clear();
                    }

                    parentNode?.Validate();
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "An unexpected error occurred while dropping a hierarchy node.");
            }
        }

        #endregion

        /// <summary>
        /// Base cloning runs first; afterwards this instance's parentChildHierarchy is re-read from
        /// its own Hierarchy property.
        /// </summary>
        public override object Clone()
        {
            var clone = base.Clone();
            parentChildHierarchy = (ParentChildHierarchy)Hierarchy;

            return clone;
        }

        public override void SetHierarchy(Hierarchy hierarchy)
        {
            base.SetHierarchy(hierarchy);
            // The cast throws if a hierarchy of another type is passed, so this view model accepts
            // only parent/child hierarchies.
            parentChildHierarchy = (ParentChildHierarchy)hierarchy;
        }

        /// <summary>
        /// Checks the nodes for any custom rollups
        /// </summary>
        /// <param name="nodes">The collection of nodes to check for a custom rollup. Firce call should be the RootNodes of the hierarchy.</param>
        /// <returns>true if a node is found with a value for AggregationOperator that represents a custm rollup.</returns>
        private bool IncludesAnyCustomRollupRecursive(IEnumerable<ParentChildNode> nodes)
        {
            // Check the nodes for custom rollups 
            // exclude label and calculation nodes
            // HierarchyAggregation.Plus is the default rollup, so it is not a custom one
            bool retVal = nodes.Where(n => n.NodeType != HierarchyNodeType.Label &&
                                           n.NodeType != HierarchyNodeType.Calculated)
                               .Any(n => n.AggregationOperator != HierarchyAggregation.Plus);
            // Checks each level before recursing. Label and calculated nodes are skipped only for
            // the operator test; their children are still searched. For example, a root
            // aggregation with the Plus operator and a child leaf with a different operator gives
            // false at the root level and true one level down.
            if (!retVal)
            {
                retVal = nodes.Any(n => IncludesAnyCustomRollupRecursive(n.Children));
            }
            return retVal;
        }

        /// <summary>
        /// Depth-first over the view-model tree, so every node, at any depth, re-evaluates whether
        /// to show aggregation options.
        /// </summary>
        private void RaiseShowAggregationsOptionsEventRecursive(ObservableCollection<HierarchyNodeViewModel> nodes)
        {
            foreach (var node in nodes)
            {
                node.RaiseShowAggregationsOptionsEvent();
                RaiseShowAggregationsOptionsEventRecursive(node.ChildrenNodes);
            }
        }

        /// <summary>
        /// Pushes one view-model subtree into the model, parent first, then children in view-model
        /// order. A leaf, range or wildcard node is submittable only when no ancestor is; other
        /// node types keep the flag the user set. For example, a user-submittable aggregation makes
        /// its child leaves non-submittable, while a leaf under non-submittable aggregations
        /// becomes submittable. An aggregated node with no children throws HierarchyException,
        /// carrying the model node.
        /// </summary>
        private void RecursiveReAssembleHierarchy(HierarchyNodeViewModel thisTvNode, bool ancestorIsSubmittable)
        {
            if(thisTvNode is HierarchyAggregatedNodeViewModel && !thisTvNode.ChildrenNodes.Any())
            {
                throw new HierarchyException(String.Format("The aggregation node '{0}' has no children.", thisTvNode.Name), thisTvNode.HierarchyNode);
            }

            var thisHierNode = thisTvNode.HierarchyNode;

            if (nodeTypesToSetIsSubmittable.Contains(thisHierNode.NodeType))
            {
                thisHierNode.IsSubmittable = !ancestorIsSubmittable;
            }

            // The flag passed down combines this node with all of its ancestors, so one
            // submittable node anywhere above a leaf makes that leaf non-submittable.
            ancestorIsSubmittable = ancestorIsSubmittable || thisHierNode.IsSubmittable;

            var hNodesToAdd = new List<ParentChildNode>();

            foreach (var tvnode in thisTvNode.ChildrenNodes)
            {
                hNodesToAdd.Add(tvnode.HierarchyNode);
                RecursiveReAssembleHierarchy(tvnode, ancestorIsSubmittable);
            }
            // The child list is replaced from the view-model order, so moves and drops reach the
            // model only when this runs.
            thisHierNode.SetChildren(hNodesToAdd);
        }

        /// <summary>
        /// Only aggregated nodes are descended into. Their members get the hierarchy's dimension,
        /// either as a clone or by copying into the existing dimension, and a unique name rebuilt
        /// under that dimension from the current name part. Label nodes get a new name built from
        /// the running counter: the third label met in the walk is given the number 2. Nodes of
        /// other types are left unchanged.
        /// </summary>
        private void RecursiveUpdateNodes(HierarchyNodeViewModel thisTvNode, Dimension dim)
        {
            if (thisTvNode is HierarchyAggregatedNodeViewModel)
            {
                var member = thisTvNode.HierarchyNode.Member;
                if (member.Dimension == null)
                {
                    member.Dimension = (Dimension) dim.Clone();
                }
                else
                {
                    member.Dimension.CopyFrom(dim);
                }

                if (member.UniqueName != null)
                {
                    member.UniqueName = dim.CreateChildUniqueName(member.UniqueName.ToName());
                }

                for (int ix = 0; ix < thisTvNode.ChildrenNodes.Count; ix++)
                {
                    RecursiveUpdateNodes(thisTvNode.ChildrenNodes[ix], dim);
                }
            }
            else if (thisTvNode is HierarchyLabelNodeViewModel)
            {
                thisTvNode.HierarchyNode.Member.UniqueName = dim.CreateChildUniqueName($"_fc_wl{uniqueNameCounter}");
                uniqueNameCounter++;
            }
        }

        /// <summary>
        /// Pre-order walk into the children of every node type, adding each node whose member is a
        /// calculated member.
        /// </summary>
        private void RecursiveGetCalculations(HierarchyNodeViewModel nvm, List<CalculatedMember> result)
        {
            if (nvm.HierarchyNode.Member is CalculatedMember)
            {
                result.Add((CalculatedMember) nvm.HierarchyNode.Member);
            }

            foreach (var node in nvm.ChildrenNodes)
            {
                RecursiveGetCalculations(node, result);
            }
        }

        /// <summary>
        /// Adds each node before its children, giving the display order of a fully expanded tree.
        /// </summary>
        private void RecursiveFlattenNodes(HierarchyNodeViewModel nvm, List<HierarchyNodeViewModel> result)
        {
            result.Add(nvm);
            foreach (HierarchyNodeViewModel item in nvm.ChildrenNodes)
            {
                RecursiveFlattenNodes(item, result);
            }
        }

        /// <summary>
        /// Fetches the dimension's members for the given selections, drops calculated and variable
        /// members, applies the constant-member handling, and sorts the result by code value for
        /// the member panel.
        /// </summary>
        private List<Member> GetMemberList(List<ISelection> selections, System.Threading.CancellationToken cancellationToken)
        {
            var args = new GetMembersArgs(
                report.CubeUniqueName,
                selectedDimension.Dimension,
                selections,
                cancellationToken);
            var members = report.Schema.GetMembers(args).Where(m => !(m is CalculatedMember) && !(m is IVariableMember)).ToList();

            MemberHelper.HandleConstantMembers(members, selectedDimension.Dimension);

            return members.OrderBy(m => m.CodeValue).ToList();
        }

        /// <summary>
        /// Only nodes with no children add their member. An aggregated node with no children
        /// therefore adds its own calculated member, while aggregated nodes that have children add
        /// nothing themselves.
        /// </summary>
        private void RecursiveGetMembers(IEnumerable<HierarchyNodeViewModel> nodes, List<Member> flattenedHierarchyMemberList)
        {
            foreach (var node in nodes)
            {
                if (node.ChildrenNodes.Any())
                {
                    RecursiveGetMembers(node.ChildrenNodes, flattenedHierarchyMemberList);
                }
                else
                {
                    flattenedHierarchyMemberList.Add(node.HierarchyNode.Member);
                }
            }
        }

        /// <summary>
        /// A member counts as in use when any member in the hierarchy contains it, which covers
        /// ranges and wildcards as well as exact leaves. Failing that, it counts as in use when one
        /// of the calculated members in the hierarchy list depends on it.
        /// </summary>
        private bool MemberInUse(Member member, IEnumerable<Member> flattenedHierarchyMemberList)
        {
            var retVal = flattenedHierarchyMemberList.Any(fhm => fhm.Contains(member));

            if (!retVal)
            {
                var calcMemberList = new List<CalculatedMember>();
                var calcPlugin = report.PluginManager.GetIfExists<CalculationPlugin>();
                if (calcPlugin != null)
                {
                    calcMemberList.AddRange(calcPlugin.CalculatedMembers.Where(c => c.Owner.IsOwnedByHierarchy()));
                }
                var calcsUnderDesign = flattenedHierarchyMemberList.OfType<CalculatedMember>();
                // Stops at the first calculated member that depends on the given member.
                for (int ix = 0; !retVal && ix < calcsUnderDesign.Count(); ix++)
                {
                    retVal = calcsUnderDesign.ElementAt(ix).DependsOn(member);
                }
            }
            return retVal;
        }

        /// <summary>
        /// The parameter must be a RefreshMembersEventArgs; the cast happens before the try, so any
        /// other type is not caught here. Selections on this dimension are removed, so the schema
        /// returns the dimension's members without being narrowed by the report's own filter on it.
        /// The members already used by the hierarchy are then passed back as the checked set.
        /// </summary>
        private void RefreshMembersInSelectedDimension(object parameter)
        {
            var args = (RefreshMembersEventArgs)parameter;
            try
            {
                var selections = report.Selections.SelectionsInOrder().ToList();
                selections.RemoveAll(s => s.ContainsDimension(SelectedDimension.Dimension));

                var flattenedHierarchyMemberList = new List<Member>();
                RecursiveGetMembers(RootNodes, flattenedHierarchyMemberList);

                // The parent of the MemberView is the node containing it (i.e. a DimensionMemberAndCodes object)
                membersInSelectedDimension = args.MembersInDimension.Select(x => new MemberViewModel(x)).ToList();

                // The GetMembers() function adds members to the list.
                GetMemberList(selections, args.CancellationToken).ForEach(m => args.MembersInDimension.Add(m));

                // Every member in the args list, supplied or fetched, is tested against the
                // hierarchy's leaf members.
                args.CheckedMembers = args.MembersInDimension.Where(m => MemberInUse(m, flattenedHierarchyMemberList)).ToList();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, exception.Message);
            }
        }

        /// <summary>
        /// Sets the flag on the given node whatever its type, but recurses only into aggregated
        /// children, because other node types have no subtree to show.
        /// </summary>
        private void RecursiveExpandCollapse(HierarchyNodeViewModel node, bool expand)
        {
            node.IsExpanded = expand;

            foreach (var child in node.ChildrenNodes.Where(c => c is HierarchyAggregatedNodeViewModel))
            {
                RecursiveExpandCollapse(child, expand);
            }
        }

        private void ExpandCollapseAll(object param)
        {
            ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    // A parameter of "Expand" expands everything; any other string, or null,
                    // collapses. A non-string parameter throws, and ExecuteSafely reports it.
                    var expand = (string)param == "Expand";

                    foreach (var node in RootNodes)
                        RecursiveExpandCollapse(node, expand);
                }
            });
        }

        #region MoveNodeDownCommand

        /// <summary>
        /// The selected node moves only within its own sibling collection: the root list when it
        /// has no parent, otherwise its parent's children.
        /// </summary>
        private bool CanMoveNodeDown()
        {
            var retVal = !ReadOnly && SelectedNode != null;

            if (retVal)
            {
                // Check if the selected node is the last node in the collection
                var collection = SelectedNode.ParentNode == null ? RootNodes : SelectedNode.ParentNode.ChildrenNodes;
                retVal = TreeViewHelper.CanMoveDown(collection, new[] { SelectedNode });
            }

            return retVal;
        }

        /// <summary>
        /// Like MoveNodeUp, this is run only when its CanExecute predicate holds, so SelectedNode
        /// is not null here.
        /// </summary>
        private void MoveNodeDown()
        {
            var collection = SelectedNode.ParentNode == null ? RootNodes : SelectedNode.ParentNode.ChildrenNodes;
            TreeViewHelper.MoveDown(collection, new[] { SelectedNode });
            HasChanged = true;
        }

        #endregion

        #region MoveNodeUpCommand

        private bool CanMoveNodeUp()
        {
            var retVal = !ReadOnly && SelectedNode != null;

            if (retVal)
            {
                // Check if the selected node is the first node in the collection
                var collection = SelectedNode.ParentNode == null ? RootNodes : SelectedNode.ParentNode.ChildrenNodes;
                retVal = TreeViewHelper.CanMoveUp(collection, new[] { SelectedNode });
            }

            return retVal;
        }

        private void MoveNodeUp()
        {
            var collection = SelectedNode.ParentNode == null ? RootNodes : SelectedNode.ParentNode.ChildrenNodes;
            TreeViewHelper.MoveUp(collection, new[] { SelectedNode });
            HasChanged = true;
        }

        #endregion

        #region MoveNodeOutCommand

        /// <summary>
        /// A root node has no level above it, so moving out needs a parent.
        /// </summary>
        private bool CanMoveNodeShallower()
        {
            return !ReadOnly && SelectedNode != null && SelectedNode.ParentNode != null;
        }

        /// <summary>
        /// The node becomes the next sibling after its old parent. For example, a root list of A
        /// (with children x and y) and B, with x moved out, becomes A (with child y), x, B.
        /// HasSiblings notifications go to both the old and the new sibling collections, because
        /// both collections changed size.
        /// </summary>
        private void MoveNodeShallower()
        {
            // Remove node from the collection of its existing parent node
            var selectedNode = SelectedNode;
            var origionalParentNode = selectedNode.ParentNode;
            var existingCollection = origionalParentNode.ChildrenNodes;
            _ = existingCollection.Remove(SelectedNode);

            var parentsParentNode = origionalParentNode.ParentNode;

            // If the existing parent node is a root node, then the selected node is also going to be a root node
            if (parentsParentNode == null)
            {
                // Remove any indication of where the node came from and add it after its original parent in the root nodes collection
                selectedNode.ParentNode = null;

                var index = RootNodes.IndexOf(origionalParentNode);
                // IndexOf returns -1 if the old parent is not in RootNodes; in that case the node
                // is appended.
                if (index == -1 || index >= RootNodes.Count)
                {
                    RootNodes.Add(selectedNode);
                }
                else
                {
                    RootNodes.Insert(index + 1, selectedNode);
                }
            }
            else // Existing parent was not a root level node, make the selected node a sibling of the existing parent by adding it to its parents parents collection of child nodes
            {
                var index = parentsParentNode.ChildrenNodes.IndexOf(origionalParentNode);
                // When the old parent is the last child, appending gives the same position as
                // inserting after it.
                if (index >= 0 && index < parentsParentNode.ChildrenNodes.Count - 1)
                {
                    parentsParentNode.ChildrenNodes.Insert(index + 1, selectedNode);
                }
                else
                {
                    parentsParentNode.ChildrenNodes.Add(selectedNode);
                }

                // New parent is the existing parents parent
                selectedNode.ParentNode = parentsParentNode;
                parentsParentNode.IsExpanded = true;
            }

            SelectedNode = selectedNode;

            // Node was removed from the collection, so all nodes that had siblings should get updated
            HasChanged = true;
            existingCollection.ForEach(node => node.RaiseHasSiblingsChangedEvent());

            // Update siblings of this node in the new collection

            if (selectedNode.ParentNode == null) // Just update the new siblings for the new root nodes collection
            {
                RootNodes.ForEach(node => node.RaiseHasSiblingsChangedEvent());
            }
            else // Just update the new siblings for the children collection of the new parent node
            {
                selectedNode.ParentNode.ChildrenNodes.ForEach(node => node.RaiseHasSiblingsChangedEvent());
            }
        }
        #endregion

        #region MoveNodeInCommand

        /// <summary>
        /// Moving in makes the node a child of the sibling just above it, so that sibling must
        /// exist and be an aggregated node.
        /// </summary>
        private bool CanMoveNodeDeeper()
        {
            var retVal = !ReadOnly && SelectedNode != null;

            if (retVal)
            {
                retVal = false;
                var rootCollection = SelectedNode.ParentNode == null ? RootNodes : SelectedNode.ParentNode.ChildrenNodes;
                int selectedNodeIndex = rootCollection.IndexOf(SelectedNode);

                if (selectedNodeIndex > 0)
                {
                    retVal = rootCollection[selectedNodeIndex - 1] is HierarchyAggregatedNodeViewModel;
                }
            }
            return retVal;
        }

        private void MoveNodeDeeper()
        {
            var selectedNode = SelectedNode;
            var isRootCollection = selectedNode.ParentNode == null;
            // The sibling list is copied before the removal, so the index looked up below is the
            // node's original position.
            var collectionList = new List<HierarchyNodeViewModel>();

            // Remove the selected item from the existing collection
            if (isRootCollection)
            {
                collectionList.AddRange(RootNodes);
                RootNodes.Remove(selectedNode);
            }
            else
            {
                collectionList.AddRange(SelectedNode.ParentNode.ChildrenNodes);
                SelectedNode.ParentNode.ChildrenNodes.Remove(selectedNode);
            }

            // Find the node that is before the selected node in its existing parents children list
            var aboveNodeIndex = collectionList.IndexOf(selectedNode);
            // CanMoveNodeDeeper guarantees an aggregated node at index minus one. For example, a
            // list of A (aggregation with child p) and x becomes A with children p and x.
            var newParentNode = collectionList[aboveNodeIndex - 1];

            // Add the selected item as a child of the sibling that is above it, and update the parent node to the new parent
            selectedNode.ParentNode = newParentNode;
            // The node is appended after the new parent's existing children.
            newParentNode.ChildrenNodes.Add(selectedNode);
            newParentNode.IsExpanded = true;
            SelectedNode = selectedNode;

            // Update all siblings

            HasChanged = true;
            // The copied list still contains the moved node, so the node receives a notification
            // as well as its former siblings.
            collectionList.ForEach(node => node.RaiseHasSiblingsChangedEvent());
            newParentNode.ChildrenNodes.ForEach(node => node.RaiseHasSiblingsChangedEvent());
        }

        #endregion

        #region AddAggregationCommand

        private void AddAggregationNode(object param)
        {
            ExecuteSafely(() =>
            {
                // Aggregation and calculation nodes are both backed by a new calculated member set
                // up the same way; only the node type passed to AddNode differs.
                var calcMember = new CalculatedMember {Dimension = parentChildHierarchy.Dimension};

                ConfigureNewCalculatedMember(calcMember);

                AddNode(calcMember, HierarchyNodeType.Aggregation, param);
            });
        }

        #endregion

        #region AddCalculationCommand

        private void AddCalculationNode(object param)
        {
            ExecuteSafely(() =>
            {
                var calcMember = new CalculatedMember {Dimension = parentChildHierarchy.Dimension};

                ConfigureNewCalculatedMember(calcMember);

                AddNode(calcMember, HierarchyNodeType.Calculated, param);
            });
        }

        #endregion

        #region AddCodeRangeCommand

        private void AddRangeNode(object param)
        {
            ExecuteSafely(() =>
            {
                // Both ends of the new range point to the same temporary member until the user
                // chooses real bounds.
                var tempMember = new TemporaryHierarchyConstructionMember {Dimension = parentChildHierarchy.GetDimension()};
                var rangeMember = new RangeMember(tempMember, tempMember);
                rangeMember.CodeValue = new Variant(InitialUniqueName);
                AddNode(rangeMember, HierarchyNodeType.Range, param);
            });
        }

        #endregion

        #region AddWildCardCommand

        private void AddWildCardNode(object param)
        {
            ExecuteSafely(() =>
                {
                    // Wildcard and label members are created through SelectedDimension, so these
                    // commands need a hierarchy that has a dimension.
                    WildCardMember wcm = SelectedDimension.Dimension.CreateWildCardMember(new Variant(InitialNameValue));
                    AddNode(wcm, HierarchyNodeType.Wild, param);
                });
        }

        #endregion

        #region AddLabelCommand

        private void AddLabelNode(object param)
        {
            ExecuteSafely(() =>
            {
                var labelMember = SelectedDimension.Dimension.CreateLabelMember(InitialNameValue);

                AddNode(labelMember, HierarchyNodeType.Label, param);
            });
        }

        #endregion

        #region Common Add Functions

        private HierarchyNodeViewModel AddNode(Member childMember, HierarchyNodeType nodeType, object addNodeLocationParam)
        {
            // The view model is created with no parent; the AddNode overload below sets the real
            // parent once the insertion point is known.
            return AddNode(HierarchyNodeViewModel.Create(childMember, nodeType, null, this, report), nodeType, addNodeLocationParam);
        }

        /// <summary>
        /// Inserts the node just after the selected node. For example, with siblings a, b
        /// (selected), c, the index of b is 1 and the node goes to position 2. When nothing is
        /// selected, the index equals the count and the node is appended. When a child is added to
        /// a selected aggregated node, the selected node is not in its own child list, IndexOf
        /// gives -1, and the node is inserted at position 0, before the existing children.
        /// </summary>
        private HierarchyNodeViewModel AddNode(HierarchyNodeViewModel childNode, HierarchyNodeType nodeType, object addNodeLocationParam)
        {
            var newNodePosition = GetInsertionPointForNewNode(nodeType, addNodeLocationParam);
            var collection = newNodePosition.Collection;
            var insertionIndex = newNodePosition.InsertionIndex;
            if (insertionIndex < collection.Count())
                collection.Insert(insertionIndex + 1, childNode);
            else
                collection.Add(childNode);

            childNode.ParentNode = newNodePosition.ParentNode;

            if (childNode.ParentNode != null)
            {
                childNode.ParentNode.IsExpanded = true;
            }

            // Selection is queued at Background priority, so it runs after pending higher-priority
            // dispatcher work, such as rendering the new item, instead of during this call.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                SelectedNode = childNode;
            }));

            HasChanged = true;

            // If it is now count==2 then the other node's needs to be informed that it HasSiblings
            if (collection.Count() == 2)
            {
                collection.ForEach(node => node.RaiseHasSiblingsChangedEvent());
            }
            return childNode;
        }

        /// <summary>
        /// InsertionIndex holds the selected node's index in Collection, -1 when the selected node
        /// is not in it, or the collection count when nothing is selected.
        /// </summary>
        private class NewNodeParameters
        {
            public ObservableCollection<HierarchyNodeViewModel> Collection { get; set; }
            public HierarchyNodeViewModel ParentNode { get; set; }
            public int InsertionIndex { get; set; }
        }

        /// <summary>
        /// Virtual so that derived view models can set up new calculated members differently. The
        /// base version marks the member as owned by the hierarchy and gives it the starting unique
        /// name and the empty code value and caption.
        /// </summary>
        protected virtual void ConfigureNewCalculatedMember(CalculatedMember calcMember)
        {
            calcMember.Owner = CalculationOwner.SystemHierarchy;
            calcMember.UniqueName = InitialUniqueName;
            calcMember.CodeValue = new Variant(InitialNameValue);
            calcMember.Caption = InitialNameValue;
        }

        #endregion

        #region MemberMassInput To Hierarchy

        private void OnMemberDoubleClicked(object parameter)
        {
            ExecuteSafely(() =>
            {
                // The double-clicked members are added only when a node is selected and the view
                // model is not read-only.
                if (CanEditSelectedNode) // Only add member if Edit Hierarchy mode is enabled
                {
                    var selectedMembers = (IEnumerable<MemberViewModel>)parameter;
                    AddMembersToSelectedNode(selectedMembers);
                }
            });
        }

        private void AddSelectedMembersToHierarchy()
        {
            ExecuteSafely(() =>
            {
                AddMembersToSelectedNode(SelectedMembers);
            });
        }

        /// <summary>
        /// Adds leaf nodes for the given members, ordered by code value, under the selected
        /// aggregated node or next to the selected node. Members already present in the target
        /// collection are skipped. When a selected node is in the collection, the new nodes go
        /// right after it in order; for example, a, b (selected), c with members m1 and m2 gives a,
        /// b, m1, m2, c. When adding inside an aggregated node, the index is -1 and the new nodes
        /// are appended. The first node added becomes the selection.
        /// </summary>
        private void AddMembersToSelectedNode(IEnumerable<MemberViewModel> selectedMembers)
        {
            if (!ReadOnly && selectedMembers.Any())
            {
                var newNodePosition = GetInsertionPointForNewNode(HierarchyNodeType.Leaf, AddNodeLocation.Child);
                var collection = newNodePosition.Collection;
                // Keyed by member, so this skip catches only members already in this one
                // collection, not members elsewhere in the tree.
                var existingMembers = collection.ToUniqueDictionary(n => n.HierarchyNode.Member);
                var insertionIndex = newNodePosition.InsertionIndex;
                // The increment moves the first insertion to just after the selected node; -1 is
                // kept as the signal to append.
                if (insertionIndex != -1)
                {
                    insertionIndex++;
                }

                HierarchyNodeViewModel lastInsertedNodeViewModel = null;
                foreach (var member in selectedMembers.OrderBy(m => m.Member.CodeValue))
                {
                    if (!existingMembers.ContainsKey(member.Member))
                    {
                        var childNode = HierarchyNodeViewModel.Create(member.Member, HierarchyNodeType.Leaf, newNodePosition.ParentNode, this, report);
                        if (insertionIndex != -1 && insertionIndex < newNodePosition.Collection.Count)
                        {
                            newNodePosition.Collection.Insert(insertionIndex, childNode);
                            insertionIndex++;
                        }
                        else
                        {
                            newNodePosition.Collection.Add(childNode);
                        }

                        if (lastInsertedNodeViewModel == null)
                        {
                            // Only the first node added is stored, so after a batch the selection
                            // lands on the first new node.
                            lastInsertedNodeViewModel = childNode;
                        }

                        // To indicate the node has been added to the hierarchy, mark is as IsChecked
                        member.IsChecked = true;
                    }
                }

                if(lastInsertedNodeViewModel != null)
                {
                    if (newNodePosition.ParentNode != null)
                    {
                        newNodePosition.ParentNode.IsExpanded = true;
                    }

                    SelectedNode = lastInsertedNodeViewModel;
                    HasChanged = true;

                    // If it is now count==2 then the other node's need to be informed that they HasSiblings
                    if (lastInsertedNodeViewModel.ParentNode == null)
                    {
                        RootNodes.ForEach(node => node.RaiseHasSiblingsChangedEvent());
                    }
                    else
                    {
                        lastInsertedNodeViewModel.ParentNode.ChildrenNodes.ForEach(node => node.RaiseHasSiblingsChangedEvent());
                    }
                }
            }
        }

        #endregion

        #region New Node Parameters

        /// <summary>
        /// Chooses where a new node goes. The root list is used when nothing is selected, or when a
        /// sibling of a root node is asked for. The selected node's children are used when a child
        /// is asked for and the selected node is aggregated. Otherwise the node goes into the
        /// selected node's parent's children, or the root list when the selected node has no
        /// parent. A Child request on a non-aggregated node therefore falls back to adding a
        /// sibling.
        /// </summary>
        private NewNodeParameters GetInsertionPointForNewNode(HierarchyNodeType nodeTypeBeingAdded, object addNodeLocationParam)
        {
            ObservableCollection<HierarchyNodeViewModel> hierarchyCollection = null;
            HierarchyNodeViewModel parentNode = null;

            AddNodeLocation addNodeLocation;
            // The parse result is ignored; on failure addNodeLocation holds its default value,
            // Sibling.
            Enum.TryParse(addNodeLocationParam?.ToString(), out addNodeLocation);

            //if selectedNode == null, no node is selected, add to the root of the hierarchy
            if (selectedNode == null || (addNodeLocation == AddNodeLocation.Sibling && selectedNode.ParentNode == null))
            {
                hierarchyCollection = RootNodes;
            }
            else if (addNodeLocation == AddNodeLocation.Child && selectedNode is HierarchyAggregatedNodeViewModel)
            {
                hierarchyCollection = selectedNode.ChildrenNodes;
                parentNode = selectedNode;
            }
            else if (selectedNode.ParentNode != null)
            {
                hierarchyCollection = selectedNode.ParentNode.ChildrenNodes;
                parentNode = selectedNode.ParentNode;
            }
            else
            {
                hierarchyCollection = RootNodes;
            }

            // The collection count is used when nothing is selected, so callers append at the end.
            int insertionIndex = hierarchyCollection.Count();
            if (selectedNode != null)
            {
                insertionIndex = hierarchyCollection.IndexOf(selectedNode);
            }

            return new NewNodeParameters {Collection = hierarchyCollection, ParentNode = parentNode, InsertionIndex = insertionIndex};
        }

        #endregion

        #region EditHierarchyDepthFormattingCommand

        /// <summary>
        /// Commits the selected node's edits and, only if something has changed, reassembles the
        /// model before opening the depth formatting view, so the view sees the current tree. A
        /// HierarchyException from assembly is shown in a validation view, and the formatting view
        /// is not opened. Formats are saved only when the modal view returns true.
        /// </summary>
        private void EditHierarchyDepthFormatting()
        {
            ExecuteSafely(() =>
                {
                    var iocCont    = IocContainer.Instance;
                    var uiFactory  = iocCont.Get<UIFactory>();
                    try
                    {
                        //have to commit changes first
                        CommitChangesToModel();
                        if (HasChanged)
                        {
                            AssembleHierarchy();
                        }
                    }
                    catch (HierarchyException ex)
                    {
                        var validationMessages = new List<ValidationMessage>();
                        var validationMessage = new ValidationMessage
                        {
                            Level = ValidationLevel.Error,
                            Message = $"An error occurred while committing changes. Error: {ex.Message}."
                        };
                        validationMessages.Add(validationMessage);
                        var view = new ValidationMessagesView(validationMessages);
                        uiFactory.ShowModalView(view, "Validation Errors");
                        return;
                    }

                    var vm = IocContainer.Instance.Get<HierarchyLevelFormattingView>();
                    vm.ViewModel.SetHierarchy((ParentChildHierarchy)Hierarchy, report);
                    if (uiFactory.ShowModalView(vm, "Edit Hierarchy Depth Formats", null, null, null, true))
                    {
                        vm.ViewModel.Save();
                    }
                });
        }

        #endregion

        #region CheckHierarchyForErrorsCommand

        /// <summary>
        /// Unlike depth formatting, this assembles and commits unconditionally, so the report
        /// reflects the current tree even without recorded changes. The logo is written to the
        /// application data folder for the HTML report to use. The report file is replaced on each
        /// run and then handed to Process.Start.
        /// </summary>
        private void CheckHierarchyForMissingElements()
        {
            ExecuteSafely(() =>
            {
                var iocCont = IocContainer.Instance;
                var uiFactory = iocCont.Get<UIFactory>();
                try
                {
                    AssembleHierarchy();
                    CommitChangesToHierarchy();
                }
                catch (HierarchyException ex)
                {
                    var validationMessages = new List<ValidationMessage>();
                    var validationMessage = new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = $"An error occurred while committing changes. Error: {ex.Message}."
                    };
                    validationMessages.Add(validationMessage);
                    var view = new ValidationMessagesView(validationMessages);
                    uiFactory.ShowModalView(view, "Validation Errors");
                    return;
                }

                if (!Directory.Exists(Paths.ApplicationDataFolder))
                {
                    Directory.CreateDirectory(Paths.ApplicationDataFolder);
                }

                StreamResourceInfo sri = Application.GetResourceStream(new Uri(@"pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Images/logo.jpg", UriKind.Absolute));
                string logoFullFilePath = Path.Combine(Paths.ApplicationDataFolder, @"logo.jpg");
                // If an existing logo file cannot be deleted, no new logo is written, but the
                // report is still produced with the same logo path.
                bool LogoAdded = true;
                try
                {
                    if (File.Exists(logoFullFilePath))
                    {
                        File.Delete(logoFullFilePath);
                    }
                }
                catch (IOException ex)
                {
                    logger.LogWarning(ex, "An error occurred while trying to delete the hierarchy report logo file.");
                    LogoAdded = false;
                }

                if (LogoAdded)
                {
                    using (FileStream fs = File.Create(logoFullFilePath))
                    {
                        sri.Stream.CopyTo(fs);
                    }
                }

                var phReport = new ParentChildHierarchyElementReport(report, (ParentChildHierarchy)Hierarchy);
                var contents = phReport.ToHtml(logoFullFilePath);
                var filePath = Path.Combine(Paths.ApplicationDataFolder, @"HierarchyCheck.html");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                System.IO.File.WriteAllText(filePath, contents);
                System.Diagnostics.Process.Start(filePath);
            });
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Walks up from the target's parent, so this is true only when the source is a strict
        /// ancestor of the target. It is false for a null target and false when source and target
        /// are the same node; DragOver checks that case separately.
        /// </summary>
        private static bool IsSourceAParentOfTarget(HierarchyNodeViewModel source, HierarchyNodeViewModel target)
        {
            var found = false;
            var parent = target?.ParentNode;

            while (!found && parent != null)
            {
                found = source == parent;
                parent = parent.ParentNode;
            }

            return found;
        }

        /// <summary>
        /// Each user action starts by clearing the message panel. Any exception is logged and shown
        /// in the panel instead of being rethrown, so a failing command leaves the view usable.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                MessagePanelViewModel.Clear();
                action();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"An unexpected error occurred while editing a Parent/Child Hierarchy.");
                MessagePanelViewModel.SetError(new[] { ex }, null);
            }
        }

        /// <summary>
        /// Pre-order, into the children of every node type; this gives the same order as
        /// RecursiveGetCalculations.
        /// </summary>
        private void DiscoverCalcs(List<CalculatedMember> result, IEnumerable<HierarchyNodeViewModel> nodes)
        {
            foreach (var node in nodes)
            {
                CalculatedMember calc = node.HierarchyNode.Member as CalculatedMember;
                if (calc != null)
                {
                    result.Add(calc);
                }
                DiscoverCalcs(result, node.ChildrenNodes);
            }
        }

        #endregion

        #region Cut, Copy, Paste

        /// <summary>
        /// Returns true if the Cut operation is valid
        /// </summary>
        /// <returns>true of the Cut operation is valid, false otherwise</returns>
        public bool CanCutNode()
        {
            // Can Cut if a node is selected
            return selectedNode != null;
        }

        /// <summary>
        /// Cuts the SelectedNode to the system clipboard
        /// </summary>
        public void CutNode()
        {
            // A clone goes onto the clipboard before the node is removed, so the clipboard copy
            // does not share state with the node that is deleted.
            ExecuteSafely(() =>
            {
                if (CanCutNode())
                {
                    // Save the hierarchy stored in the selectedNode to the clipboard
                    ClipboardHelper.CopyToClipboard(new[] { (HierarchyNodeViewModel)selectedNode.Clone() }, fcClipboardIdentifier);

                    // Delete the node in the UI
                    selectedNode.RemoveNode();
                }
            });
        }

        /// <summary>
        /// Returns true if the Copy operation is valid
        /// </summary>
        /// <returns>true of the Copy operation is valid, false otherwise</returns>
        public bool CanCopyNode()
        {
            // Can copy if a node is selected
            return selectedNode != null;
        }

        /// <summary>
        /// Copies the SelectedNode to the system clipboard
        /// </summary>
        public void CopyNode()
        {
            // The clone places the selected node, copied at this moment, on the clipboard; later
            // edits to the tree do not change what is pasted.
            ExecuteSafely(() =>
            {
                if (CanCopyNode())
                {
                    // Save the hierarchy stored in the selectedNode to the clipboard
                    ClipboardHelper.CopyToClipboard(new[] { (HierarchyNodeViewModel)selectedNode.Clone() }, fcClipboardIdentifier);
                }
            });
        }

        /// <summary>
        /// Returns true if the Paste operation is valid
        /// </summary>
        /// <returns>true of the Paste operation is valid, false otherwise</returns>
        public bool CanPasteNode()
        {
            // True only when the clipboard holds data in this hierarchy's format, which includes
            // the dimension's unique name.
            return ClipboardHelper.CanPaste(fcClipboardIdentifier);
        }

        public void PasteNode()
        {
            // Only the first node read from the clipboard is pasted. PrepareForPaste binds it to
            // this report and view model before AddNode places it. The Child location puts it
            // first inside a selected aggregated node, or next to any other selected node.
            ExecuteSafely(() =>
            {
                if (CanPasteNode())
                {
                    // Retrieve from the system clipboard the node that was last saved there and add it to the hierarchy
                    var nodeViewModel = ClipboardHelper.GetFromClipboard<HierarchyNodeViewModel>(fcClipboardIdentifier).FirstOrDefault();
                    if (nodeViewModel != null)
                    {
                        nodeViewModel.PrepareForPaste(report, this);
                        // HierarchyNodeType.Leaf is passed only to satisfy the signature,
                        // because the pasted node already carries its own type.
                        AddNode(nodeViewModel, HierarchyNodeType.Leaf, AddNodeLocation.Child);
                    }
                }
            });
        }
        #endregion

        public void RegenerateLibraryObjectId()
        {
            // Gives the underlying hierarchy a new library object Id, which the Id property then
            // returns.
            parentChildHierarchy.RegenerateLibraryObjectId();
        }
    }
}
