using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Settings;
using Xunit;

namespace QuasaRia.Tests.Engine
{
    [Collection("IocContainer")]
    public class QuerySyntaxTests
    {
        [Fact]
        public void MeasureGroupQueryWithWhereClauseSumsTheFilteredRows()
        {
            QuasaRia.Tests.Data.StoredConnectionTests.UseSQLiteContainer();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var connection = new SQLiteDatabaseConnection(file) { Name = "Sales" };
                connection.ExecuteNonSelectQuery("CREATE TABLE Sales (Region TEXT, Amount REAL)", new QueryParameterCollection(connection), CancellationToken.None);
                connection.ExecuteNonSelectQuery("INSERT INTO Sales VALUES ('North', 10), ('North', 20.5), ('South', 7), ('West', 1)", new QueryParameterCollection(connection), CancellationToken.None);
                var sales = connection.GetEntityMetaData(new Table(string.Empty, "Sales"));
                var region = sales.Columns.Single(c => c.ColumnName == "Region");
                var amount = sales.Columns.Single(c => c.ColumnName == "Amount");

                var syntax = connection.QuerySyntax();
                var query = syntax.SelectQuery().From(sales);
                query.Select(region, "Region");
                query.Select(amount, "Amount", SetFunction.Sum);
                query.Where(syntax.Where.OnValue(region, new Variant("West"), WhereOperator.NotEqual)).GroupBy(region).OrderBy(region);
                var parameters = new QueryParameterCollection(connection);
                string sql = query.ToQuery(connection, parameters);
                var rows = connection.ExecuteQuery(sql, parameters).Rows.Cast<System.Data.DataRow>().ToList();

                Assert.Equal("SELECT [Sales].[Region] AS Region, SUM([Sales].[Amount]) AS Amount FROM [Sales] WHERE [Sales].[Region] <> @p0 GROUP BY [Sales].[Region] ORDER BY [Sales].[Region]", sql);
                Assert.Equal(new[] { "North", "South" }, rows.Select(r => (string)r["Region"]));
                Assert.Equal(new[] { 30.5, 7.0 }, rows.Select(r => Convert.ToDouble(r["Amount"])));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
