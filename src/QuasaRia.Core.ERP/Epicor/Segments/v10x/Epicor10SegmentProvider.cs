/*
 * Keeps the base class unchanged, so every segment query reads from the erp schema.
 */
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.ERP.Generic.Segments;

namespace QuasaRia.Core.ERP.Epicor.Segments.v10x
{
  public class Epicor10SegmentProvider : EpicorSegmentProvider
  {
    public Epicor10SegmentProvider(IDataProvider dataProvider)
      : base(dataProvider)
    {
    }
  }
}
