/*
 * Defines a dimension built from catalog columns and described by attribute dimensions: a code
 * attribute, a caption attribute, key columns and further attributes. Members get code and caption
 * attribute members, and their unique names come from the key values or, if there are none, from
 * the code. Attributes are indexed case-insensitively by unique name. The index is rebuilt
 * whenever the Attributes property is assigned. Before the first assignment or an explicit
 * AttributesUpdated call the index is null, and AttributeByUniqueName fails. Clone and CopyFrom
 * deep-copy the attributes and key columns.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataDimension : Dimension, IHasAttributes, IDimensionHasCodeAndCaption
    {
        private IEnumerable<AttributeDimension> attributes = Enumerable.Empty<AttributeDimension>();
        /// <summary>
        /// Null until Attributes is assigned or AttributesUpdated is called.
        /// </summary>
        private Dictionary<string, AttributeDimension> attributesByUniqueName;

        public IEnumerable<AttributeDimension> Attributes
        {
            get => attributes;
            // Only assignment rebuilds the index; changing the existing collection in place needs
            // an explicit AttributesUpdated call.
            set
            {
                attributes = value;
                AttributesUpdated();
            }
        }

        public IEnumerable<AttributeDimension> VisibleAttributes => Attributes.Where(a => a.Visible);

        public IEnumerable<ColumnAttributeDimension> KeyColumns { get; set; } = Enumerable.Empty<ColumnAttributeDimension>();

        /// <summary>
        /// The <see cref="ColumnAttributeDimension"/> that 
        /// User Defined Filters (<see cref="IUserDefinedFilter"/>) will be applied to, 
        /// among other things like default filter values (Dimension.DefaultFilter).
        /// 
        /// The selection of this property can make/break a query, especially for a <see cref="DataDimension"/> that does NOT
        /// have a <see cref="CaptionAttributeDimension"/>.
        /// </summary>
        public ColumnAttributeDimension CodeAttributeDimension { get; set; }

        public ColumnAttributeDimension CaptionAttributeDimension { get; set; }

        /// <summary>
        /// This is a reference comparison: when one attribute object serves as both code and
        /// caption, the dimension has no separate captions.
        /// </summary>
        public bool HasCaptions => CodeAttributeDimension != CaptionAttributeDimension;

        public List<HierarchyImporterSetting> HierarchyImporters { get; set; } = new List<HierarchyImporterSetting>();

        public bool HasActiveAttribute { get; set; }

        public virtual Member PlaceholderMember => null;

        /// <summary>
        /// The source's code and caption attributes are checked before anything is copied.
        /// </summary>
        public override void CopyFrom(OlapElement other)
        {
            Contract.RequiresNotNull(other, nameof(other));
            var dim = (DataDimension)other;
            Contract.RequiresNotNull(dim.CodeAttributeDimension, nameof(dim.CodeAttributeDimension));
            Contract.RequiresNotNull(dim.CaptionAttributeDimension, nameof(dim.CaptionAttributeDimension));

            base.CopyFrom(other);
            Attributes = new List<AttributeDimension>(dim.Attributes.Select(a => (AttributeDimension)a.Clone()));
            // The attribute objects are cloned from the source and moved to this parent, so the
            // source's attributes keep their own parent.
            Attributes.ForEach(a => a.ParentDimension = this);
            // The code and caption attributes are shared with the source by reference, unlike
            // Attributes and KeyColumns, which are cloned.
            CaptionAttributeDimension = dim.CaptionAttributeDimension;
            CodeAttributeDimension = dim.CodeAttributeDimension;
            KeyColumns = new List<ColumnAttributeDimension>(dim.KeyColumns.Select(a => (ColumnAttributeDimension)a.Clone()));
            HasActiveAttribute = dim.HasActiveAttribute;
        }

        public override object Clone()
        {
            var clone = (DataDimension)base.Clone();
            var newAttrs = new List<AttributeDimension>(Attributes.Count());
            foreach (var attr in Attributes)
            {
                newAttrs.Add((AttributeDimension)attr.Clone());
            }

            // Assigning through the property rebuilds the clone's own unique-name index.
            clone.Attributes = newAttrs;
            clone.KeyColumns = new List<ColumnAttributeDimension>(KeyColumns.Select(a => (ColumnAttributeDimension)a.Clone()));
            clone.KeyColumns.ForEach(a => a.ParentDimension = clone);
            // The code and caption attributes are cloned separately, so two references to one
            // object become two distinct objects in the clone.
            clone.CodeAttributeDimension = (ColumnAttributeDimension)CodeAttributeDimension.Clone();
            clone.CaptionAttributeDimension = (ColumnAttributeDimension)CaptionAttributeDimension.Clone();
            clone.HasActiveAttribute = HasActiveAttribute;
            return clone;
        }

        public virtual DimensionMember CreateMember(Variant codeValue,
                                                    Variant captionValue,
                                                    IEnumerable<AttributeMember> keyValues,
                                                    IEnumerable<AttributeMember> attributeMembers)
        {
            // Builds the member with its code and caption first, then attaches key values and
            // attribute values.
            var dimMember = CreateMember<DimensionMember>(codeValue, captionValue);

            dimMember.SetKeyValues(keyValues);
            dimMember.SetAttributeValues(attributeMembers);

            return dimMember;
        }

        /// <summary>
        /// T is created with its parameterless constructor, and the unique name is built from the
        /// code's string form. Only a DimensionMember gets code and caption attribute members; any
        /// other member type just stores the code value.
        /// </summary>
        public virtual T CreateMember<T>(Variant codeValue, Variant captionValue)
            where T : Member
        {
            Contract.RequiresNotNull(codeValue, nameof(codeValue));

            var member = Activator.CreateInstance<T>();
            member.Dimension = this;
            member.UniqueName = CreateChildUniqueName(codeValue.GetValueAsString());

            var dimensionMember = member as DimensionMember;

            if (dimensionMember != null)
            {
                // A string caption that is null or the literal "<Null>" becomes the caption
                // attribute's null member. A string caption "<Blank>" becomes its empty-string
                // member. Any other caption is created by the caption attribute.
                if (captionValue.DataType == VariantType.String &&
                    (captionValue.GetValueAsString() == null ||
                     captionValue.GetValueAsString() == "<Null>"))
                {
                    dimensionMember.CaptionMember = NullMember.Get(CaptionAttributeDimension);
                }
                else if (captionValue.DataType == VariantType.String &&
                         captionValue.GetValueAsString() == "<Blank>")
                {
                    dimensionMember.CaptionMember = EmptyStringMember.Get(CaptionAttributeDimension);
                }
                else
                {
                    dimensionMember.CaptionMember = CaptionAttributeDimension.CreateMember(captionValue);
                }

                dimensionMember.CodeMember = CodeAttributeDimension.CreateMember(codeValue);
            }
            else
            {
                member.CodeValue = codeValue;
            }

            return member;
        }

        /// <summary>
        /// With a code attribute this builds a normal member that has no keys or attributes.
        /// Without one, a single AttributeMember on this dimension serves as both code and caption,
        /// and captionValue is ignored. Either way the member is marked as not coming from the
        /// database.
        /// </summary>
        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            if (CodeAttributeDimension != null)
            {
                var member = CreateMember(codeValue, captionValue, Enumerable.Empty<AttributeMember>(), 
                    Enumerable.Empty<AttributeMember>());
                member.IsDatabaseMember = false;
                return member;
            }
            else
            {
                var attrMem = new AttributeMember
                {
                    CodeValue = codeValue,
                    Dimension = this
                };

                return new DimensionMember
                {
                    Dimension = this,
                    CodeMember = attrMem,
                    CaptionMember = attrMem,
                    IsDatabaseMember = false
                };
            }
        }

        /// <summary>
        /// Matches column names case-insensitively. No match returns null, and two or more matches
        /// throw a CatalogValidationException. The query is deferred, so it runs twice: once for
        /// Count and once for FirstOrDefault.
        /// </summary>
        public AttributeDimension Attribute(string columnName)
        {
            Contract.RequiresNotNullOrEmpty(columnName, nameof(columnName));

            var attributes =
                Attributes.Where(
                    a => a.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));

            if (attributes.Count() > 1)
            {
                throw new CatalogValidationException("More than one table in the data dimension contains the column '" + columnName + "', please adjust the catalog so the columns in the data dimension are unique.");
            }

            return attributes.FirstOrDefault();
        }

        /// <summary>
        /// The lookup ignores case using invariant-culture rules; an unknown name yields null.
        /// </summary>
        public AttributeDimension AttributeByUniqueName(string uniqueName)
        {
            Contract.RequiresNotNull(attributesByUniqueName, "attributesByUniqueName" + " is null because AttributesUpdated has not been called.");
            attributesByUniqueName.TryGetValue(uniqueName, out var dim);

            return dim;
        }

        /// <summary>
        /// Get the dimension that the <see cref="UserDefinedFilter"/> or other things are filtered against.
        /// An example is the report builder: when adding a there is an inherent Where in the query with the
        /// <see cref="UserDefinedFilter"/>.
        /// 
        /// The selection of this can break or make a query. For example, for a <see cref="DataDimension"/>,
        /// this has to go to the <see cref="CodeAttributeDimension"/>'s database table for proper filtering if
        /// the <see cref="CodeAttributeDimension"/> doesn't have a caption on that same database table.  If 
        /// that caption is on the same database table, then you do both filtering on the <see cref="CodeAttributeDimension"/>
        /// and the captions do show up properly as well.
        /// </summary>
        /// <returns></returns>
        public override Dimension SelectionDimension()
        {
            return CodeAttributeDimension;
        }

        /// <summary>
        /// Only in cases where a Dimension spans multiple database tables (e.g. DataDimension.KeyColumns with CodeAttributeDimension
        /// defined) do the two objects disagree on the answer to this function. Otherwise they are the same and one is what the other
        /// returns.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Dimension> StorageDimensions()
        {
            // Results are returned in this order: the dimension itself, the code attribute, the
            // caption attribute, then the key columns.
            UniqueList<Dimension> returnValue = new UniqueList<Dimension>();

            returnValue.Add(this);

            returnValue.Add(CodeAttributeDimension);
            returnValue.Add(CaptionAttributeDimension);

            foreach (ColumnAttributeDimension keyCol in KeyColumns)
            {
                returnValue.Add(keyCol);
            }

            return returnValue;
        }

        public string CreateChildUniqueName(Variant codeValue, IEnumerable<AttributeMember> keyValues)
        {
            Contract.RequiresNotNull(keyValues, nameof(keyValues));
            return CreateChildUniqueName(codeValue, keyValues.Select(a => a.CodeValue));
        }

        /// <summary>
        /// Key values are joined with "_": keys 10 and "A" on "[Sales]" give "[Sales].[10_A]". When
        /// the joined text is empty, the code value is used instead: no keys and code 7 give
        /// "[Sales].[7]". A single empty-string key also falls back to the code.
        /// </summary>
        public string CreateChildUniqueName(Variant codeValue, IEnumerable<Variant> keyValues)
        {
            Contract.RequiresNotNull(keyValues, nameof(keyValues));

            StringBuilder name = new StringBuilder();

            string delimiter = string.Empty;
            foreach (Variant value in keyValues)
            {
                name.Append(delimiter);
                name.Append(value.GetValueAsString());

                delimiter = "_";
            }

            if (name.Length == 0)
            {
                name.Append(codeValue.GetValueAsString());
            }

            return CreateChildUniqueName(name.ToString());
        }

        /// <summary>
        /// The injected attributes are cloned and re-parented to this dimension, then appended
        /// after the existing attributes. Assigning Attributes rebuilds the index. Empty input
        /// leaves Attributes and the index untouched.
        /// </summary>
        public void InjectAttributes(IEnumerable<InjectedAttributeDimension> injectedAttributes)
        {
            Contract.RequiresNotNull(injectedAttributes, nameof(injectedAttributes));

            if (injectedAttributes.Any())
            {
                var clones = injectedAttributes.Select(a => a.Clone()).Cast<InjectedAttributeDimension>().ToList();
                clones.ForEach(c => c.ParentDimension = this);
                UniqueList<AttributeDimension> insert = new UniqueList<AttributeDimension>(this.Attributes);
                insert.AddRange(clones);
                Attributes = insert;
            }
        }

        public void AttributesUpdated()
        {
            // Builds the case-insensitive index from each attribute's UniqueName.
            attributesByUniqueName = Attributes.ToUniqueDictionary(dim => dim.UniqueName, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
