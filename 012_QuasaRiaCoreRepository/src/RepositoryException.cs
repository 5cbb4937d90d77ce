using System;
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
        public RepositoryException(string message) : base(message) { }

        public RepositoryException(string message, Exception inner, LogLevel severity = LogLevel.Error) : base(message, inner)
        {
            this.ExceptionSeverityLevel = severity;
        }
    }
}
