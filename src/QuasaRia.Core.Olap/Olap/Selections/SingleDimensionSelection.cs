/*
 * Holds the members chosen from one dimension, with Negate inverting membership, and supports
 * adding, removing, copying and deep cloning them. Contains and ContainsMembers answer whether a
 * member or tuple falls inside the selection, treating an empty selection as containing its whole
 * dimension. After deserialization, ResetNonPersistables rebinds the dimension and each member to
 * the live cube, reloading failed members by code value. Equality is by dimension, equivalence by
 * Negate plus ordered member code values, and CacheKey and ToString flatten the state to text.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Olap.Selections
{
	/// <summary>
	/// Default selection for selecting members from a single OLAP dimension.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class SingleDimensionSelection : Selection, ISelectionHasSelectedMembers, ISelectionHasSingleDimension
	{
		#region Constructors

		public SingleDimensionSelection( Dimension dimension )
		{
			Contract.RequiresNotNull( dimension, "dimension" );

			this.dimension = dimension;
		}

		public SingleDimensionSelection()
		{
		}

		#endregion

		#region Properties

		[JsonProperty]
		protected Dimension dimension;

		[JsonProperty]
		private Boolean validationUpgradeDone;

		public Dimension Dimension
		{
			get { return dimension; }
			set
			{
				Contract.RequiresNotNull( value, "value" );

				dimension = value;
			}
		}

		public override IEnumerable<Dimension> Dimensions
		{
			get
			{
				// Always a one-element sequence, so base methods such as ContainsDimension and
				// OnSelectionValueChanged work on this single dimension.
				return new[] { Dimension };
			}
		}

		/// <summary>
		/// The members contained by a single selection are always on the same dimension
		/// </summary>
		[JsonProperty]
		private List<Member> selectedMembers = new List<Member>();

		public IEnumerable<Member> SelectedMembers
		{
			get { return selectedMembers; }
		}

		#region Obsolete properties

		[JsonProperty]
		[Obsolete( "Use Dimension instead" )]
		public OlapTuple Tuple { get; set; }

		#endregion

		public override bool IsEmpty
		{
			get
			{
				return !selectedMembers.Any();
			}
		}

		public Boolean HasDataMembers
		{
			get
			{
				// True as soon as one selected member is not a CalculatedMember; false for an
				// empty selection.
				return selectedMembers.Any( m => !( m is CalculatedMember ) );
			}
		}

		#region Data Source Filter

		[JsonProperty( DefaultValueHandling = DefaultValueHandling.Include )]
		private SelectionMode selectionMode;

		public SelectionMode SelectionMode
		{
			get
			{
				return selectionMode;
			}
			set
			{
				selectionMode = value;
			}
		}

		#endregion


		public override string DebuggerDisplay
		{
			get
			{
				// Shows the full type name and the dimension, for example
				// "…SingleDimensionSelection - Region".
				return String.Format( "{0} - {1}", GetType().FullName, Dimension );
			}
		}

		#endregion

		#region Methods

		public override void Clear()
		{
			ClearSelectedMembers();
			this.Negate = false;
		}

		/// <summary>
		/// Replaces the list with a new instance after clearing it, so the field never points at a
		/// list handed out earlier through SelectedMembers.
		/// </summary>
		public void ClearSelectedMembers()
		{
			selectedMembers.Clear();
			selectedMembers = new List<Member>();
		}

		public Boolean Contains(
			Member member,
			RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember
		)
		{
			Contract.RequiresNotNull( member, "member" );

			// A member from another dimension is rejected outright and Negate is not applied to
			// it.
			Boolean result = ( member.Dimension == Dimension );

			// As long as the member's dimension is acceptable,
			// compare the selected member to the supplied member 

			if ( result && selectedMembers.Count > 0 )
			{
				result = selectedMembers.Any( s => s.Contains( member, comparison ) );

				if ( this.Negate ) result = !result;
			}

			return result;
		}

		public override Boolean ReferencesMember( Member member )
		{
			Contract.RequiresNotNull( member, "member" );

			// A member is referenced when it is selected itself or is the start or end of a
			// selected RangeMember; members strictly inside a range do not count.
			return selectedMembers.Any( m =>
										{
											if ( m != member )
											{
												// special case if we have a range member. Ranges also are considered as potentially containing another member.
												var rangeMemberSelected = m as RangeMember;
												return rangeMemberSelected != null && ( rangeMemberSelected.StartMember == member ||
																						rangeMemberSelected.EndMember == member );
											}
											return true;
										}
			);
		}

		public override Boolean ContainsMembers(
			TypedOlapTuple<Member> tuple,
			RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember,
			MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional
		)
		{
			Contract.RequiresNotNull( tuple, "tuple" );
			Contract.Requires<ArgumentException>( tuple.Any(), "The tuple must have at least one member" );

			//dig through the tuple and find the member this selection is specifically for.
			//if it is a member from a different dimension or is missing, assume the selection does not contain it.
			Boolean retVal = true;
			// Only the first tuple member on this dimension is checked; with none, the result is
			// true only for MissingDimensionHandling.Optional.
			Member desiredMember = tuple.FirstOrDefault( m => m.Dimension == Dimension );
			if ( desiredMember == null )
				retVal = missingDimensionHandling == MissingDimensionHandling.Optional;
			else
			{
				retVal = Contains( desiredMember, comparison );
			}

			return retVal;
		}

		public void CopyValues( SingleDimensionSelection other )
		{
			Contract.RequiresNotNull( other, "other" );
			Contract.RequiresNotNull( other.dimension, "Dimension" );
			// When the dimensions differ, members are rebuilt on this selection's dimension from
			// their code values, used as both code and caption; with the same dimension the same
			// member instances are shared.
			bool sameDimension = ( Dimension == other.Dimension );

			ClearSelectedMembers();

			Negate = other.Negate;

			foreach ( Member otherM in other.selectedMembers )
			{
				Member copyMember = otherM;
				if ( !sameDimension )
					copyMember = dimension.CreateNonDatabaseMember( otherM.CodeValue, otherM.CodeValue );

				this.selectedMembers.Add( copyMember );
			}
		}

		public override Object Clone()
		{
			var result = (SingleDimensionSelection) base.Clone();
			// Gives the clone its own list of cloned members so changes to either copy do not leak
			// into the other; Id and dimension stay shared through the base MemberwiseClone.
			result.selectedMembers = new List<Member>();
			selectedMembers.ForEach( m => result.selectedMembers.Add( (Member) m.Clone() ) );
			return result;
		}

		/// <summary>
		/// Modify the value in place
		/// </summary>
		/// <param name="member"></param>
		public void Add( Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.Exact )
		{
			Contract.RequiresNotNull( member, "member" );

			// Skips the member when any selected member already contains it under the given
			// comparison (Exact by default), so duplicates are not added.
			if ( !selectedMembers.Any( s => s.Contains( member, comparison ) ) )
				selectedMembers.Add( member );
		}

		public void AddRange( IEnumerable<Member> members )
		{
			Contract.RequiresNotNull( members, "members" );

			// Uses Add's default Exact comparison for every member.
			members.ForEach( m => Add( m ) );
		}

		public bool Remove( Member member )
		{
			Contract.RequiresNotNull( member, "member" );
			// Removes only the first entry equal to the member and returns false if none matched.
			return selectedMembers.Remove( member );
		}

		#region Caption

		public override void UpdateCaptions( CaptionsChangedEventArgs args )
		{
			args.SetCaption( Dimension );
			this.SelectedMembers.ForEach( m => args.SetCaption( m ) );
		}

		#endregion

		#region Object Comparison support

		/// <summary>
		/// Two selections of the same runtime type are equal when their dimensions are equal,
		/// regardless of Id or selected members; GetHashCode below hashes the dimension to match.
		/// </summary>
		public override bool Equals( Selection obj )
		{
			if ( obj == null || this.GetType() != obj.GetType() )
				return false;

			var o = obj as SingleDimensionSelection;

			return this.dimension == o.dimension;
		}

		public override int GetHashCode()
		{
			return HashCodeGenerator.Generate( new Object[] { this.Dimension } );
		}

		#endregion

		#region IPersistable

		public override Boolean ResetNonPersistables( ResetNonPersistablesEventArgs args )
		{
			// The cast throws InvalidCastException if the arguments are not the OLAP variant.
			OlapResetNonPersistablesEventArgs olapArgs = (OlapResetNonPersistablesEventArgs) args;

			Boolean retVal = true;


			Dimension updatedDimension = olapArgs.GetDimension( this.dimension );
			// When the dimension is missing from the cube an error is recorded and false returned,
			// leaving the members untouched.
			if ( updatedDimension == null )
			{
				args.AddValidationMessage( "Cannot find dimension for selection: '" + this.dimension.Name + "' in cube '" + olapArgs.Report.CubeUniqueName + "'.", ValidationLevel.Error );
				retVal = false;
			}
			else
			{
				this.dimension = updatedDimension;

				// Iterates over a copy because the loop replaces entries in selectedMembers.
				List<Member> memberList = selectedMembers.ToList();
				foreach ( Member member in memberList )
				{
					String errorMessage = string.Format( "Unable to reload selection member {0} in selection {1}.  The member will be removed.", member, this.Dimension );

					Boolean memberLoaded;
					try
					{

						memberLoaded = member.ResetNonPersistables( args );
					}
					catch ( Exception ex )
					{
						// A throwing reload is logged and treated the same as a failed one.
						IocContainer.Instance.Get<IOldLogger>().Error<Selection>( errorMessage, ex );

						memberLoaded = false;
					}

					if ( !memberLoaded )
					{
						if ( dimension == null )
						{
							selectedMembers.Remove( member );
						}
						else
						{
							//Datasource could change here, since the values have changed in your new dimension
							Member newMember = olapArgs.GetMemberByCode( dimension, member.CodeValue, dimension.CanCreateNonDataSourceMemberByDefault() );

							if ( newMember != null )
							{
								int oldIndex = selectedMembers.IndexOf( member );
								selectedMembers.Remove( member );
								selectedMembers.Insert( oldIndex, newMember );
							}
						}
					}
				}

			}


			// Runs once per persisted selection, even when dimension lookup failed: measures
			// attribute selections get ValidateOnChange off, others on, and the persisted flag
			// prevents this from overwriting later user settings.
			if ( !this.validationUpgradeDone )
			{
				ValidateOnChange = !( Dimension is MeasuresAttributeDimension );
				this.validationUpgradeDone = true;
			}

			return retVal;
		}

	    #endregion

		#region Variable support

		public override Boolean UpdateVariableValues(
			IEnumerable<IVariableMember> variableMembers
		)
		{
			Boolean retVal = false;
			// Every selected member is offered every variable; the result is true if any update
			// reported a change, and false for empty inputs.
			foreach ( IVariableMember variableMember in variableMembers )
			{
				foreach ( Member selectedMember in selectedMembers )
				{
					//always do an update - do not short circuit with OR because we want all members to attempt an update
					retVal |= selectedMember.UpdateVariableValue( variableMember );
				}
			}

			return retVal;
		}

		#endregion

		public override Boolean UpdateQuasaRiaCreatedDimensions<T>( IEnumerable<T> dimensions )
		{

			Boolean retVal = true;

			//Find the stuff that we are in charge of
			if ( typeof( T ).IsAssignableFrom( this.Dimension.GetType() ) )
			{
				// Matches by UniqueName; with no match the method returns false and leaves the
				// dimension and members as they are.
				T selectionDimension = dimensions.FirstOrDefault( d => d.UniqueName == this.Dimension.UniqueName );

				retVal = selectionDimension != null;
				if ( retVal )
				{
					Dimension = selectionDimension as Dimension;

					foreach ( Member member in this.selectedMembers )
						member.UpdateQuasaRiaCreatedDimension( selectionDimension );
				}
			}

			return retVal;
		}

		#region JSON Serialization Callbacks

		[OnDeserialized]
		private void OnDeserialized( StreamingContext context )
		{
			// Upgrades data saved with the obsolete Tuple property: the first Dimension in it
			// becomes the selection's dimension and Tuple is cleared so it is not written again.
			if ( Tuple != null )
			{
				dimension = Tuple.OfType<Dimension>().FirstOrDefault();

				this.Tuple = null;
			}
		}

		#endregion

		#endregion

		#region Data Source Filter

		public override IEnumerable<ValidationMessage> Validate()
		{
			var retVal = new List<ValidationMessage>( 0 );

			// An empty selection yields a single warning; otherwise the list is empty.
			if ( IsEmpty )
			{
				ValidationMessage message = new ValidationMessage();
				message.Level = ValidationLevel.Warning;
				message.Message = GetType().Name + " should have at least 1 member selected.";
				retVal.Add( message );
			}

			return retVal;
		}
		#endregion


		public override bool AreEquivalent( ISelection other )
		{
			Boolean retVal = base.AreEquivalent( other );

			if ( retVal )
			{
				retVal = false;

				var otherSingleDim = other as SingleDimensionSelection;

				if ( otherSingleDim != null )
				{
					// Members must match by code value in the same order, so [A, B] and [B, A] are
					// not equivalent even with equal Negate.
					retVal = this.SelectedMembers.Select( m => m.CodeValue ).SequenceEqual( otherSingleDim.SelectedMembers.Select( m => m.CodeValue ) );
				}
			}

			return retVal;
		}

		/// <summary>
		/// Generate a cache key for this selection based off it's dimension and selected members unique names
		/// </summary>
		/// <returns></returns>
		public override string CacheKey()
		{
			string dimensionName = this.Dimension.Name;
			// Uses the unique names of each member's selection member joined with ", "; for
			// dimension "Region", Negate set and members X and Y the key is "Region:NOT:X, Y".
			string selectedMembersText = this.SelectedMembers.Select( m => m.SelectionMember().UniqueName ).JoinNonNullOrWhitespace( ", " );
			string negate = Negate ? "NOT:" : String.Empty;

		    return dimensionName + ":" + negate + selectedMembersText;

		}

		public override string ToString()
		{
			// Prefers the caption and falls back to the name when the caption is null or empty,
			// and lists code values rather than unique names.
			var dimensionName = !String.IsNullOrEmpty( Dimension.Caption ) ? Dimension.Caption : Dimension.Name;
			var selectedMembersText = this.SelectedMembers.Select( m => m.CodeValue.ToString() ).JoinNonNullOrWhitespace( ", " );
			string negate = Negate ? "Not " : string.Empty;

			return dimensionName + ": " + negate + selectedMembersText;
		}
	}

}
