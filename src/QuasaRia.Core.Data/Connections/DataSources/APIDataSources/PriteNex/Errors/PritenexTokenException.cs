/*
 * Carries only a message; unlike the others here it derives directly from Exception, not
 * DataSourceException, and is not marked serializable.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;

    public class PritenexTokenException : Exception
    { 
        public PritenexTokenException(string message) : base(message)
        {
        }
    }
}
