/*
 * Base for queryable database objects, holding a Name, an optional Alias, columns and unique keys,
 * while subclasses decide how the object appears in a query. Setting Columns copies the sequence,
 * points each column's Table back at this entity and records whether any non-calculated column
 * exists. ToQuery defaults to the data source's formatted table identifier. Equality and hashing
 * here use Name only.
 */
#region Using Directives

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Utilities;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace QuasaRia.Core.Data.Entities
{
    [JsonObject(MemberSerialization.OptIn)]
	/// <summary>
	///     Abstract class for all database objects like Views and Tables.
	/// </summary>
	public abstract class Entity : IQueryableObject, IEntity, ICloneable
	{
		#region Data Members

        [JsonProperty]
        /// <summary>
        ///     Identifier for this Table.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Optional dual identifier for this Table.
        /// </summary>
        [JsonProperty]
        public string Alias { get; set; }

        /// <summary>
        /// A whitespace-only alias counts as no alias, so the identifier formatting in subclasses
        /// falls back to Name.
        /// </summary>
        public bool HasAlias => !String.IsNullOrWhiteSpace(this.Alias);

        #region IEntity Explicit Implementation

        /// <summary>
        ///     Interface Requirement for IEntity used to map the result sets from a search.
        /// </summary>
        IEnumerable<IColumn> IEntity.Columns => this.Columns;

        #endregion IEntity Explicit Implementation

        /// <summary>
        ///     All the columns this table has.
        /// </summary>
        [JsonProperty]
        protected ICollection<Columns.Column> columns = new List<Columns.Column>();

        /// <summary>
        ///     All the columns this table has.
        /// </summary>
        public virtual IEnumerable<Columns.Column> Columns
        {
            get => this.columns;
            set
            {
                Contract.RequiresNotNull( value, nameof(value) );
                // The incoming sequence is copied into a new list, so later changes to the
                // caller's collection do not reach this entity.
                this.columns = new List<Columns.Column>( value );

                // Column objects taken from another entity are re-pointed at this one.
                this.columns.ForEach( c => c.Table = this );
                var calculated = this.columns.OfType<Columns.Calculated.CalculatedColumn>();
                var normal = this.columns.Except( calculated );
                // For example, two calculated columns plus one plain column gives true, while only
                // calculated columns or an empty sequence gives false.
                this.HasNormalColumns = normal.Any();
            }
        }

        /// <summary>
        /// This is recomputed only by the Columns setter, so filling the columns field directly, as
        /// JSON deserialization of that field does, leaves it false.
        /// </summary>
        public bool HasNormalColumns { get; private set; }

        [JsonProperty]
        /// <summary>
        ///     Unique keys available for this table.
        /// </summary>
        protected ICollection<UniqueKey> uniqueKeys = new List<UniqueKey>();

        /// <summary>
        ///     Unique keys available for this table.
        /// </summary>
        public IEnumerable<UniqueKey> UniqueKeys
        {
            get => this.uniqueKeys;
            set
            {
                Contract.RequiresNotNull( value, nameof(value) );
                // The keys are copied into a new list as with Columns, but no back-reference is
                // set on them.
                this.uniqueKeys = new List<UniqueKey>( value );
            }
        }

        public bool MainTableInQuery { get; set; } = true;

        public virtual bool AutoDiscoverFields { get; set; } = true;

        #endregion Data Members

        #region Public Methods and Operators

        public virtual string ToQuery( DataSource dataSource, QueryParameterCollection parameterCollection )
        {
            // View overrides this to inline its expression instead of naming a stored object.
            return dataSource.DataSourceProperties.FormatTableIdentifier( this );
        }

        public virtual object Clone()
        {
            // The copy is shallow, so the clone shares the columns and uniqueKeys lists and
            // changes to one list show in the other. Assigning Columns on the clone gives it a new
            // list but re-points the shared Column objects' Table to the clone.
            return this.MemberwiseClone();
        }
        
		public static bool operator ==( Entity first, Entity second )
		{
			if ( ReferenceEquals( first, second ) )
			{
				return true;
			}
			// Casting to object tests for null without recursing into this operator.
			if ( (object)first == null || (object)second == null )
			{
				return false;
			}

			return first.Equals( second );
		}

		public override bool Equals( object obj )
		{
			var o = obj as Entity;
			// Table overrides this to also compare Schema and Alias, but here only Name matters.
			return this.Name == o?.Name;
		}

		public override int GetHashCode()
		{
			// The hash comes from Name alone, matching Equals so that equal entities hash alike.
			return HashCodeGenerator.Generate( new object[] { this.Name } );
		}

		public static bool operator !=( Entity first, Entity second )
		{
			return !( first == second );
		}

        #endregion Public Methods and Operators

        protected Entity()
        {
        }

        /// <summary>
        /// Returns the prefix used to qualify this entity's columns. Table and View use the
        /// formatted alias when one is set, and otherwise their own identifier.
        /// </summary>
        public abstract string FormatIdentifierForColumn(DataSource dataSource);
    }
}
