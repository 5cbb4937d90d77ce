using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// A repository call was refused or failed; the severity says how it is logged.
    /// </summary>
    [Serializable]
    public class RepositoryException : QuasaRiaException
    {
        public RepositoryException() { }

        public RepositoryException(string message) : base(message) { }

        public RepositoryException(string message, Exception inner, LogLevel severity = LogLevel.Error) : base(message, inner)
        {
            this.ExceptionSeverityLevel = severity;
        }

        protected RepositoryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
