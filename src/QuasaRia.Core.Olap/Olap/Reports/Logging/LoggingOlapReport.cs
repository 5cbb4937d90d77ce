/*
 * Defines a report type that adds no behaviour to OlapReport: its only constructor passes the cube
 * unique name, module name, compatible catalogs, data providers and security info unchanged to the
 * base constructor.
 */
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Logging
{
    public class LoggingOlapReport : OlapReport
    {
        public LoggingOlapReport(
        string cubeUniqueName,
        string moduleName,
        IEnumerable<SchemaIdentifier> compatibleCatalogs,
        IDataProviderCollection dataProviderCollection,
        Security.SecurityInfo.ISecurityInfo securityInfo
        ) : base(cubeUniqueName, moduleName, compatibleCatalogs, dataProviderCollection, securityInfo)
        { }
    }
}
