/*
 * Represents a level of a dimension. It holds a caption, a depth, an optional format and a
 * per-measure aggregation map in which measures without an entry use Sum. After a report is
 * loaded, ResetNonPersistables rebinds the level's dimension to the instance from the current
 * schema. When that dimension is gone, it adds a warning and reports failure. On its first run it
 * also repoints a column format's placement tuple at the dimension's null member, then passes the
 * reset on to the format.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Security;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
    /// <summary>
    /// Contains a level in a dimension or hierarchy.
    /// </summary>
    [JsonObject( MemberSerialization.OptIn ), DebuggerDisplay( "UniqueName = {UniqueName}, Depth = {Depth}, Visible = {Visible}" )]
    public class Level : OlapElement, IHasDimension, ICloneable {
        /// <summary>
        /// This is keyed by measure member. Measures without an entry fall back to Sum in
        /// GetAggregationForMeasureMember.
        /// </summary>
        [JsonProperty] private JsonSerializableDictionary<Member, Aggregation> measureAggregations = new JsonSerializableDictionary<Member, Aggregation>();
        [JsonProperty] private Format format;
        /// <summary>
        /// This flag is persisted, so the placement-tuple rewrite in ResetNonPersistables happens
        /// only once per saved level.
        /// </summary>
        [JsonProperty] private bool columnFormatMemberUpdated;

        /// <summary>
        /// Creates a new level.
        /// </summary>
        public Level()
            : base() {
        }

        /// <summary>
        /// Duplicates the level.
        /// </summary>
        /// <returns>A new copy of the level.</returns>
        public override object Clone() {
            var clone = (Level) base.Clone();
            // The clone gets its own dictionary instance built from the current entries, so
            // setting aggregations on the clone does not add or replace entries in the original.
            clone.measureAggregations = new JsonSerializableDictionary<Member, Aggregation>( measureAggregations );
            // The format is cloned when present; a null format stays null.
            clone.Format = (Format) this.Format?.Clone();
            return clone;
        }

        public override void SetCaptionOverride( string caption ) {
            // Unlike a hierarchy, a level stores the override directly as its caption.
            this.Caption = caption;
        }

        public Aggregation GetAggregationForMeasureMember( Member measureMember ) {
            Contract.RequiresNotNull( measureMember, "measureMember" );
            Contract.Assert( true, measureMember.Dimension is MeasuresDimension );
            // For example, a measure with no entry returns Sum. After
            // SetAggregationForMeasureMember(m, Average), m returns Average.
            Aggregation aggregation = Aggregation.Sum;
            if( measureAggregations.ContainsKey( measureMember ) ) {
                aggregation = measureAggregations[measureMember];
            }
            return aggregation;
        }

        public void SetAggregationForMeasureMember( Member measureMember, Aggregation aggregation ) {
            Contract.RequiresNotNull( measureMember, "measureMember" );
            Contract.Assert( true, measureMember.Dimension is MeasuresDimension );
            Contract.RequiresNotNull( aggregation, "aggregation" );
            // The indexer assignment replaces any aggregation already set for this measure.
            measureAggregations[measureMember] = aggregation;
        }

        [JsonProperty]
        public string Caption { get; set; }

        [JsonProperty]
        public Dimension Dimension { get; set; }

        [JsonProperty]
        public int Depth { get; set; }

        public Format Format {
            get {
                return format;
            }
            set {
                format = value;
            }
        }

        public virtual bool ResetNonPersistables( ResetNonPersistablesEventArgs args ) {
            bool ok = true;
            var olapArgs = (OlapResetNonPersistablesEventArgs) args;
            // The level's dimension is swapped for the instance the current schema reports.
            Dimension memberDimension = olapArgs.GetDimension( Dimension );
            if( memberDimension == null ) {
                // The old dimension is kept, a warning is recorded and the result becomes false,
                // but the format steps below still run.
                olapArgs.AddValidationMessage( Dimension.UniqueName + " is no longer available in the schema, the subtotal level for it will be removed.", Validation.ValidationLevel.Warning );
                ok = false;
            }
            else {
                Dimension = memberDimension;
            }
            // When the format is a ColumnFormat, its placement tuple is reduced to the single null
            // member of the resolved dimension.
            if( columnFormatMemberUpdated == false ) {
                ColumnFormat columnFormat = format as ColumnFormat;
                if( columnFormat != null ) {
                    columnFormat.PlacementTuple.Clear();
                    columnFormat.PlacementTuple.Add( NullMember.Get( memberDimension ) );
                }
                // The flag is set even when the format is not a ColumnFormat, so later resets skip
                // this step.
                columnFormatMemberUpdated = true;
            }
            if( Format != null ) {
                Format.ResetNonPersistables( args );
            }
            // The result is false only when the dimension could not be found in the schema.
            return ok;
        }
    }
}
