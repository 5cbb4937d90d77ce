/*
 * Holds the measures of a cube as measure members, plus attribute dimensions that belong to
 * measure groups. Assigning Attributes rebuilds a case-insensitive unique-name dictionary, which
 * AttributeByUniqueName reads. The Attribute overloads instead scan the attribute sequence by
 * column name, with or without a measure group. Clone copies members and attributes item by item,
 * while CopyFrom copies only the lists and reparents the attribute objects it receives to this
 * dimension.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class MeasuresDimension : Dimension, IHasAttributes
    {
        public const string MeasureGroupSelectionColumn = "Measure Group";

        public IEnumerable<AttributeDimension> Attributes
        {
            get => attributes;
            set
            {
                attributes = value;
                // Rebuilding the lookup on every assignment keeps AttributeByUniqueName in step
                // with the property. Changing the assigned collection in place does not refresh it
                // unless AttributesUpdated is called.
                AttributesUpdated();
            }
        }

        public IEnumerable<AttributeDimension> VisibleAttributes => Attributes.Where(a => a.Visible);

        private IEnumerable<AttributeDimension> attributes = Enumerable.Empty<AttributeDimension>();
        /// <summary>
        /// Stays null until Attributes is first assigned or AttributesUpdated runs, because the
        /// field initializer above does not go through the setter.
        /// </summary>
        private Dictionary<string, AttributeDimension> attributesByUniqueName;

        public IEnumerable<MeasureMember> Members { get; set; } = Enumerable.Empty<MeasureMember>();

        public MeasuresDimension() : base()
        {
            // Measures can also be selected by measure group, on top of the code and caption
            // columns.
            SelectionColumns = new[] {
                CodeSelectionColumn,
                CaptionSelectionColumn,
                MeasureGroupSelectionColumn
            };
        }

        public override object Clone()
        {
            var clone = (MeasuresDimension)base.Clone();
            // Members and attributes are cloned one by one, so the clone never shares them with
            // the source.
            var members = new List<MeasureMember>(this.Members.Count());
            foreach (var member in this.Members)
            {
                members.Add((MeasureMember)member.Clone());
            }
            clone.Members = members;
            var attributes = new List<AttributeDimension>(this.Attributes.Count());
            foreach (var attr in this.Attributes)
            {
                attributes.Add((AttributeDimension)attr.Clone());
            }

            // Assigning through the property rebuilds the clone's own lookup over the cloned
            // attributes, rather than keeping the source's dictionary.
            clone.Attributes = attributes;
            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            Contract.RequiresNotNull(other, nameof(other));
            Contract.Requires<ArgumentException>(other is MeasuresDimension, "argument is not a MeasuresDimension");

            base.CopyFrom(other);
            var copy = (MeasuresDimension)other;

            // Only the list is new here; the MeasureMember objects are the same instances held by
            // the other dimension.
            Members = copy.Members.ToList();

            Attributes = copy.Attributes.ToList();
            // The attribute objects are not cloned, so setting ParentDimension moves those shared
            // instances to this dimension.
            Attributes.ForEach(a => a.ParentDimension = this);
        }

        public AttributeDimension Attribute(string measureGroupName, string columnName)
        {
            Contract.RequiresNotNullOrEmpty(measureGroupName, nameof(measureGroupName));
            Contract.RequiresNotNullOrEmpty(columnName, nameof(columnName));
            var comparisonType = StringComparison.OrdinalIgnoreCase;

            // Only MeasuresAttributeDimension entries take part, and both names must match,
            // ignoring case. Returns null when none match.
            return Attributes
                .OfType<MeasuresAttributeDimension>()
                .FirstOrDefault(a => a.ColumnName.Equals(columnName, comparisonType) &&
                                     a.MeasureGroupName.Equals(measureGroupName, comparisonType));
        }

        public AttributeDimension Attribute(string columnName)
        {
            Contract.RequiresNotNullOrEmpty(columnName, nameof(columnName));

            var withName = Attributes.Where(a => a.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));

            // For example, if two fact tables each expose a column "Amount", two matches exist and
            // this throws, so the caller must name the measure group.
            if (withName.Count() > 1)
            {
                throw new InvalidOperationException("More than one fact table contains the column '" + columnName + "', please use the other overload of Attribute.");
            }
            return withName.FirstOrDefault();
        }

        public AttributeDimension AttributeByUniqueName(string uniqueName)
        {
            // A lookup before any Attributes assignment fails here instead of with a null
            // reference.
            Contract.RequiresNotNull(attributesByUniqueName, $"{nameof(attributesByUniqueName)} is null because AttributesUpdated has not been called.");
            attributesByUniqueName.TryGetValue(uniqueName, out var attr);
            return attr;
        }

        public virtual MeasureMember CreateMember(string measureName, string caption)
        {
            Contract.RequiresNotNullOrEmpty(measureName, nameof(measureName));

            return new MeasureMember()
            {
                Dimension = this,
                UniqueName = CreateChildUniqueName(measureName),
                CodeValue = new Variant(measureName),
                Caption = caption
            };
        }

        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            Contract.RequiresNotNull(codeValue, nameof(codeValue));

            var name = codeValue.GetValueAsString();
            return CreateMember(name, captionValue.GetValueAsString());
        }

        public void AttributesUpdated()
        {
            // Keys use a culture-invariant, case-insensitive comparer, so "[Sales]" and "[sales]"
            // find the same attribute.
            attributesByUniqueName = Attributes.ToUniqueDictionary(dim => dim.UniqueName, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
