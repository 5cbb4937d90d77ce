/*
 * Describes a one-off run: the date comes from ExecutionDate and the clock time from
 * TimeOfDayToRun, read as wall-clock time in the caller's time zone and returned as UTC only while
 * that moment is still ahead and inside the workflow window.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Scheduler.Recurrance
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SingleExecution : RecurranceInterval
    {
        #region Properties
        public DateTime ExecutionDate
        {
            get => executionDate;
            set
            {
                // Only UTC kind is refused, because the date is combined with the run time and
                // converted from the supplied zone.
                Contract.Requires<ArgumentException>(value.Kind != DateTimeKind.Utc, "The value must not be of DateTimeKind UTC.");
                executionDate = value;
            }
        }

        /// <summary>
        /// The time of day that the execution should run.
        /// </summary>
        public DateTime TimeOfDayToRun { get => timeOfDayToRun; set { timeOfDayToRun = value; } }
        #endregion

        #region JSON Properties
        [JsonProperty]
        private DateTime executionDate;

        [JsonProperty]
        private DateTime timeOfDayToRun;
        #endregion

        public override DateTime? NextExecutionTime(DateTime startTime, DateTime endTime, TimeZoneInfo timeZone)
        {
            DateTime? nextTime = null;
            if (IsNowInRange(startTime, endTime))
            {
                var now = UtcNow.ConvertUtcToTimeZone(timeZone);
                DateTime executionTime = new DateTime(executionDate.Year, executionDate.Month, executionDate.Day, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second, DateTimeKind.Unspecified);
                // A run time equal to now still counts; once it has passed, the method returns
                // null on every later call.
                if (executionTime >= now)
                {
                    nextTime = executionTime.ConvertToUtc(timeZone);
                }
            }
            return nextTime;
        }
    }
}
