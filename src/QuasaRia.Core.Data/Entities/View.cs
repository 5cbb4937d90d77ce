/*
 * View entity defined by expressions keyed by SQL dialect rather than a stored object. ToQuery
 * gets the expression text from the data source and wraps it as a derived table, followed by the
 * alias, or by the formatted Name when no alias is set. Expressions and ReferencedTableEndpoints
 * have no JsonProperty, so they are not serialized under opt-in.
 */
#region Using Directives

using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Exceptions;

using Newtonsoft.Json;

using System.Collections.Generic;

#endregion Using Directives

namespace QuasaRia.Core.Data.Entities
{
    [JsonObject(MemberSerialization.OptIn)]
	/// <summary>
	///     A database view defined by SQL expressions.
	/// </summary>
	public class View : Entity
	{
		#region Data Members

        /// <summary>
        /// The SQL Expression for this view.
        /// </summary>
        public Dictionary<SqlDialect, string> Expressions { get; } = new Dictionary<SqlDialect, string>();

        public List<TableEndpoint> ReferencedTableEndpoints { get; } = new List<TableEndpoint>();

		#endregion Data Members

        #region Public Methods and Operators

        public override string ToQuery(Connections.DataSources.DataSource dataSource, Parameters.QueryParameterCollection parameterCollection)
        {
            string viewExpression = dataSource.ViewExpression(this);

            // Name serves as the derived table's alias when Alias is blank, which matches
            // FormatIdentifierForColumn so that columns qualify the same way.
            string aliasFormatted = dataSource.DataSourceProperties.FormatIdentifier(Name);

            if (HasAlias)
            {
                aliasFormatted = dataSource.DataSourceProperties.FormatAlias(Alias);
            }

            // For example, the expression SELECT a FROM t with alias v gives "(SELECT a FROM t)
            // v", with identifier quoting set by the data source.
            return $"({viewExpression}) {aliasFormatted}";
        }

        public override string FormatIdentifierForColumn(Connections.DataSources.DataSource dataSource)
        {
            string result = null;

            if (HasAlias)
            {
                result = dataSource.DataSourceProperties.FormatAlias(Alias);
            }
            else
            {
                result = dataSource.DataSourceProperties.FormatIdentifier(Name);
            }

            return result;
        }
        
		public override string ToString()
		{
			return this.Name;
		}

        #endregion Public Methods and Operators
    }
}
