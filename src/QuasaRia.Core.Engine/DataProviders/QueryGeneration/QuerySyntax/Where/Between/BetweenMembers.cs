/*
 * Defines an abstract range filter between two members of one dimension, matched on a code column.
 * The constructor rejects null arguments, members from different dimensions, and null,
 * empty-string or wildcard members on either side, each with an ArgumentException. It then stores
 * the bounds in ascending code order, so dialect subclasses can render From as the lower bound and
 * To as the upper in ToQuery.
 */
using System;
using System.Linq;

using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between
{
    /// <summary>
    /// A range filter between two members of the same dimension on CodeColumn.
    /// </summary>
    public abstract class BetweenMembers : IWhereClause, IQueryableObject
    {
        /// <summary>
        /// All three arguments are required, and from and to must share a dimension or
        /// ArgumentException is thrown.
        /// </summary>
        public BetweenMembers(Column codeColumn, Member from, Member to)
        {
            // The null checks must run first: each later message is built by reading
            // from.UniqueName and to.UniqueName before the check is made, which would fail on a
            // null member.
            Contract.RequiresNotNull(codeColumn, nameof(codeColumn));
            Contract.RequiresNotNull(from, nameof(from));
            Contract.RequiresNotNull(to, nameof(to));
            Contract.Requires<ArgumentException>(
                from.Dimension == to.Dimension,
                "Members do not share the same dimension: " + from.UniqueName + " and " + to.UniqueName + ".");
            // The null, empty-string and wildcard checks test the to member before the from
            // member, so when both are invalid of one kind, the to check is the one that throws.
            Contract.Requires<ArgumentException>(
                !(to is NullMember),
                "The null member is not valid for a Range selection, use a 'Greater Than' or 'Less Than' selection instead: " + from.UniqueName + " and " + to.UniqueName + ".");
            Contract.Requires<ArgumentException>(
                !(from is NullMember),
                "The null member is not valid for a Range selection, use a 'Greater Than' or 'Less Than' selection instead: " + from.UniqueName + " and " + to.UniqueName + ".");
            Contract.Requires<ArgumentException>(
                !(to is EmptyStringMember),
                "The empty string member is not valid for a Range selection, use a 'Greater Than' or 'Less Than' selection instead: " + from.UniqueName + " and " + to.UniqueName + ".");
            Contract.Requires<ArgumentException>(
                !(from is EmptyStringMember),
                "The empty string member is not valid for a Range selection, use a 'Greater Than' or 'Less Than' selection instead: " + from.UniqueName + " and " + to.UniqueName + ".");
            Contract.Requires<ArgumentException>(
                !(to is WildCardMember),
                "The wildcard member is not valid for a Range selection: " + from.UniqueName + " and " + to.UniqueName + ".");
            Contract.Requires<ArgumentException>(
                !(from is WildCardMember),
                "The wildcard member is not valid for a Range selection: " + from.UniqueName + " and " + to.UniqueName + ".");


            // The swap below fires only when CompareTo returns exactly 1; any other result leaves
            // the bounds in the order given.
            CodeColumn = codeColumn;
            // Puts the bounds in order: when from's code is greater, the two are swapped. For
            // example, from 2010 and to 2005 become From 2005 and To 2010. Equal codes keep their
            // given order.
            if (from.CodeValue.CompareTo(to.CodeValue) == 1)
            {
                From = to;
                To = from;
            }
            else
            {
                From = from;
                To = to;
            }
        }

        /// <summary>
        /// Each dialect subclass renders the range from From, To and CodeColumn.
        /// </summary>
        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);

        /// <summary>
        /// These setters are public, so a later assignment skips the constructor's checks and
        /// ordering, and From can end up above To.
        /// </summary>
        public Member From { get; set; }
        public Member To { get; set; }
        public Column CodeColumn { get; set; }
    }
}
