/*
 * Overrides Schema to return "dbo"; otherwise it just hands the data provider to the base
 * constructor.
 */
using QuasaRia.Core.Olap.DataProviders;

namespace QuasaRia.Core.ERP.Epicor.DataDictionary.v9x
{
  public class Epicor9DataDictionaryProvider : EpicorDataDictionaryProvider
  {
    protected override string Schema { get { return "dbo"; } }

    public Epicor9DataDictionaryProvider(IDataProvider dataProvider)
      : base(dataProvider)
    {
    }
  }
}
