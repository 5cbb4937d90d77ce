/*
 * Adds a measure group name and caption to a runtime attribute; each constructor hands its sources
 * to the base class unchanged, so type resolution and cloning behave as for any other attribute.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups
{
    /// <summary>
    /// An attribute that belongs to a measure group rather than a dimension.
    /// </summary>
    public class MeasureGroupAttribute:Attribute
    {
        public string MeasureGroupName { get; set; }
        public string MeasureGroupCaption { get; set; }

        public MeasureGroupAttribute():base()
        {
        }

        public MeasureGroupAttribute(ColumnSource source) : base(source)
        {
        }

        /// <summary>
        /// A null sequence is rejected by the base constructor.
        /// </summary>
        public MeasureGroupAttribute(IEnumerable<ColumnSource> sources) : base(sources)
        {
        }
    }
}
