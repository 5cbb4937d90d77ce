using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using System.Diagnostics;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    [DebuggerDisplay("{CodeValue}")]
    public class HierarchyWildNodeViewModel : HierarchyNodeViewModel
    {
        #region Fields

        private string codeValue;
        private string wildValidationMessage;

        #endregion

        #region Properties

        /// <summary>
        /// The Code value
        /// </summary>
        [TrackChangeProperty]
        public string CodeValue
        {
            get
            {
                return codeValue;
            }
            set
            {
                // The member is rebuilt only when the code actually changes, so setting the same
                // code leaves the node's member and change tracking untouched.
                if (this.codeValue != value)
                {
                    this.codeValue = value;
                    // The node's member is replaced with a new wildcard member built from the
                    // code, so the node's Name and NameAndCaption derive from it and are raised
                    // next.
                    HierarchyNode.SetMember(MemberUtils.CreateWildCardMember(this.Dimension, new Variant(codeValue)));
                    this.RaisePropertyChanged(() => CodeValue);
                    this.RaisePropertyChanged(() => Name);
                    this.RaisePropertyChanged(() => NameAndCaption);
                }
            }
        }

        /// <summary>
        /// Gets or sets the validation message for this node.
        /// </summary>
        /// <value>
        /// The validation message.
        /// </value>
        public string WildValidationMessage
        {
            get { return this.wildValidationMessage; }
            set
            {
                if (value != this.wildValidationMessage)
                {
                    this.wildValidationMessage = value;
                    this.RaisePropertyChanged(() => WildValidationMessage);
                    // RaiseErrorEvents is called so that error bindings on the node refresh along
                    // with the message itself.
                    this.RaiseErrorEvents();
                }
            }
        }

        /// <summary>
        /// Gets the prompt to use when message is shown to user about this node.
        /// </summary>
        public override string PromptName
        {
            get { return "the selected wildcard item"; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyWildNodeViewModel" /> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="hierarchyViewModel">The hierarchy view model.</param>
        /// <param name="hierarchyNode">The hierarchy node.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        public HierarchyWildNodeViewModel(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel,
            ParentChildNode hierarchyNode, HierarchyNodeViewModel parentNode, bool isReadOnly)
            : base(report, hierarchyViewModel, hierarchyNode, parentNode, isReadOnly)
        {
            // The code is taken from the existing member directly rather than through CodeValue,
            // so building the node does not replace its member or mark it changed.
            this.codeValue = hierarchyNode.Member.CodeValue.ToString();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Generates the validation message.
        /// </summary>
        /// <returns></returns>
        protected override string GenerateValidationMessage()
        {
            // Only the wildcard message is reported here, so validation messages from the base
            // node are not included for this node.
            return this.wildValidationMessage;
        }

        #endregion
    }
}
