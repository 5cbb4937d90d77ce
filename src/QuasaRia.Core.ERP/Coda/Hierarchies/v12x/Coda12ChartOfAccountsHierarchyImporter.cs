/*
 * Subclass that adds nothing, so it imports exactly as the base importer does, with the same
 * twelve levels and the same queries.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Data;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;

namespace QuasaRia.Core.ERP.Coda.Hierarchies.v12x
{
  public class Coda12ChartOfAccountsHierarchyImporter : CodaChartOfAccountsHierarchyImporter
  {

  }
}
