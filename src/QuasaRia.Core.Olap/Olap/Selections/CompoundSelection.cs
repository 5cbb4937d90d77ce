/*
 * Combines child selections under one AND or OR operation, optionally inverted by the inherited
 * Negate flag. Most members fan out to every child and fold the answers: membership tests use All
 * for AND and Any for any other operation, reset results are combined with AND, and change flags
 * with OR. Cloning copies each child, equivalence compares children pairwise in list order, and
 * the cache key and display text wrap child text so nested compounds keep their grouping. Json.NET
 * writes the child list and the operation as opted-in fields, the operation as its enum name.
 */
namespace QuasaRia.Core.Olap.Selections
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Elements.Dimensions;
    using Elements.Members;
    using Elements.Members.Variables;
    using Elements.Tuples;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.Serialization.Reports;
    using QuasaRia.Core.Validation;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Reports.EventArgs;

    /// <summary>
    /// A selection on multiple dimensions and / or multiple members in a dimension, that are used either
    /// in AND or OR operation.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class CompoundSelection : Selection
    {
        /// <summary>
        /// Included in JSON even when it holds a default value, so an empty list is still written
        /// out.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private List<ISelection> selections = new List<ISelection>();

        /// <summary>
        /// Written as the enum's name, e.g. "AND", and included even when it equals the enum's
        /// default value.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        private SqlOperation operation;

        /// <summary>
        /// Gets the list of selections merged with AND or OR
        /// </summary>
        public IEnumerable<ISelection> Selections => selections;

        /// <summary>
        /// Gets or sets the operation AND or OR for this compound selection.
        /// </summary>
        public SqlOperation Operation { get => operation; set => operation = value; }

        /// <inheritdoc />
        public override string DebuggerDisplay => $"{this.GetType().FullName} - {this.operation:g} - {this.selections.Count} selections.";

        /// <inheritdoc />
        public void AddSelection(ISelection selection)
        {
            // Duplicates are kept, and each copy takes part in evaluation, comparison and the
            // cache key.
            this.selections.Add(selection);
        }

        /// <inheritdoc />
        public void AddRangeSelections(IEnumerable<ISelection> selections)
        {
            this.selections.AddRange(selections);
        }

        /// <inheritdoc />
        public void RemoveSelection(ISelection selection)
        {
            // Removes only the first entry equal to the argument; a selection that is not in the
            // list is ignored.
            this.selections.Remove(selection);
        }

        /// <inheritdoc />
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Starts true so an empty compound reports success; &= rather than && still resets
            // every child after one has returned false.
            bool retVal = true;

            foreach (ISelection selection in this.selections)
            {
                retVal &= selection.ResetNonPersistables(args);
            }

            return retVal;
        }

        /// <inheritdoc />
        public override IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();

            // An empty compound is an error, while a non-empty one passes on its children's
            // messages as they are, so an error in any child surfaces here.
            if (this.selections.Any())
            {
                foreach (var selection in this.selections)
                {
                    IEnumerable<ValidationMessage> messages = selection.Validate();
                    validationMessages.AddRange(messages);
                }
            }
            else
            {
                var message = new ValidationMessage { Level = ValidationLevel.Error, Message = "A CompoundSelection must have at least one selection." };
                validationMessages.Add(message);
            }

            return validationMessages;
        }

        /// <inheritdoc />
        public override IEnumerable<Dimension> Dimensions => this.selections.SelectMany(x => x.Dimensions).Distinct();

        /// <inheritdoc />
        public override bool IsEmpty
        {
            get
            {
                // No children counts as empty; otherwise the compound is empty only when every
                // child is, so one non-empty child makes it non-empty whatever the operation.
                if (!this.selections.Any())
                {
                    return true;
                }

                return this.selections.All(x => x.IsEmpty);
            }
        }

        /// <inheritdoc />
        public override void Clear()
        {
            // Clears each child in place but keeps it in the list, so the number of children does
            // not change.
            this.selections.ForEach(x => x.Clear());
        }

        /// <inheritdoc />
        public override bool ContainsMembers(TypedOlapTuple<Member> tuple, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember, MissingDimensionHandling missingDimensionHandling = MissingDimensionHandling.Optional)
        {
            // With no children the result is true and Negate is not applied, so an empty compound
            // matches every tuple.
            bool retVal = true;

            if (this.selections.Any())
            {
                // Any operation other than AND is treated as OR.
                if (this.operation == SqlOperation.AND)
                {
                    // All and Any stop at the first child that decides the result, e.g. for AND
                    // the first child that rejects the tuple ends the loop.
                    retVal = this.selections.All(x => x.ContainsMembers(tuple, comparison, missingDimensionHandling));
                }
                else
                {
                    retVal = this.selections.Any(x => x.ContainsMembers(tuple, comparison, missingDimensionHandling));
                }

                // Negation flips the combined result, e.g. a negated OR of a and b is false as
                // soon as either child matches.
                if (this.Negate)
                {
                    retVal = !retVal;
                }
            }

            return retVal;
        }

        /// <inheritdoc />
        public override bool ReferencesMember(Member member)
        {
            // Recurses through nested children; a compound with no children references nothing and
            // returns false.
            return this.selections.Any(s => s.ReferencesMember(member));
        }

        /// <inheritdoc />
        public override void UpdateCaptions(CaptionsChangedEventArgs args)
        {
            this.selections.ForEach(x => x.UpdateCaptions(args));
        }

        /// <inheritdoc />
        public override bool UpdateVariableValues(IEnumerable<IVariableMember> variableMembers)
        {
            // Starts false and uses |= so every child is updated even after one reports a change;
            // the result says whether any child changed.
            bool retVal = false;

            foreach (var selection in this.selections)
            {
                retVal |= selection.UpdateVariableValues(variableMembers);
            }

            return retVal;
        }

        /// <inheritdoc />
        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            bool retVal = true;

            // run on copy
            foreach (ISelection selection in new List<ISelection>(this.selections))
            {
                // Iterating a copy lets children be removed from the list during the loop without
                // breaking the enumerator; a child whose update returns false is dropped.
                if (!selection.UpdateQuasaRiaCreatedDimensions(dimensions))
                {
                    this.selections.Remove(selection);
                }
            }

            return retVal;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // base.Clone supplies the inherited state; the child list is then replaced so the
            // clone does not hold this instance's list.
            var clone = (CompoundSelection)base.Clone();

            // new collection
            clone.selections = new List<ISelection>();

            // deep copy the sub selections
            foreach (ISelection selection in this.selections)
            {
                // Each child must implement ICloneable, otherwise this cast throws
                // InvalidCastException.
                var item = (ISelection)((ICloneable)selection).Clone();
                clone.selections.Add(item);
            }

            return clone;
        }

        /// <inheritdoc />
        public override bool AreEquivalent(ISelection other)
        {
            // Needs base equivalence, an instance of this type or a subclass, the same operation
            // and child count, then pairwise equivalence in list order, so the same children in a
            // different order are not equivalent.
            bool retVal = base.AreEquivalent(other);
            if (retVal)
            {
                retVal = false;
                var otherCast = other as CompoundSelection;
                if (otherCast != null)
                {
                    retVal = this.operation == otherCast.operation && this.selections.Count == otherCast.selections.Count;
                    if (retVal)
                    {
                        for (int i = 0; retVal && i < this.selections.Count; i++)
                        {
                            retVal = this.selections[i].AreEquivalent(otherCast.selections[i]);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <inheritdoc />
        public override string CacheKey()
        {
            // Use epic parentheses, even if they're not necessary.
            string retVal = "EMPTY";
            // Each child key is wrapped in parentheses so nested compounds keep their grouping,
            // e.g. "(a)AND(b)"; with no children the key is "EMPTY" whatever Negate is.
            if (this.selections.Any())
            {
                retVal = this.selections.Select(s => "(" + s.CacheKey() + ")").JoinNonNullOrWhitespace(this.operation.ToString());
                if (this.Negate)
                {
                    // The NOT prefix covers the whole joined key without extra outer parentheses,
                    // e.g. "NOT(a)OR(b)".
                    retVal = "NOT" + retVal;
                }
            }

            return retVal;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            string retVal = "None";
            // One child is shown as it is, with no brackets or operator; no children give "None",
            // which Negate still wraps.
            if (this.selections.Count == 1)
            {
                retVal = this.selections[0].ToString();
            }
            else if (this.selections.Count > 1)
            {
                // Single-dimension children are shown bare and others inside "( )", e.g. "s1 AND (
                // c2 )" for a single-dimension child s1 and a nested compound c2.
                retVal = this.selections.Select(s => (s is SingleDimensionSelection ? s.ToString() : $"( {s} )")).JoinNonNullOrWhitespace($" {this.operation} ");
            }

            if (this.Negate)
            {
                retVal = "Not (" + retVal + ")";
            }

            return retVal;
        }
    }
}
