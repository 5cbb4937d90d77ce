/*
 * Wraps a BOM-part variable member in a MemberViewModel, exposes its code value and evaluated
 * caption, and lets the user pick one part member through a selection dialog. The constructor
 * finds the report's VariablesPlugin or creates one, then builds the wrapper and the select
 * command. SelectBOMPartMember writes the chosen dimension member directly onto the wrapped
 * BOMPartVariableMember. Both validation overrides accept everything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Selections;
namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
public class BOMPartMemberVariableViewModel : VariableMemberViewModel, INameable
{
    #region Private fields

    private OlapReport report;
    private MemberViewModel bomPartMember;
    private VariablesPlugin variablesPlugin;

    #endregion Private fields

    #region Public properties

    public MemberViewModel BOMPartMember
    {
        get { return bomPartMember; }
        set
        {
            // Compares by reference, then also raises the two derived properties, because both
            // read through BOMPartMember.
            if (bomPartMember != value)
            {
                bomPartMember = value;
                RaisePropertyChanged(() => BOMPartMember);
                
                RaisePropertyChanged(() => BOMPartMemberMember);
                RaisePropertyChanged(() => HasBOMPartMemberMember);
            }
        }
    }


    public BOMPartVariableMember BOMPartMemberMember
    {
        // Null when no wrapper is set; the cast throws if the wrapped member is not a
        // BOMPartVariableMember.
        get { return (BOMPartVariableMember)BOMPartMember?.Member; }
    }

    public bool HasBOMPartMemberMember
    {
        get { return BOMPartMemberMember != null; }
    }

    public override string Name
    {
        // Reads through BOMPartMemberMember with no null check, so it needs the wrapper the
        // constructor sets.
        get { return BOMPartMemberMember.CodeValue.ToString(); 
            }
    }

    public string Caption
    {
        get { return BOMPartMemberMember.EvaluateMemberCaption().ToString(); }

    }

    // Commands

    public RelayCommand SelectMembersCommand { get; private set; }

    #endregion Public properties

    #region Constructors

    public BOMPartMemberVariableViewModel(BOMPartVariableMember member, Dimension dimension, OlapReport report) : base(member, dimension)
    {
        Contract.RequiresNotNull(report, "report");
        Contract.RequiresNotNull(dimension, "dimension");

        this.report = report;
        
        // Reuses the plugin registered on the report if there is one; otherwise builds a new one
        // from the security info in the IoC container.
        variablesPlugin = report.PluginManager.GetIfExists<VariablesPlugin>();
        if (variablesPlugin == null)
        {
            var securityInfo = IocContainer.Instance.Get<QuasaRia.Core.Security.SecurityInfo.ISecurityInfo>();

            variablesPlugin = new VariablesPlugin(report, securityInfo);
        }

        BOMPartMember = new MemberViewModel(member);
        // The command uses the unsecured claim set, and the lambda discards the bool that
        // SelectBOMPartMember returns.
        SelectMembersCommand = new RelayCommand("Select Member", new ClaimTypes().Unsecured, p => SelectBOMPartMember());
    }
    #endregion Constructors

    #region Public methods

    public bool SelectBOMPartMember()
    {
        var updated = false;

        // Opens a single-selection dialog on the variable dimension's PartDimension with the
        // current part preselected; the filter lists only DimensionMember instances.
        if (MemberSelectionHelper.SelectMembersWithDialog(new SelectMembersSettings(report, 
            ((BOMPartVariableDimension)Dimension).PartDimension, new[] { BOMPartMemberMember.PartMember }, 
            QuasaRia.Core.Olap.Selections.SelectionMode.Single)
            {
                MemberFilter = m => m is DimensionMember
            },
            out IEnumerable<Member> members))
        {
            // In single mode at most one member is expected; an empty result leaves the part
            // unchanged.
            var member = members.FirstOrDefault();
            if (member != null)
            {
                ((BOMPartVariableMember)BOMPartMember.Member).PartMember = (DimensionMember)member;
                updated = true;
            }
        }

        // True only when the dialog was confirmed and returned a member.
        return updated;
    }

    public override IEnumerable<ValidationMessage> Validate(IEnumerable<VariableMemberViewModel> allVariableMembers)
    {
        return Enumerable.Empty<ValidationMessage>();
    }

    

    public override bool ValidateVariantType(QuasaRia.Core.Data.VariantType variantType)
    {
        return true;
    }

    #endregion Public methods
}
