/*
 * Selection entry for a calculated member that also exposes it as a plain Member. ExpressionText
 * quotes the default expression, so a+b shows as Expression: "a+b".
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;

namespace QuasaRia.UI.WPF.Models.Selections.Members
{
	public class CalculatedMemberSelectionModel : IMemberSelectionModel
	{
		public Member Member => CalculatedMember;

		public CalculatedMember CalculatedMember { get; private set; }

		public bool IsSelected { get; set; }

		public string ExpressionText => "Expression: \"" + CalculatedMember.DefaultExpression.Expression + "\"";

		public CalculatedMemberSelectionModel(
			CalculatedMember member)
		{
			Contract.RequiresNotNull(member, nameof(member));

			CalculatedMember = member;
		}
	}
}
