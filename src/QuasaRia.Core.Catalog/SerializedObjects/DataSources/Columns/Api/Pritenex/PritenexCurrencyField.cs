using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api.ComponentFields;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api.Pritenex
{
    /// <summary>
    /// A Pritenex currency component field with no members of its own.
    /// </summary>
    public class PritenexCurrencyField : ApiComponentField
    {
    }
}
