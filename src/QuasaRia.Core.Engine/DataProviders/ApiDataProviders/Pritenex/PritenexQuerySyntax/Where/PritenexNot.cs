/*
 * Writes a negated filter for the aggregate API by wrapping the inner clause's text in a $not
 * object.
 */
using System;
using System.Text;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where
{
    public class PritenexNot : Not
    {
        public override String ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder result = new StringBuilder();
            // A null inner clause yields an empty string, which an enclosing conjunction then
            // drops.
            if (Clause != null)
            {
                String inner = Clause.ToQuery(dataSource, parameterCollection);
                // An inner clause that renders to empty text also gives an empty result, so no
                // $not object is wrapped around nothing.
                if (!String.IsNullOrEmpty(inner))
                {
                    // The doubled braces are literal braces, so an inner {"a": 1} becomes {
                    // "$not": {"a": 1} }.
                    result.AppendFormat("{{ \"$not\": {0} }}", inner);
                }
            }
            return result.ToString();
        }
    }
}
