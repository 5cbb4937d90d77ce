/*
 * Exception for a missing licence; both constructors set ExceptionSeverityLevel to Information, so
 * whatever reads that property treats it at that level.
 */
using System;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Exceptions;

namespace QuasaRia.Core.Licencing
{
   public class LicenceNotFoundException : QuasaRiaException
    {
        private const LogLevel SeverityLevel = LogLevel.Information;

        public LicenceNotFoundException(string message): base(message)
        {
            ExceptionSeverityLevel = SeverityLevel;
        }

        public LicenceNotFoundException(string message, Exception innerException): base(message, innerException)
        {
            ExceptionSeverityLevel = SeverityLevel;
        }
    }
}
