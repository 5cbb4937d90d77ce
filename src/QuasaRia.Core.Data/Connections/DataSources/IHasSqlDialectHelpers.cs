/*
 * Resolves the SQL text a view or calculated column defines for a dialect, falling back to its
 * Generic entry and throwing CatalogValidationException when neither has content, and renders
 * aggregate expressions from a data source's per-function template.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Data.Connections.DataSources
{
    public class IHasSqlDialectHelpers
    {
        public string ViewExpression(View view, SqlDialect sqlDialect)
        {
            if (!view.Expressions.TryGetValue(sqlDialect, out var expression))
            {
                // The fallback runs only when the dialect key is absent; a present but blank entry
                // skips it and fails the check below.
                view.Expressions.TryGetValue(SqlDialect.Generic, out expression);
            }

            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new CatalogValidationException($"View '{view.Name}' does not have any SQL defined for dialect '{sqlDialect}' or a Generic catch all.");
            }

            return expression;
        }

        public string AggregateColumn(SetFunction function, Column column, string alias, DataSource dataSource)
        {
            string formatString = dataSource.DataSourceProperties.Template(function);
            // The column is rendered with a new parameter collection for the data source, not with
            // any caller's parameters.
            string columnSql = column.ToQuery(dataSource, new QueryParameterCollection(dataSource));

            return GenerateFunctionString(formatString, columnSql, alias);
        }

        public string CalculatedColumnExpression(CalculatedColumn calculatedColumn, SqlDialect sqlDialect)
        {
            if (!calculatedColumn.Expressions.TryGetValue(sqlDialect, out var expression))
            {
                calculatedColumn.Expressions.TryGetValue(SqlDialect.Generic, out expression);
            }

            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new CatalogValidationException($"Calculated Column '{calculatedColumn.ColumnName}' in table '{calculatedColumn.Table?.Name}' does not have any SQL defined for dialect '{sqlDialect}' or a Generic catch all.");
            }

            return expression;
        }

        private string GenerateFunctionString(string formatString, string columnSql, string alias)
        {
            // The template's {0} receives the column SQL: template "SUM({0})", column
            // "[t].[Amount]" and alias "Total" give "SUM([t].[Amount]) AS Total"; the alias is
            // inserted as given, unquoted.
            string functionString = string.Format(formatString, columnSql);

            if (!string.IsNullOrWhiteSpace(alias))
            {
                functionString = $"{functionString} AS {alias}";
            }

            return functionString;
        }
    }
}
