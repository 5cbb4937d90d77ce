/*
 * A catalog measure is an aggregator applied to one or more column sources. ResetNonPersistables
 * fills in a missing caption and, when no sources are given, builds a single source from the
 * column attribute and the owning group's table. It also records the owning measure group, which
 * must be passed as state. Equality and hashing use only Name, and VariantType comes from the
 * first source whose column is resolved.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Data;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Column = {Column}, Aggregator = {Aggregator}, Caption = {Caption}")]
    public class Measure : CatalogObject, IEquatable<Measure>, ICloneable
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "column")]
        public string ColumnName { get; set; }
        [XmlAttribute(AttributeName = "aggregator")]
        public SetFunction Aggregator { get; set; }
        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// When the XML gives no sources, ResetNonPersistables adds one built from ColumnName.
        /// </summary>
        [XmlArray(ElementName = "Sources")]
        public List<ColumnSource> Sources { get; set; } = new List<ColumnSource>();

        /// <summary>
        /// Filled from the state measure group during ResetNonPersistables; not serialized.
        /// </summary>
        [XmlIgnore]
        public string MeasureGroupName { get; set; }
        [XmlIgnore]
        public string MeasureGroupCaption { get; set; }

        [XmlIgnore]
        public VariantType VariantType
        {
            get
            {
                // Decimal is used when no source has a resolved column; otherwise the first
                // resolved column decides the type.
                VariantType type = VariantType.Decimal;
                // Sources with a null Column are skipped; e.g. [unresolved, Int column] yields the
                // Int column's type.
                var source = this.Sources.FirstOrDefault(s => s.Column != null);
                if (source != null)
                {
                    type = source.Column.VariantType;
                }
                return type;
            }
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            if (String.IsNullOrWhiteSpace(this.Caption))
            {
                // Derives a title-cased caption from the name; e.g. "TotalSales" becomes "Total
                // Sales".
                this.Caption = this.Name.Humanize(LetterCasing.Title);
            }

            if (!this.Sources.Any())
            {
                if (string.IsNullOrWhiteSpace(ColumnName))
                    throw new CatalogValidationException("Where there are no sources for the measure, a column attribute is required.");
                // The type pattern also binds rmg, whose TableName supplies the table for the new
                // source.
                if (!(state is RelatableMeasureGroup rmg))
                    throw new CatalogValidationException("When there are no sources for the measure, the measure must be part of a RelatableMeasureGroup so that we can determine which table to select from.");
                // E.g. TableName "Sales" and column "Amount" give one source reading Sales.Amount.
                Sources.Add(new ColumnSource { CatalogTableName = rmg.TableName, ColumnName = ColumnName });
            }

            //  Tell the measure that it belongs to the measure group it is being processed with.
            MeasureGroup measureGroup = (MeasureGroup)state;
            MeasureGroupName = measureGroup.Name;
            MeasureGroupCaption = measureGroup.Caption;
        }

        #region IEquatable<Measure>

        /// <summary>
        /// Compares Name only, with ordinal, case-sensitive string equality, so same-named measures
        /// in different groups are equal.
        /// </summary>
        public bool Equals(Measure other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                return this.Name == other.Name;
            }
        }

        public override bool Equals(object obj) => Equals(obj as Measure);
        /// <summary>
        /// Hashes Name alone, matching Equals.
        /// </summary>
        public override int GetHashCode() => Utilities.HashCodeGenerator.Generate(new string[] { this.Name }, 1);
        public object Clone()
        {
            Measure clone = (Measure)MemberwiseClone();
            // MemberwiseClone shares the Sources list, so a new list of cloned sources is built to
            // keep the clone's edits away from the original.
            clone.Sources = new List<ColumnSource>(Sources.Select(s => (ColumnSource)s.Clone()));
            return clone;
        }

        #endregion
    }
}
