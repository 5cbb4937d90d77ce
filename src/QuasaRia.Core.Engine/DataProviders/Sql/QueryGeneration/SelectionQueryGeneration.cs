/*
 * Turns a selection tree into a where-clause built from the factory's syntax objects. ToQuery
 * dispatches on the selection type: a compound selection recurses into its children and joins
 * their clauses with And or Or, while a single-dimension selection finds its column in the first
 * table that has one and ORs together a clause for each kind of selected member. A null clause
 * means "no filter" at every level, and each level decides whether a null child drops its own
 * clause too. Member values are validated before any clause is built, and typed exceptions report
 * bad values. Either kind of node can be wrapped in Not when its selection is negated.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Collections;
using System;

namespace QuasaRia.Core.Engine.DataProviders.Sql.QueryGeneration
{
    internal static class SelectionQueryGeneration
    {
        /// <summary>
        /// Returns null for a null or empty selection. Any selection type other than the two
        /// handled here throws NotImplementedException, even if it is nested inside a compound.
        /// </summary>
        public static IWhereClause ToQuery(
            this ISelection selection, 
            IEnumerable<TableAndCatalogTableName> tables, 
            QuerySyntaxFactory querySyntaxFactory)
        {
            if (selection != null && !selection.IsEmpty)
            {
                // SingleDimensionSelection
                var singleDimensionSelection = selection as SingleDimensionSelection;
                if (singleDimensionSelection != null)
                {
                    return SingleDimensionSelectionToQuery(singleDimensionSelection, tables, querySyntaxFactory);
                }
                
                // CompoundSelection
                var compoundSelection = selection as CompoundSelection;
                if (compoundSelection != null)
                {
                    return CompoundSelectionToQuery(compoundSelection, tables, querySyntaxFactory);
                }

                throw new NotImplementedException("Selection type is not implemented yet: " + selection.GetType().Name);
            }

            return null;
        }

        /// <summary>
        /// Collects every child's clause under the chosen conjunction and wraps that in a one-item
        /// And, so a Not, or a parent conjunction, receives one grouped clause. Example: an And of
        /// children A (a clause) and B (null) gives And(And(A)). The same children under a negated
        /// And give null.
        /// </summary>
        private static IWhereClause CompoundSelectionToQuery(
            CompoundSelection compoundSelection, 
            IEnumerable<TableAndCatalogTableName> tables, 
            QuerySyntaxFactory querySyntaxFactory)
        {
            Conjunction conjunction;

            // Only AND and OR are mapped. Any other SqlOperation value throws before a child is
            // visited.
            switch (compoundSelection.Operation)
            {
                case SqlOperation.AND:
                    conjunction = querySyntaxFactory.Where.Conjunctions.And();
                    break;
                case SqlOperation.OR:
                    conjunction = querySyntaxFactory.Where.Conjunctions.Or();
                    break;
                default:
                    throw new NotImplementedException("SqlOperation is not implemented yet: " + compoundSelection.Operation.ToString("g"));
            }

            // Set to false as soon as an Or child returns null, so a single Or child with no
            // condition drops the whole compound condition. And children with no condition are
            // skipped, unless the And is negated, where they too drop the whole condition.
            var anyQueriesAreNotNull = true;

            foreach (var selection in compoundSelection.Selections)
            {
                // Each child goes back through ToQuery, so nested compounds recurse to any depth,
                // and a null or empty child yields a null operand here.
                var operand = selection.ToQuery(tables, querySyntaxFactory);
                // A child with no condition adds no filter, so it is left out of an And. Under a
                // Not, leaving it out would narrow the result, so a negated And is dropped instead.
                if (operand == null && compoundSelection.Operation == SqlOperation.AND && !compoundSelection.Negate) continue;
                conjunction.Where(operand);
                anyQueriesAreNotNull = (operand != null) && anyQueriesAreNotNull;
            }

            IWhereClause operandConjunction = null;

            if (anyQueriesAreNotNull && !conjunction.IsEmpty)
            {
                // The conjunction is empty when every child of a plain And was skipped, and then
                // the method returns null instead of an empty group.
                operandConjunction = querySyntaxFactory.Where.Conjunctions.And().Where(conjunction);
                
                // Handle compound selection not's:
                if(compoundSelection.Negate) operandConjunction = querySyntaxFactory.Where.Not(operandConjunction);
            }

            // Null when an Or child, any child of a negated And, or every And child produced no
            // condition.
            return operandConjunction;
        }

        /// <summary>
        /// Returns null for measures and SQL variable dimensions, when no table yields a column for
        /// the dimension, or when no member produced a clause. Otherwise it returns an Or with one
        /// clause per member group, optionally negated.
        /// </summary>
        private static IWhereClause SingleDimensionSelectionToQuery(
            SingleDimensionSelection selection,
            IEnumerable<TableAndCatalogTableName> tables,
            QuerySyntaxFactory querySyntaxFactory)
        {
            IWhereClause result = null;

            // Must check any dimension that's not represented in the database (i.e. Measures, Sql variables)
            if (selection.Dimension is MeasuresDimension || selection.Dimension is SqlVariableDimension)
            {
                return result;
            }

            var dimension = selection.Dimension;
            // A DataDimension filters on its code attribute's column. Any other dimension is used
            // only if it is itself a ColumnAttributeDimension. Otherwise the null-conditional
            // below leaves the column null and the method returns null.
            var columnAttributeDimension = dimension as ColumnAttributeDimension;
            if (dimension is DataDimension)
            {
                columnAttributeDimension = (dimension as DataDimension).CodeAttributeDimension;
            }

            Column attributeColumn = null;

            // Tables are tried in order and the first one that yields a column wins. Count and
            // ElementAt re-walk the enumerable on each pass.
            for (var i = 0; attributeColumn == null && i < tables.Count(); i++)
            {
                var current = tables.ElementAt(i);
                attributeColumn = columnAttributeDimension?.DatabaseColumn(current.Table, current.CatalogTableName);
            }

            if (attributeColumn != null) 
            {
                // Each selected member is expanded into its effective members, with date-time
                // values normalized, before the members are split by kind.
                var expandedMembers = selection
                    .SelectedMembers
                    .SelectMany(m => m.EffectiveMembers.Select(m2 => m2.NormalizeMemberDateTimeValues()))
                    .ToList();

                // Unlike the other groups, these come from the selected members before expansion.
                // Except below removes them only where an equal member also appears among the
                // expanded members.
                var variableMembers = selection.SelectedMembers.OfType<RelatedMemberVariableMember>();
                var rangeMembers = expandedMembers.OfType<RangeMember>();
                var calculatedMembers = expandedMembers.OfType<CalculatedMember>();
                var nullMembers = expandedMembers.OfType<NullMember>();
                var emptyStringMembers = expandedMembers.OfType<EmptyStringMember>();
                var wildCardMembers = expandedMembers.OfType<WildCardMember>();
                var todayMembers = expandedMembers.OfType<TodayMember>();
                var asOfDateMembers = expandedMembers.OfType<AsOfDateMember>();
                var outOfRangeMembers = expandedMembers.OfType<RelatedVariableOutOfRangeMember>();

                // Anything not of a special kind is treated as a plain value and goes into one IN
                // list. Except also yields each member once, so duplicates do not repeat in that
                // list.
                var databaseMembers = new UniqueList<Member>(
                    expandedMembers

                        // There are already-handled member types and they should not be included in the query:
                        .Except(calculatedMembers)
                        .Except(nullMembers)
                        .Except(emptyStringMembers)
                        .Except(wildCardMembers)
                        .Except(rangeMembers)
                        .Except(variableMembers)
                        .Except(todayMembers)
                        .Except(asOfDateMembers)
                        .Except(outOfRangeMembers)
                    );

                // Validate against:

                // 1. Validate database member data types
                ValidateDatabaseMembers(databaseMembers);

                // 2. If wildcards are not allowed, validate none are of a numeric data type
                ValidateWildcardMembers(wildCardMembers, querySyntaxFactory);

                // 3. Validate range members to prevent invalid data which may cause query failure
                ValidateRangeMembers(rangeMembers);
                
                // The conjunction is kept as the result. Each member group ORs in its clauses, so
                // a row matches if it fits any selected member.
                var resultConjunction = querySyntaxFactory.Where.Conjunctions.Or();
                result = resultConjunction;

                // Handle batch/list members first:
                if (databaseMembers.Any())
                {
                    resultConjunction.Where(querySyntaxFactory.Where.OnMultipleValues(attributeColumn, WhereOperator.In, databaseMembers));
                }

                // Now, handle singleton type members as-needed:

                // Empty strings trump nulls
                if (emptyStringMembers.Any())
                {
                    // Only one of the blank and null clauses is ever added. When both kinds are
                    // selected, the IsBlank clause is used.
                    resultConjunction.Where(querySyntaxFactory.Where.Blanks.IsBlank(attributeColumn));
                }
                else if (nullMembers.Any())
                {
                    resultConjunction.Where(querySyntaxFactory.Where.Nulls.IsNull(attributeColumn));
                }

                // Handle today/as-of date
                if (todayMembers.Any())
                {
                    // Only the first today member is used, and only its date part is compared.
                    resultConjunction.Where(querySyntaxFactory.Where.OnValue(attributeColumn, new Variant(todayMembers.First().Value.Date), WhereOperator.Equal));
                }
                if (asOfDateMembers.Any())
                {
                    DateTime adjustedDate = asOfDateMembers.First().Value.Date;
                    adjustedDate = adjustedDate.AddDays(1);
                    DateTime datePart = new DateTime(adjustedDate.Year, adjustedDate.Month, adjustedDate.Day);
                    resultConjunction.Where(querySyntaxFactory.Where.OnValue(attributeColumn, new Variant(datePart), WhereOperator.LessThan));
                }

                // Handle ranges as they include (at least) a start/end member which must be checked.
                foreach (var range in rangeMembers)
                {
                    // Skip 'between' clauses with either endpoint calculated
                    // this is because we can't easily push down calculations into the query for below clause generation
                    if (!new[] { range.StartMember, range.EndMember }.OfType<CalculatedMember>().Any())
                    {
                        // The out-of-range checks below test the members returned by
                        // SelectionMember, not the raw endpoints. A range whose endpoint is
                        // calculated adds no clause. If that range is the only member, the
                        // conjunction stays empty and the method returns null.
                        var start = range.StartMember.SelectionMember();
                        var end = range.EndMember.SelectionMember();

                        if (start is RelatedVariableOutOfRangeMember)
                        {
                            throw new RelatedVariableOutOfRangeException(
                                "The start of the range '" + range.ToExpression() + "' is a variable which has an invalid value, so the report cannot be run. Please adjust the variables in this report.",
                                range);
                        }
                        if (end is RelatedVariableOutOfRangeMember)
                        {
                            throw new RelatedVariableOutOfRangeException(
                                "The end of the range '" + range.ToExpression() + "' is a variable which has an invalid value, so the report cannot be run. Please adjust the variables in this report.",
                                range);
                        }

                        resultConjunction.Where(querySyntaxFactory.Where.Between.BetweenMembers(attributeColumn, start, end));
                    }
                }

                // Handle wildcards members last
                foreach (var member in wildCardMembers)
                {
                    // Each wildcard adds its own clause. A wildcard on a numeric dimension has
                    // already thrown in ValidateWildcardMembers, unless the factory allows it.
                    resultConjunction.Where(querySyntaxFactory.Where.Wildcards.OnWildcardValue(attributeColumn, member));
                }

                // An empty conjunction means no filter, not a filter that matches nothing.
                if (resultConjunction.IsEmpty)
                {
                    result = null;
                }
                else if (selection.Negate && result != null)
                {
                    // Negation needs to return rows with nulls too, unless nulls or empty strings are being filtered on
                    var notResultConjunction = querySyntaxFactory.Where.Not(result);

                    // Checks the expanded members, so nulls or blanks that appear only after
                    // expansion do not get the IS NULL branch.
                    if (nullMembers.Any() || emptyStringMembers.Any())
                    {
                        result = notResultConjunction;
                    }
                    else
                    {
                        // This builds, for example, NOT (col IN ('A','B')) OR col IS NULL. Without
                        // the second branch, SQL's three-valued logic makes the NOT unknown for
                        // null column values and drops those rows.
                        var orConjunction = querySyntaxFactory.Where.Conjunctions.Or();
                        orConjunction.Where(notResultConjunction);
                        orConjunction.Where(querySyntaxFactory.Where.Nulls.IsNull(attributeColumn));
                        result = orConjunction;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only members not flagged IsDatabaseMember are checked. Each one's CodeValue must convert
        /// to its dimension's VariantType, and the first member that fails throws
        /// SelectionMemberInvalidTypeException.
        /// </summary>
        private static void ValidateDatabaseMembers(IEnumerable<Member> memberExpressions)
        {
            object value = null;

            foreach (var member in memberExpressions
                .Where(m => !m.IsDatabaseMember))
            {
                if (!member.CodeValue.TryConvert(member.Dimension.VariantType, out value))
                {
                    throw new SelectionMemberInvalidTypeException(
                        $"Filter criteria '{member.CodeValue}' cannot be converted to the data type {member.Dimension.VariantType} required for dimension {member.Dimension.Caption}. Please check for validation errors, or a calculation which refers to another calculation which is missing.",
                        member
                        );
                }
            }
        }

        /// <summary>
        /// Runs only when the factory disallows wildcards on numeric types. The first wildcard
        /// whose dimension is numeric throws.
        /// </summary>
        private static void ValidateWildcardMembers(IEnumerable<WildCardMember> wildCardMembers, QuerySyntaxFactory querySyntaxFactory)
        {
            if(!querySyntaxFactory.AllowWildcardWithNumericType)
            {
                var invalidWildcardMember = wildCardMembers
                    .FirstOrDefault(m => m.Dimension.VariantType.IsNumericType());

                if (invalidWildcardMember != null)
                {
                    throw new SelectionMemberInvalidTypeException(
                        $"Cannot use wildcards \"{invalidWildcardMember.CodeValue}\" with numeric dimension {invalidWildcardMember.Dimension.Caption}",
                        invalidWildcardMember);
                }
            }
        }

        /// <summary>
        /// Both endpoints of every range go through the same type check as plain members. Union
        /// merges the two sequences and drops duplicate endpoints. Calculated endpoints are checked
        /// here too, even though their ranges add no clause later.
        /// </summary>
        private static void ValidateRangeMembers(IEnumerable<RangeMember> rangeMembers)
        {
            ValidateDatabaseMembers(
                rangeMembers.Select(r => r.StartMember)
                    .Union(rangeMembers.Select(r => r.EndMember)));
        }
    }
}
