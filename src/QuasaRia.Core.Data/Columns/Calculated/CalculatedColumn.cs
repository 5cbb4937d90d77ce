using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Data.Columns.Calculated
{
    /// <summary>
    /// A column defined by an expression per SQL dialect, in which [Name] refers to another column
    /// of the same table and '...' is a literal.
    /// </summary>
    public class CalculatedColumn : Column
    {
        /// <summary>
        /// Columns that [Name] references are resolved against; the parameterless constructor
        /// leaves this null until SetColumnsInTable is called.
        /// </summary>
        private IEnumerable<Column> columnsInTable;

        public Dictionary<SqlDialect, string> Expressions { get; private set; } = new Dictionary<SqlDialect, string>();

        //
        // This property primarily comes into play when we are in the context of a planning session and
        // the current column is a CalculatedColumn.  We need a way to tell whether or not calculated
        // columsn in planning session can be submitted.  In some instances we might not be able to
        // submit data back to the server.
        //
        public bool AllowPlanningSubmission { get; set; }
        public CalculatedColumn(Entity table, string columnName, IEnumerable<Column> columnsInTable, bool allowSameNameAsNormalColumn) : base(table, columnName)
        {
            this.SetColumnsInTable(columnsInTable, allowSameNameAsNormalColumn);
        }

        public CalculatedColumn()
        {
            // This is here to for marshalling purposes.  Used in cases where we want to store out
            // a calc & be able to read it back in.
        }

        public void SetColumnsInTable(IEnumerable<Column> columnsInTable, bool allowSameNameAsNormalColumn)
        {
            Contract.RequiresNotNull(columnsInTable, nameof(columnsInTable));
            if (!allowSameNameAsNormalColumn)
            {
                // Name clashes are checked case-sensitively here, while references are resolved
                // case-insensitively.
                Contract.Requires<ArgumentException>(!columnsInTable.Any(c => c.ColumnName == this.ColumnName), "A calculated column cannot have the same name as a normal column. Table: '"  + Table?.Name + "', Calculated Column: '" + ColumnName + "';");
            }
            this.columnsInTable = columnsInTable;
        }
        
        public override int GetHashCode()
        {
            List<object> objects = new List<object>();
            Expressions.ForEach(kvp =>
            {
                objects.Add(kvp.Key);
                objects.Add(kvp.Value);
            });
            return HashCodeGenerator.Generate(objects, base.GetHashCode());
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            Contract.RequiresNotNull(Expressions, nameof(Expressions));

            string result = null;

            // The data source chooses the expression for its dialect; empty or whitespace counts
            // as missing.
            var expressionStr = dataSource.CalculatedColumnExpression(this);
            if (string.IsNullOrWhiteSpace(expressionStr))
            {
                throw new MissingCalculatedColumnExpressionException(Table.ToString(), ColumnName);
            }

            // Any semicolon is rejected, even one inside a quoted literal, because this check runs
            // before parsing.
            if (expressionStr.Contains(";"))
            {
                throw new PossibleSqlInjectionAttackException(Table.ToString(), ColumnName);
            }

            // Without brackets the expression is used as is; quoted literals are then not
            // reparsed.
            if (expressionStr.Contains("[") || expressionStr.Contains("]"))
            {
                StringBuilder sb = new StringBuilder();
                var currentCharIdx = 0;
                while (currentCharIdx < expressionStr.Length)
                {
                    var currentChar = expressionStr[currentCharIdx];

                    // First, check if it's a delimiter.  If it is, we will look for what's inside the delimiters and treat them all as literal values.
                    if (currentChar == '[')
                    {
                        // Each [Name] is replaced by that column's own query text, so nested
                        // calculated columns expand recursively.
                        var column = ReadToEndColumnIdentifier(']', expressionStr, ref currentCharIdx);
                        sb.Append(column.ToQuery(dataSource, parameterCollection));
                    }
                    else if (currentChar == '\'')
                    {
                        var delimiterContent = ReadToEndDelimiter('\'', expressionStr, ref currentCharIdx);
                        // Quotes are put back around the literal; text inside quotes is never
                        // scanned for brackets.
                        sb.AppendFormat("'{0}'", delimiterContent);
                    }
                    else
                    {
                        // Operator...Simple move ahead.
                        sb.Append(currentChar);
                        currentCharIdx++;
                    }
                }
                result = sb.ToString();

            }
            else
            {
                // Passed through unchanged, e.g. "Amount * 2" stays "Amount * 2".
                result = expressionStr;
            }
            

            return result;
        }

        public override object Clone()
        {
            var result = (CalculatedColumn)base.Clone();
            // A new dictionary so changes to the clone's expressions do not reach the original.
            result.Expressions = new Dictionary<SqlDialect, string>();
            this.Expressions.ForEach(kvp => { result.Expressions[kvp.Key] = kvp.Value; });
            var clonedColumnsInTable = new List<Column>();
            // Stays unset if columnsInTable was never set, as with a marshalled instance.
            columnsInTable?.ForEach(c => { clonedColumnsInTable.Add((Column) c.Clone()); });
            result.columnsInTable = columnsInTable == null ? null : clonedColumnsInTable;
            return result;
        }

        public override void UpdateTable(Entity table)
        {
            base.UpdateTable(table);
            // The referenced columns follow the new table so later lookups resolve against it.
            this.columnsInTable?.ForEach(c => c.UpdateTable(table));
        }

        public bool IsConstant(DataSource dataSource)
        {
            // Constant means the expression references no [Name] column; the same
            // missing-expression exception applies.
            return !this.DependsOnColumns(dataSource).Any();
        }

        /// <summary>
        /// Same scan as ToQuery but only collects referenced columns; a name used twice is listed
        /// twice.
        /// </summary>
        public List<Column> DependsOnColumns(DataSource dataSource)
        {

            Contract.RequiresNotNull(Expressions, nameof(Expressions));
            
            List<Column> dependsOnColumns = new List<Column>();
            
            var expressionStr = dataSource.CalculatedColumnExpression(this);
            if (string.IsNullOrWhiteSpace(expressionStr))
            {
                throw new MissingCalculatedColumnExpressionException(Table.ToString(), ColumnName);
            }

            if (expressionStr.Contains("[") || expressionStr.Contains("]"))
            {
                var currentCharIdx = 0;
                while (currentCharIdx < expressionStr.Length)
                {
                    var currentChar = expressionStr[currentCharIdx];

                    // First, check if it's a delimiter.  If it is, we will look for what's inside the delimiters and treat them all as literal values.
                    if (currentChar == '[')
                    {
                        var column = ReadToEndColumnIdentifier(']', expressionStr, ref currentCharIdx);
                        dependsOnColumns.Add(column);
                    }
                    else if (currentChar == '\'')
                    {
                        ReadToEndDelimiter('\'', expressionStr, ref currentCharIdx);
                    }
                    else
                    {
                        // Operator...Simple move ahead.
                        currentCharIdx++;
                    }
                }
            }

            return dependsOnColumns;
        }

        private Column ReadToEndColumnIdentifier(char delimiter, string expression, ref int currentCharIdx)
        {
            var columnName = this.ReadToEndDelimiter(delimiter, expression, ref currentCharIdx);
            //
            // The expression "string" of '[ColumnName]' will be sent to function so the client can properly format the column
            // name as it has to do that as the magner in which databases and tables should be cited can be different depending
            // on the database.
            //
            var column = columnsInTable.FirstOrDefault(c => c.ColumnName.Equals(columnName.ToString(), StringComparison.OrdinalIgnoreCase));
            // A reference to a name not in the table fails the whole expression.
            if (column == null)
            {
                throw new CalculatedColumnParseException(Table.ToString(), ColumnName, "Calculated column has a reference to an invalid column: '" + columnName + "'.");
            }
            return column;
        }

        /// <summary>
        /// Starts past the opening delimiter and leaves the index just past the closing one; no
        /// escape for a delimiter inside is recognized.
        /// </summary>
        private string ReadToEndDelimiter(char delimiter, string expression, ref int currentCharIdx)
        {
            StringBuilder sb = new StringBuilder();
            bool gotEndDelimiter = false;
            currentCharIdx++;
            while (!gotEndDelimiter && currentCharIdx < expression.Length)
            {
                var currentChar = expression[currentCharIdx];
                gotEndDelimiter = currentChar == delimiter;
                if (!gotEndDelimiter)
                {
                    sb.Append(currentChar);
                }
                currentCharIdx++;
            }
            // An unclosed bracket or quote at the end of the expression ends here with a parse
            // exception.
            if (!gotEndDelimiter)
            {
                throw new CalculatedColumnParseException(Table.ToString(), ColumnName, $@"A calculated column is an end delimeter: ({delimiter}).");
            }

            return sb.ToString();
        }
    }
}
