/*
 * Overrides only the schema, so every segment query and service layer Table use dbo instead of
 * erp.
 */
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.ERP.Generic.Segments;

namespace QuasaRia.Core.ERP.Epicor.Segments.v9x
{
  public class Epicor9SegmentProvider : EpicorSegmentProvider
  {
    protected override string Schema => "dbo";

    public Epicor9SegmentProvider(IDataProvider dataProvider)
      : base(dataProvider)
    {
    }
  }
}
