/*
 * Describes one report column as an OLAP tuple plus per-column settings: ordinal, sort order and a
 * hidden flag. It also turns the column into a ColumnHeader for results. Identity rests on the
 * Guid Id alone: Equals, ==, GetHashCode and CompareTo all compare Id, and Clone keeps the Id, so
 * a clone equals its source. Visibility combines the serialized hidden flag with the runtime
 * out-of-range flag, which ResetNonPersistables recomputes after loading. ResetNonPersistables
 * also moves the obsolete Visible value into hidden once, guarded by visibleFlagUpgraded, which is
 * persisted and set true whenever the column is serialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Reports.Olap.Columns
{
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("Ordinal = {Ordinal}, Visible = {ColumnVisible}, Tuple = {Tuple.ElementUniqueNames}")]
    public class ColumnDefinition : ICloneable, IComparable<ColumnDefinition>, IPersistable
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        bool hidden;

        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public bool ColumnVisible
        {
            // The column shows only when it is not hidden and none of its related variable members
            // resolved out of range; either condition alone hides it.
            get { return !hidden && !ColumnHasOutOfRangeVariable; }
        }

        [JsonProperty]
        public Guid Id { get; private set; } = System.Guid.NewGuid();

        [JsonProperty]
        public int Ordinal { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// Still serialized so older saved columns can be read; ResetNonPersistables copies its
        /// inverse into hidden when visibleFlagUpgraded is false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [Obsolete("Use ColumnVisible instead.")]
        public bool Visible { get; set; } = true;

        public ColumnType ColumnType
        {
            get { return GetColumnType(); }
        }

        /// <summary>
        /// Not serialized; it is recomputed from the tuple by ResetNonPersistables and by
        /// ColumnDefinitionCollection.UpdateVariables.
        /// </summary>
        public bool ColumnHasOutOfRangeVariable { get; set; } = false;

        [JsonProperty]
        public OlapTuple Tuple { get; set; } = new OlapTuple();

        public void AddOlapElement(OlapElement element)
        {
            Tuple.Add(element);
        }

        public void AddOlapElements(IEnumerable<OlapElement> elements)
        {
            Tuple.AddRange(elements);
        }

        public ColumnHeader ToColumnHeader(System.Collections.Generic.Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            // Only Value columns, whose tuple contains a Member, produce value cells; measures,
            // attribute and data dimension columns produce labels.
            CellType cellType = ColumnType == ColumnType.Value ? CellType.Value : CellType.Label;
            var tupleCaption = CaptionsPlugin.DefaultTupleCaption(Tuple, memberCaptions);

            var result = new ColumnHeader()
            {
                Caption = tupleCaption,
                ColumnDefinitionId = Id,
                CellType = cellType,
                // Missing years for the data will cause visible to be false, so we need to look at un desired visible.
                Visible = ColumnVisible,
                ColumnType = ColumnType,
            };

            result.AddOlapElements(Tuple);

            return result;
        }

        public object Clone()
        {
            // MemberwiseClone copies every field, including Id and both flags, but would share the
            // tuple; a new OlapTuple holding the same elements lets the clone's tuple change apart
            // from the original.
            var clonedColumn = (ColumnDefinition)MemberwiseClone();
            clonedColumn.Tuple = new OlapTuple();
            clonedColumn.Tuple.AddRange(Tuple);
            return clonedColumn;
        }

        public override bool Equals(object obj)
        {
            var result = false;
            var thisColumn = obj as ColumnDefinition;
            // A null or non-ColumnDefinition argument gives false; this != runs the overloaded
            // operator, which tests null by reference and so does not call back into Equals.
            if (thisColumn != default(ColumnDefinition))
            {
                result = this.Id == thisColumn.Id;
            }

            return result;
        }

        public static bool operator ==(ColumnDefinition first, ColumnDefinition second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null)) return false;
            return first.Equals(second);
        }

        public static bool operator !=(ColumnDefinition first, ColumnDefinition second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public int CompareTo(ColumnDefinition other)
        {
            // A null other sorts after this column; otherwise the order follows the Guid, not the
            // Ordinal, so sorting with CompareTo does not give display order.
            if (other == default(ColumnDefinition))
            {
                return -1;
            }

            return this.Id.CompareTo(other.Id);
        }

        public bool CanChangeMemberCaption()
        {
            // Returns true only for a single-element tuple whose element is a DataDimension; a
            // two-element tuple returns false.
            var result = Tuple.Count() == 1;
            if (result)
            {
                result = Tuple.First() as DataDimension != default(DataDimension);
            }

            return result;
        }
        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            OlapResetNonPersistablesEventArgs oArgs = (OlapResetNonPersistablesEventArgs)args;
            var report = oArgs.Report;
            string message = "Unable to load column {0} due to missing element {1}.  The column will be removed.";
            // A false result means an element could not be restored, and
            // ColumnDefinitionCollection.ResetNonPersistables then drops the column; the message
            // has placeholders for the column and the missing element.
            var result = Tuple.ResetNonPersistables(oArgs, true, message);
            ColumnHasOutOfRangeVariable = Tuple.OfType<RelatedMemberVariableMember>()
                .Any(m => m.EffectiveMember is RelatedVariableOutOfRangeMember);

            // Runs once per column: an older save has visibleFlagUpgraded false, so Visible =
            // false becomes Hidden = true; later loads keep hidden as saved.
            if (!visibleFlagUpgraded)
            {
                this.Hidden = !Visible;
                visibleFlagUpgraded = true;
            }
            return result;
        }

        public override string ToString()
        {
            return Tuple.ToString();
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        bool visibleFlagUpgraded = false;

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            visibleFlagUpgraded = true;
        }

        ColumnType GetColumnType()
        {
            // Example: [MeasuresDimension, AttributeDimension] yields AttributeDimension, since
            // the last dimension type seen wins. [AttributeDimension, Member] yields Value, since
            // a Member returns at once. An empty tuple stays DataDimension.
            ColumnType columnType = ColumnType.DataDimension;
            foreach (var tupleElement in Tuple)
            {
                if (tupleElement is Member)
                {
                    return ColumnType.Value;
                }
                else if (tupleElement is MeasuresDimension)
                {
                    columnType = ColumnType.MeasuresDimension;
                }
                else if (tupleElement is AttributeDimension)
                {
                    columnType = ColumnType.AttributeDimension;
                }
            }

            return columnType;
        }
    }
}
