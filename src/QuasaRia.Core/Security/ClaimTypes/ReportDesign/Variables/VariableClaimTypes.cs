/*
 * Defines variable claim types under the report design namespace plus Variables/, for editing
 * variables and adding or deleting variable dimensions and members. Each suffix is a literal equal
 * to its property name, for example "Variables/AddVariableMember".
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables
{
	public class VariableClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Variables/";

		[Description("Edit Variables")]	public string EditVariables =>  BaseNamespace + "EditVariables";
		[Description("Add Variable Dimension")] public string AddVariableDimension => BaseNamespace + "AddVariableDimension";
		[Description("Delete Variable Dimension")]	public string DeleteVariableDimension =>  BaseNamespace + "DeleteVariableDimension";
		[Description("Add Variable Member")] public string AddVariableMember =>  BaseNamespace + "AddVariableMember";
		[Description("Delete Variable Member")] public string DeleteVariableMember => BaseNamespace + "DeleteVariableMember";
	}
}
