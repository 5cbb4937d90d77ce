/*
 * Read-only wrapper that exposes the column, table, data type and caption details of one data
 * dictionary Field for binding. Each property reads straight through to the wrapped field on every
 * get. No change notifications are raised, so a view sees the field's values as they are when
 * read.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Schema.DataDictionary;

namespace QuasaRia.UI.WPF.ViewModels.DataDictionary
{
    public class FieldViewModel : QuasaRiaViewModel
    {
        private Field field;
        public FieldViewModel(Field field)
        {
            Contract.RequiresNotNull(field, "field");

            this.field = field;
        }

        public string ColumnName
        {
            get { return this.field.ColumnName; }
        }
        public string ColumnDescription
        {
            get { return this.field.ColumnDescription; }
        }

        public string TableName
        {
            get { return this.field.TableName; }
        }

        public string TableDescription
        {
            get { return this.field.TableDescription; }
        }

        public string DataType
        {
            get { return this.field.DataType; }
        }

        public string Caption
        {
            get { return this.field.Caption; }
        }
    }
}
