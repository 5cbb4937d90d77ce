/*
 * Selection entry for a measure member. MeasureMember has a public setter, so Member follows any
 * later reassignment, and only the constructor checks for null.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;

namespace QuasaRia.UI.WPF.Models.Selections.Members
{
	public class MeasureMemberSelectionModel : IMemberSelectionModel
	{
		public MeasureMember MeasureMember { get; set; }
		
		public bool IsSelected { get; set; }

		public Member Member => MeasureMember;

		public MeasureMemberSelectionModel(
			MeasureMember member)
		{
			Contract.RequiresNotNull(member, nameof(member));

			MeasureMember = member;
		}
	}
}
