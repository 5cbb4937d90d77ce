/*
 * Maps JoinType values to SQL join keywords for SqlJoin and SqlSubQueryJoin: Inner, Left and Right
 * become INNER JOIN, LEFT JOIN and RIGHT JOIN.
 */
using System;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins
{
    /// <summary>
    /// Provides extension methods for converting JoinTypes to SQL
    /// </summary>
    public static class SqlJoinTypeExtensions
    {
        public static string ToSql(this JoinType joinType)
        {
            switch (joinType)
            {
                case JoinType.Inner:
                    return "INNER JOIN";
                
                case JoinType.Left:
                    return "LEFT JOIN";
                
                case JoinType.Right:
                    return "RIGHT JOIN";
                
                // Any other join type throws InvalidOperationException, so a new JoinType needs a
                // case here before it can be rendered.
                default:
                    throw new InvalidOperationException("Join type is has not been added to JoinTypeExtensions.ToSql: " + joinType.ToString());
            }
        }

    }
}
