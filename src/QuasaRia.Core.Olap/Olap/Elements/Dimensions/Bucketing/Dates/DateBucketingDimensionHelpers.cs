/*
 * Helpers shared by date bucketing dimensions: one resolves the actual starting date, the other
 * strips null members left by failed deserialization and records a warning.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
{
    public static class DateBucketingDimensionHelpers
    {
        /// <summary>
        ///     Gets the actual starting date.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <returns></returns>
        public static DateTime GetActualStartingDate(ICommonDateBucketingDimension dimension)
        {
            // A DateVariableMember supplies its date through Value; any other starting member is
            // read from its code value as a DateTime.
            if (!(dimension.StartingDate is DateVariableMember startingDate))
            {
                return dimension.StartingDate.CodeValue.GetValueAsDateTime();
            }

            return startingDate.Value;
        }

        /// <summary>
        ///     Ensures the no null members.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="members">The members.</param>
        /// <param name="args">The arguments.</param>
        public static void EnsureNoNullMembers<T>(List<T> members, ResetNonPersistablesEventArgs args)
        {
            // When there are no nulls, the list is left untouched and no message is added.
            if (members.Any(m => m == null))
            {
                args.AddValidationMessage(
                    "There are date bucketing members which have not deserialized correctly.  Please send this report to QuasaRia Support so it can be investigated.",
                    ValidationLevel.Warning);
                // Non-null members are copied out first and then written back into the same list
                // instance, keeping their order, so callers holding the list see the cleaned
                // contents; e.g. [a, null, b] becomes [a, b].
                List<T> membersRemaining = new(members.Where(m => m != null));
                members.Clear();
                members.AddRange(membersRemaining);
            }
        }
    }
}
