/*
 * Represents a named constant variable that is stored as a library object with its own serialized
 * Guid. Its caption is its name, and setting Name writes a bracketed UniqueName. Values default to
 * the decimal data source type with a Double variant type. Members it creates start with a zero or
 * empty value that depends on the data source type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Library;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ConstantVariableDimension : VariableDimension, ILibraryObject
    {
        [JsonProperty]
        private Guid id = Guid.NewGuid();
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public override string Name
        {
            get { return base.Name; }
            // Setting Name goes through UniqueName with square brackets ensured; null clears
            // UniqueName.
            set { UniqueName = value != null ? value.EnsureSquareBrackets() : null; }
        }

        public virtual IEnumerable<string> RequiredDimensions
        {
            get { return Enumerable.Empty<string>(); }
        }

        public override string Caption
        {
            get
            {
                return Name;
            }

            set
            {
                // ignore - do nothing
            }
        }

        public ConstantVariableDimension()
        {
            DataSourceDataType = typeof(decimal);
            VariantType = VariantType.Double;
        }

        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            // A boxed integer zero unless the data source type is string, in which case the
            // default is an empty string. The captionValue argument is not used.
            object defaultValue = 0;
            if (DataSourceDataType == typeof(string))
            {
                defaultValue = string.Empty;
            }
            return new ConstantVariableMember()
            {
                CodeValue = codeValue,
                UniqueName = CreateChildUniqueName(codeValue.GetValueAsString()),
                Dimension = this,
                IsDatabaseMember = false,
                Value = new Variant(defaultValue)
            };
        }

        public void RegenerateLibraryObjectId()
        {
            // Used when a copy must count as a distinct library object.
            this.id = Guid.NewGuid();
        }
    }
}
