/*
 * Provides the shared ADO.NET plumbing for relational data sources, and concrete subclasses supply
 * the connection string settings, SQL dialect and provider-specific exception mapping. A
 * connection is built by looking up a DbProviderFactory by the settings' provider name from the
 * IoC container. Select queries and non-select commands each go through a public overload that
 * opens a fresh connection or reuses a caller's transaction, then into one private worker. That
 * worker adjusts the SQL, logs it, binds parameters, honours a CancellationToken and maps
 * DbExceptions. Column discovery runs a query that returns no rows per entity and reads the
 * resulting DataTable schema, and UsingTransaction wraps a callback in commit or rollback.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using QuasaRia.Core;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections
{
	/// <summary>
	/// Opt-in serialization means only members marked [JsonProperty] are written to JSON; in this
	/// class that is EnableThreeTierArchitecture.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class DatabaseConnection : DataSource, IHasSqlDialect
	{
		[JsonProperty]
		public bool EnableThreeTierArchitecture { get; set; }

		public override bool CanDiscoverIndividualEntities
		{
			get { return true; }
		}

		/// <summary>
		/// Resolves the factory from the provider name in ConnectionStringSettings, so a name
		/// missing from the registered collection fails here. The connection comes back unopened
		/// after the PrepareConnection hook, and the caller must open and dispose it.
		/// </summary>
		public virtual DbConnection GetConnection()
		{
			ConnectionStringSettings settings = ConnectionStringSettings();
			DbProviderFactoryCollection providerFactoryCollection = IocContainer.Instance.Get<DbProviderFactoryCollection>();
			DbProviderFactory dbProviderFactory = providerFactoryCollection.GetFactory(settings.ProviderName);
			DbConnection dbConnection = dbProviderFactory.CreateConnection();
			dbConnection.ConnectionString = settings.ConnectionString;
			PrepareConnection(dbConnection);
			return dbConnection;
		}

		/// <summary>
		/// Reports failure through the result rather than by throwing. GetConnection sits inside
		/// the try, so configuration or factory errors are captured as CouldNotConnect just like a
		/// failed Open.
		/// </summary>
		public override DataSourceTestResult TestDataSource()
		{
			DataSourceTestResult result = new DataSourceTestResult();

			result.Status = DataSourceStatus.OK;
			try
			{
				using (DbConnection connection = GetConnection())
				{
					connection.Open();
					connection.Close();
				}
			}
			catch (Exception ex)
			{
				result.Status = DataSourceStatus.CouldNotConnect;
				result.Exception = ex;
			}

			return result;
		}

		/// <summary>
		/// Dispatches on the provider name to a throwaway provider-specific instance built from the
		/// same settings. If that instance does not throw, control returns and the caller throws
		/// its own generic exception. An unrecognised provider name throws NotImplementedException,
		/// which then replaces whatever the caller would have thrown.
		/// </summary>
		public static void ThrowDatabaseExceptionIfPossible(Exception ex, ConnectionStringSettings settings)
		{
			switch (settings.ProviderName)
			{
				case "System.Data.SqlClient" :
					new SqlServerDatabaseConnection(settings).ThrowDatabaseExceptionIfPossible(ex);
					break;
				case "System.Data.SQLite" :
					new SQLiteDatabaseConnection(settings).ThrowDatabaseExceptionIfPossible(ex);
					break;
				case "Sap.Data.Hana" :
					new SapHanaDatabaseConnection(settings).ThrowDatabaseExceptionIfPossible(ex);
					break;
				default:
					throw new NotImplementedException("Unknown database provider type: " + settings.ProviderName + ".");
			}
		}

		public abstract string LicenceId { get; }
		public abstract SqlDialect SqlDialect { get; }

		/// <summary>
		/// Issues one schema-only query per entity, with includeSchemaInfo true so the adapter
		/// fills MaxLength, AllowDBNull and PrimaryKey. The entity itself is mutated: a discovered
		/// primary key replaces its UniqueKeys, while an entity with no key keeps its existing
		/// ones. A repeated entity is queried again and its dictionary entry overwritten.
		/// </summary>
		public override Dictionary<Entity, IEnumerable<Column>> GetEntityMetaDataFromDataSource(IEnumerable<Entity> entities)
		{
			Dictionary<Entity, IEnumerable<Column>> result = new Dictionary<Entity, IEnumerable<Column>>();

			foreach (Entity entity in entities)
			{
				QueryParameterCollection queryParameters = new QueryParameterCollection(this);
				string query = GetColumnDiscoverySql(entity, queryParameters);
				DataTable dataTable = ExecuteQuery(query, queryParameters, true);

				List<Column> columns = new List<Column>();
				foreach (DataColumn dataTableColumn in dataTable.Columns)
				{
					Column column = new Column(entity, dataTableColumn.ColumnName)
					                {
						                DataSourceDataType = dataTableColumn.DataType,
						                VariantType = dataTableColumn.DataType.ToVariantType(),
						                MaxLength = dataTableColumn.MaxLength,
						                Nullable = dataTableColumn.AllowDBNull
					                };

					columns.Add(column);
				}

				if (dataTable.PrimaryKey != null && dataTable.PrimaryKey.Any())
				{
					entity.UniqueKeys = new [] {new UniqueKey()
					{
						IsPrimaryKey = true,
						KeyColumnNames = dataTable.PrimaryKey.Select(c=>c.ColumnName).ToList()
					}};
				}
				result[entity] = columns;
			}

			return result;
		}

		public abstract ConnectionStringSettings ConnectionStringSettings();

		public abstract DataSourceException CreateDatabaseConnectionException(string message, Exception innerException = null);

		public abstract void ThrowDatabaseExceptionIfPossible(Exception ex);

		/// <summary>
		/// Opens a dedicated connection for the callback and commits only when it returns true. A
		/// false return rolls back quietly, and an exception rolls back and is rethrown unchanged.
		/// Work inside func must pass the transaction to the transaction-taking overloads so it
		/// runs on this connection.
		/// </summary>
		public virtual void UsingTransaction(Func<DbTransaction, bool> func)
		{
			using (DbConnection connection = GetConnection())
			{
				connection.Open();
				var logger = IocContainer.Instance.Get<ILogger<DatabaseConnection>>();
				logger.LogDebugOnly(()=>("Beginning transaction on database connection '" + Name + "'."));
				using (DbTransaction transaction = connection.BeginTransaction())
				{
					try
					{
						if (func(transaction))
						{
							transaction.Commit();
							logger.LogDebugOnly(() => ("Transaction committed on database connection '" + Name + "'."));
						}
						else
						{
							transaction.Rollback();
							logger.LogDebugOnly(() => ("Transaction rolled back on database connection '" + Name + "' as result was false."));
						}
					}
					catch
					{
						transaction.Rollback();
						logger.LogDebugOnly(() => ("Transaction rolled back on database connection '" + Name + "' as exception thrown."));
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Hands the worker a closed connection; DbDataAdapter.Fill opens a closed connection
		/// itself and closes it afterwards. The using block then disposes the connection.
		/// </summary>
		public virtual DataTable ExecuteQuery(string query, QueryParameterCollection queryParameters, bool includeSchemaInfo = false, CancellationToken cancellationToken = new CancellationToken())
		{
			Contract.RequiresNotNullOrEmpty(query, "query");
			Contract.RequiresNotNull(queryParameters, nameof(queryParameters));

			using (DbConnection connection = GetConnection())
			{
				return ExecuteQuery(query, queryParameters, includeSchemaInfo, cancellationToken, connection, null);
			}
		}

		/// <summary>
		/// With a transaction, its Connection is reused and must already be open, as
		/// UsingTransaction leaves it. Without one, a fresh connection is opened and disposed here.
		/// </summary>
		public virtual DataTable ExecuteQuery(string query, QueryParameterCollection queryParameters, bool includeSchemaInfo, CancellationToken cancellationToken, DbTransaction transaction = null)
		{
			Contract.RequiresNotNullOrEmpty(query, "query");
			Contract.RequiresNotNull(queryParameters, nameof(queryParameters));

			if (transaction != null)
			{
				return ExecuteQuery(query, queryParameters, includeSchemaInfo, cancellationToken, transaction.Connection, transaction);
			}

			using (DbConnection connection = GetConnection())
			{
				connection.Open();
				return ExecuteQuery(query, queryParameters, includeSchemaInfo, cancellationToken, connection, null);
			}
		}

		/// <summary>
		/// Provider factory lookup is repeated here because the data adapter must come from the
		/// same provider as the connection.
		/// </summary>
		private DataTable ExecuteQuery(string query, QueryParameterCollection queryParameters, bool includeSchemaInfo, CancellationToken cancellationToken, DbConnection connection, DbTransaction transaction)
		{
			DataTable result = new DataTable();

			ConnectionStringSettings settings = ConnectionStringSettings();
			DbProviderFactoryCollection providerFactoryCollection = IocContainer.Instance.Get<DbProviderFactoryCollection>();
			DbProviderFactory dbProviderFactory = providerFactoryCollection.GetFactory(settings.ProviderName);

			// Queries pass through AdjustQuery before logging and execution, so the log shows the
			// SQL actually sent.
			string queryString = DataSourceProperties.AdjustQuery(query, this, queryParameters);

			LogQueryAndParameters(Name, queryString, queryParameters);

			Stopwatch stopwatch = Stopwatch.StartNew();
			using (DbDataAdapter adapter = dbProviderFactory.CreateDataAdapter())
			{
				if (includeSchemaInfo)
				{
					// AddWithKey makes Fill load key, length and nullability metadata, which
					// GetEntityMetaDataFromDataSource relies on.
					adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				}

				DbCommand selectCommand = connection.CreateCommand();
				adapter.SelectCommand = selectCommand;
				selectCommand.CommandText = queryString;
				// Zero removes the command timeout, so a long query only stops when the token
				// cancels it.
				selectCommand.CommandTimeout = 0;

				if (transaction != null)
				{
					selectCommand.Transaction = transaction;
				}

				AddParametersToCommand(queryParameters, selectCommand);

				// Registering Cancel on the token aborts the running command from another thread,
				// and disposing the registration afterwards detaches it once Fill ends.
				Action action = () => selectCommand.Cancel();

				using (cancellationToken.Register(action))
				{
					try
					{
						adapter.Fill(result);
						LogQueryResult(result.Rows.Count, stopwatch.ElapsedMilliseconds);
					}
					catch (DbException ex)
					{
						// A cancellation surfaces as a DbException with this message, and it is
						// swallowed, so the caller receives whatever rows were filled before the
						// abort, possibly none. Other DbExceptions are logged, offered to the
						// provider-specific mapper, and otherwise wrapped in DataSourceException
						// with the source name.
						if(!ex.Message.Contains("Operation cancelled by user."))
						{
							IocContainer.Instance.Get<ILogger<DatabaseConnection>>().LogError(ex, "An error occurred while running: " + selectCommand.CommandText);
							ThrowDatabaseExceptionIfPossible(ex, settings);
							throw new DataSourceException(ex, Name);
						}
					}
					catch (TypeInitializationException ex)
					{
						IocContainer.Instance.Get<ILogger<DatabaseConnection>>().LogError(ex, "An error occurred while running: " + selectCommand.CommandText);
						ThrowDatabaseExceptionIfPossible(ex, settings);
						throw;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Always opens and disposes its own connection, outside any transaction.
		/// </summary>
		public virtual int ExecuteNonSelectQuery(string query, QueryParameterCollection queryParameters, CancellationToken cancellationToken, bool isStoredProcedure = false)
		{
			Contract.RequiresNotNullOrEmpty(query, "query");
			Contract.RequiresNotNull(queryParameters, nameof(queryParameters));

			using (DbConnection connection = GetConnection())
			{
				connection.Open();
				return ExecuteNonSelectQuery(query, queryParameters, cancellationToken, isStoredProcedure, connection, null);
			}
		}

		public virtual int ExecuteNonSelectQuery(string query, QueryParameterCollection queryParameters, CancellationToken cancellationToken, bool isStoredProcedure, DbTransaction transaction)
		{
			Contract.RequiresNotNullOrEmpty(query, "query");
			Contract.RequiresNotNull(queryParameters, nameof(queryParameters));

			if (transaction != null)
			{
				return ExecuteNonSelectQuery(query, queryParameters, cancellationToken, isStoredProcedure, transaction.Connection, transaction);
			}

			using (DbConnection connection = GetConnection())
			{
				connection.Open();
				return ExecuteNonSelectQuery(query, queryParameters, cancellationToken, isStoredProcedure, connection, null);
			}
		}

		/// <summary>
		/// Mirrors the select worker but runs ExecuteNonQuery. The result is the provider's
		/// affected-row count, and it stays 0 when a cancellation exception is swallowed.
		/// </summary>
		private int ExecuteNonSelectQuery(string query, QueryParameterCollection queryParameters, CancellationToken cancellationToken, bool isStoredProcedure, DbConnection connection, DbTransaction transaction)
		{
			Contract.RequiresNotNullOrEmpty(query, "query");
			Contract.RequiresNotNull(queryParameters, nameof(queryParameters));

			int result = 0;

			ConnectionStringSettings settings = ConnectionStringSettings();
			DbProviderFactoryCollection providerFactoryCollection = IocContainer.Instance.Get<DbProviderFactoryCollection>();
			DbProviderFactory dbProviderFactory = providerFactoryCollection.GetFactory(settings.ProviderName);

			string queryString = DataSourceProperties.AdjustQuery(query, this, queryParameters);

			LogQueryAndParameters(Name, queryString, queryParameters);

			Stopwatch stopwatch = Stopwatch.StartNew();
			DbCommand command = connection.CreateCommand();

			// Stored procedure mode treats the adjusted query text as a procedure name, with
			// parameters bound by name.
			command.CommandType = isStoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
			command.CommandText = queryString;
			command.CommandTimeout = 0;

			if (transaction != null)
			{
				command.Transaction = transaction;
			}

			AddParametersToCommand(queryParameters, command);

			Action action = () => command.Cancel();

			using (cancellationToken.Register(action))
			{
				try
				{
					result = command.ExecuteNonQuery();
					LogQueryResult(result, stopwatch.ElapsedMilliseconds);
				}
				catch (DbException ex)
				{
					if (!ex.Message.Contains("Operation cancelled by user."))
					{
						IocContainer.Instance.Get<ILogger<DatabaseConnection>>().LogError(ex, "An error occurred while running: " + command.CommandText);
						ThrowDatabaseExceptionIfPossible(ex, settings);
						throw new DataSourceException(ex, Name);
					}
				}
				catch (TypeInitializationException ex)
				{
					IocContainer.Instance.Get<ILogger<DatabaseConnection>>().LogError(ex, "An error occurred while running: " + command.CommandText);
					ThrowDatabaseExceptionIfPossible(ex, settings);
					throw;
				}
			}
			return result;
		}

		/// <summary>
		/// Formatting is wrapped in a lambda so the parameter list is only built when debug logging
		/// is enabled.
		/// </summary>
		private static void LogQueryAndParameters(string name, string query, QueryParameterCollection queryParameters)
		{
			var logger = IocContainer.Instance.Get<ILogger<DatabaseConnection>>();
			logger.LogDebugOnly(() => (string.Format("Query on {0} with {1} parameters {2}: {3}",
				name, queryParameters.Parameters.Count(), queryParameters.Parameters.Select(p => p.ToString()).JoinNonNullOrWhitespace(", "), query)));
		}

		private static void LogQueryResult(int rowCount, long milliseconds)
		{
			var logger = IocContainer.Instance.Get<ILogger<DatabaseConnection>>();
			logger.LogDebugOnly(() => (string.Format("Query returned or affected {0} rows in {1} ms.", rowCount, milliseconds)));
		}

		/// <summary>
		/// Variant values are unwrapped and, when the parameter declares a DataType, converted to
		/// it and given a matching DbType. For example, a Variant holding an int bound to a
		/// parameter declared as decimal is converted through Variant.Value(decimal) before
		/// binding. Non-Variant values are left entirely to the dialect's
		/// HandleNonVariantParameter.
		/// </summary>
		private void AddParametersToCommand(QueryParameterCollection queryParameters, DbCommand command)
		{
			foreach (QueryParameter queryParameter in queryParameters.Parameters)
			{
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = queryParameter.ParameterName;


				if (queryParameter.ParameterValue is Variant)
				{
					Variant value = ((Variant)queryParameter.ParameterValue);
					dynamic parameterValue = value.HasValue ? value.Value() : null;

					if (queryParameter.DataType != null)
					{
						// Only typed parameters turn an empty Variant into DBNull.Value. An
						// untyped empty Variant is bound as a plain null with no DbType set.
						if (parameterValue == null)
						{
							parameterValue = DBNull.Value;
						}
						else
						{
							if (parameterValue.GetType() != queryParameter.DataType)
							{
								parameterValue = new Variant(parameterValue).Value(queryParameter.DataType);
							}
						}

						// MapType throws NotImplementedException for any DataType absent from the
						// dialect's TypeMap, so adding a parameter type needs a TypeMap entry.
						parameter.DbType = MapType(queryParameter.DataType);
					}

					// Date clamping applies to any DateTime, typed or not, after conversion.
					if (parameterValue != null && parameterValue is DateTime)
					{
						parameterValue = ConstrainDateParameterValue((DateTime)parameterValue);
					}

					parameter.Value = parameterValue;
				}
				else
				{
					DataSourceProperties.HandleNonVariantParameter(queryParameter, parameter);
				}

				command.Parameters.Add(parameter);
			}
		}

		/// <summary>
		/// Clamps the value into the dialect's MinDate..MaxDate range. A value whose millisecond
		/// part exceeds MaxMilliseconds is rebuilt with that limit as its milliseconds, keeping
		/// Kind but dropping any sub-millisecond ticks. Values already within every limit come back
		/// unchanged.
		/// </summary>
		private DateTime ConstrainDateParameterValue(DateTime paramDateValue)
		{
			DateTime paramDateValueConstrained = paramDateValue;

			if (paramDateValueConstrained < DataSourceProperties.MinDate)
			{
				paramDateValueConstrained = DataSourceProperties.MinDate;
			}

			if (paramDateValueConstrained > DataSourceProperties.MaxDate)
			{
				paramDateValueConstrained = DataSourceProperties.MaxDate;
			}

			if (paramDateValueConstrained.Millisecond > DataSourceProperties.MaxMilliseconds)
			{
				paramDateValueConstrained = new DateTime(paramDateValueConstrained.Year, paramDateValueConstrained.Month, paramDateValueConstrained.Day, paramDateValueConstrained.Hour, paramDateValueConstrained.Minute, paramDateValueConstrained.Second, DataSourceProperties.MaxMilliseconds, paramDateValueConstrained.Kind);
			}

			return paramDateValueConstrained;
		}

		/// <summary>
		/// Override point that runs before a connection is returned, so subclasses can adjust it
		/// before any caller opens it.
		/// </summary>
		protected virtual void PrepareConnection(DbConnection connection)
		{
		}

		/// <summary>
		/// Replaces a leading "." or "localhost" (any case) with the machine name and keeps the
		/// remainder. For example, ".\SQLEXPRESS" becomes MACHINENAME\SQLEXPRESS, and "localhost"
		/// alone becomes just MACHINENAME. Values without either prefix are returned unchanged.
		/// </summary>
		protected string ReplaceLocalHostIdentifier(string datasource)
		{
			string result = datasource;

			var ipAddressPrefixes = new List<string> { ".", "localhost" };

			foreach (var ipAddressPrefix in ipAddressPrefixes)
			{
				if (datasource.StartsWith(ipAddressPrefix, StringComparison.OrdinalIgnoreCase))
				{
					if (datasource.Length > ipAddressPrefix.Length)
					{
						result = Environment.MachineName + datasource.Substring(ipAddressPrefix.Length, datasource.Length - ipAddressPrefix.Length);
					}
					else
					{
						result = Environment.MachineName;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Builds a query that returns no rows, since 1 = 2 is never true, but still yields the
		/// full column schema. A view is exposed through a WITH clause whose alias equals the table
		/// reference, giving WITH alias AS (view sql) Select * from alias where 1 = 2;. A Table
		/// instead uses the dialect's table identifier, qualified as that formatter decides.
		/// </summary>
		private string GetColumnDiscoverySql(Entity table, QueryParameterCollection queryParameters)
		{
			string discoverySql = string.Empty;

			string tableReference = DataSourceProperties.FormatIdentifierForColumn(table);

			if (table is View)
			{
				View view = (View)table;

				string sqlView = ViewExpression(view);

				string uniqueViewAlias = DataSourceProperties.FormatIdentifierForColumn(view);

				discoverySql = "WITH " + uniqueViewAlias + " AS (" + sqlView + ") ";

			}

			if (table is Table)
			{
				Table dataSourceTable = (Table)table;

				tableReference = DataSourceProperties.FormatTableIdentifier(dataSourceTable);
			}

			discoverySql += "Select * from " + tableReference + " where 1 = 2;";

			return discoverySql;
		}

		/// <summary>
		/// Lookup is exact on Type, so nullable or derived types need their own TypeMap entries.
		/// </summary>
		private DbType MapType(Type dataType)
		{
			if (!DataSourceProperties.TypeMap.TryGetValue(dataType, out DbType dbType))
			{
				throw new NotImplementedException("Unknown DbType for System.Type: " + dataType.Name);
			}

			return dbType;
		}

		public string FormatDbCommandParameterName(string parameterName)
		{
			return DataSourceProperties.FormatCommandParameterName(parameterName);
		}

		/// <summary>
		/// The SQL for views and calculated columns is generated from this connection's SqlDialect.
		/// Aggregates receive the connection itself instead.
		/// </summary>
		public override string ViewExpression(View view)
		{
			return new IHasSqlDialectHelpers().ViewExpression(view, SqlDialect);
		}

		public override string CalculatedColumnExpression(CalculatedColumn calculatedColumn)
		{
			return new IHasSqlDialectHelpers().CalculatedColumnExpression(calculatedColumn, SqlDialect);
		}

		public override string AggregateColumn(SetFunction function, Column column, string alias)
		{
			return new IHasSqlDialectHelpers().AggregateColumn(function, column, alias, this);
		}

	}
}
