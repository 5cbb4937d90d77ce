/*
 * Base type for recurrence rules: subclasses compute the next UTC run time using the shared clock
 * and window check defined here.
 */
using QuasaRia.Core.Dates;
using QuasaRia.Core.IoC;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Scheduler.Recurrance
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class RecurranceInterval : ICloneable
    {
        public abstract DateTime? NextExecutionTime(DateTime workflowEnabledTime, DateTime workflowExpiryTime, TimeZoneInfo timeZone);

        protected DateTime UtcNow => IocContainer.Instance.Get<ICurrentDateProvider>().UtcNow;

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        protected bool IsNowInRange(DateTime workflowEnabledTime, DateTime workflowExpiryTime)
        {
            var now = UtcNow;
            // Both bounds are inclusive and are converted with ToUniversalTime before being
            // compared with the provider's UTC now.
            return now >= workflowEnabledTime.ToUniversalTime() && now <= workflowExpiryTime.ToUniversalTime();
        }
    }
}
