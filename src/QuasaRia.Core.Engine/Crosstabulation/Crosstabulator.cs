/*
 * Turns a cached consolidated figure for a tuple into a Variant, the step that subclasses share
 * when they build result cells. A missing figure becomes Variant.Null, and a measure typed as a
 * timespan is rebuilt from milliseconds.
 */
using System.Linq;

using QuasaRia.Core.Data;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;

namespace QuasaRia.Core.Engine.Crosstabulation
{
    using System;
    using QuasaRia.Core.Olap.Elements.Members;
    using QuasaRia.Core.Olap.Elements.Members.Data;

    internal abstract class Crosstabulator
    {
        protected Variant ValueForTuple(ConsolidatingTupleCache tupleCache, TypedOlapTuple<Member> tuple)
        {
            Variant value;
            // Asks the cache for the tuple's decimal figure. A null return leads to Variant.Null
            // below.
            decimal? cacheValue = tupleCache.ValueForTuple(tuple, true);
            if (cacheValue != null)
            {
                // Only the first MeasureMember in the tuple decides the type. A tuple with no
                // measure falls through to a plain decimal Variant.
                MeasureMember measure = tuple.OfType<MeasureMember>().FirstOrDefault();
                if (measure != null && measure.VariantType == VariantType.Timespan)
                {
                    // Timespans are pushed around as milliseconds which means we might end up dividing by miliseconds and things
                    // Convert to timespan here to make ops across timespans work
                    var dVal = Convert.ToDouble(cacheValue.Value);
                    // Example: a cached 90000 becomes a TimeSpan of 1 minute 30 seconds.
                    value = new Variant(TimeSpan.FromMilliseconds(dVal));
                }
                else
                {
                    value = new Variant(cacheValue.Value);
                }
            }
            else
            {
                value = Variant.Null;
            }

            return value;
        }
    }
}
