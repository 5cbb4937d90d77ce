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
	/// same cube when determining its own column (bucket) values.  Specifically, it is an
	/// aging date bucketing dimension.
	/// </summary>
	//--------------------------------------------------------------------------------
	[JsonObject(MemberSerialization.OptIn)]
	[DebuggerDisplay("UniqueName = {UniqueName}")]
	public class AgingDateBucketingDimension : BucketingDimension, ICommonDateBucketingDimension
	{
		#region Protected Fields

			// Serializable fields.
		[JsonProperty] protected Dimension relatedDimension;
										/// <summary>
										/// The dimension that will be used to calculate the date buckets.
										/// </summary>
		[JsonProperty] protected Member startingDate;
										/// <summary>
										/// The starting date used for the first (fixed) date range.
										/// </summary>
		[JsonProperty]
		[JsonConverter(typeof(AgingDateBucketingDimensionMembersConverter))]
		protected List<AgingDateBucketMember> members = new List<AgingDateBucketMember>();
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
				// Only the list is copied; the members themselves are shared with this dimension.
				return new List<AgingDateBucketMember>(members);	// To avoid having reports mess with the internal collection, we pass a clone.
			}
		} // BucketMembers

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
				// The array always has one entry, which is null when no related dimension is set.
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

		/// <summary>
		/// A null StartingDate also counts as a fixed date.
		/// </summary>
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
			Contract.RequiresNotNull(relatedDimension, "relatedDimension");
			Contract.RequiresNotNull(startingDate, "startingDate");

			Member calculatedMember = null;

			// Only the first member from the related dimension is bucketed; a tuple without one
			// returns null rather than a null member, so callers can tell "not applicable" from
			// "no bucket".
			Member dateMemberToBucket = tuple.FirstOrDefault(m => m.Dimension == relatedDimension);
			if (dateMemberToBucket != null)
			{
				// A member whose CodeValue is null also yields null, not a null member; only a
				// present value reaches the bucket search.
				if (dateMemberToBucket.CodeValue != null)
				{
					if (dateMemberToBucket is NullMember)
					{
						calculatedMember = HandleNullValue();
					}
					else
					{
						// The return value is discarded here; InRange relies on the ranges stored
						// on the members by CalculateRanges, so a stale starting date is not
						// picked up by this call.
						DateBucketingDimensionHelpers.GetActualStartingDate(this);	// Get the actual calculated starting date.
						DateTime dateToBucket = dateMemberToBucket.CodeValue.GetValueAsDateTime();
						// Instead of doing a clever calculation based on the units, we will do a dead simple
						// iterate through the members until we find one that this date fits into.
						bool foundRange = false;
						// Members are checked in list order and the first match wins, so if ranges
						// overlap the earlier bucket takes the date.
						for (int i = 0; !foundRange && i < members.Count; ++i)
						{
							AgingDateBucketMember bucketMember = members[i];
							if (bucketMember.InRange(dateToBucket))
							{
								// A clone is returned so the caller cannot alter the stored bucket
								// or its ranges.
								calculatedMember = bucketMember.Clone() as Member;
								foundRange = true;
							}
						}
					}

					// If we didn't find a match, then we will default to a null member.
					if (calculatedMember == null)
					{
						// Dates outside every bucket, including when there are no members, map to
						// this dimension's null member.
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
			// The cast throws InvalidCastException on any member that is not an
			// AgingDateBucketMember; the list has already been cleared by then and is left empty.
			this.members.AddRange(members.Cast<AgingDateBucketMember>());
		} // SetMembers()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Calculates the start and end range for the report related dimension date members for each bucket.  Configures the fixed date bucket if enabled.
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
				AgingDateBucketMember currentMember = members.First();
				AgingDateBucketMember lastMember = members.Last();

				DateTime startingDate = DateBucketingDimensionHelpers.GetActualStartingDate(this);   // Get the actual calculated starting date.
				DateTime startRange = startingDate.Date;		   // We only care about the date portion - not the time.
				
				// Day offsets count back from the starting date: 0 is the starting date, 1 the day
				// before, and so on.
				currentMember.StartDayRange = int.MinValue;
				currentMember.EndDayRange = 0;
				currentMember.EffectiveFrom = startRange;
				currentMember.EffectiveTo = DateTime.MaxValue;	  // First bucket is open-ended into the future.
				
				AgingDateBucketMember previousMember = currentMember;

				// This calculates the remaining member ranges.
				for (int i = 1; i < members.Count; ++i)
				{
					AgingDateBucketMember member = members[i];
					
					// Each bucket begins the day after the previous one ends. For example, with
					// DaysInBucket 30 and 30, the second member covers days 1 to 30 and the third
					// covers 31 to 60.
					member.StartDayRange = previousMember.EndDayRange + 1;
					member.EndDayRange = member.StartDayRange + member.DaysInBucket - 1;
					// The effective dates run backward: each bucket ends one millisecond before
					// the previous bucket begins, so adjacent buckets never share an instant.
					member.EffectiveTo = previousMember.EffectiveFrom.AddMilliseconds(-1);
					// For example, if the previous bucket starts on March 1, this bucket ends Feb
					// 28 23:59:59.999 and, with DaysInBucket 30, starts on Jan 30.
					member.EffectiveFrom = member.EffectiveTo.Date.AddDays((member.DaysInBucket - 1) * -1);
					previousMember = member;
				}

				// Last member has an infinite end point.
				lastMember.EndDayRange = int.MaxValue;
				lastMember.EffectiveFrom = DateTime.MinValue;
			}

			return;
		} // CalculateRanges()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Clears the range values for all the members that belong to this bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public void ClearRanges()
		{
			foreach (AgingDateBucketMember member in members)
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
			// The related dimension, the members and the starting date are cloned so edits to the
			// copy do not reach the source. The member clones are repointed at the copy.
			AgingDateBucketingDimension copy = (AgingDateBucketingDimension) base.Clone();
			copy.relatedDimension = (Dimension) relatedDimension?.Clone();
			copy.members = members.Select(m => (AgingDateBucketMember) m.Clone()).ToList();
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
			// The direct cast throws if the member is not an AgingDateBucketMember. Ranges are not
			// recalculated here.
			members.Add((AgingDateBucketMember) member);
		}

		/// <summary>
		/// removes a bucket member from the bucketing dimension.
		/// </summary>
		/// <param name="member"></param>
		public override bool RemoveMember(BucketMember member)
		{
			Contract.RequiresNotNull(member, "member");
			return members.Remove((AgingDateBucketMember) member);
		}

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Called to move the specified bucket member up one in its bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override void MoveMemberUp(BucketMember member)
		{
			// Order matters because bucket ranges are assigned by position in CalculateRanges.
			members.MoveUp(new[] { (AgingDateBucketMember)member });
		} // MoveMemberUp()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Called to move the specified bucket member down one in its bucketing dimension.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override void MoveMemberDown(BucketMember member)
		{
			members.MoveDown(new[] { (AgingDateBucketMember)member });
		} // MoveMemberDown()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Replaces the existing collection of bucket members with the specified ordered list,
		/// replicating the order by insertion rather than with some type of sorting mechanism.
		/// </summary>
		//--------------------------------------------------------------------------------
		public void ReorderMembers(IEnumerable<BucketMember> orderedMembers)
		{
			// The list is replaced rather than edited in place, so lists handed out earlier by
			// BucketMembers are unaffected.
			members = new List<AgingDateBucketMember>(orderedMembers.Cast<AgingDateBucketMember>());	// Replicate exact ordering.
		} // ReorderMembers()

		// Support for serialization. Not used by caller
		public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			bool success = true;
			OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs) args;

			// The serialized related dimension is swapped for the instance from the report's cube.
			// If that lookup fails, an error is recorded and the field becomes null.
			Dimension dimension = olapArgs.GetDimension(relatedDimension);
			if (dimension == null)
			{
				// relatedDimension is read here before it is replaced, so the message uses the
				// name from the serialized definition.
				args.AddValidationMessage("The related dimension '" + relatedDimension.Name + "' for aging date buckets '" + Caption + "' is not in this cube (" + olapArgs.Report.CubeUniqueName + ").", ValidationLevel.Error);
				success = false;
			}
			DateBucketingDimensionHelpers.EnsureNoNullMembers(members, args);
			relatedDimension = dimension;

			if (StartingDate != null)
			{
				StartingDate.ResetNonPersistables(args);
			}
			// Ranges are rebuilt after the starting date is restored, because they are not
			// persisted.
			CalculateRanges();
			// Deserialized members get their owning dimension set back to this instance.
			members.ForEach(m => m.Dimension = this);
			return success;
		}

		public override bool HasChanges(IQuasaRiaCreatedDimension other)
		{
			var changed =
				base.HasChanges(other);
			if (!changed)
			{
				// The "as" cast gives null when other is a different type, and the next access
				// would then throw.
				var o = other as AgingDateBucketingDimension;

				changed =
					o.relatedDimension != relatedDimension ||
					o.startingDate != startingDate;
			}
			return changed;
		}

		public override void UpdateVariables(IEnumerable<IVariableMember> variables)
		{
			base.UpdateVariables(variables);

			foreach (var variable in variables)
			{
				// Every variable is offered to the starting date, so a variable-driven starting
				// date takes the matching value.
				StartingDate?.UpdateVariableValue(variable);
			}
		}

		#endregion // Public Methods
	} // public class AgingDateBucketingDimension
} // namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
