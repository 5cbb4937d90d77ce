/*
 * Presents an as-of-date variable dimension that holds exactly one member at a time. Both
 * constructors bind the dimension and then add its first member through the AddMember override.
 * That override clears any existing members, wraps the new one in a view model and makes it the
 * selected member.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
using QuasaRia.Core.Contracts;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions
{
    public class AsOfDateVariableDimensionViewModel : VariableDimensionViewModel
	{
		private AsOfDateVariableDimension asOfDateVariableDimension;


		public AsOfDateVariableDimensionViewModel(OlapReport report) : base (report)
		{
			asOfDateVariableDimension = new AsOfDateVariableDimension();
			asOfDateVariableDimension.Initialize();
            // Dimension must be set before the AddMember call below, because its contract compares
            // the member's dimension with this one.
            Dimension = asOfDateVariableDimension;
			 
			// First throws if Initialize left the dimension with no members.
			AddMember(asOfDateVariableDimension.Members.First());
		}



		public AsOfDateVariableDimensionViewModel(OlapReport report, Dimension dimension, IEnumerable<IVariableMember> members) : base (report, dimension, members)
		{
			asOfDateVariableDimension = (AsOfDateVariableDimension)dimension;
			
			// Takes the dimension's own first member rather than the passed members, and the cast
			// throws if that member is not an as-of-date member.
			AddMember((AsOfDateVariableMember)asOfDateVariableDimension.Members.First());

			SelectedMember = Members.First();
		}

		public override void AddNewVariableMember()
        {
         
        }

		public override VariableMemberViewModel AddMember( IVariableMember member)
		{
            Contract.RequiresNotNull(member, "member");
            Contract.Requires<ArgumentException>(member.Dimension == this.Dimension, "The member must be added to the same dimension it came from.");

			Members.Clear();  // We only allow 1 AsOf Date Member at a time.
			AsOfDateVariableMemberViewModel vmMember = new AsOfDateVariableMemberViewModel((AsOfDateVariableMember) member, Dimension);
			AddMember(vmMember);

			SelectedMember = vmMember;

			return vmMember;
		}




	}
}
