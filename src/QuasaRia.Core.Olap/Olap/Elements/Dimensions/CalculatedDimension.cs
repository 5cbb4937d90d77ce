/*
 * Defines a dimension whose values come from an ordered list of conditional expressions instead of
 * a database column. The last expression is the default and all earlier ones are conditions.
 * Opt-in JSON stores the id, the expressions, the variant type, the caption and the unique names
 * of required dimensions. Dependencies are held both as live Dimension objects and as their saved
 * names. Setting the objects rewrites the names, and SetExpressions clears both. Because of this,
 * SetDependencies has to follow SetExpressions, and Clone and CopyFrom keep that order.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CalculatedDimension : Dimension, IQuasaRiaCreatedDimension, ILibraryObject, INameable
    {
        [JsonProperty] private Guid id = Guid.NewGuid();

        [JsonProperty] private List<ConditionalExpression> expressions = new List<ConditionalExpression>();

        [JsonProperty] private VariantType variantType;

        [JsonProperty] private string caption;

        /// <summary>
        /// The data type always follows VariantType, and the setter discards its value. So the
        /// assignment in Dimension.CopyFrom has no effect here, and only VariantType decides the
        /// type.
        /// </summary>
        public override Type DataSourceDataType
        {
            get => VariantType.ToDotNetType();
            set { }
        }

        public override VariantType VariantType
        {
            get => variantType;
            set => variantType = value;
        }

        public Guid Id
        {
            get => id;
            set => id = value;
        }

        public IEnumerable<ConditionalExpression> Expressions => expressions;

        /// <summary>
        /// With an empty list this is null; with three expressions it is the third one.
        /// </summary>
        public ConditionalExpression DefaultExpression => expressions.LastOrDefault();

        /// <summary>
        /// Take with a negative count yields nothing, so an empty list gives no conditions; with
        /// three expressions the first two are returned.
        /// </summary>
        public IEnumerable<ConditionalExpression> ConditionalExpressions =>
            expressions.Take(expressions.Count() - 1);

        /// <summary>
        /// Calculated dimensions expose no created members; this is always empty.
        /// </summary>
        public IEnumerable<IQuasaRiaCreatedMember> Members => Enumerable.Empty<IQuasaRiaCreatedMember>();

        public override string Caption
        {
            get => caption;
            set => caption = value;
        }

        /// <summary>
        /// Null-safe because the saved names are null after SetExpressions and stay null until
        /// SetDependencies runs or deserialization fills them.
        /// </summary>
        public IEnumerable<string> RequiredDimensions => requiredDimensions ?? Enumerable.Empty<string>();

        [JsonProperty] private List<string> requiredDimensions;
        private List<Dimension> dimensionDependencies;

        /// <summary>
        /// The <see cref="Dimension"/>s that are requried for this dimension to function. This is used when
        /// loading a report where the required <see cref="Dimension"/>s are not yet fully loaded. This property should
        /// be used after import is complete instead of <see cref="RequiredDimensions"/> to create <see cref="ParsingScope"/>.
        /// </summary>
        public IEnumerable<Dimension> DimensionDependencies
        {
            get => dimensionDependencies;
            // Assigning null clears both the objects and the saved names; a non-null value
            // replaces the saved names with each dimension's UniqueName.
            private set
            {
                dimensionDependencies = value?.ToList();
                requiredDimensions = value?.Select(d => d.UniqueName).ToList();
            }
        }

        public void SetExpressions(IEnumerable<ConditionalExpression> newExpressions)
        {
            Contract.RequiresNotNullOrEmpty(newExpressions, nameof(newExpressions));
            expressions = new List<ConditionalExpression>(newExpressions);
            // Replacing the expressions drops both forms of dependency, so callers must call
            // SetDependencies again afterwards.
            DimensionDependencies = null;
        }

        /// <summary>
        /// The unique name is built from the string form of the original code value; for a
        /// dimension "[Region]" and code 5 it becomes "[Region].[5]". If the code cannot be
        /// converted to VariantType, its string form becomes the stored value instead. The dynamic
        /// cast selects the Variant constructor overload that matches the runtime type of the
        /// converted value.
        /// </summary>
        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            var uniqueName = codeValue.GetValueAsString();

            if (!codeValue.TryConvert(VariantType, out var convertedCodeValue))
            {
                convertedCodeValue = codeValue.GetValueAsString();
            }

            return new CalculatedDimensionMember
            {
                CodeValue = new Variant((dynamic) convertedCodeValue),
                Dimension = this,
                UniqueName = CreateChildUniqueName(uniqueName),
                IsDatabaseMember = false
            };
        }

        /// <summary>
        /// Any non-calculated dimension counts as changed. Otherwise the unique name, caption,
        /// variant type and the expressions (element by element, in order) are compared; the id is
        /// not.
        /// </summary>
        public bool HasChanges(IQuasaRiaCreatedDimension other)
        {
            var otherDim = other as CalculatedDimension;

            if (otherDim == null)
            {
                return true;
            }

            return otherDim.UniqueName != UniqueName ||
                   otherDim.Caption != Caption ||
                   otherDim.VariantType != VariantType ||
                   !Expressions.SequenceEqual(otherDim.Expressions);
        }

        public void RegenerateLibraryObjectId()
        {
            id = Guid.NewGuid();
        }

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var isSuccess = true;

            foreach (var exp in expressions)
            {
                // Uses &= rather than a short-circuit operator, so every expression is reset even
                // after one of them reports failure.
                isSuccess &= exp.ResetNonPersistables(args);
            }

            return isSuccess;
        }

        public void SetDependencies(IEnumerable<Dimension> dimensions)
        {
            Contract.RequiresNotNull(dimensions, nameof(dimensions));
            DimensionDependencies = new List<Dimension>(dimensions);
        }

        public override object Clone()
        {
            var clone = (CalculatedDimension) base.Clone();

            // The expressions are deep-cloned. Dependencies are copied into new lists, but the
            // Dimension objects in them are shared with the original.
            clone.SetExpressions(expressions.Select(e => (ConditionalExpression) e.Clone()));
            if (DimensionDependencies != null)
            {
                clone.SetDependencies(DimensionDependencies);
            }
            else
            {
                clone.requiredDimensions = requiredDimensions?.ToList();
            }

            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            var frd = (CalculatedDimension) other;
            caption = frd.caption;
            // The library id is copied too, so the target takes on the source's identity.
            id = frd.id;
            // SetExpressions clears dependencies, so they are set again afterwards when the
            // source has them, and otherwise the saved names are copied.
            SetExpressions(frd.Expressions.Select(e => (ConditionalExpression) e.Clone()));
            if (frd.DimensionDependencies != null)
            {
                SetDependencies(frd.DimensionDependencies);
            }
            else
            {
                requiredDimensions = frd.requiredDimensions?.ToList();
            }
        }
    }
}
