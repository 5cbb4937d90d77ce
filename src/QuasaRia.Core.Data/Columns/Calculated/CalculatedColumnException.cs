/*
 * Base exception for calculated-column failures; it carries the table and column that failed when
 * they are known.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Columns.Calculated
{
    [Serializable]
    public class CalculatedColumnException : Exception
    {
        public string TableName { get; private set; }
        public string ColumnName { get; private set; }
        /// <summary>
        /// Only this constructor sets TableName and ColumnName; the others leave them null.
        /// </summary>
        public CalculatedColumnException(string tableName, string columnName, string message) : base(message)
        {
            TableName = tableName;
            ColumnName = columnName;
        }

        public CalculatedColumnException(string message) : base(message)
        {
        }

        public CalculatedColumnException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Restores only what the base Exception stores; TableName and ColumnName are not read from
        /// info, so they come back null.
        /// </summary>
        protected CalculatedColumnException(SerializationInfo info, StreamingContext context):base(info, context)
        {

        }
    }
}
