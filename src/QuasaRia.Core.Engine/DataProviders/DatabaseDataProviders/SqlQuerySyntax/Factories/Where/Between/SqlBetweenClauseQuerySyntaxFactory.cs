/*
 * Builds SQL between-clause objects, either comparing one column against two bounding columns or
 * comparing a code column against two members.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Between
{
    public class SqlBetweenClauseQuerySyntaxFactory : BetweenClauseQuerySyntaxFactory
    {
        /// <summary>
        /// Returns an empty SqlBetweenColumns whose three columns the caller must fill in before
        /// rendering.
        /// </summary>
        public override BetweenColumns BetweenColumns()
        {
            return new SqlBetweenColumns();
        }

        /// <summary>
        /// This is not an override but an extra overload that fills Column, StartColumn and
        /// EndColumn in one step.
        /// </summary>
        public BetweenColumns BetweenColumns(Column left, Column start, Column end)
        {
            return new SqlBetweenColumns() 
            {
                Column = left,
                StartColumn = start,
                EndColumn = end
            };
        }

        public override BetweenMembers BetweenMembers(Column codeColumn, Member from, Member to)
        {
            return new SqlBetweenMembers(codeColumn, from, to);
        }



    }
}
