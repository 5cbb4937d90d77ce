using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Reports.Columns
{
    /// <summary>
    /// An exception capturing an error while generating column definitions
    /// </summary>
    [Serializable]
    public class ColumnDefinitionGenerationException : Exception
    {
        /// <summary>
        /// Constructs a new column definition generation exception
        /// </summary>
        public ColumnDefinitionGenerationException()
        {
        }

        /// <summary>
        /// Constructs a new column definition generation exception with a message
        /// </summary>
        public ColumnDefinitionGenerationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructs a new column definition generation exception with a message and inner exception
        /// </summary>
        public ColumnDefinitionGenerationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <inheritdoc />
        protected ColumnDefinitionGenerationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
