/*
 * Defines the base class for column formats and a registry that finds them. A DataFormat equals
 * another only when both have the same runtime type, and subclasses add their own field checks on
 * top; the constant hash fits that type-only equality. DataFormatCollection builds one prototype
 * of each concrete DataFormat class in its own assembly, indexes them by the column types their
 * DataType attributes name, and hands out clones so callers can change settings without touching
 * the prototypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Contracts;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DataFormat
        : ICloneable
    {
        public abstract void CopyFrom(DataFormat other);

        public virtual string DotNetFormatString
        {
            get;
        }

        public virtual string ExcelFormatString
        {
            get;
        }

        public virtual string Description
        {
            get; protected set;
        }

        public virtual string Example
        {
            get;
        }

        public virtual string Category
        {
            get; protected set;
        }

        public virtual bool IncludesPercentage
        {
            get
            {
                return false;
            }
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: reference fields such as the starting-code lists stay
            // shared between the clone and the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Does nothing here; NumericDataFormat overrides it to fill settings still marked Inherit.
        /// </summary>
        public virtual void Merge(DataFormat other)
        {
        }

        public IEnumerable<Type> DataTypes()
        {
            var value = new List<Type>();
            // Passing true also returns DataType attributes declared on base classes when the
            // attribute type allows inheritance.
            foreach (DataTypeAttribute dataType in GetType().GetCustomAttributes(typeof(DataTypeAttribute), true).Cast<DataTypeAttribute>())
            {
                value.Add(dataType.DataType);
            }

            return value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (GetType() != obj.GetType())
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode ()
        {
            return 1;
        }

        protected DataFormat()
        {
        }
    }



    public class DataFormatCollection
    {
        public IEnumerable<DataFormat> Formats
        {
            get
            {
                return dataFormats.Select(d => (DataFormat)d.Clone());
            }
        }

        private List<DataFormat> dataFormats = new List<DataFormat>();
        private Collections.Dictionaries.MultiValueDictionary<Type, DataFormat> dataFormatsByDataType =
            new Collections.Dictionaries.MultiValueDictionary<Type, DataFormat>();

        public DataFormatCollection()
        {
            var types = GetType().Assembly.GetTypes();
            var dataFormatType = typeof(DataFormat);

            foreach (Type type in types)
            {
                // Abstract classes such as DateTimeDataFormat are skipped; each remaining class
                // needs a public parameterless constructor or Activator.CreateInstance throws.
                if (!type.IsAbstract && dataFormatType.IsAssignableFrom(type))
                {
                    dataFormats.Add((DataFormat)Activator.CreateInstance(type));
                }
            }

            foreach (DataFormat dataFormat in dataFormats)
            {
                foreach (var type in dataFormat.DataTypes())
                {
                    dataFormatsByDataType.Add(type, dataFormat);
                }
            }
        }

        public IEnumerable<DataFormat> DataFormatsForType(Type type)
        {
            Contract.RequiresNotNull(type, "type");
            // A null lookup result is treated below as no formats for the type.
            var dataFormats = dataFormatsByDataType[type];

            if (dataFormats == null)
            {
                dataFormats = Enumerable.Empty<DataFormat>();
            }

            // Select is lazy, so each enumeration of the result makes new clones.
            return dataFormats.Select(d => (DataFormat)d.Clone());
        }
    }
}
