/*
 * Computes the next monthly run time of a scheduled workflow, either on chosen days of the month
 * or a set number of days before the month's last day. NextExecutionTime checks the enable/expiry
 * window in the base class, converts UTC now into the given time zone, dispatches on the stored
 * mode to one of two private calculators, and converts the local result back to UTC. Only the
 * hour, minute and second of the run time are used, and each mode reads only its own field.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Recurrance
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MonthlyInterval : RecurranceInterval
    {
        public enum MonthlyIntervalType
        {
            SpecificDays,
            DaysBeforeEndOfMonth
        }

        #region Properties
        /// <summary>
        /// The time of day that the execution should run.
        /// </summary>
        public DateTime TimeOfDayToRun { get => timeOfDayToRun; set { timeOfDayToRun = value;  } }

        public MonthlyIntervalType IntervalType { get => monthlyIntervalType; set { monthlyIntervalType = value; } }

        /// <summary>
        /// The values must be between 1 and 31
        /// </summary>
        public IEnumerable<int> DaysInMonthToRunOn
        {
            get => daysInMonthToRunOn;
            set
            {
                // Values are checked before the list is cleared, so a rejected set leaves the old
                // days in place; duplicates are kept.
                Contract.Requires<ArgumentOutOfRangeException>(value.All((d) => d >= 1 && d <= 31), "The days in the month to run on must be between 1 and 31");
                
                daysInMonthToRunOn.Clear();
                daysInMonthToRunOn.AddRange(value);
            }
        }

        public int DaysBeforeTheEndOfTheMonth
        {
            get => daysBeforeTheEndOfTheMonth;
            set
            {
                Contract.Requires<ArgumentOutOfRangeException>(value <= 31, "The days before the end of the month to run the workflow on must be less than the maximuim days in the month. (31)");
                daysBeforeTheEndOfTheMonth = value;
            }
        }
        #endregion

        #region JSON Properties
        [JsonProperty]
        private DateTime timeOfDayToRun;

        [JsonProperty]
        private MonthlyIntervalType monthlyIntervalType;

        //Only used in the SpecificDays mode
        [JsonProperty]
        private List<int> daysInMonthToRunOn = new List<int>();

        //Only used in the DaysBeforeEndOfMonth mode
        [JsonProperty]
        private int daysBeforeTheEndOfTheMonth;
        #endregion

        public override DateTime? NextExecutionTime(DateTime workflowEnabledTime, DateTime workflowExpiryTime, TimeZoneInfo timeZone)
        {
            DateTime? nextExecutionTime = null;

            if (IsNowInRange(workflowEnabledTime, workflowExpiryTime))
            {
                var now = UtcNow.ConvertUtcToTimeZone(timeZone);
                switch (monthlyIntervalType)
                {
                    case MonthlyIntervalType.SpecificDays:
                        nextExecutionTime = CalculateNextSpecificDateExecutionTime(now);

                        break;
                    case MonthlyIntervalType.DaysBeforeEndOfMonth:
                        nextExecutionTime = CalculateNextDayBeforeTheEndOfMonthExecutionTime(now);

                        break;

                    default:
                        throw new NotImplementedException($"Unknown interval type: {monthlyIntervalType}.");
                }
            }

            return nextExecutionTime.HasValue
                ? (DateTime?)nextExecutionTime.Value.ConvertToUtc(timeZone)
                : null;
        }

        public override object Clone()
        {
            MonthlyInterval copy = (MonthlyInterval)base.Clone();
            // MemberwiseClone would leave both objects sharing one list, so the copy gets its own.
            copy.daysInMonthToRunOn = new List<int>(this.daysInMonthToRunOn);
            return copy;
        }

        #region Calculation methods
        private DateTime? CalculateNextDayBeforeTheEndOfMonthExecutionTime(DateTime now)
        {
            DateTime? executionTime = null;

            // First of this month at the run time, plus one month, minus one day is this month's
            // last day; e.g. now 20 April, offset 3, 08:00 gives 30 April, then 27 April 08:00,
            // which is returned because it is not before now.
            DateTime start = new DateTime(now.Year, now.Month, 1, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second);
            start = start.AddMonths(1);
            DateTime end = start.AddDays(-1);

            DateTime possibleExecutionTime = end.AddDays(daysBeforeTheEndOfTheMonth * -1);
            // Once that time has passed, the same steps from two months ahead give next month's
            // last day minus the offset; e.g. now 28 April yields 31 May, then 28 May.
            if (possibleExecutionTime < now)
            {
                start = new DateTime(now.Year, now.Month, 1, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second);
                start = start.AddMonths(2);
                executionTime = start.AddDays(-1).AddDays(daysBeforeTheEndOfTheMonth * -1);
            }
            else
            {
                executionTime = possibleExecutionTime;
            }

            return executionTime;
        }

        private DateTime? CalculateNextSpecificDateExecutionTime(DateTime now)
        {
            DateTime? executionTime = null;

            // With no days configured the method returns null.
            if (daysInMonthToRunOn.Any())
            {
                var days = daysInMonthToRunOn.OrderBy(d => d);
                int day = 0;

                // After today's run time only later days qualify; at or before it, today still
                // counts. FirstOrDefault yields 0 when no listed day remains.
                if (now.TimeOfDay > timeOfDayToRun.TimeOfDay)
                {
                    day = days.FirstOrDefault(d => d > now.Day);
                }
                else
                {
                    day = days.FirstOrDefault(d => d >= now.Day);
                }

                Contract.Requires<ArgumentOutOfRangeException>(day <= 31, "Scheduled days in month to run on cannot be greater than 31");

                // Rolls over when nothing remains this month or the day does not exist in it. E.g.
                // days {5, 31}, now 10 February after the run time: 31 is picked, February is too
                // short, so day 5 is taken and the loop reaches March, giving 5 March. The loop
                // skips months too short for the day, so a lone 31 lands on the next 31-day month.
                if (day == 0 || (day > DateTime.DaysInMonth(now.Year, now.Month)))
                {
                    //we need to work out the next significant date going forwards.  
                    day = days.First(); //We need to rollover. Possibly to a 31 day month.
                    var month = new DateTime(now.Year, now.Month, 1);
                    do
                    {
                        month = month.AddMonths(1);

                    } while (day > DateTime.DaysInMonth(month.Year, month.Month));

                    executionTime = new DateTime(month.Year, month.Month, day, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second);
                }
                else
                {
                    executionTime = new DateTime(now.Year, now.Month, day, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second);
                }
            }

            return executionTime;
        }
        #endregion
    }
}
