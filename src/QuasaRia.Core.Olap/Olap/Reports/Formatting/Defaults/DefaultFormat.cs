/*
 * Abstract base for the report-wide default formats, holding a format type, a format style and a
 * library identity. Clone copies the members and then deep-copies the style, and equality and
 * hashing use only the type and the style. The library-object members give fixed answers, apart
 * from regenerating the id. AvailableDataFormats asks the IoC container for decimal formats only
 * when the type is a value column or a planning input.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;

namespace QuasaRia.Core.Olap.Reports.Formatting.Defaults
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DefaultFormat : ICloneable, ILibraryObject
    {
        [JsonProperty]
        protected DefaultFormatType formatType;
        public DefaultFormatType FormatType
        {
            get
            {
                return formatType;
            }
            set
            {
                formatType = value;
            }
        }

        [JsonProperty]
        protected FormatStyle formatStyle = new FormatStyle();
        public FormatStyle FormatStyle
        {
            get
            {
                return formatStyle;
            }
            set
            {
                Contract.RequiresNotNull(value, nameof(value));

                formatStyle = value;
            }
        }


        /// <summary>
        /// Assigned once per construction and serialized, so a deserialized format keeps its stored
        /// id; the id takes no part in equality.
        /// </summary>
        [JsonProperty]
        private Guid id = Guid.NewGuid();
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public IEnumerable<string> RequiredDimensions
        {
            get
            {
                return Enumerable.Empty<string>();
            }
        }
        public string Name
        {
            get
            {
                // Derived from the FormatType enum: its description text is humanized to title
                // case, and assigning this property throws.
                return ((Enum)FormatType).ToDescription().Humanize(LetterCasing.Title);
            }
            set => throw new Exception("Bang!!");
        }

        public virtual Object Clone()
        {
            // MemberwiseClone copies the id too, so a clone shares Id with its source until
            // RegenerateLibraryObjectId is called on it.
            DefaultFormat clone = (DefaultFormat)MemberwiseClone();
            clone.formatStyle = (FormatStyle)formatStyle?.Clone();

            return clone;
        }

        public IEnumerable<DataFormat> AvailableDataFormats()
        {
            List<DataFormat> formats = new List<DataFormat>();

            if (FormatType == DefaultFormatType.ValueColumn || FormatType == DefaultFormatType.PlanningInput)
            {
                // The collection is resolved from the IoC container on each call, so the container
                // must be set up before this runs.
                DataFormatCollection dataFormatCollection = IocContainer.Instance.Get<DataFormatCollection>();
                formats.AddRange(dataFormatCollection.DataFormatsForType(typeof(Decimal)));
            }

            return formats;
        }

        public override Boolean Equals(Object obj)
        {
            // The exact runtime types must match, so a DefaultRowFormat never equals a
            // DefaultColumnFormat, and a null argument gives false.
            if (this.GetType() != obj?.GetType())
            {
                return false;
            }

            Boolean result = true;

            DefaultFormat other = obj as DefaultFormat;

            result &= formatType == other.formatType;
            result &= formatStyle == other.formatStyle;

            return result;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new Object[] { formatType, formatStyle }, 1);
        }

        public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
        {

        }

        public void RegenerateLibraryObjectId()
        {
            id = Guid.NewGuid();
        }

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }
    }
}
