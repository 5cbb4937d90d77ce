/*
 * Turns the terms of calculation expressions into OLAP elements and keeps calculated members and
 * calculated dimensions in step with them. For calculated members, ExpressionTupleList tokenizes
 * an expression, resolves each term to a member and groups adjacent terms into cross-join tuples;
 * the dependency updates, the total-data check and case correction all build on that list. For
 * calculated dimensions, DimensionDependenciesInExpression maps identifier and range terms to
 * dimensions, checking dimensions under design before the schema. The two FindOlapElement
 * overloads look up a unique name in a report spec or in the schema, falling back to range,
 * non-database or wildcard members. A term whose dimension cannot be found usually ends in a
 * CalculationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Helpers;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    /// <summary>
    /// Static extension and helper methods with no fields, so each call works only from its
    /// arguments, the report and its schema.
    /// </summary>
    public static class CalculationExtensions
    {
        /// <summary>
        /// Picks one dimension to stand for the whole expression from its resolved terms, or
        /// returns null when every member is of an ignored type or the list is empty.
        /// </summary>
        public static Dimension FindDimensionOfExpression(this ConditionalExpression conditionalExpression, List<TypedOlapTuple<Member>> terms)
        {
            Dimension result = null;

            // GetType() gives the exact runtime type, so only these two types are skipped; a
            // subclass of either would still count.
            Type[] ignoreTypes = new Type[] {
                typeof(TupleValueMember),
                typeof(ConstantVariableMember),
            };

            // Single-member tuples whose member is not an ignored type; these are preferred over
            // members buried inside cross joins.
            var tupleTerms = terms.Where(t => t.Count == 1 && !ignoreTypes.Contains(t.First().GetType()));
            // A tuple counts here only if it holds at least one member outside the ignored types.
            var memberTerms = terms.Where(t => t.Count(m => !ignoreTypes.Contains(m.GetType())) > 0);

            // Example: for terms {[Value]}, {[Region].[East], [Year].[2020]}, the first list is
            // empty, so the dimension comes from [Region].[East], the first non-ignored member of
            // the second tuple.
            if (tupleTerms.Any())
            {
                // Find the dimension from a non-constant leading term
                result = tupleTerms.First().First().Dimension;
            }
            else if (memberTerms.Any())
            {
                // Find the dimension from any non-constant member.
                result = memberTerms.SelectMany(t => t)
                    .First(m => !ignoreTypes.Contains(m.GetType()))
                    .Dimension;
            }

            return result;
        }

        /// <summary>
        /// Tests the default expression first, then each conditional calculation in order, and
        /// stops at the first that depends on total data.
        /// </summary>
        public static bool IsDependentOnTotalData(this CalculatedMember calculatedMember, IEnumerable<CalculatedMember> allCalculations, OlapReport report)
        {
            bool result = IsDependentOnTotalData(calculatedMember.DefaultExpression, calculatedMember, allCalculations, report);

            for (int i = 0; !result && i < calculatedMember.ConditionalCalculations.Count; i++)
            {
                result = IsDependentOnTotalData(calculatedMember.ConditionalCalculations[i], calculatedMember, allCalculations, report);
            }

            return result;
        }

        /// <summary>
        /// Resolves the expression's tuples with the default continue-on-not-found behaviour, so
        /// unknown terms become non-database members rather than a not-found exception, then lets
        /// CalculatedMember decide.
        /// </summary>
        static bool IsDependentOnTotalData(this ConditionalExpression conditionalExpression, CalculatedMember calculationBeingTested, IEnumerable<CalculatedMember> allCalculations, OlapReport report)
        {
            var tokens = conditionalExpression.ExpressionTupleList(allCalculations, report);
            return CalculatedMember.IsDependentOnTotalData(calculationBeingTested, tokens);
        }

        /// <summary>
        /// Builds the list of member tuples referred to by a calculation expression.
        /// </summary>
        public static List<TypedOlapTuple<Member>> ExpressionTupleList(
            this ConditionalExpression conditionalExpression,
            IEnumerable<CalculatedMember> allCalculations,
            OlapReport report,
            bool continueOnMemberNotFound = true)
        {
            var result = new List<TypedOlapTuple<Member>>();

            var tokens = conditionalExpression.Tokenize();
            // Starting from NotDefined makes the first resolved member always open a new tuple.
            var lastToken = CalculationToken.NotDefined;

            foreach (var token in tokens)
            {
                Member member;

                switch (token.Token)
                {
                    case CalculationToken.FieldOrItemIdentifier:
                        // A wildcard term turns off the allowNonDataSourceMember flag of
                        // GetMemberFromTerm; if that lookup finds nothing, a wildcard member is
                        // built in the term's dimension instead.
                        var hasWildcards = WildCardHelper.HasWildcards(token.Value);
                        member = GetMemberFromTerm(token.Value, allCalculations, report, !hasWildcards);
                        
                        if (member == null && hasWildcards)
                        {
                            // We didn't find the wildcarded item. Best guess follows:
                            member = CreateWildCardMember(conditionalExpression.Expression, token.Value, report);
                        }
                        else if (member == null)
                        {
                            // With the flag set, an unknown member in a known dimension becomes a
                            // non-database member named after the term; GetDimensionFromTerm still
                            // throws if the dimension itself is unknown.
                            if (continueOnMemberNotFound)
                            {
                                member = CreateNonDatabaseMemberFromTerm(conditionalExpression, report, token.Value, token.Value);
                            }
                            else
                            {
                                // Only reached when the caller asked for strict resolution and the
                                // term was neither a calculation nor a schema member.
                                throw new CalculationMemberNotFoundException("Member not found: '" + token.Value + "'.");
                            }
                        }

                        break;

                    // Both range endpoints are resolved, and missing ones are created as
                    // non-database members.
                    case CalculationToken.MemberRange:
                        member = BuildRangeMember(conditionalExpression, token.Value, report);
                        break;

                    // Throws CalculationException if the dimension named in the term is not in the
                    // cube.
                    case CalculationToken.DimensionSelections:
                        member = BuildSelectionListMember(report, token);
                        break;

                    // Throws if the dimension is unknown or its data source type is not allowed
                    // for a value term.
                    case CalculationToken.DimensionValue:
                        member = BuildTupleValueMember(report, token);
                        break;

                    // Any other token kind resolves to nothing, but it still resets lastToken
                    // below, which is what separates one tuple from the next.
                    default:
                        member = null;
                        break;
                }


                if (member != null)
                {
                    // Example: tokens [Region].[East], [Year].[2020], then a token of another
                    // kind, then [Region].[West] give {East, 2020} and {West}. A selection or
                    // value term right after an identifier joins that tuple, but the term after it
                    // starts a new one.
                    if (lastToken == CalculationToken.FieldOrItemIdentifier || lastToken == CalculationToken.MemberRange)
                    {
                        // Add the new member to the list because a cross join (tuple) exists between the last two members.
                        result.Last().Add(member);
                    }
                    else
                    {
                        // Start a new tuple with this member.
                        result.Add(new TypedOlapTuple<Member>() { member });
                    }
                }

                // Updated for every token, including those that produced no member, so only
                // directly adjacent identifier or range terms are cross-joined.
                lastToken = token.Token;
            }

            // Distinct drops tuples that compare equal under TypedOlapTuple's equality.
            return result.Distinct().ToList();
        }

        public static void CorrectCase(this CalculatedMember calculatedMember, IEnumerable<CalculatedMember> allCalculations, OlapReport report)
        {
            // Union also drops a conditional expression equal to one already taken, and blank
            // expressions are skipped because they have no terms to correct.
            var expressions = new ConditionalExpression[] { calculatedMember.DefaultExpression }
                .Union(calculatedMember.ConditionalCalculations)
                .Where(e => !string.IsNullOrWhiteSpace(e.Expression));
            foreach (var conditionalExpression in expressions)
            {
                CorrectCase(conditionalExpression, allCalculations, report);
            }
        }

        /// <summary>
        /// For each expression, normalizes the case of the text, then rewrites each identifier that
        /// names a dependent dimension with that dimension's own unique name.
        /// </summary>
        public static void CorrectCase(this CalculatedDimension calculatedDimension, IEnumerable<CalculatedDimension> allCalculations, OlapReport report)
        {
            foreach (var expression in calculatedDimension.Expressions)
            {
                var tokens = expression.Tokenize();
                var correctedCase = CalculationTokenizer.CorrectCase(expression.Expression, tokens);
                // Passing true makes unknown names be skipped instead of throwing; ToDictionary
                // throws if two dependencies share a unique name ignoring case.
                var dependencies = expression.DimensionDependenciesInExpression(report.Schema, report.CubeUniqueName, allCalculations, true)
                    .ToDictionary(d => d.UniqueName, StringComparer.OrdinalIgnoreCase);
                foreach (var token in tokens.Where(t => t.Token == CalculationToken.FieldOrItemIdentifier))
                {
                    Dimension dimension;
                    // The lookup ignores case, so the spliced name differs from the token only in
                    // case and leaves the positions of later tokens unchanged.
                    if (dependencies.TryGetValue(token.Value, out dimension))
                    {
                        // EndIndex is inclusive; Math.Min keeps the second Substring in range when
                        // the token ends the string.
                        correctedCase = correctedCase.Substring(0, token.StartIndex) +
                            dimension.UniqueName +
                            correctedCase.Substring(Math.Min(token.EndIndex + 1, correctedCase.Length));
                    }
                }
                // Written back only after every token of this expression has been handled.
                expression.Expression = correctedCase;
            }
        }

        #region instance methods on CalculatedMember class

        #region public instance methods

        /// <summary>
        /// Collects the members used by the default and conditional expressions and their condition
        /// selections, then repeats this for every calculated member found, adding their members as
        /// well.
        /// </summary>
        public static UniqueList<Member> RecursiveAllMembersMentionedInCalc(this CalculatedMember calculatedMember)
        {
            var result = new UniqueList<Member>();

            foreach (var conditionalExpression in new ConditionalExpression[] { calculatedMember.DefaultExpression }
                .Union(calculatedMember.ConditionalCalculations))
            {
                // Add components of the dimensional markup expression.
                result.AddRange(conditionalExpression.Dependencies.SelectMany(d => d));

                // Add any members listed in additional conditions.
                if (conditionalExpression.Conditions != null)
                {
                    // The foreach casts each condition to SingleDimensionSelection, so a condition
                    // of another type throws InvalidCastException.
                    foreach (SingleDimensionSelection condition in conditionalExpression.Conditions)
                    {
                        result.AddRange(condition.SelectedMembers);
                    }
                }
            }

            // Recurse nested calcs.
            var nestedMembers = new UniqueList<Member>();
            // Nested results go into a separate list so result is not changed while OfType is
            // enumerating it.
            foreach (var nestedCalcMember in result.OfType<CalculatedMember>())
            {
                nestedMembers.AddRange(nestedCalcMember.RecursiveAllMembersMentionedInCalc());
            }

            result.AddRange(nestedMembers);

            return result;
        }

        /// <summary>
        /// Re-resolves the tuples of the default expression and of each conditional calculation and
        /// stores them as their dependencies; a term that cannot be placed in any dimension throws.
        /// </summary>
        public static void UpdateDependentMembers(this CalculatedMember calculatedMember, OlapReport report, IEnumerable<CalculatedMember> allCalculatedMembers)
        {
            var expression = calculatedMember.DefaultExpression;
            var tokens = expression.ExpressionTupleList(allCalculatedMembers, report);

            expression.SetDependencies(tokens);

            foreach (var conditionalCalculation in calculatedMember.ConditionalCalculations)
            {
                conditionalCalculation.SetDependencies(conditionalCalculation.ExpressionTupleList(allCalculatedMembers, report));
            }

            // Rebuilds the list from allCalculatedMembers, keeping the entries that Contains
            // matches against the old list; old entries with no match are dropped, and the order
            // follows allCalculatedMembers.
            if (calculatedMember.UserDependencies != null)
            {
                // There are (or at least were ) user dependencies attached to this calculation.
                // They are needed, they've been keeping a reference to the prior calculation. The following line
                // updates that reference.
                calculatedMember.UserDependencies = allCalculatedMembers.Where(acm => calculatedMember.UserDependencies.Contains(acm)).ToList();
            }
        }

        /// <summary>
        /// True as soon as the default expression or any conditional calculation is a range
        /// calculation; later ones are not checked.
        /// </summary>
        public static bool IsRangeCalc(this CalculatedMember calculatedMember)
        {
            bool result = calculatedMember.DefaultExpression.IsRangeCalc();

            for (int i = 0; !result && i < calculatedMember.ConditionalCalculations.Count(); i++)
            {
                result = calculatedMember.ConditionalCalculations[i].IsRangeCalc();
            }

            return result;

        }

        #endregion // public instance methods
        #endregion instance methods on CalculatedMember class

        #region instance methods on CalculatedDimension class

        #region public instance methods

        /// <summary>
        /// Works only while DimensionDependencies is null; once a list is set, later calls leave it
        /// unchanged.
        /// </summary>
        public static void UpdateDependentDimensions(this CalculatedDimension calcDim, ISchemaProvider schemaProvider, string cubeUniqueName, IEnumerable<CalculatedDimension> dimensionsUnderDesign = null, bool continueOnDimNotFound = true)
        {
            if (calcDim.DimensionDependencies == null)
            {
                var allDependents = new UniqueList<Dimension>();

                foreach (var conditionalExpression in calcDim.Expressions)
                {
                    var dependents = conditionalExpression.DimensionDependencies(schemaProvider, cubeUniqueName, dimensionsUnderDesign, continueOnDimNotFound);
                    // OfType<Dimension> also discards null entries.
                    allDependents.AddRange(dependents.OfType<Dimension>());
                }

                calcDim.SetDependencies(allDependents);
            }
        }

        #endregion // public instance methods
        #region private instance methods

        /// <summary>
        /// Adds the dimensions of each optional condition to the dimensions found in the expression
        /// text.
        /// </summary>
        static UniqueList<Dimension> DimensionDependencies(this ConditionalExpression conditionalExpression, ISchemaProvider schemaProvider, string cubeUniqueName, IEnumerable<CalculatedDimension> dimensionsUnderDesign, bool continueOnDimNotFound)
        {
            var result = conditionalExpression.DimensionDependenciesInExpression(schemaProvider, cubeUniqueName, dimensionsUnderDesign, continueOnDimNotFound);

            // Find more dependent dimensions in the optional conditions.
            if (conditionalExpression.Conditions != null)
            {
                foreach (var condition in conditionalExpression.Conditions)
                {
                    result.AddRange(condition.Dimensions);
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers identifier terms and both endpoints of each range term as candidate names; Union
        /// and Distinct compare them case-sensitively.
        /// </summary>
        static UniqueList<Dimension> DimensionDependenciesInExpression(this ConditionalExpression expression, ISchemaProvider schemaProvider, string cubeUniqueName, IEnumerable<CalculatedDimension> dimensionsUnderDesign, bool continueOnDimNotFound)
        {
            var result = new UniqueList<Dimension>();
            var tokens = expression.Tokenize();

            // Create a list of dependent elements from the expression.
            var dependents = tokens.Where(token => token.Token == CalculationToken.FieldOrItemIdentifier)
                .Select(token => token.Value)
                .Union(tokens.Where(token => token.Token == CalculationToken.MemberRange)
                .SelectMany(token => RangeMember.SplitToUniqueNames(token.Value)))
                .Distinct();

            // Map dependents to actual dimensions.
            foreach (var uniqueName in dependents)
            {
                // Dimensions under design are matched first, by exact case-sensitive unique name.
                Dimension dimension = dimensionsUnderDesign != null ? dimensionsUnderDesign.FirstOrDefault(d => d.UniqueName == uniqueName) : null;

                // If we didn't find the dimension in the dimensions under design, try to find as a dimension or a member then copy its dimension.
                if (dimension == null)
                {
                    var element = FindOlapElement(schemaProvider, cubeUniqueName, uniqueName);
                    // A member found in the schema contributes its own dimension; a dimension
                    // found directly is used as is.
                    dimension = (element as Member)?.Dimension ?? (element as Dimension);
                }

                // Unresolved names are skipped unless continueOnDimNotFound is false, in which
                // case the first one throws.
                if (dimension != null)
                {
                    result.Add(dimension);
                }
                else if(!continueOnDimNotFound)
                {
                    throw new CalculationException(string.Format("Unknown dimension '{0}' in calculation expression '{1}'.", uniqueName, expression));
                }
            }

            return result;
        }

        #endregion // private instance methods


        #endregion // instance methods on CalculatedDimension class

        #region lookup helper methods

        /// <summary>
        /// Tries four sources in turn, each only if the ones before it found nothing: dependencies
        /// of calculated dimensions, members in the tuples that calculations depend on, constant
        /// variable members, then dimensions in the grid or in selections. Only the
        /// constant-variable match is case-sensitive.
        /// </summary>
        public static OlapElement FindOlapElement(this OlapReportSpec reportSpec, string uniqueName)
        {
            return ((reportSpec.CalculatedDimensionOrder as IEnumerable<CalculatedDimension>).FirstNonDefaultResult(calcDim => calcDim.DimensionDependencies.FirstOrDefault(depDim => depDim.UniqueName.Equals(uniqueName, StringComparison.OrdinalIgnoreCase)))) ??
                ((reportSpec.CalculationOrder as IEnumerable<CalculatedMember>).FirstNonDefaultResult(c => c.DependentOn.FirstNonDefaultResult(t => FindMemberInTupleByExpression(t, uniqueName)))) ??
                (OlapElement)reportSpec.Variables.SelectMany(d => d.Members).OfType<ConstantVariableMember>().FirstOrDefault(m => m.UniqueName == uniqueName) ??
                reportSpec.DimensionsInGrid.Union(reportSpec.Selections.SelectMany(s => s.Dimensions)).FirstOrDefault(d => d.UniqueName.Equals(uniqueName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// First tries the name as a dimension; if that fails or gives a VariableDimension, the
        /// name is read as a member of the dimension part of the name.
        /// </summary>
        public static OlapElement FindOlapElement(this ISchemaProvider schemaProvider, string cubeUniqueName, string uniqueName)
        {
            OlapElement result = schemaProvider.GetDimension(cubeUniqueName, uniqueName);

            // Un-recognised or Variable dimensions could be in fact be members.
            if (result == null || result is VariableDimension)
            {
                // The unrecognized dimension name may actually be a member of the (un-recognized) dimension. Assume it's a member and fail in a different way if it's not.
                var dimension = schemaProvider.GetDimension(cubeUniqueName, NameUtils.ToDimensionUniqueName(uniqueName));

                // If the derived dimension is unknown, the first lookup's result is returned as
                // is: null or the VariableDimension.
                if (dimension != null)
                {
                    // See if its actually a range.
                    if (RangeMember.IsRange(uniqueName))
                    {
                        // Its a Range member...
                        var rangeMemberStrings = RangeMember.SplitToUniqueNames(uniqueName);
                        var rangeMembers = new Member[2];

                        // Each endpoint is looked up in the schema and, if missing, created as a
                        // non-database member of the dimension derived from the whole name.
                        for (int i = 0; i < 2; i++)
                        {
                            var member = schemaProvider.GetMember(cubeUniqueName, rangeMemberStrings[i], true);

                            if (member == null)
                            {
                                // Fall back to create a new non-database member.
                                var uniqueNameAsVariant = new Variant(NameUtils.ToName(rangeMemberStrings[i]));
                                member = dimension.CreateNonDatabaseMember(uniqueNameAsVariant, uniqueNameAsVariant);
                            }

                            rangeMembers[i] = member;
                        }

                        result = new RangeMember(rangeMembers[0], rangeMembers[1]);
                    }
                    else
                    {
                        var memberName = NameUtils.ToName(uniqueName);
                        var uniqueNameAsVariant = new Variant(memberName);
                        // With a wildcard in the name, the last flag passed to GetMemberByCode is
                        // false whatever the dimension allows.
                        var containsWildcard = WildCardHelper.HasWildcards(memberName);
                        // See if its a member, priority to database members, then non-database members.
                        result = schemaProvider.GetMemberByCode(cubeUniqueName, dimension, uniqueNameAsVariant, !containsWildcard && dimension.CanCreateNonDataSourceMemberByDefault());

                        // A wildcard name that matched nothing becomes a wildcard member of the
                        // dimension, even if it does not normally create one.
                        if (containsWildcard && result == null)
                        {
                            // This is to capture that we are explicitly requested a non database member
                            // it should be created as a wildcard even if its dimension doesn't usually generate wild cards
                            // for non database members.
                            result = MemberUtils.CreateWildCardMember(dimension, uniqueNameAsVariant); 
                        }
                    }
                }
            }

            return result;
        }

        #endregion // lookup helper methods

        #region private methods

        /// <summary>
        /// Builds the member for a ".Value" term after checking that the dimension derived from the
        /// term exists and has an allowed data source type.
        /// </summary>
        static Member BuildTupleValueMember(OlapReport report, DslToken<CalculationToken> token)
        {
            var uniqueName = NameUtils.ToDimensionUniqueName(token.Value);
            var dimension = report.Schema.GetDimension(report.CubeUniqueName, uniqueName);

            if (dimension == null)
            {
                throw new CalculationException("Unknown dimension for \".Value\" term.  Attempted value: '" + token.Value + "'");
            }
            else if (TupleValueMember.IsAllowedTupleValueMemberDataType(dimension.DataSourceDataType) == false)
            {
                throw new CalculationException("Dimensions used in \".Value\" terms must be numeric.  Dimension: '" + dimension.UniqueName + "'.  Data type: " + dimension.DataSourceDataType.Name + ".");
            }

            return new TupleValueMember(dimension, token.Value);
        }

        /// <summary>
        /// Builds the member for a ".AllSelected" term; the dimension is derived from the term and
        /// must exist.
        /// </summary>
        static Member BuildSelectionListMember(OlapReport report, DslToken<CalculationToken> token)
        {
            var uniqueName = NameUtils.ToDimensionUniqueName(token.Value);
            var dimension = report.Schema.GetDimension(report.CubeUniqueName, uniqueName);

            if (dimension == null)
            {
                throw new CalculationException("Unknown dimension for \".AllSelected\" term.  Attempted value: '" + token.Value + "'");
            }

            return new SelectionListMember(dimension, token.Value);
        }

        /// <summary>
        /// Creates a non-database member whose unique name and name are both the name part of
        /// uniqueName; GetDimensionFromTerm throws before the null check if the dimension is
        /// unknown.
        /// </summary>
        static Member CreateNonDatabaseMemberFromTerm(ConditionalExpression conditionalExpression, OlapReport report, string uniqueName, string memberUniqueName)
        {
            var dimension = GetDimensionFromTerm(conditionalExpression.Expression, memberUniqueName, report);

            if (dimension == null)
            {
                throw new CalculationException("Cannot determine the dimension from the term '" + uniqueName + "'");
            }

            var uniqueNameAsVariant = new Variant(NameUtils.ToName(uniqueName));
            return dimension.CreateNonDatabaseMember(uniqueNameAsVariant, uniqueNameAsVariant);
        }

        /// <summary>
        /// Splits the term into exactly two endpoint names, otherwise throws; missing endpoints
        /// become non-database members, each in the dimension derived from its own name.
        /// </summary>
        static RangeMember BuildRangeMember(this ConditionalExpression conditionalExpression, string element, OlapReport report)
        {
            RangeMember rangeMember;

            var elements = RangeMember.SplitToUniqueNames(element);

            // Any other count, such as a term with two ':' separators, falls to the exception
            // below.
            if (elements.Length == 2)
            {
                var start = elements[0];
                var end = elements[1];
                var cubeUniqueName = report.CubeUniqueName;
                var schema = report.Schema;
                var startMember = schema.GetMember(cubeUniqueName, start, true);
                var endMember = schema.GetMember(cubeUniqueName, end, true);

                if (startMember == null)
                {
                    startMember = CreateNonDatabaseMember(conditionalExpression.Expression, start, report);
                }

                if (endMember == null)
                {
                    endMember = CreateNonDatabaseMember(conditionalExpression.Expression, end, report);
                }

                rangeMember = new RangeMember(startMember, endMember);
            }
            else
            {
                throw new CalculationException(conditionalExpression.Expression + "\r\nRanges have only two items, separated by a ':' and must be in the same dimension.");
            }

            return rangeMember;
        }

        /// <summary>
        /// Builds a wildcard member from the name part of the term in the dimension derived from
        /// it; an unknown dimension throws in GetDimensionFromTerm.
        /// </summary>
        static Member CreateWildCardMember(string conditionalExpression, string memberUniqueName, OlapReport report)
        {
            return MemberUtils.CreateWildCardMember(GetDimensionFromTerm(conditionalExpression, memberUniqueName, report), new Variant(NameUtils.ToName(memberUniqueName)));
        }

        /// <summary>
        /// Creates a non-database member of the dimension derived from the name, using the name
        /// part as both unique name and name.
        /// </summary>
        static Member CreateNonDatabaseMember(string conditionalExpression, string memberUniqueName, OlapReport report)
        {
            var dimension = GetDimensionFromTerm(conditionalExpression, memberUniqueName, report);
            var memberUniqueNameAndNameAsVariant = new Variant(NameUtils.ToName(memberUniqueName));
            return dimension.CreateNonDatabaseMember(memberUniqueNameAndNameAsVariant, memberUniqueNameAndNameAsVariant);
        }

        /// <summary>
        /// Never returns null: an unknown dimension throws a CalculationException naming both the
        /// dimension and the term.
        /// </summary>
        static Dimension GetDimensionFromTerm(string conditionalExpression, string memberUniqueName, OlapReport report)
        {
            var dimensionUniqueName = NameUtils.ToDimensionUniqueName(memberUniqueName);
            var dimension = report.Schema.GetDimension(report.CubeUniqueName, dimensionUniqueName);

            if (dimension == null)
            {
                throw new CalculationException("Unrecognised dimension '" + dimensionUniqueName + "' in calculation term '" + memberUniqueName + "'.");
            }

            return dimension;
        }

        /// <summary>
        /// Resolves an identifier term to a calculation from allCalculations or a schema member,
        /// returning null when no such member exists but throwing when the term names no usable
        /// dimension.
        /// </summary>
        static Member GetMemberFromTerm(string uniqueName, IEnumerable<CalculatedMember> allCalculations, OlapReport report, bool allowNonDataSourceMember)
        {
            // Calculations are matched first, by exact case-sensitive unique name.
            Member result = allCalculations.FirstOrDefault(m => m.UniqueName == uniqueName);

            if (result == null)
            {
                var dimensionUniqueName = NameUtils.ToDimensionUniqueName(uniqueName);

                // A "[]" dimension name means the term has no dimension part, so it is reported
                // either as a dimension used without a member or as unknown.
                if (dimensionUniqueName == "[]")
                {
                    // Not correct unique name for member so should be a dimension.
                    if (report.Schema.GetDimension(report.CubeUniqueName, uniqueName) != null)
                    {
                        throw new CalculationException("Expression refers to a dimension '" + uniqueName + "' without specifying a valid member.");
                    }
                    else
                    {
                        throw new CalculationException("Expression refers to an unrecognized dimension or member '" + uniqueName + "'.");
                    }
                }

                var name = new Variant(NameUtils.ToName(uniqueName));
                var dimension = report.Schema.GetDimension(report.CubeUniqueName, dimensionUniqueName);

                if (dimension == null)
                {
                    throw new CalculationException("Unrecognised dimension '" + dimensionUniqueName + "' in calculation term '" + uniqueName + "'.");
                }

                // The priority flag passed to GetMemberByCode is true only when the caller allows
                // non-data-source members and the dimension can create them by default.
                var hasPriority = allowNonDataSourceMember && dimension.CanCreateNonDataSourceMemberByDefault();

                result = report.Schema.GetMemberByCode(report.CubeUniqueName, dimension, name, hasPriority);

                // Calculated members from the schema are discarded, so only calculations passed in
                // allCalculations can satisfy a term.
                if (result is CalculatedMember)
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Searches range members first, matching the whole range or either endpoint, then any
        /// member of the tuple by its expression, ignoring case each time.
        /// </summary>
        static Member FindMemberInTupleByExpression(TypedOlapTuple<Member> tuple, string expression)
        {
            var result = tuple.OfType<RangeMember>().FirstNonDefaultResult(m => FindRangeMemberByExpression(m, expression));

            if (result == null)
            {
                result = tuple.OfType<Member>().FirstOrDefault(m => m.ToExpression().Equals(expression, StringComparison.OrdinalIgnoreCase));
            }

            return result;
        }

        /// <summary>
        /// Compares the range's unique name first, then the expressions of its start and end
        /// members, returning the first that matches.
        /// </summary>
        static Member FindRangeMemberByExpression(RangeMember rangeMember, string expression)
        {
            Member result = null;

            if (rangeMember.UniqueName.Equals(expression, StringComparison.OrdinalIgnoreCase))
            {
                result = rangeMember;
            }
            else if (rangeMember.StartMember.ToExpression().Equals(expression, StringComparison.OrdinalIgnoreCase))
            {
                result = rangeMember.StartMember;
            }
            else if (rangeMember.EndMember.ToExpression().Equals(expression, StringComparison.OrdinalIgnoreCase))
            {
                result = rangeMember.EndMember;
            }

            return result;
        }

        /// <summary>
        /// Corrects the case of the terms in a conditional expression.
        /// </summary>
        static void CorrectCase(ConditionalExpression conditionalExpression, IEnumerable<CalculatedMember> allCalculations, OlapReport report)
        {
            // Tokens are taken before the text is changed, so their positions refer to the
            // original expression.
            var tokens = conditionalExpression.Tokenize();
            var correctedCase = CalculationTokenizer.CorrectCase(conditionalExpression.Expression, tokens);

            // Create a list of dependent elements from the expression.
            var tokenLists = conditionalExpression.ExpressionTupleList(allCalculations, report);
            // Keyed by case-insensitive member expression; a later element with the same expression
            // replaces an earlier one.
            var elements = new Dictionary<string, Member>(StringComparer.OrdinalIgnoreCase);
            
            // Flattens every tuple so each resolved member can be found by its expression.
            foreach (var element in tokenLists.SelectMany(t => t))
            {
                elements[element.ToExpression()] = element;
            }

            // Replace each term with the expression of its member.
            foreach (var token in tokens)
            {
                Member member = null;

                // Range, selection and value terms are rebuilt instead of looked up, and they
                // throw the same exceptions as in ExpressionTupleList.
                switch (token.Token)
                {
                    case CalculationToken.FieldOrItemIdentifier:
                        // Terms are looked up case-insensitively by expression, so a term whose case
                        // differs from its member's expression takes the member's case.
                        elements.TryGetValue(token.Value, out member);
                        break;

                    case CalculationToken.MemberRange:
                        member = BuildRangeMember(conditionalExpression, token.Value, report);
                        break;

                    case CalculationToken.DimensionSelections:
                        member = BuildSelectionListMember(report, token);
                        break;

                    case CalculationToken.DimensionValue:
                        member = BuildTupleValueMember(report, token);
                        break;
                }

                // Tokens of other kinds, and identifiers with no matching member, leave the text
                // as it is.
                if (member != null)
                {
                    correctedCase = correctedCase.Substring(0, token.StartIndex) +
                        member.ToExpression() +
                        correctedCase.Substring(Math.Min(token.EndIndex + 1, correctedCase.Length));
                }
            }

            // The expression text is replaced only after all tokens are processed; its stored
            // dependencies are not updated here.
            conditionalExpression.Expression = correctedCase;
        }


        #endregion // private methods
    }
}
