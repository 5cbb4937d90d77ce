/*
 * Excluded columns are either hidden by default or treated as nonexistent.
 */
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns
{
    public enum ExcludeColumnMode
    {
        HideByDefault=0,
        DoesNotExist=1
    }
}
