using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
{
	//--------------------------------------------------------------------------------
	/// <summary>
	/// A bucketing dimension that draws from the columns in a related dimension within the
	/// same cube when determining its own column (bucket) values.  Specifically, it is a
	/// DateBucketingDimension.
	/// </summary>
	//--------------------------------------------------------------------------------
	[JsonObject(MemberSerialization.OptIn)]
	[DebuggerDisplay("UniqueName = {UniqueName}")]
	public class DateBucketingDimension : BucketingDimension, ICommonDateBucketingDimension
	{
		#region Protected Fields

			// Serializable fields.
		[JsonProperty] protected Dimension relatedDimension;
										/// <summary>
										/// The dimension that will be used to calculate the date buckets.
										/// </summary>
		[JsonProperty] protected Member startingDate;
		/// <summary>
		/// This setting is always written, even when false, so saved definitions state it
		/// explicitly.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] 
		protected bool firstAndLastBucketsAreFixedRanges;

		[JsonProperty] protected List<DateBucketMember> members = new List<DateBucketMember>();
										/// <summary>
										/// This is the collection of date-based bucketing members.
										/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] 
		protected bool fixedDateEditableInSelections = true;

		#endregion // Protected Fields


		#region Public Properties

		//--------------------------------------------------------------------------------
		/// <summary>
		/// The dimension that will be used to calculate the date buckets.
		/// </summary>
		//--------------------------------------------------------------------------------
		public Dimension RelatedDimension
		{
			get
			{
				return relatedDimension;
			}

			set
			{
				if (value != null)
				{
					Contract.Requires<ArgumentException>(value.DataSourceDataType == typeof(DateTime), "DateBucketingDimension related dimension must be a date dimension.");
				}

				relatedDimension = value;
			}
		} // RelatedDimension

		//--------------------------------------------------------------------------------
		/// <summary>
		/// The starting date used for the first (fixed) date range.
		/// </summary>
		//--------------------------------------------------------------------------------
		public Member StartingDate
		{
			get
			{
				return startingDate;
			}

			set
			{
				startingDate = value;
			}
		} // StartingDate

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Provides bucket members for this bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override IEnumerable<BucketMember> BucketMembers
		{
			get
			{
				return new List<DateBucketMember>(members);	// To avoid having reports mess with the internal collection, we pass a clone.
			}
		} // BucketMembers

		public bool FirstAndLastBucketsAreFixedRanges
		{
			get
			{
				return firstAndLastBucketsAreFixedRanges;
			}
			set
			{
				firstAndLastBucketsAreFixedRanges = value;
			}
		}

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Used by reports to ensure that all dimensions required to calculate this dimension
		/// are present.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override IEnumerable<string> RequiredDimensions
		{
			get
			{
				return new string[] { relatedDimension?.UniqueName };
			}
		} // RequiredDimensions

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Used to obtain a list of all related dimensions for cascading operations.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override IEnumerable<Dimension> RelatedDimensions => 
			new Dimension[] { relatedDimension };
		
		/// <summary>
		/// When this is true, and a user has access to a dimension member that serves as an input for the fixed start date,
		/// the user will be prompted to specify a fixed start date  if they do not have access to the dimension member.  
		/// Default is true.
		/// </summary>
		public bool FixedDateEditableInSelections
		{
			get => fixedDateEditableInSelections;
			set => fixedDateEditableInSelections = value;
		}

		public bool IsFixedDate => !(StartingDate is TodayMember) && !(StartingDate is AsOfDateMember);

		#endregion // Public Properties
	

		#region Public Methods

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Obtains the bucketing member for this bucketing dimension from the specified
		/// typed tuple.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override Member GetBucketingMember(TypedOlapTuple<Member> tuple)
		{
			// This version does not require a starting date; without one, the members' ranges stay
			// cleared.
			Contract.RequiresNotNull(relatedDimension, "relatedDimension");

			Member calculatedMember = null;

			Member dateMemberToBucket = tuple.FirstOrDefault(m => m.Dimension == relatedDimension);
			if (dateMemberToBucket != null)
			{
				if (dateMemberToBucket.CodeValue != null)
				{
					if (dateMemberToBucket is NullMember)
					{
						calculatedMember = HandleNullValue();
					}
					else
					{
						DateTime dateToBucket = dateMemberToBucket.CodeValue.GetValueAsDateTime();
						// Instead of doing a clever calculation based on the units, we will do a dead simple
						// iterate through the members until we find one that this date fits into.
						bool foundRange = false;
						for (int i = 0; !foundRange && i < members.Count; ++i)
						{
							DateBucketMember bucketMember = members[i];
							if (bucketMember.InRange(dateToBucket))
							{
								calculatedMember = bucketMember.Clone() as Member;
								foundRange = true;
							}
						}
					}

					// If we didn't find a match, then we will default to a null member.
					if (calculatedMember == null)
					{
						calculatedMember = NullMember.Get(this);
					}
				}
			}

			return calculatedMember;
		} // GetBucketingMember()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Used by report serialization mechanism to populate the set of buckets in this
		/// dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override void SetMembers(IEnumerable<BucketMember> members)
		{
			Contract.RequiresNotNull(members, "members");

			this.members.Clear();
			this.members.AddRange(members.Cast<DateBucketMember>());
		} // SetMembers()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Calculates the start and end range for the report related dimension date
		/// members for each bucket.  Configures the fixed date bucket if enabled.
		/// </summary>
		//--------------------------------------------------------------------------------
		public virtual void CalculateRanges()
		{
			if (StartingDate == null)
			{
				ClearRanges();
				return;
			}

			if (members.Any())
			{
				// This calculates the starting (fixed) date bucket.
				DateBucketMember currentMember = members.First();
				DateBucketMember lastMember = members.Last();

				// Get the actual calculated starting date.
				DateTime startingDate = DateBucketingDimensionHelpers.GetActualStartingDate(this);

				// If we have fixed date ranges (e.g., from 10/1/2010 to 10/31/2010).
				if (firstAndLastBucketsAreFixedRanges)
				{
					// Calculate and store the normalized start and end dates (with the time ranges
					// incorporated).
					currentMember.EffectiveFrom = StartRange(startingDate);
					// In fixed mode the first bucket covers DaysInBucket whole days starting at
					// the starting date. For example, a start of Oct 1 with DaysInBucket 31 runs
					// from Oct 1 00:00 to Oct 31 23:59:59.999.
					currentMember.EffectiveTo = EndRange(startingDate.AddDays(currentMember.DaysInBucket - 1));
				}
				else 
				{
					// Otherwise, the ending range is the ending time of the first date.
					currentMember.EffectiveFrom = DateTime.MinValue;
					// In open mode the first bucket covers every date up to the end of the
					// starting day.
					currentMember.EffectiveTo = EndRange(startingDate);
				}
				DateBucketMember previousMember = currentMember;

				// This calculates the remaining member ranges.
				for (int i = 1; i < members.Count; ++i)
				{
					DateBucketMember member = members[i];
					// Ranges run forward: each bucket begins at midnight of the day after the
					// previous bucket ends.
					member.EffectiveFrom = StartRange(previousMember.EffectiveTo.AddDays(1));
					// DaysInBucket of Int32.MaxValue marks an open-ended bucket. Adding that many
					// days would overflow DateTime, so the end is set directly.
					if (member.DaysInBucket == Int32.MaxValue)
					{
						member.EffectiveTo = DateTime.MaxValue;
					}
					else
					{
						// For example, if the bucket starts Nov 1 with DaysInBucket 30, it ends
						// Nov 30 23:59:59.999.
						member.EffectiveTo = EndRange(member.EffectiveFrom.AddDays(member.DaysInBucket - 1));
					}

					previousMember = member;
				}

				if (firstAndLastBucketsAreFixedRanges && lastMember.DaysInBucket != Int32.MaxValue)
				{
					// This recomputes the same value the loop gave, except for a single member,
					// where it is measured from the first bucket's EffectiveFrom. An open-ended
					// last bucket (DaysInBucket of Int32.MaxValue) ends at DateTime.MaxValue below.
					lastMember.EffectiveTo = EndRange(lastMember.EffectiveFrom.AddDays(lastMember.DaysInBucket - 1));
				}
				else
				{
					// Clear the end date for the last assuming the user intends that the last year include all dates.
					lastMember.EffectiveTo = DateTime.MaxValue;
				}
			}

			return;
		} // CalculateRanges()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Clears the range values for all the members that belong to
		/// this bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public void ClearRanges()
		{
			foreach (DateBucketMember member in members)
			{
				member.ClearRange();
			}
		} // ClearRanges()

		/// <summary>
		/// To create a copy of the bucketing dimension object.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			DateBucketingDimension copy = (DateBucketingDimension) base.Clone();
			copy.relatedDimension = (Dimension) relatedDimension?.Clone();
			copy.members = members.Select(m => (DateBucketMember) m.Clone()).ToList();
			copy.members.ForEach(m => m.Dimension = copy);
			copy.StartingDate = (Member) startingDate?.Clone();
			return copy;
		}

		/// <summary>
		/// Adds a bucket member to the bucketing dimension.
		/// </summary>
		/// <param name="member"></param>
		public override void AddMember(BucketMember member)
		{
			Contract.RequiresNotNull(member, "member");
			members.Add((DateBucketMember) member);
		}

		/// <summary>
		/// removes a bucket member from the bucketing dimension.
		/// </summary>
		/// <param name="member"></param>
		public override bool RemoveMember(BucketMember member)
		{
			Contract.RequiresNotNull(member, "member");
			return members.Remove((DateBucketMember) member);
		}

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Called to move the specified bucket member up one in its bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override void MoveMemberUp(BucketMember member)
		{
			members.MoveUp(new[] { (DateBucketMember)member });
		} // MoveMemberUp()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Called to move the specified bucket member down one in its bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override void MoveMemberDown(BucketMember member)
		{
			members.MoveDown(new[] { (DateBucketMember)member });
		} // MoveMemberDown()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Replaces the existing collection of bucket members with the specified ordered list,
		/// replicating the order by insertion rather than with some type of sorting mechanism.
		/// </summary>
		//--------------------------------------------------------------------------------
		public void ReorderMembers(IEnumerable<BucketMember> orderedMembers)
		{
			members = new List<DateBucketMember>(orderedMembers.Cast<DateBucketMember>());	// Replicate exact ordering.
		} // ReorderMembers()

		// We need to start the range at the moment the start day starts so any computations
		// on date times in the range are consistent.
		public DateTime StartRange(DateTime calculatedStartDate)
		{
			// The time of day is dropped and the result has Kind Unspecified.
			return new DateTime(calculatedStartDate.Year, calculatedStartDate.Month, calculatedStartDate.Day);
		}

		// We need to make sure the different date ranges, like Jan 31 and Feb 1 don't overlap.
		// If they overlap, then a transaction on Jan 31 0:00:00 would show up in two different
		// buckets, which would be very bad.
		public DateTime EndRange(DateTime calculatedEndDate)
		{
			// Buckets end at the last millisecond of the day so the next bucket can start at
			// midnight with no gap or overlap.
			return new DateTime(calculatedEndDate.Year, calculatedEndDate.Month, calculatedEndDate.Day, 23, 59, 59, 999);
		}

		// Support for serialization. Not used by caller
		public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			bool success = true;
			OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs) args;

			// As in the aging dimension, a failed lookup records an error and leaves
			// relatedDimension null.
			Dimension dimension = olapArgs.GetDimension(relatedDimension);
			if (dimension == null)
			{
				args.AddValidationMessage("The related dimension '" + relatedDimension.Name + "' for date buckets '" + Caption + "' is not in this cube (" + olapArgs.Report.CubeUniqueName + ").", ValidationLevel.Error);
				success = false;
			}
			DateBucketingDimensionHelpers.EnsureNoNullMembers(members, args);
			relatedDimension = dimension;

			if (StartingDate != null)
			{
				StartingDate.ResetNonPersistables(args);
			}
			// Ranges are rebuilt from the restored starting date and the fixed-range setting,
			// because they are not persisted.
			CalculateRanges();
			members.ForEach(m => m.Dimension = this);

			return success;
		}

		public override void UpdateVariables(IEnumerable<IVariableMember> variables)
		{
			base.UpdateVariables(variables);

			foreach (var variable in variables)
			{
				StartingDate?.UpdateVariableValue(variable);
			}
		}

		#endregion // Public Methods
	} // public class DateBucketingDimension
} // namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
