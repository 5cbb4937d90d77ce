using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;

using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Parameters
{
    #pragma warning disable CS0618 // Don't warn about the missing security attributes
    [Serializable]
	/// <summary>
	///     Fired then a parameter requested doesn't exist.
	/// </summary>
	public class QueryParameterMissingException : QuasaRiaException
	{
        private const LogLevel SeverityLevel = LogLevel.Warning;

		#region Public Methods and Operators

        public string ParameterName { get; private set; }

		public QueryParameterMissingException( string parameterName, string message ): base(message)
		{
            this.ParameterName = parameterName;

            // Severity is set in each constructor, including the serialization one, so a rebuilt
            // exception also reports Warning.
            this.ExceptionSeverityLevel = SeverityLevel;
		}

        protected QueryParameterMissingException( SerializationInfo info, StreamingContext context ): base(info, context)
        {
            this.ExceptionSeverityLevel = SeverityLevel;
        }

        #endregion
    }
    #pragma warning restore CS0618 // Don't warn about the missing security attributes
}
