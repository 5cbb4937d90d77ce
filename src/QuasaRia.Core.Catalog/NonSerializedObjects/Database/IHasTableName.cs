/*
 * Read-only table name contract in the non-serialized Database namespace.
 */
namespace QuasaRia.Core.Catalog.NonSerializedObjects.Database
{
    public interface IHasTableName
    {
        string TableName { get; }
    }
}
