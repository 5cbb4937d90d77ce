using QuasaRia.Core.Contracts;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Scheduler.Helpers
{
    /// <summary>
    /// Forces JSON serialization to mark dates which are serialized.
    /// </summary>
    public class DateTimeKindUTCConverter : JsonConverter
    {
        private readonly Type dateTimeType = typeof(DateTime);

        /// <inheritdoc/>
        public override bool CanConvert(Type objectType) => objectType == dateTimeType;

        /// <inheritdoc/>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null token has no value and fails here rather than producing a date.
            Contract.RequiresNotNull(reader.Value, "Value");

            // Ensure we are dealing with DateTimes only.
            Contract.Requires<InvalidCastException>(
                reader.Value.GetType() == dateTimeType,
                "Expected " + dateTimeType.FullName + " type.");

            // Relies on the reader having already parsed the token as a DateTime.
            DateTime date = (DateTime)reader.Value;

            // Local values are converted to UTC; unspecified values keep their clock value and
            // are only relabelled as UTC. Example: 09:00 Unspecified becomes 09:00 Utc.
            if (date.Kind != DateTimeKind.Utc)
            {
                date = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            return date;
        }

        /// <inheritdoc/>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Written as is; the Kind is not changed on output.
            writer.WriteValue((DateTime)value);
        }
    }
}
