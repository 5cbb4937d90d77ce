using QuasaRia.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Recurrance
{
    [JsonObject(MemberSerialization.OptIn)]
    public class YearlyInterval : RecurranceInterval
    {
        public YearlyInterval()
        {
        }

        /// <summary>
        /// Gets or sets the time at which WorkFlow Execution should Happen
        /// </summary>
        [JsonProperty]
        private DateTime timeOfDayToRun;

        /// <summary>
        /// Gets or sets the time at which WorkFlow Execution should Happen
        /// </summary>
        public DateTime TimeOfDayToRun
        {
            get => timeOfDayToRun;
            set => timeOfDayToRun = value;
        }

        /// <summary>
        /// Stores a list of dates of the year when the <see cref="Recurrance.YearlyInterval"/> is valid.
        /// (Note: The Year of the underlying dates is ignored as are the time components)
        /// </summary>
        [JsonProperty]
        private List<DateTime> dates = new List<DateTime>();

        /// <summary>
        /// Gets the collection of dates between workFlowEnabledTime and workFlowExpiryTime on which the workflow will be run.
        /// </summary>
        public IEnumerable<DateTime> Dates => dates;

        /// <summary>
        /// Calculates the <see cref="NextExecutionTime(DateTime, DateTime, TimeZoneInfo)"/> of the workflow.
        /// </summary>
        /// <param name="workflowEnabledTime">The earliest possible time for a workflow run to occur.</param>
        /// <param name="workflowExpiryTime">The latest time a workflow run is allowed to occur.</param>
        /// <param name="timeZone">The time zone to which to convert the run time.</param>
        /// <returns>A nullable <see cref="System.DateTime"/> containing the next execution time.</returns>
        public override DateTime? NextExecutionTime(DateTime workflowEnabledTime, DateTime workflowExpiryTime, TimeZoneInfo timeZone)
        {
            DateTime? nextExecutionTime = null;

            // Returns null when the current time is outside the enabled/expiry range or when no
            // dates are stored.
            if (IsNowInRange(workflowEnabledTime, workflowExpiryTime) && dates.Any())
            {
                // Comparisons are made in local wall-clock time of the given zone, so the year and
                // the "already passed" check follow that zone, not UTC.
                DateTime currentTimeInSetTimeZone = UtcNow.ConvertUtcToTimeZone(timeZone);
                int yearNow = currentTimeInSetTimeZone.Year;

                List<DateTime> datesOfTheYear = new List<DateTime>();
                foreach (DateTime date in dates)
                {
                    try
                    {
                        // Only month and day of each stored date are used; the time comes from
                        // TimeOfDayToRun, so the stored year and time are ignored.
                        DateTime scheduleDate = new DateTime(yearNow, date.Month, date.Day, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second, DateTimeKind.Unspecified);
                        // A date still ahead today is kept this year; one already passed moves to
                        // next year. Example: now 10 Mar, stored 5 Mar becomes 5 Mar next year.
                        if (scheduleDate >= currentTimeInSetTimeZone)
                        {
                            datesOfTheYear.Add(scheduleDate);
                        }
                        else
                        {
                            // AddYears on 29 Feb gives 28 Feb in a non-leap following year.
                            datesOfTheYear.Add(scheduleDate.AddYears(1));
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        /*
                         * This try/catch is here because we could be potentially on a leap year and setting the time
                         * for a workflow to run on a leap year through the GUI and then running a workflow
                         * in a non leap year will result in an exception so we just need to catch it and move on to
                         * the next day/month combo.
                         */
                        continue;
                    }
                }

                // If every stored date threw (only 29 Feb in a non-leap year) the list is empty
                // and there is no next run.
                if (datesOfTheYear.Any())
                {
                    DateTime sortedDates = datesOfTheYear.OrderBy(d => d).First();
                    nextExecutionTime = sortedDates.ConvertToUtc(timeZone);
                }
            }

            return nextExecutionTime;
        }

        /// <summary>
        /// Clones the <see cref="YearlyInterval"/>
        /// </summary>
        /// <returns>A copy of itself</returns>
        public override object Clone()
        {
            YearlyInterval result = (YearlyInterval)base.Clone();
            // The list is copied so the clone and the original do not share the dates collection.
            result.dates = new List<DateTime>(dates);
            return result;
        }

        /// <summary>
        /// Replaces all stored dates; year 2000 is used because it is a leap year, so 29 Feb can be
        /// stored.
        /// </summary>
        public void SetDates(IEnumerable<DateTime> datesInYear)
        {
            dates = new List<DateTime>();

            foreach (DateTime date in datesInYear)
            {
                // Year and time are normalised away; only month and day matter when computing
                // runs.
                dates.Add(new DateTime(2000, date.Month, date.Day, 12, 0, 0, DateTimeKind.Unspecified));
            }
        }
    }
}
