/*
 * Provides the abstract base for selections: persisted identity and flags, equality by identity,
 * shallow cloning, and the abstract contract that concrete selections implement for membership
 * tests, captions, variable and dimension updates, validation and cache keys. Serialization is
 * opt-in, so only members marked JsonProperty are persisted. The == operator and Equals(Object)
 * both route into the virtual Equals(Selection), so a subclass that overrides it changes all
 * three. OnSelectionValueChanged writes the selection into a report and reports whether the
 * report's across axis shares any of its dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Olap.Selections
{
	/// <summary>
	/// Base class for 'selections' - which represent a set of members from 1 or
	/// more dimensions in the same cube
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class Selection : ISelection, IEquatable<ISelection>, ICloneable, IPersistable
	{
		#region Properties

		/// <summary>
		/// Each instance gets a fresh Guid, which is persisted and is the only thing the base
		/// Equals and GetHashCode compare, so a MemberwiseClone keeps it and equals its source at
		/// this level.
		/// </summary>
		[JsonProperty]
		public Guid Id { get; set; } = Guid.NewGuid();

		public IEnumerable<String> DimensionNames
		{
			get { return Dimensions.Select(d => d.Name); }
		}

		[JsonProperty]
		public Boolean Negate { get; set; }

		/// <summary>
		/// Include makes the serializer always write the value, even when it equals the CLR
		/// default, so a saved false is not lost on reload.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public Boolean Visible { get; set; } = true;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private Boolean validateOnChange = true;

		public Boolean ValidateOnChange
		{
			get { return validateOnChange; }
			set { validateOnChange = value; }
		}

		#region Data Source Filter

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private Boolean mandatory;

		public Boolean Mandatory
		{
			get
			{
				return this.mandatory;
			}
			set
			{
				this.mandatory = value;
			}
		}

		#endregion

		#endregion

		#region Constructor

		protected Selection() { }

		#endregion

		#region Methods

		#region Utility

		/// <summary>
		/// MemberwiseClone is shallow: reference fields such as member lists stay shared with the
		/// source unless a subclass replaces them, as SingleDimensionSelection does.
		/// </summary>
		public virtual Object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Membership uses the Dimension equality seen through the abstract Dimensions sequence; a
		/// null argument fails the contract check.
		/// </summary>
		public virtual Boolean ContainsDimension( Dimension dimension )
		{
			Contract.RequiresNotNull( dimension, "dimension" );
			return Dimensions.Contains( dimension );
		}

		#endregion

		#region IEquatable

		public Boolean Equals( ISelection other )
		{
			return this.Equals( other as Selection );
		}

		public virtual Boolean Equals( Selection other )
		{
			if ( other == null ) return false;
			return this.Id == other.Id;
		}

		public override Boolean Equals( Object obj )
		{
			// Requires the exact same runtime type, so a base-typed and a derived selection with
			// the same Id are never equal through this overload.
			if ( obj == null || this.GetType() != obj.GetType() )
				return false;

			Selection o = obj as Selection;
			return Equals( o );
		}

		public override int GetHashCode()
		{
			// Hashes only Id to stay consistent with the Id-based Equals above.
			return HashCodeGenerator.Generate( new Object[] { this.Id } );
		}

		/// <summary>
		/// Two nulls or the same reference are equal, exactly one null is not, otherwise the
		/// virtual Equals(Selection) decides, so subclass overrides apply here too.
		/// </summary>
		public static Boolean operator ==( Selection first, Selection second )
		{
			if ( Object.ReferenceEquals( first, second ) ) return true;
			if ( (Object) first == null || (Object) second == null ) return false;
			return first.Equals( second );
		}

		public static Boolean operator !=( Selection first, Selection second )
		{
			return !( first == second );
		}

		#endregion

		public virtual Boolean ResetNonPersistables( ResetNonPersistablesEventArgs args )
		{
			return true;
		}

		public virtual Boolean AreEquivalent( ISelection other )
		{
			Boolean retVal = false;

			// The comparison goes through the overloaded operator, which is true only for a
			// non-null Selection; other ISelection implementations are never equivalent.
			if ( (other as Selection) != null )
				retVal = Negate == other.Negate;

			return retVal;
		}

		/// <summary>
		/// Writes this selection into the report first, then returns true when any of its
		/// dimensions is also on the report's across axis, telling the caller whether the change
		/// touches that axis.
		/// </summary>
		public virtual Boolean OnSelectionValueChanged( OlapReport report )
		{
			report.Selections.SetSelection( this );
			return report.AcrossAxis.Dimensions.Intersect( this.Dimensions ).Any();
		}

		#region Properties

		public abstract IEnumerable<Dimension> Dimensions { get; }

		public abstract bool IsEmpty { get; }
		#endregion

		#region Debug

		public abstract String DebuggerDisplay { get; }

		#endregion

		#endregion

		#region Abstract Methods

		public abstract void Clear();

		public abstract Boolean ContainsMembers( TypedOlapTuple<Member> tuple,
			RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember,
			MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional
		);

		public abstract Boolean ReferencesMember( Member member );

		public abstract void UpdateCaptions( CaptionsChangedEventArgs args );

		public abstract Boolean UpdateVariableValues(
			IEnumerable<IVariableMember> variableMembers
		);

		public abstract Boolean UpdateQuasaRiaCreatedDimensions<T>( IEnumerable<T> dimensions )
						where T : IQuasaRiaCreatedDimension
		;

		#region Data Source Filter

		public abstract IEnumerable<ValidationMessage> Validate();

		#endregion

		public abstract String CacheKey();
		#endregion
	}
}
