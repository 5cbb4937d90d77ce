/*
 * Holds the outcome of a data source check: its status and any captured exception.
 */
using System;

namespace QuasaRia.Core.Data.Connections.DataSources
{
    public class DataSourceTestResult
    {
        public DataSourceStatus Status { get; set; }
        public Exception Exception { get; set; }
    }
}
