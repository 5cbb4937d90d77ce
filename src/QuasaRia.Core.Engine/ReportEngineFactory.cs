using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Engine
{
    /// <summary>
    ///  Creates the report engine instance for the report spec passed.
    /// </summary>
    public class ReportEngineFactory : IReportEngineFactory
    {
        /// <summary>
        ///  Creates an implementation of <see cref="IOlapEngine"/> based on the <see cref="ReportSpec"/> instance
        ///  passed. <see cref="OlapReportEngine"/> currently makes use of the generalized report specification
        ///  <see cref="ReportSpec"/> instances built by the QuasaRia Report Designer.
        /// </summary>
        /// <param name="reportSpec">The report specification instance for which to create a report engine.</param>
        /// <returns>An implementation of <see cref="IOlapEngine"/> capable of executing the query specified.</returns>
        public IOlapEngine CreateEngine(ReportSpec reportSpec)
        {
            // A null spec is rejected up front so that the type test below only ever sees a real
            // instance.
            Contract.RequiresNotNull(reportSpec, "reportSpec");

            // Only OlapReportSpec and its subclasses get an engine; every other spec type falls
            // through to the throw.
            if (reportSpec is OlapReportSpec)
            {
                return new OlapReportEngine();
            }

            // The full type name is put in the message so an unsupported spec can be identified
            // from the log alone.
            throw new NotImplementedException("Unknown report spec type: " + reportSpec.GetType().FullName);
        }
    }
}
