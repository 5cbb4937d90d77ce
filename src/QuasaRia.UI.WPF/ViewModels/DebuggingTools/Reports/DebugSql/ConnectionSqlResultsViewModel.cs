/*
 * Wraps one result DataTable for display, exposing its default view, its table name and an
 * optional warning read from the table's extended properties under the "Warning" key.
 */
using System.Data;

namespace QuasaRia.UI.WPF.ViewModels.DebuggingTools.Reports.DebugSql
{
    public class ConnectionSqlResultsViewModel : QuasaRiaViewModel
    {
        public DataView QueryResult {
            get;
            private set;
        }

        public bool HasQueryResult
        {
            get
            {
                // A null view gives a null count, which compares as false. A missing result and an
                // empty result therefore both report false.
                return QueryResult?.Count > 0;
            }
        }

        public string TableName
        {
            get;
            private set;
        }

        public string Warning
        {
            get;
            internal set;
        }

        public bool HasWarning
        {
            get
            {
                return !string.IsNullOrEmpty(Warning);
            }
        }

        public ConnectionSqlResultsViewModel(DataTable queryResult)
        {
            this.QueryResult = queryResult?.DefaultView;
            this.TableName = queryResult.TableName;
            // A missing key leaves Warning null, so HasWarning is false. Any stored object is
            // shown through its ToString.
            object warning = queryResult.ExtendedProperties["Warning"];
            if (warning != null)
            {
                this.Warning = warning.ToString();
            }
        }
    }
}
