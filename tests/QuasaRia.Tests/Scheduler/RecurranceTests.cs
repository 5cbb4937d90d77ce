using System;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Dates;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Scheduler.Recurrance;
using Xunit;

namespace QuasaRia.Tests.Scheduler
{
    [Collection("IocContainer")]
    public class RecurranceTests
    {
        private class FixedClock : ICurrentDateProvider
        {
            public DateTime UtcNow => new DateTime(2026, 3, 4, 10, 0, 0, DateTimeKind.Utc); // a Wednesday
            public DateTime Now => UtcNow;
        }

        // Wall-clock times are UTC+2 here.
        private static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
        private static readonly DateTime Enabled = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Expiry = new DateTime(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public RecurranceTests()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddSingleton<ICurrentDateProvider, FixedClock>();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        [Fact]
        public void WeeklyRunsOnTheNextTickedDay()
        {
            var weekly = new WeeklyInterval { RunOnMonday = true, RunOnFriday = true };
            weekly.AddTimeOfDateToRun(new DateTime(2000, 1, 1, 9, 0, 0));

            Assert.Equal(new DateTime(2026, 3, 6, 7, 0, 0), weekly.NextExecutionTime(Enabled, Expiry, Zone));

            // Today (not ticked) it is noon, between the two times: Friday's run is still at 09:00.
            weekly.AddTimeOfDateToRun(new DateTime(2000, 1, 1, 17, 0, 0));
            Assert.Equal(new DateTime(2026, 3, 6, 7, 0, 0), weekly.NextExecutionTime(Enabled, Expiry, Zone));
        }

        [Fact]
        public void MonthlyRunsOnTheNextDayOrBeforeTheMonthEnds()
        {
            var specificDays = new MonthlyInterval { DaysInMonthToRunOn = new[] { 1, 15 }, TimeOfDayToRun = new DateTime(2000, 1, 1, 8, 0, 0) };
            var beforeEnd = new MonthlyInterval { IntervalType = MonthlyInterval.MonthlyIntervalType.DaysBeforeEndOfMonth, DaysBeforeTheEndOfTheMonth = 3, TimeOfDayToRun = new DateTime(2000, 1, 1, 8, 0, 0) };

            Assert.Equal(new DateTime(2026, 3, 15, 6, 0, 0), specificDays.NextExecutionTime(Enabled, Expiry, Zone));
            Assert.Equal(new DateTime(2026, 3, 28, 6, 0, 0), beforeEnd.NextExecutionTime(Enabled, Expiry, Zone));
        }

        [Fact]
        public void NoRunOutsideTheEnabledWindowOrAfterASingleRunPassed()
        {
            var single = new SingleExecution { ExecutionDate = new DateTime(2026, 3, 4), TimeOfDayToRun = new DateTime(2000, 1, 1, 11, 0, 0) };

            Assert.Null(single.NextExecutionTime(Enabled, Expiry, Zone));
            Assert.Null(new WeeklyInterval { RunOnMonday = true }.NextExecutionTime(Enabled, Enabled.AddDays(1), Zone));
        }

        [Fact]
        public void YearlyOnlyOn29FebruaryHasNoRunInANonLeapYear()
        {
            var yearly = new YearlyInterval { TimeOfDayToRun = new DateTime(2000, 1, 1, 8, 0, 0) };
            yearly.SetDates(new[] { new DateTime(2000, 2, 29) });

            Assert.Null(yearly.NextExecutionTime(Enabled, Expiry, Zone));
        }
    }
}
