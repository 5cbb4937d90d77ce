/*
 * Adapts the older generic-by-category logger interface onto an ILoggerFactory: each level method
 * forwards to one private writer that creates a logger for category T and logs the message with
 * the exception.
 */
using System;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;


namespace QuasaRia.Core.Logging
{
    public class QuasaRiaLoggerToMicrosoftLogging: IOldLogger
    {
        private readonly Microsoft.Extensions.Logging.ILoggerFactory loggerFactory;

        public QuasaRiaLoggerToMicrosoftLogging(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory;
        }
      
        public void Debug<T>(string message, Exception ex)
        {
            AppendLog<T>(Microsoft.Extensions.Logging.LogLevel.Debug, message, ex);
        }

        public void Warn<T>(string message, Exception ex)
        {
            AppendLog<T>(Microsoft.Extensions.Logging.LogLevel.Warning, message, ex);
        }

        public void Error<T>(string message, Exception ex)
        {
            AppendLog<T>(Microsoft.Extensions.Logging.LogLevel.Error, message, ex);
        }

        public void Info<T>(string message, Exception ex)
        {
            AppendLog<T>(Microsoft.Extensions.Logging.LogLevel.Information, message, ex);
        }

        private void AppendLog<T>( Microsoft.Extensions.Logging.LogLevel logLevel, string message, Exception ex = null)
        {
            // A new logger is created on every call, categorised by the full name of T.
            var logger = Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<T>(loggerFactory);
            // Event id is fixed at 0; the message is passed as the message template, and a null
            // exception is accepted.
            logger.Log(logLevel, 0, ex, message);
        }
    }
}
