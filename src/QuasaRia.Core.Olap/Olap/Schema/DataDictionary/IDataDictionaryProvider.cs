/*
 * Builds a Field from a table name, column name and caption.
 */
namespace QuasaRia.Core.Olap.Schema.DataDictionary
{
    public interface IDataDictionaryProvider
    {
        Field Field(string tableName, string columnName, string caption);
    }
}
