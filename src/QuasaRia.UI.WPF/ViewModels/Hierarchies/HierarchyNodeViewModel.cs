using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Validation;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    /// <summary>
    /// Base view model of one node of a parent/child hierarchy tree. It edits its model node in
    /// place; only the model node is copied to the clipboard, the view model tree is rebuilt from it
    /// on paste.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class HierarchyNodeViewModel : QuasaRiaViewModel, IDataErrorInfo, ICloneable
    {
        protected OlapReport report;
        protected ParentChildHierarchyViewModel hierarchyViewModel;
        protected string nameValidationMessage;
        protected string captionValidationMessage;

        private readonly UniqueNameValidator uniqueNameValidator = new UniqueNameValidator();
        private HierarchyNodeViewModel parentNode;
        private bool isExpanded;
        private bool isSelected;
        private bool isEditing;

        protected HierarchyNodeViewModel(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel, ParentChildNode hierarchyNode, HierarchyNodeViewModel parentNode, bool isReadOnly)
        {
            HierarchyNode = hierarchyNode;
            IsReadOnly = isReadOnly;
            this.parentNode = parentNode;
            Attach(report, hierarchyViewModel);
        }

        [JsonProperty]
        public ParentChildNode HierarchyNode { get; }

        [JsonProperty]
        public bool IsReadOnly { get; }

        public ObservableCollection<HierarchyNodeViewModel> ChildrenNodes { get; } = new ObservableCollection<HierarchyNodeViewModel>();

        public virtual HierarchyNodeViewModel ParentNode
        {
            get { return parentNode; }
            set
            {
                if (parentNode != value)
                {
                    parentNode = value;
                    RaisePropertyChanged(() => ParentNode);
                    RaisePropertyChanged(() => HasParentNode);
                    RaisePropertyChanged(() => EnableIsSubmittable);
                }
            }
        }

        public bool HasParentNode => ParentNode != null;

        /// <summary>
        /// True while the node shares its parent (or the roots) with other nodes.
        /// </summary>
        public bool HasSiblings => (ParentNode?.ChildrenNodes ?? hierarchyViewModel?.RootNodes)?.Count > 1;

        /// <summary>
        /// The aggregation of the node is shown only while the hierarchy customizes its rollups.
        /// </summary>
        public bool ShowAggregationOptions => hierarchyViewModel?.CustomizeRollups == true;

        public Dimension Dimension => HierarchyNode.Hierarchy?.GetDimension();

        public virtual string Name
        {
            get { return HierarchyNode.Name; }
            set
            {
                HierarchyNode.SetName(value);
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => NameAndCaption);
            }
        }

        public virtual string Caption
        {
            get { return HierarchyNode.Member?.EvaluateMemberCaption().GetValueAsString(); }
            set
            {
                HierarchyNode.SetCaption(value);
                RaisePropertyChanged(() => Caption);
                RaisePropertyChanged(() => NameAndCaption);
            }
        }

        public virtual string NameAndCaption => string.IsNullOrEmpty(Caption) || Caption == Name ? Name : Name + " - " + Caption;

        /// <summary>
        /// Gets the prompt to use when message is shown to user about this node.
        /// </summary>
        public virtual string PromptName => "the selected item";

        [TrackChangeProperty]
        public virtual bool IsHidden
        {
            get { return HierarchyNode.Hidden; }
            set
            {
                HierarchyNode.Hidden = value;
                RaisePropertyChanged(() => IsHidden);
                RaiseUpdateHiddenEvent();
            }
        }

        /// <summary>
        /// True when the node or one of its ancestors is hidden.
        /// </summary>
        public bool IsHiddenOrAncestorHidden => IsHidden || ParentNode?.IsHiddenOrAncestorHidden == true;

        [TrackChangeProperty]
        public virtual bool IsSubmittable
        {
            get { return HierarchyNode.IsSubmittable; }
            set
            {
                HierarchyNode.IsSubmittable = value;
                RaisePropertyChanged(() => IsSubmittable);
                IsSubmittableChanged();
            }
        }

        /// <summary>
        /// Only aggregation nodes let the user choose; the other nodes are set when the hierarchy is assembled.
        /// </summary>
        public virtual bool EnableIsSubmittable => false;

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

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    RaisePropertyChanged(() => IsEditing);
                }
            }
        }

        public string NameValidationMessage
        {
            get { return nameValidationMessage; }
            set
            {
                if (value != nameValidationMessage)
                {
                    nameValidationMessage = value;
                    RaisePropertyChanged(() => NameValidationMessage);
                    RaiseErrorEvents();
                }
            }
        }

        public string CaptionValidationMessage
        {
            get { return captionValidationMessage; }
            set
            {
                if (value != captionValidationMessage)
                {
                    captionValidationMessage = value;
                    RaisePropertyChanged(() => CaptionValidationMessage);
                    RaiseErrorEvents();
                }
            }
        }

        public string ValidationMessage => GenerateValidationMessage();

        public bool HasValidationErrors => !string.IsNullOrWhiteSpace(ValidationMessage);

        public string Error => ValidationMessage;

        public virtual string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Name):
                        return nameValidationMessage;
                    case nameof(Caption):
                        return captionValidationMessage;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Makes the view model of a new node holding the member.
        /// </summary>
        public static HierarchyNodeViewModel Create(Member member, HierarchyNodeType nodeType, HierarchyNodeViewModel parentNode, ParentChildHierarchyViewModel hierarchyViewModel, OlapReport report)
        {
            var node = new ParentChildNode { NodeType = nodeType };
            node.SetMember(member);
            node.SetHierarchy((ParentChildHierarchy)hierarchyViewModel.Hierarchy);
            return Create(node, parentNode, hierarchyViewModel, report);
        }

        /// <summary>
        /// Makes the view model of the node, and of its children below it.
        /// </summary>
        public static HierarchyNodeViewModel Create(ParentChildNode node, HierarchyNodeViewModel parentNode, ParentChildHierarchyViewModel hierarchyViewModel, OlapReport report)
        {
            bool isReadOnly = hierarchyViewModel.ReadOnly;
            HierarchyNodeViewModel result;
            switch (node.NodeType)
            {
                case HierarchyNodeType.Aggregation:
                    result = new HierarchyAggregatedNodeViewModel(report, hierarchyViewModel, node, parentNode, isReadOnly);
                    break;
                case HierarchyNodeType.Calculated:
                    result = new HierarchyCalculatedNodeViewModel(report, hierarchyViewModel, node, parentNode, isReadOnly);
                    break;
                case HierarchyNodeType.Wild:
                    result = new HierarchyWildNodeViewModel(report, hierarchyViewModel, node, parentNode, isReadOnly);
                    break;
                case HierarchyNodeType.Label:
                    result = new HierarchyLabelNodeViewModel(report, hierarchyViewModel, node, parentNode, isReadOnly);
                    break;
                default:
                    result = new HierarchyLeafNodeViewModel(report, hierarchyViewModel, node, parentNode, isReadOnly);
                    break;
            }

            result.AddChildrenFromModel();
            return result;
        }

        /// <summary>
        /// Pushes the order of the child view models into the model node.
        /// </summary>
        public virtual void CommitChanges()
        {
            HierarchyNode.SetChildren(ChildrenNodes.Select(c => c.HierarchyNode));
        }

        /// <summary>
        /// Checks the name and caption of a node the user can rename.
        /// </summary>
        public virtual void Validate()
        {
            if (HierarchyNode.CanRename)
            {
                ValidateName(Name);
                CaptionValidationMessage = string.IsNullOrWhiteSpace(Caption) ? "Caption is required." : null;
            }

            RaiseErrorEvents();
        }

        /// <summary>
        /// A copy of the node and its subtree, detached from any parent.
        /// </summary>
        public object Clone()
        {
            return Create((ParentChildNode)HierarchyNode.Clone(), null, hierarchyViewModel, report);
        }

        /// <summary>
        /// Attaches a node read back from the clipboard to the report and hierarchy it is pasted into.
        /// </summary>
        public virtual void PrepareForPaste(OlapReport _report, ParentChildHierarchyViewModel vm)
        {
            Attach(_report, vm);
            HierarchyNode.SetHierarchy((ParentChildHierarchy)vm.Hierarchy);
            ChildrenNodes.Clear();
            AddChildrenFromModel();
        }

        /// <summary>
        /// Takes the node out of the tree.
        /// </summary>
        public void RemoveNode()
        {
            var siblings = ParentNode?.ChildrenNodes ?? hierarchyViewModel.RootNodes;
            siblings.Remove(this);
            ParentNode = null;
            siblings.ForEach(node => node.RaiseHasSiblingsChangedEvent());

            if (hierarchyViewModel.SelectedNode == this)
            {
                hierarchyViewModel.SelectedNode = null;
            }

            hierarchyViewModel.HasChanged = true;
        }

        /// <summary>
        /// Sets the aggregation of the node and of every node below it.
        /// </summary>
        public void RecursiveSetAggregationOperator(HierarchyAggregation aggregationOperator)
        {
            HierarchyNode.AggregationOperator = aggregationOperator;
            ChildrenNodes.ForEach(c => c.RecursiveSetAggregationOperator(aggregationOperator));
        }

        public void RaiseHasSiblingsChangedEvent()
        {
            RaisePropertyChanged(() => HasSiblings);
        }

        public void RaiseShowAggregationsOptionsEvent()
        {
            RaisePropertyChanged(() => ShowAggregationOptions);
        }

        protected virtual string GenerateValidationMessage()
        {
            return new[] { nameValidationMessage, captionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);
        }

        /// <summary>
        /// Checks the name is given and unique in the dimension; the message is set when the check completes.
        /// </summary>
        protected void ValidateName(string name)
        {
            uniqueNameValidator.Validate(name, HierarchyNode.Member, HierarchyNode.NodeType,
                message => NameValidationMessage = message,
                token => hierarchyViewModel.GetMemberListForValidation(token));
        }

        /// <summary>
        /// Rebuilds the member's unique name from its name under the hierarchy's dimension.
        /// </summary>
        protected void UpdateUniqueName()
        {
            var dimension = Dimension;
            if (dimension != null && !string.IsNullOrEmpty(Name))
            {
                HierarchyNode.Member.UniqueName = dimension.CreateChildUniqueName(Name);
            }
        }

        protected void RaiseErrorEvents()
        {
            RaisePropertyChanged(() => ValidationMessage);
            RaisePropertyChanged(() => HasValidationErrors);
            RaisePropertyChanged(() => Error);
        }

        protected void RaiseUpdateHiddenEvent()
        {
            RaisePropertyChanged(() => IsHiddenOrAncestorHidden);
            ChildrenNodes.ForEach(c => c.RaiseUpdateHiddenEvent());
        }

        /// <summary>
        /// Whether the children may be made submittable depends on this node, so they are told.
        /// </summary>
        public void IsSubmittableChanged()
        {
            foreach (var child in ChildrenNodes)
            {
                child.RaisePropertyChanged(() => child.EnableIsSubmittable);
                child.IsSubmittableChanged();
            }
        }

        private void Attach(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel)
        {
            this.report = report;
            if (this.hierarchyViewModel != hierarchyViewModel)
            {
                if (this.hierarchyViewModel != null)
                {
                    PropertyChanged -= this.hierarchyViewModel.OnPropertyChanged;
                }

                this.hierarchyViewModel = hierarchyViewModel;
                if (hierarchyViewModel != null)
                {
                    PropertyChanged += hierarchyViewModel.OnPropertyChanged;
                }
            }
        }

        private void AddChildrenFromModel()
        {
            foreach (var child in HierarchyNode.Children)
            {
                ChildrenNodes.Add(Create(child, this, hierarchyViewModel, report));
            }
        }
    }
}
