/*
 * Base for dimensions whose members are built straight from a code value, each member getting a
 * unique name derived from that value under this dimension. Member creation first converts the
 * code to the dimension's variant type and falls back to its string text. Non-database members go
 * through the same creation path and then have the database flag cleared.
 */
#region

using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    public abstract class AttributeDimension : Dimension
    {
        public Dimension ParentDimension { get; set; }

        public string ColumnName => NameUtils.ToName(UniqueName);

        public AttributeDimension()
        {
            // Only the code column is selected by default; subclasses that also carry captions
            // replace this array in their own constructors.
            SelectionColumns = new[] { CodeSelectionColumn };
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            AttributeDimension att = (AttributeDimension)other;
            ParentDimension = att.ParentDimension;
            DataSourceDataType = att.DataSourceDataType;
        }

        /// <summary>
        /// The caption argument is ignored here; the member is built from the code alone and then
        /// marked as not coming from the database.
        /// </summary>
        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            var member = CreateMember(codeValue);
            member.IsDatabaseMember = false;
            return member;
        }

        public override bool CanCreateNonDataSourceMemberByDefault() => true;

        public virtual AttributeMember CreateMember(Variant codeValue) => CreateMember<AttributeMember>(codeValue);

        public virtual T CreateMember<T>(Variant codeValue)
            where T : AttributeMember
        {
            Contract.RequiresNotNull(codeValue, nameof(codeValue));
            T result = Activator.CreateInstance<T>();
            result.Dimension = this;
            // When conversion to the dimension's variant type fails, the code's string text is
            // used instead, so creation still goes ahead.
            if (!codeValue.TryConvert(result.Dimension.VariantType, out dynamic codeValueInCorrectType))
            {
                codeValueInCorrectType = codeValue.GetValueAsString();
            }

            if (codeValueInCorrectType == null)
            {
                throw new NullReferenceException(string.Format(
                    "The codeValueInCorrectType was null after trying to convert to it's VariantType. Dimension VariantType:{0} CodeValue:{1}",
                    result.Dimension.VariantType, codeValue));
            }

            // Both the unique name and the stored code use the converted value rather than the raw
            // input.
            result.UniqueName = CreateChildUniqueName(codeValueInCorrectType);
            result.CodeValue = new Variant(codeValueInCorrectType);
            return result;
        }
    }
}
