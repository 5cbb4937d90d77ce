/*
 * Table entity with an optional Schema. Equals and GetHashCode use Schema, Name and Alias
 * together, and ToString renders schema.name followed by the alias. When qualifying columns it
 * prefers the formatted alias over the full table identifier, so a query that aliases the table
 * refers to its columns through that alias.
 */
#region Using Directives

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Utilities;

using Newtonsoft.Json;


#endregion Using Directives

namespace QuasaRia.Core.Data.Entities
{
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    ///     Represents a database table, optionally with a schema and an alias.
    /// </summary>
    public class Table : Entity, IHasSchema
    {
        [JsonProperty]
        public string Schema { get; set; }

        #region Data Members

        /// <summary>
        /// Endpoint and Cache have no JsonProperty, so under opt-in serialization they are not
        /// saved.
        /// </summary>
        public string Endpoint { get; set; }

        public CacheBehaviourEnum Cache { get; set; }

		#endregion Data Members

		#region Constructors and Destructors

		/// <summary>
		///     Creates a new Table given its <paramref name="tableName">name</paramref>.
		/// </summary>
		/// <param name="tableName">Name of the Table</param>
		public Table( string schema, string tableName )
		{
            this.Schema = schema;
            this.Name = tableName;
		}

		#endregion

		#region Public Methods and Operators

		public override string ToString()
		{
			// For example, Schema "dbo", Name "Orders" and Alias "o" give "dbo.Orders o", while a
			// blank Schema gives "Orders o".
			string value = string.IsNullOrWhiteSpace( this.Schema ) ? this.Name : this.Schema + "." + this.Name;

			if ( !string.IsNullOrWhiteSpace( this.Alias ) )
			{
				value += " " + this.Alias;
			}

			return value;
		}

		public override bool Equals( object obj )
		{
			bool result = false;
			var table = obj as Table;
			if ( table != null )
			{
                // Tables with the same name in different schemas, or with different aliases, are
                // unequal here, even though Entity.Equals would match them by Name.
                result = this.Schema == table.Schema
					&& this.Name == table.Name
					&& this.Alias == table.Alias;
			}

			return result;
		}

		public override int GetHashCode()
		{
			return HashCodeGenerator.Generate( new object[] { this.Schema, this.Name, this.Alias } );
		}

		public override string FormatIdentifierForColumn(DataSource dataSource)
		{
			string result = null;

			if (this.HasAlias)
			{
			    result = dataSource.DataSourceProperties.FormatAlias(this.Alias);
			}
			else
			{
			    result = dataSource.DataSourceProperties.FormatTableIdentifier(this);
			}

			return result;
		}
		#endregion
	}
}
