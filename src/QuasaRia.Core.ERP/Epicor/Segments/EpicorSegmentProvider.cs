/*
 * Reads COASegment definitions and segment value mappings with plain SQL through a data provider,
 * turning each row into a segment object. GetSegments and GetMappedSegments each build a query
 * against the Schema property and run it through ExecuteSimpleQuery. They convert the columns row
 * by row into a list returned in the query's order. ExecuteSimpleQuery sends the SQL either
 * directly to a database provider or to the Epicor service layer provider along with the table
 * name. Subclasses change only the schema.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.ERP.Generic.Segments;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.ERP.Epicor.Segments
{
  public abstract class EpicorSegmentProvider : ISegmentProvider
  {
    private IDataProvider dataProvider;
    private DatabaseDataProvider databaseDataProvider;

    /// <summary>
    /// Schema used for every table in the queries and for the service layer Table;
    /// Epicor9SegmentProvider overrides it with dbo.
    /// </summary>
    protected virtual string Schema => "erp";

    /// <summary>
    /// The feature name and short code are fixed and are not affected by the schema override.
    /// </summary>
    public string FeatureName => "Segments";

    public string FeatureShortCode => "S";

    public EpicorSegmentProvider(IDataProvider dataProvider)
    {
      Contract.RequiresNotNull(dataProvider, nameof (dataProvider));
      this.dataProvider = dataProvider;
      this.databaseDataProvider = this.dataProvider as DatabaseDataProvider;
    }

    /// <summary>
    /// Returns one EpicorSegment per COASegment row, sorted by company, COACode and segment number;
    /// an empty table gives an empty list.
    /// </summary>
    public IEnumerable<Segment> GetSegments()
    {
      List<EpicorSegment> epicorSegmentList = new List<EpicorSegment>();
      string sql = "Select Company, COACode, SegmentNbr, SegmentName, Dynamic, RefEntity, SummaryBal, DetailBal from [" + this.Schema + "].[COASegment] order by Company, COACode, SegmentNbr";
      foreach (DataRow row in this.ExecuteSimpleQuery(sql, "COASegment")?.Rows)
      {
        // Flag columns use Convert.ToBoolean instead of Field<bool>, so either a bool or a numeric
        // column works, with any non-zero number reading as true. SegmentNbr uses Field<int>, so
        // it must be a non-null int.
        EpicorSegment epicorSegment = new EpicorSegment()
        {
          Company = row.Field<string>("Company"),
          ChartOfAccountsCode = row.Field<string>("COACode"),
          SegmentNumber = row.Field<int>("SegmentNbr"),
          SegmentName = row.Field<string>("SegmentName"),
          IsDyanmic = Convert.ToBoolean(row["Dynamic"]),
          DynamicSegmentRefrenceEntity = row.Field<string>("RefEntity"),
          IncludeInSummaryBalances = Convert.ToBoolean(row["SummaryBal"]),
          IncludeInDetailBalances = Convert.ToBoolean(row["DetailBal"])
        };
        epicorSegmentList.Add(epicorSegment);
      }
      return epicorSegmentList;
    }

    /// <summary>
    /// Reads each segment value mapping with its source and target segment values, ordered by
    /// mapping and source segment.
    /// </summary>
    public IEnumerable<MappedSegment> GetMappedSegments()
    {
      List<EpicorMappedSegment> mappedSegmentList = new List<EpicorMappedSegment>();
      // Columns read from both ends of a mapping; this one list builds both the source and the
      // target select lists.
      string values = "Company, COACode, SegmentCode, SegmentName, SegmentDesc, Abbreviation, ActiveFlag, Category, SegmentNbr";
      // Each name is trimmed after splitting on commas, so " COACode" becomes "s.COACode as
      // SourceCOACode" and "t.COACode as TargetCOACode". COASegValues is joined twice, as s for
      // the source value and t for the target, each on company, COACode, segment number and
      // segment code. Inner joins drop any mapping whose source or target value row is missing.
      string sql = "Select m.MapUID, m.DisplayName, m.Description, m.MapType, "
        + string.Join(", ", values.Split(',').Select(c => "s." + c.Trim() + " as Source" + c.Trim())) + ", "
        + string.Join(", ", values.Split(',').Select(c => "t." + c.Trim() + " as Target" + c.Trim()))
        + " from [" + this.Schema + "].[COASegValMap] m"
        + " join [" + this.Schema + "].[COASegValues] s on s.Company = m.SourceCompany and s.COACode = m.SourceCOACode and s.SegmentNbr = m.SourceSegmentNbr and s.SegmentCode = m.SourceSegmentCode"
        + " join [" + this.Schema + "].[COASegValues] t on t.Company = m.TargetCompany and t.COACode = m.TargetCOACode and t.SegmentNbr = m.TargetSegmentNbr and t.SegmentCode = m.TargetSegmentCode"
        + " order by m.MapUID, s.Company, s.COACode, s.SegmentNbr, s.SegmentCode";
      foreach (DataRow row in this.ExecuteSimpleQuery(sql, "COASegValMap")?.Rows)
      {
        // Column names here rely on the Source and Target aliases built above. MapUID, MapType and
        // the segment numbers use Convert.ToInt32, which accepts other numeric column types that
        // fit in an int.
        mappedSegmentList.Add(new EpicorMappedSegment()
        {
          MappingId = Convert.ToInt32(row["MapUID"]),
          MappingDisplayName = row.Field<string>("DisplayName"),
          MappingDetailedDescription = row.Field<string>("Description"),
          MapType = Convert.ToInt32(row["MapType"]),
          SourceCompany = row.Field<string>("SourceCompany"),
          SourceCOACode = row.Field<string>("SourceCOACode"),
          SourceSegmentCode = row.Field<string>("SourceSegmentCode"),
          SourceSegmentName = row.Field<string>("SourceSegmentName"),
          SourceSegmentDescription = row.Field<string>("SourceSegmentDesc"),
          SourceSegmentAbbreviation = row.Field<string>("SourceAbbreviation"),
          SourceSegmentActiveFlag = Convert.ToBoolean(row["SourceActiveFlag"]),
          SourceSegmentCategory = row.Field<string>("SourceCategory"),
          SourceSegmentNumber = Convert.ToInt32(row["SourceSegmentNbr"]),
          TargetCompany = row.Field<string>("TargetCompany"),
          TargetCOACode = row.Field<string>("TargetCOACode"),
          TargetSegmentCode = row.Field<string>("TargetSegmentCode"),
          TargetSegmentName = row.Field<string>("TargetSegmentName"),
          TargetSegmentDescription = row.Field<string>("TargetSegmentDesc"),
          TargetSegmentAbbreviation = row.Field<string>("TargetAbbreviation"),
          TargetSegmentActiveFlag = Convert.ToBoolean(row["TargetActiveFlag"]),
          TargetSegmentCategory = row.Field<string>("TargetCategory"),
          TargetSegmentNumber = Convert.ToInt32(row["TargetSegmentNbr"])
        });
      }
      return mappedSegmentList;
    }

    /// <summary>
    /// Works like the security provider's dispatch, except that the Table always takes the Schema
    /// property, so callers pass only the table name. Any provider other than a database or service
    /// layer one throws NotImplementedException.
    /// </summary>
    protected DataTable ExecuteSimpleQuery(string sql, string tableName)
    {
      switch (this.dataProvider)
      {
        case DatabaseDataProvider databaseDataProvider:
          QueryParameterCollection queryParameterCollection = new QueryParameterCollection(databaseDataProvider.DataSource);
          return databaseDataProvider.ExecuteQuery(sql, queryParameterCollection, CancellationToken.None);
        case EpicorServiceLayerDataProvider _:
          QueryParameterCollection collection = new QueryParameterCollection(this.dataProvider.DataSource);
          return ((EpicorServiceLayerDataProvider) this.dataProvider).ExecuteQuery(sql, collection, CancellationToken.None, new Table(this.Schema, tableName));
        default:
          throw new NotImplementedException("Unknown data provider: " + this.dataProvider.GetType().FullName);
      }
    }
  }
}
