/*
 * Holds one category row read from a DataRow: its company, COACode, category id, description,
 * parent category and sequence. From the company and COACode it builds a bracketed key and a
 * caption. Extract is the only way an instance is built here, and it does no validation.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Data;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
  class AccountCategory
  {
    public string Company { get; set; }
    public string COACode { get; set; }
    public string CategoryId { get; set; }
    public string Description { get; set; }
    public string ParentCategory { get; set; }
    public int Sequence { get; set; }

    /// <summary>
    /// Only COACode is lower-cased, not Company, so Company "EP1" with COACode "MAIN" gives
    /// "[EP1].[main]". A null COACode makes ToLower throw a NullReferenceException.
    /// </summary>
    public string HierarchyKey => $"[{Company}].[{COACode.ToLower()}]";
    public string Caption => $"{Company} - {COACode}";

    /// <summary>
    /// Column names are matched as written, with CategoryID read into CategoryId. String columns
    /// holding DBNull come back as null, but Field&lt;int&gt; throws on a DBNull Sequence.
    /// </summary>
    public static AccountCategory Extract(DataRow row)
    {
      return new AccountCategory()
             {
               Company = row.Field<string>("Company"),
               COACode = row.Field<string>("COACode"),
               CategoryId = row.Field<string>("CategoryID"),
               Description = row.Field<string>("Description"),
               ParentCategory = row.Field<string>("ParentCategory"),
               Sequence= row.Field<int>("Sequence"),
             };
    }
  }
}
