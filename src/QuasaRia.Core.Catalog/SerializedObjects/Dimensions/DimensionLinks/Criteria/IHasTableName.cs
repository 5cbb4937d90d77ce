/*
 * Read-only table name contract used within dimension link criteria.
 */
namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria
{
    public interface IHasTableName
    {
        string TableName { get; }
    }
}
