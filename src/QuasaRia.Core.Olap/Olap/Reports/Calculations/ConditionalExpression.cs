/*
 * Holds one calculation expression text and an optional list of selections that decide which
 * tuples the expression applies to. The text is tokenized lazily with CalculationTokenizer, and
 * the tokens and the division check stay cached until the text changes. Hit tests a tuple against
 * every selection, and the processor uses it to choose which expression to evaluate. Value
 * equality over the text and the conditions lets instances serve as dictionary keys. Clone
 * deep-copies the conditions while sharing the cached tokens. Only fields marked JsonProperty are
 * serialised.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConditionalExpression : ICloneable, IEquatable<ConditionalExpression>
    {
        [JsonProperty("Expression")]
        string expression;
        public string Expression
        {
            get { return expression; }
            set
            {
                // The cached tokens and the division flag are derived from the text, so both are
                // cleared when the text changes.
                if (!string.Equals(expression, value, StringComparison.OrdinalIgnoreCase))
                {
                    tokens = null;
                    containsDivisionWithMemberOperands = null;
                }

                expression = value;
            }
        }

        IEnumerable<DslToken<CalculationToken>> tokens;

        /// <summary>
        /// Null means not yet computed; ContainsDivisionWithMemberOperands fills it on its first
        /// call.
        /// </summary>
        bool? containsDivisionWithMemberOperands;

        [JsonProperty]
        public List<ISelection> Conditions { get; set; }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // The obsolete DependentOn field is nulled before writing, so it is serialised as
            // null. The live dependencies list has no JsonProperty, so opt-in serialisation does
            // not write it either.
            DependentOn = null;
        }

        UniqueList<TypedOlapTuple<Member>> dependencies = new UniqueList<TypedOlapTuple<Member>>();
        public IEnumerable<TypedOlapTuple<Member>> Dependencies
        {
            get { return dependencies; }
        }

        [JsonProperty]
        [Obsolete]
        private UniqueList<TypedOlapTuple<Member>> DependentOn;

        public ConditionalExpression()
        {
            // Starts with empty text, for which ContainsDivisionWithMemberOperands returns false
            // without tokenizing.
            Expression = string.Empty;
        }

        public ConditionalExpression(string expression)
        {
            Expression = expression;
        }

        public IEnumerable<DslToken<CalculationToken>> Tokenize()
        {
            if (tokens == null)
            {
                var tokenizer = new CalculationTokenizer();
                tokens = tokenizer.Tokenize(expression);
            }
            return tokens;
        }

        public bool ContainsDivisionWithMemberOperands()
        {
            if (containsDivisionWithMemberOperands == null)
            {
                // Null or empty text short-circuits to false. Otherwise the tokens are scanned for
                // a division whose following operand holds a member or a member range.
                containsDivisionWithMemberOperands = !string.IsNullOrEmpty(Expression) && CalculationTokenizer.ContainsDivisionWithMemberOperands(Tokenize());
            }
            return containsDivisionWithMemberOperands.Value;
        }

        public bool IsRangeCalc()
        {
            // True when any token is a member range; this tokenizes the text if the tokens are not
            // cached yet.
            return Tokenize().Any(t => t.Token == CalculationToken.MemberRange);
        }

        public object Clone()
        {
            ConditionalExpression clone = new ConditionalExpression(Expression);
            if (Conditions != null)
            {
                clone.Conditions = new List<ISelection>();
                foreach (ISelection selection in Conditions)
                {
                    // Each selection is cloned through ICloneable, so the copy's conditions can
                    // change without touching the source's conditions.
                    clone.Conditions.Add((ISelection)((ICloneable)selection).Clone());
                }
            }

            // Dependencies are readonly.
            clone.dependencies = new UniqueList<TypedOlapTuple<Member>>(dependencies);
            // Tokens and the division flag depend only on the text, which the clone shares, so
            // both caches can be reused.
            clone.tokens = tokens;
            clone.containsDivisionWithMemberOperands = containsDivisionWithMemberOperands;

            return clone;
        }

        /// <summary>
        /// Returns true if the given OlapTuple matches all the selections in the ConditionalExpression.
        /// </summary>
        public bool Hit(TypedOlapTuple<Member> tuple)
        {
            var match = true;

            // Each condition is cast to SingleDimensionSelection. An empty list leaves match true,
            // so the expression hits every tuple.
            var selections = Conditions.Cast<SingleDimensionSelection>().GetEnumerator();

            // Stops at the first selection that rejects the tuple.
            while (match && selections.MoveNext())
            {
                var selection = selections.Current;

                var conditionDim = selection.Dimension;

                var tupleMember = tuple.FirstOrDefault(el => el.Dimension == conditionDim);

                //The tuple doesnt contains the member so use the default.
                if (tupleMember == null)
                {
                    // For example, a condition on a dimension that is absent from the tuple is
                    // tested against that dimension's null member, so it hits only if the
                    // selection includes that member.
                    tupleMember = NullMember.Get(conditionDim);
                }

                //Checking against the effective member allows us to look ahead and see if the member will be hit by a 
                //selection when taking it's attribution into consideration when calculating.
                if (!selection.Contains(tupleMember, RelatedMemberVariableComparison.EffectiveMember))
                {
                    match = false;
                }
            }

            return match;
        }

        internal void SetDependencies(IEnumerable<TypedOlapTuple<Member>> tuples)
        {
            // Replaces the existing dependencies rather than merging with them.
            dependencies = new UniqueList<TypedOlapTuple<Member>>(tuples);
        }

        internal void AddDependency(TypedOlapTuple<Member> dependency)
        {
            Contract.RequiresNotNull(dependency, "dependency");
            dependencies.Add(dependency);
        }

        /// <summary>
        /// We can't test dependencies because the expression's dependencies are set regardless of the elements Definition's DependencyMethod value.
        /// The Definition's DependencyMethod determines whether to use the expression value or the default value to evaluate the element for attribution.
        /// </summary>
        public bool Equals(ConditionalExpression other)
        {
            if (other == null)
                return false;

            var condsAreNull = Conditions == null && other.Conditions == null;
            var condsAreEqual = Conditions != null && other.Conditions != null;

            // Both condition lists must be null, or both non-null with the same selections in the
            // same order. A null list never equals an empty one.
            return Expression == other.Expression &&
                (condsAreNull || (condsAreEqual && Conditions.SequenceEqual(other.Conditions)));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConditionalExpression);
        }

        public override int GetHashCode()
        {
            // The hash uses the expression text and the number of conditions, both of which
            // Equals compares, so equal objects always hash alike.
            return (Expression, Conditions?.Count).GetHashCode();
        }

        public bool UpdateVariableValue(IVariableMember variableMember)
        {
            // Returns true if any selection reported a change.
            bool result = false;

            IVariableMember[] variableMembers = new IVariableMember[] { variableMember };
            foreach (ISelection selection in Conditions)
            {
                // Do not use [||] this will result in UpdateVariableValues() not being called in some cases.
                result = selection.UpdateVariableValues(variableMembers) | result;
            }

            return result;
        }

        public void UpdateQuasaRiaCreatedDimension(IQuasaRiaCreatedDimension updatedDimension)
        {
            // Every selection receives the updated dimension, and nothing reports whether it
            // changed.
            IQuasaRiaCreatedDimension[] updatedDimensions = new IQuasaRiaCreatedDimension[1] { updatedDimension };
            foreach (ISelection selection in Conditions)
            {
                selection.UpdateQuasaRiaCreatedDimensions(updatedDimensions);
            }
        }

        #region Methods

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            if (Conditions != null)
            {
                foreach (ISelection selection in Conditions)
                {
                    selection.ResetNonPersistables(args);
                }
            }

            // Always returns true, whether or not there were conditions to reset.
            return true;
        }

        #endregion
    }



}
