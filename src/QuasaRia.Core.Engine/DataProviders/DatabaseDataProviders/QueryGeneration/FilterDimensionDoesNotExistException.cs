/*
 * Exception for a filter on an attribute dimension that cannot be applied. The constructor that
 * takes the dimension builds its message through GenerateMessage and stores the dimension in
 * Attribute. The standard constructors, including the serialization one, leave Attribute null.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration
{
    [Serializable]
    public class FilterDimensionDoesNotExistException : Exception
    {
        // Public Properties
        public ColumnAttributeDimension Attribute { get; private set; }

        // Constructors
        public FilterDimensionDoesNotExistException(ColumnAttributeDimension dimension)
            : this(GenerateMessage(dimension))
        {
            // Set after the chained constructor has built the message from the same dimension.
            this.Attribute = dimension;
        }

        public FilterDimensionDoesNotExistException() { }
        public FilterDimensionDoesNotExistException(string message) : base(message) { }
        public FilterDimensionDoesNotExistException(string message, Exception inner) : base(message, inner) { }
        protected FilterDimensionDoesNotExistException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }

        public static string GenerateMessage(ColumnAttributeDimension dimension)
        {
            // Reads Caption, so the dimension must not be null.
            return "QuasaRia cannot filter on " + dimension.Caption + " because it does not exist in all connections.  Please remove this filter criteria before running the report.";
        }
    }
}
