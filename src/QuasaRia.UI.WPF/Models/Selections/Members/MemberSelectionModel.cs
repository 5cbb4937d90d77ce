/*
 * Default selection entry for a member, plus a factory that wraps each member in the selection
 * model matching its runtime type.
 */
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Contracts;

namespace QuasaRia.UI.WPF.Models.Selections.Members
{
	public class MemberSelectionModel : IMemberSelectionModel
	{
		public Member Member { get; private set; }

		public bool IsSelected { get; set; }

		public MemberSelectionModel(Member member)
		{
			Contract.RequiresNotNull(member, nameof(member));

			Member = member;
		}

		public static IMemberSelectionModel CreateSelectionModel(Member member)
		{
			Contract.RequiresNotNull(member, nameof(member));

			// Checked in the order range, measure, calculated, and the first match wins. Any other
			// member type falls back to a plain MemberSelectionModel.
			if (member is RangeMember)
			{
				return new RangeMemberSelectionModel((RangeMember)member);
			}

			if (member is MeasureMember)
			{
				return new MeasureMemberSelectionModel((MeasureMember)member);
			}

			if (member is CalculatedMember)
			{
				return new CalculatedMemberSelectionModel((CalculatedMember)member);
			}

			return new MemberSelectionModel(member);
		}
	}
}
