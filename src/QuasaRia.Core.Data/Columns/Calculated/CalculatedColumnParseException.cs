/*
 * Raised when parsing an expression finds a reference to an unknown column or a delimiter that is
 * never closed.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Columns.Calculated
{
    [Serializable]
    public class CalculatedColumnParseException : CalculatedColumnException
    {
        /// <summary>
        /// Keeps the table and column names so the message can point at the calculated column whose
        /// expression failed.
        /// </summary>
        public CalculatedColumnParseException(string tableName, string columnName, string message) : base(tableName, columnName, message)
        {
        }

        public CalculatedColumnParseException(string message) : base(message)
        {
        }

        public CalculatedColumnParseException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CalculatedColumnParseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
