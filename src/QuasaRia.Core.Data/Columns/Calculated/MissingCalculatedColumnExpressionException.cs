/*
 * Raised when the data source returns an empty or whitespace expression for a calculated column,
 * both by ToQuery and by DependsOnColumns.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Columns.Calculated
{
    [Serializable]
    public class MissingCalculatedColumnExpressionException : CalculatedColumnException
    {
        /// <summary>
        /// Supplies a fixed message, so callers only pass the table and column names; TableName and
        /// ColumnName are set through the base constructor.
        /// </summary>
        public MissingCalculatedColumnExpressionException(string tableName, string columnName) : base(tableName, columnName, "A calculated column does not have an expression for the database provider or a generic expression.")
        {
        }

        public MissingCalculatedColumnExpressionException(string message) : base(message)
        {
        }

        public MissingCalculatedColumnExpressionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MissingCalculatedColumnExpressionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
