using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.GenericClasses;
namespace QuasaRia.Core.Catalog.NonSerializedObjects.Attributes
{
    /// <summary>
    /// Runtime attribute built from one or more column sources.
    /// </summary>
    [DebuggerDisplay("{UniqueName}")]
    public class Attribute:CatalogObject,ICloneable
    {

        public string Caption { get; set; }
        public List<ColumnSource> Sources { get;private set; } = new List<ColumnSource>();
        public Dimension Dimension { get; set; }
        public string UniqueName { get; set; } // this will only be guaranteed to contain a valid value after it has been added to the cube and the cube's ResetNonPersistables has been run - i.e. it is initialised at run-time
        /// <summary>
        /// The type is worked out again from Sources on every read; nothing is cached.
        /// </summary>
        public System.Type DataType
        {
            get
            {
                Type type;
                VariantType variantType;
                CalculateTypes(out type,out variantType);
                return type;
            }
        }
        
        /// <summary>
        /// Uses the same rules as DataType, so both always agree.
        /// </summary>
        public VariantType VariantType
        {
            get
            {
                Type type;
                VariantType variantType;
                CalculateTypes(out type,out variantType);
                return variantType;
            }
        }

        public bool IsVisible { get; set; } = true;

        public Attribute()
        {
        }

        /// <summary>
        /// A null source throws at once rather than leaving a null entry in Sources.
        /// </summary>
        public Attribute(ColumnSource source)
        {
            Contract.RequiresNotNull(source,nameof(source));
            Sources.Add(source);
        }

        public Attribute(IEnumerable<ColumnSource> sources)
        {
            Contract.RequiresNotNull(sources,nameof(sources));
            Sources.AddRange(sources);
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider,object state)
        {
        }

        public virtual object Clone()
        {
            var result = (Attribute)MemberwiseClone();
            // Sources are cloned so edits on the copy do not reach the original; Dimension is
            // still shared.
            result.Sources = new List<ColumnSource>(Sources.Select(s => (ColumnSource)s.Clone()));
            return result;
        }

        /// <summary>
        /// Works out one shared type for all sources, checking in order: a single type, then
        /// string, decimal, DateTime and finally the first column's type. Sources with no column
        /// are skipped. If none has a column, the result is string.
        /// </summary>
        private void CalculateTypes(out Type type,out VariantType variantType)
        {
            type=typeof(string);
            variantType=VariantType.String;
            Type stringDataType = typeof(string);
            Type decimalDataType = typeof(decimal);
            // These are deferred queries, so every Count, Any and First below runs over Sources
            // again.
            var distinctDataTypes = Sources.Where(s => s.Column != null).Select(s => s.Column.DataSourceDataType).Distinct(); // could have a mixture of string and nulls for example
            var distinctVariantTypes = Sources.Where(s => s.Column != null).Select(s => s.Column.VariantType).Distinct();
            // Example: sources of int, int and a source with no column give int.
            if(distinctDataTypes.Count()==1) // only one source and/or multiple sources of the same data type
            {
                type=distinctDataTypes.First();
                // Data type and variant type are de-duplicated separately, so this pairs the
                // single data type with whichever variant type comes first.
                variantType=distinctVariantTypes.First(); // only one source and/or multiple sources of the same data type
                return;
            }
            else if(distinctDataTypes.Any(t => t==stringDataType))
            {
                type=stringDataType;
                variantType=VariantType.String;
                return;
            }
            else if(distinctDataTypes.Any(t => t==decimalDataType))
            {
                type=decimalDataType;
                variantType=VariantType.Decimal;
                return;
            }
            else if(distinctVariantTypes.Any(t => t==VariantType.DateTime)) // this is needed because the byte[] is storing dates differently to the other 3
            {
                type=typeof(DateTime);
                variantType=VariantType.DateTime;
                return;
            }
            else if(distinctDataTypes.Any()) // only other option is byte[] but there could be non column sources too
            {
                var fc = Sources.First(s => s.Column != null);
                type=fc.Column.DataSourceDataType;
                variantType=fc.Column.VariantType;
                return;
            }
        }
    }
}
