/*
 * Holds one process-wide ILoggerFactory for code without injection. SetLoggerFactory must run
 * before either CreateLogger call, and replacing the factory affects only loggers created
 * afterwards.
 */
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Logging;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Logging
{
    public static class StaticLoggerFactory
    {
        private static ILoggerFactory loggerFactory;

        public static ILogger<T> CreateLogger<T>()
        {
            return loggerFactory.CreateLogger<T>();
        }

        public static ILogger CreateLogger(string categoryName)
        {
            return loggerFactory.CreateLogger(categoryName);
        }

        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            StaticLoggerFactory.loggerFactory = loggerFactory;
        }
    }
}
