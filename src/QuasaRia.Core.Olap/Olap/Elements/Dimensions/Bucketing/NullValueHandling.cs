/*
 * Chooses whether null values go into the first bucket, the last bucket or none; the Description
 * attributes give display text.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing
{
    public enum NullValueHandling
    {
        [Description("Include in First Bucket")]
        IncludeInFirstBucket,
        [Description("Include in Last Bucket")]
        IncludeInLastBucket,
        [Description("Exclude From All Buckets")]
        Exclude,
    }
}
