/*
 * Edits one aggregation node of a parent-child hierarchy, a node that takes its value from the
 * children beneath it. Name, caption, hidden and submittable state are read from and written
 * straight to the wrapped hierarchy node and its member. Each setter raises change notifications
 * and error events so bound views refresh together. Validation requires at least one child node
 * and merges that error with the name and caption errors from the base class into one message.
 */
using QuasaRia.Core.Extensions;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers;
using Xceed.Wpf.Toolkit;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    public class HierarchyAggregatedNodeViewModel : HierarchyNodeViewModel
    {
        #region Members
        /// <summary>
        /// Holds the child-count error set by Validate. It stays null until Validate first runs,
        /// and Validate sets it to an empty string when the node is valid.
        /// </summary>
        private string aggregationValidationMessage;
        #endregion

        public override string Name
        {
            get
            {
                return HierarchyNode?.Member?.CodeValue.GetValueAsString();
            }

            set
            {
                var validValue = value?.RemoveInvalidCharacters() ?? string.Empty;
                // Compares after invalid characters are stripped, so input that only differs by
                // stripped characters is not treated as a rename.
                if (Name != validValue)
                {
                    ValidateName(validValue);

                    // copy name to caption if caption is blank or caption is equal with name to ensure caption always equal with name at beginning
                    // caption can't be blank
                    if (Caption == null || Caption == Name)
                    {
                        Caption = validValue;
                    }

                    // Runs after the caption check above, so that check compares the caption with
                    // the old name. The unique name is rebuilt through the dimension on every
                    // rename, so it keeps matching the new code value.
                    HierarchyNode.Member.UniqueName = Dimension.CreateChildUniqueName(validValue);
                    HierarchyNode.Member.CodeValue = new Variant(validValue);
                    RaisePropertyChanged(() => Name);
                    RaisePropertyChanged(() => NameAndCaption);
                    RaiseErrorEvents();
                }
            }
        }

        public override string Caption
        {
            get
            {
                return HierarchyNode?.Member?.EvaluateMemberCaption().GetValueAsString();
            }

            set
            {
                if (Caption != value)
                {
                    // A blank or whitespace caption records a required-field error, but the value
                    // is still written to the member.
                    CaptionValidationMessage = string.IsNullOrWhiteSpace(value) ? "Caption is required." : null;

                    (HierarchyNode.Member as CalculatedMember).Caption = value;
                    RaisePropertyChanged(() => Caption);
                    RaisePropertyChanged(() => NameAndCaption);
                    RaiseErrorEvents();
                }
            }
        }

        public string AggregationValidationMessage
        {
            // Only this node's child-count error is exposed here; GenerateValidationMessage merges
            // it with the name and caption errors.
            get { return aggregationValidationMessage; }
            set
            {
                if (value != aggregationValidationMessage)
                {
                    aggregationValidationMessage = value;
                    RaisePropertyChanged(() => AggregationValidationMessage);
                    RaiseErrorEvents();
                }
            }
        }

        [TrackChangeProperty]
        public override bool IsHidden
        {
            get { return HierarchyNode.Hidden; }
            // No equality check, so every assignment writes to the node and raises both
            // notifications.
            set
            {
                HierarchyNode.Hidden = value;
                RaisePropertyChanged(() => IsHidden);
                RaiseUpdateHiddenEvent();
            }
        }

        [TrackChangeProperty]
        public override bool IsSubmittable
        {
            get { return HierarchyNode.IsSubmittable; }

            set
            {
                HierarchyNode.IsSubmittable = value;
                RaisePropertyChanged(() => IsSubmittable);
                // The base reaction to a submittable change runs after the node is updated and the
                // change is announced.
                IsSubmittableChanged();
            }
        }

        /// <summary>
        /// Example: when planning is enabled, a root node is enabled; a child is enabled only if
        /// its parent is enabled and not marked submittable. So once any ancestor is submittable,
        /// all nodes below it are disabled.
        /// </summary>
        public override bool EnableIsSubmittable =>
            hierarchyViewModel.IsPlanningEnabledInReport && (ParentNode == null || (!ParentNode.IsSubmittable && ParentNode.EnableIsSubmittable));

        public bool IsRootNode => ParentNode == null;

        [TrackChangeProperty]
        public override HierarchyNodeViewModel ParentNode
        {
            get { return base.ParentNode; }

            set
            {
                // The IsRootNode notification is raised only when the parent actually changes,
                // because IsRootNode depends only on whether the parent is null.
                if (base.ParentNode != value)
                {
                    base.ParentNode = value;
                    RaisePropertyChanged(() => IsRootNode);
                }
            }
        }

        #region Constructor

        public HierarchyAggregatedNodeViewModel(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel, ParentChildNode hierarchyNode, HierarchyNodeViewModel parentNode, bool isReadOnly)
            : base(report, hierarchyViewModel, hierarchyNode, parentNode, isReadOnly)
        {
            
        }

        #endregion

        protected override string GenerateValidationMessage()
        {
            // Empty or whitespace messages are dropped, so a valid aggregation (empty string) adds
            // no blank line to the combined message.
            return new[] { nameValidationMessage, captionValidationMessage, aggregationValidationMessage }.JoinNonNullOrWhitespace(System.Environment.NewLine);
        }

        public override void Validate()
        {
            string _aggregationValidationMessage = string.Empty;

            // A node with no children fails with a fixed message. Any child, of any kind, clears
            // the error.
            if (!ChildrenNodes.Any())
                _aggregationValidationMessage = "An aggregation node must have at least one child.";

            AggregationValidationMessage = _aggregationValidationMessage;

            RaisePropertyChanged(() => AggregationValidationMessage);
            // The aggregation message is set before the base validation runs.
            base.Validate();
        }
    }
}
