/*
 * Passes the data provider straight to the base constructor and changes no behaviour of the base
 * provider.
 */
using QuasaRia.Core.Olap.DataProviders;

namespace QuasaRia.Core.ERP.Epicor.DataDictionary.v10x
{
  public class Epicor10DataDictionaryProvider : EpicorDataDictionaryProvider
  {
    public Epicor10DataDictionaryProvider(IDataProvider dataProvider)
      : base(dataProvider)
    {
    }
  }
}
