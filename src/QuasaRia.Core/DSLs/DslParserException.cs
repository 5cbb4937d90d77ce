/*
 * Exception raised for failures while parsing or compiling DSL text. Besides the message it
 * carries the source text and the offending token's span, kind name and text, so callers can point
 * at the error.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.DSLs
{
    [Serializable]
    public class DslParserException : Exception
    {
        public DslParserException()
        {
        }

        public DslParserException(string message) : base(message)
        {
        }

        public DslParserException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DslParserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Filled in by the evaluator's Compile. NewDslParserException leaves it unset.
        /// </summary>
        public string Expression
        {
            get;
            set;
        }

        /// <summary>
        /// Copied from the token by NewDslParserException. It stays 0 when no token was given.
        /// </summary>
        public int StartIndex
        {
            get;
            set;
        }

        public int EndIndex
        {
            get;
            set;
        }

        public string TokenName
        {
            get;
            set;
        }

        public string TokenValue
        {
            get;
            set;
        }
    }
}
