/*
 * Bindable pairing of a measure member with its Aggregation. The measure is fixed at construction,
 * while the aggregation can change afterwards.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.UI.WPF.Models.Hierarchies
{
	public class AggregationModel : QuasaRiaViewModel
	{
		private Aggregation aggregation;

		public Member Measure { get; private set; }

		[TrackChangeProperty]
		public Aggregation Aggregation
		{
			get { return aggregation; }
			// Raises PropertyChanged only when the value actually differs. The constructor assigns
			// through this setter too, so construction also raises one notification.
			set
			{
				if (aggregation != value)
				{
					aggregation = value; 
					RaisePropertyChanged(() => Aggregation);
				}
			}
		}

		public AggregationModel(
			Member measureMember,
			Aggregation aggregation)
		{
			Contract.RequiresNotNull(measureMember, nameof(measureMember));
			Contract.RequiresNotNull(aggregation, nameof(aggregation));

			Measure = measureMember;
			Aggregation = aggregation;
		}

		public override string ToString()
		{
			// Produces "Measure <unique name> <aggregation>" from the member's OlapElement unique
			// name.
			return string.Format("Measure {0} {1}", ((OlapElement)Measure).UniqueName, Aggregation);
		}
	}
}
