/*
 * Holds the details that describe one data dictionary column and the table it belongs to.
 */
namespace QuasaRia.Core.Olap.Schema.DataDictionary
{
    public class Field
    {
        public string Caption { get; set; }
        
        public string TableName { get; set; }
        
        public string ColumnName { get; set; }
        
        public string ColumnDescription { get; set; }

        public string DataType { get; set; }

        public string TableDescription { get; set; }
    }
}
