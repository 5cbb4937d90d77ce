/*
 * Selection entry for a range member that also exposes it through the Member property. The
 * constructor rejects null.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;

namespace QuasaRia.UI.WPF.Models.Selections.Members
{
	public class RangeMemberSelectionModel : IMemberSelectionModel
	{
		public Member Member => RangeMember;

		public RangeMember RangeMember { get; private set; }
		
		public bool IsSelected { get; set; }

		public RangeMemberSelectionModel(RangeMember member)
		{
			Contract.RequiresNotNull(member, nameof(member));
			RangeMember = member;
		}
	}
}
