using QuasaRia.Core.Data.Columns.Api;
using QuasaRia.Core.Data.Columns.Api.Pritenex;

namespace QuasaRia.Core.Data.Columns
{
    public static class ColumnExtensions
    {
        /// <summary>
        /// Some fields, due to the special nature of the underlying concepts might have to "blow out" into two or more dataset rows during a quasaria.
        /// This method identifies those columns
        /// </summary>
        public static bool IsMultiValueColumn(this Column column)
        {
            // True for API multi-value fields and for multi-select list lookups; single-select
            // lookups stay single-valued.
            var result = false;

            if (column is ApiEntityMultiValueField apiEntityMultiValueField)
            {
                result = true;
            }else if (column is PritenexListLookupField pritenexListLookupField)
            {
                if (pritenexListLookupField.IsMultiSelectListLookup)
                {
                    result = true;
                }
            }

            return result;

        }
    }
}
