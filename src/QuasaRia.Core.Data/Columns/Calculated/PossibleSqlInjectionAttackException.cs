/*
 * Raised by CalculatedColumn.ToQuery when the expression contains a semicolon, before any text is
 * built.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Columns.Calculated
{
    [Serializable]
    public class PossibleSqlInjectionAttackException : CalculatedColumnException
    {
        /// <summary>
        /// Supplies a fixed message naming the semicolon, so callers pass only the table and column
        /// names, which end up in TableName and ColumnName.
        /// </summary>
        public PossibleSqlInjectionAttackException(string tableName, string columnName) : base(tableName, columnName, "A calculated column has an expression with a semi-colon in it. (';').  This could indicate an attempt at a SQL injection attack.")
        {
        }

        public PossibleSqlInjectionAttackException(string message) : base(message)
        {
        }

        public PossibleSqlInjectionAttackException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PossibleSqlInjectionAttackException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
