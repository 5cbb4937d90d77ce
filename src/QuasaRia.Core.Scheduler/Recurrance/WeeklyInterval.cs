/*
 * Computes the next weekly run time from seven per-day flags and a set of clock times.
 * NextExecutionTime checks the window, then, in the caller's time zone, picks the earliest listed
 * time not yet passed today. It keeps today if that day's flag is set and the time is still ahead,
 * and otherwise moves to the next enabled weekday at the earliest listed time, returning the
 * result as UTC. Times are stored through TimeComponent on a fixed date, so the list compares only
 * hour, minute and second. With no day enabled the result is null.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Recurrance
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WeeklyInterval : RecurranceInterval
    {
        #region Properties
        public bool RunOnSunday { get => runOnSunday; set { runOnSunday = value; } }
        public bool RunOnMonday { get => runOnMonday; set { runOnMonday = value; } }
        public bool RunOnTuesday { get => runOnTuesday; set { runOnTuesday = value; } }
        public bool RunOnWednesday { get => runOnWednesday; set { runOnWednesday = value; } }
        public bool RunOnThursday { get => runOnThursday; set { runOnThursday = value; } }
        public bool RunOnFriday { get => runOnFriday; set { runOnFriday = value; } }
        public bool RunOnSaturday { get => runOnSaturday; set { runOnSaturday = value; } }

        /// <summary>
        /// Returns the stored list itself rather than a copy.
        /// </summary>
        public IEnumerable<DateTime> TimesOfDayToRun => timesOfDayToRun;
        #endregion

        #region Json Proeprties
        [JsonProperty]
        private bool runOnSunday = false;

        [JsonProperty]
        private bool runOnMonday = false;

        [JsonProperty]
        private bool runOnTuesday = false;

        [JsonProperty]
        private bool runOnWednesday = false;

        [JsonProperty]
        private bool runOnThursday = false;

        [JsonProperty]
        private bool runOnFriday = false;

        [JsonProperty]
        private bool runOnSaturday = false;

        /// <summary>
        /// Only the time component should be used.
        /// </summary>
        [JsonProperty]
        private UniqueList<DateTime> timesOfDayToRun = new UniqueList<DateTime>();
        #endregion

        public override object Clone()
        {
            WeeklyInterval copy = (WeeklyInterval)base.Clone();
            // Gives the copy its own time list; MemberwiseClone would otherwise leave both sharing
            // one.
            copy.timesOfDayToRun = new UniqueList<DateTime>(timesOfDayToRun);
            return copy;
        }

        public void AddTimeOfDateToRun(DateTime timeOfDayToRun)
        {
            // Normalising onto a fixed date makes 08:00 on any date the same value, so adding or
            // removing 08:00 of any date refers to the same entry.
            timesOfDayToRun.Add(TimeComponent(timeOfDayToRun));
        }

        public bool RemoveTimeOfDateToRun(DateTime timeOfDayToRun)
        {
            return timesOfDayToRun.Remove(TimeComponent(timeOfDayToRun));
        }

        public void ClearTimes()
        {
            timesOfDayToRun.Clear();
        }

        public override DateTime? NextExecutionTime(DateTime workflowEnabledTime, DateTime workflowExpiryTime, TimeZoneInfo timeZone)
        {
            DateTime? nextTime = null;

            if (IsNowInRange(workflowEnabledTime, workflowExpiryTime))
            {
                // Pairs each weekday with its flag in DayOfWeek order, Sunday = 0 through Saturday
                // = 6, which the next-day search below relies on.
                List<KeyValuePair<DayOfWeek, bool>> days = new List<KeyValuePair<DayOfWeek, bool>>();
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Sunday, runOnSunday));
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Monday, runOnMonday));
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Tuesday, runOnTuesday));
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Wednesday, runOnWednesday));
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Thursday, runOnThursday));
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Friday, runOnFriday));
                days.Add(new KeyValuePair<DayOfWeek, bool>(DayOfWeek.Saturday, runOnSaturday));

                //Short circuit. No days checked.
                if (days.Any(d => d.Value))
                {
                    var nowInTimeZone = UtcNow.ConvertUtcToTimeZone(timeZone);
                    var dayOfWeekToday = nowInTimeZone.DayOfWeek;

                    //this is the time that the next day should/has run.
                    var ordered = timesOfDayToRun.OrderBy(t => t.TimeOfDay);
                    DateTime timeThatShouldBEingNow;

                    // Choosing today's time: the earliest listed time at or after now; failing
                    // that, the earliest time overall, which has already passed and forces a move
                    // to another day; with no times at all, 06:00 today.
                    if (ordered.Any(t => t.TimeOfDay >= nowInTimeZone.TimeOfDay))
                    {
                        timeThatShouldBEingNow = ordered.First(t => t.TimeOfDay >= nowInTimeZone.TimeOfDay);
                    }
                    else if (ordered.Any())
                    {
                        timeThatShouldBEingNow = ordered.First();
                    }
                    else
                    {
                        timeThatShouldBEingNow = new DateTime(nowInTimeZone.Year, nowInTimeZone.Month, nowInTimeZone.Day, 6, 0, 0);
                    }
                    //Get rid of the milliseconds and DateTimeKind so the below check works.
                    var possibleExecutionTime = new DateTime(nowInTimeZone.Year, nowInTimeZone.Month, nowInTimeZone.Day, timeThatShouldBEingNow.Hour, timeThatShouldBEingNow.Minute, timeThatShouldBEingNow.Second, DateTimeKind.Unspecified);

                    var currentDayEnabled = days.First(d => d.Key == dayOfWeekToday).Value;
                    // True when the chosen time lies before now truncated to minutes, so a time
                    // inside the current minute still counts as due today; e.g. now 08:00:40 with
                    // 08:00 as the earliest time keeps 08:00 today.
                    var execTimeFallsWithinTheScheduledTime = possibleExecutionTime.TimeOfDay < nowInTimeZone.TruncateToMinutes().TimeOfDay;

                    //If today is not enabled or today's time has already passed, find the next day after today to execute
                    if (!currentDayEnabled || execTimeFallsWithinTheScheduledTime)
                    {
                        int dayShift = 0;
                        // Finds the first enabled weekday later in the same week; DayOfWeek
                        // subtraction gives the shift, e.g. Tuesday (2) to Thursday (4) is 2 days.
                        Func<KeyValuePair<DayOfWeek, bool>, bool> nextDayFunc = (kvp) => kvp.Value && kvp.Key > dayOfWeekToday;

                        //Get the day of interest.
                        if (days.Any(nextDayFunc))
                        {
                            var nextDay = days.FirstOrDefault(nextDayFunc);
                            dayShift = nextDay.Key - dayOfWeekToday;

                        }
                        else
                        {
                            //We need to wrap around.
                            var day = days.First(kvp => kvp.Value);
                            // Wraps to the first enabled day of the next week: today Friday (5)
                            // and first enabled Monday (1) give 7 - (5 - 1) = 3 days; if only
                            // today is enabled, the shift is a full 7 days.
                            dayShift = 7 - (dayOfWeekToday - day.Key);
                        }

                        // When moving to another day, that day's earliest time is used.
                        if (ordered.Any())
                        {
                            var earliestTime = ordered.First();
                            // The time is reset before the shift is applied, so the date moves on
                            // from today while the time becomes the earliest listed one; with no
                            // times, the 06:00 default carries over.
                            possibleExecutionTime = new DateTime(nowInTimeZone.Year, nowInTimeZone.Month, nowInTimeZone.Day, earliestTime.Hour, earliestTime.Minute, earliestTime.Second, DateTimeKind.Unspecified);
                        }
                        possibleExecutionTime = possibleExecutionTime.AddDays(dayShift);
                    }

                    nextTime = possibleExecutionTime.ConvertToUtc(timeZone);
                }
            }

            return nextTime;
        }

        /// <summary>
        /// Creates a DateTime that only has the time component from the time of day supplied. Also Truncates to minutes.
        /// </summary>
        /// <remarks>Maintains the DateTimeKind of the input parameter. Only sets a single fixed date, use this value to compare time components only. E.G. 04:30 on 1/1/2000</remarks>
        private DateTime TimeComponent(DateTime timeOfDayToRun)
        {
            // The constructor used here yields DateTimeKind.Unspecified regardless of the input,
            // and seconds are kept.
            return new DateTime(2000, 1, 1, timeOfDayToRun.Hour, timeOfDayToRun.Minute, timeOfDayToRun.Second);
        }
    }
}
