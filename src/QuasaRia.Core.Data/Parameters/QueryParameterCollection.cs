#region Using Directives

using System;
using System.Collections.Generic;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Data.Connections.DataSources;

#endregion Using Directives

namespace QuasaRia.Core.Data.Parameters
{
	/// <summary>
	///     Represents a collection of query parameters.
	/// </summary>
	public class QueryParameterCollection
	{
		#region Data Members

		/// <summary>
		///     Datasource used for Parameterized Commands.
		/// </summary>
		private readonly DataSource dataSource;

		public IEnumerable <QueryParameter> Parameters => this.parameters;

		/// <summary>
		/// Kept apart from Parameters and never added to the list by this class.
		/// </summary>
		public QueryParameter AsOfDateParameter { get; set; }
		
		/// <summary>
		///     List of known Command Parameters.
		/// </summary>
		private readonly List <QueryParameter> parameters = new List <QueryParameter>();

		#endregion


		#region Constructors and Destructors

		/// <summary>
		///     Creates a new instance of <c>QueryParameterCollection</c>.
		/// </summary>
		public QueryParameterCollection( DataSource dataSource )
		{
			Contract.RequiresNotNull( dataSource, nameof( dataSource ) );
			this.dataSource = dataSource;
		}

		#endregion

		#region Public Methods and Operators
		
		/// <summary>
		/// Generates a name from the current count, e.g. the fourth parameter added gets base name
		/// "p3" before data source formatting. Names stay unique only if parameters are never
		/// removed and explicitly named ones avoid this pattern.
		/// </summary>
		public string AddParameter(object parameterValue, Type dataType)
		{
			// Formatting is culture-invariant, so the number is never written with locale digits.
			var name = this.dataSource.DataSourceProperties.FormatCommandParameterName(FormattableString.Invariant($"p{this.parameters.Count}"));;
			this.AddParameter( name, parameterValue, dataType );
			return name;
		}

		/// <summary>
		///     Adds a parameter to the collection.
		/// </summary>
		/// <param name="parameterName">
		///     The parameter name.
		/// </param>
		/// <param name="parameterValue">
		///     The value of the parameter
		/// </param>
		/// <param name="dataType">
		///     The source data type.  This is used so the provider 
		///     can determine how to handle the parameter value.
		/// </param>
		public void AddParameter(string parameterName, object parameterValue, Type dataType )
		{
			var param = new QueryParameter(parameterName, parameterValue, dataType);
			// Duplicate names are not checked. Both entries are kept in insertion order.
			this.parameters.Add( param );
		}

		/// <summary>
		/// Add a parameter object to this collection.
		/// </summary>
		/// <param name="parameter">The parameter to add.</param>
		public void AddParameter( QueryParameter parameter )
		{
			// Adds the object itself with no null or duplicate check.
			this.parameters.Add( parameter );
		}

		/// <summary>
		///     Returns a string representation of this object.
		/// </summary>
		/// <returns>
		///     A string containing the number of Parameters followed by a
		///     comma delimited list of Parameters.
		/// </returns>
		public override string ToString()
		{
			// ReSharper disable once UseStringInterpolation
			return string.Format( "{0}: {1}", this.parameters.Count, string.Join( ",", this.parameters ) );
		}

		#endregion
	}
}
