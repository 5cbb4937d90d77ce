/*
 * Holds a provider result as a DataSet and deep-copies it on Clone: MemberwiseClone copies the
 * object, DataSet.Clone copies only the table schemas, and CloneData then refills each cloned
 * table row by row.
 */
using System.Data;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Engine.DataProviders
{
    public class DataSourceQueryResult : IDataProviderResult
    {
        public DataSet Data { get; set; } = new DataSet();

        public object Clone()
        {
            var result = (DataSourceQueryResult)MemberwiseClone();
            result.Data = Data.Clone();

            CloneData(result);

            return result;
        }

        private void CloneData(DataSourceQueryResult result)
        {
            foreach (DataTable sourceTable in Data.Tables)
            {
                var newTable = result.Data.Tables[sourceTable.TableName];
                foreach (DataRow row in sourceTable.Rows)
                {
                    DataRow newRow = newTable.NewRow();
                    var i = 0;
                    foreach (DataColumn column in sourceTable.Columns)
                    {
                        // Values are copied by ordinal position, which lines up because
                        // DataSet.Clone keeps each table's column order and names.
                        newRow[i] = row[i];
                        i++;
                    }

                    newTable.Rows.Add(newRow);
                }
            }
        }
    }
}
