/*
 * Makes the single-date month function: the shared base parser handles the name, the parentheses
 * and the date argument, and the Month property supplied here is read from the parsed date.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class MonthTokenParser<T> : DslDateTimePropertyTokenParser<T> where T : Enum
    {
        private static readonly PropertyInfo dslDateTimeMonthProperty =
            typeof(DslDateTime).GetProperty(nameof(DslDateTime.Month));

        protected override PropertyInfo DslDateProperty => dslDateTimeMonthProperty;

        public MonthTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(openParenthesisToken,
            closeParenthesisToken, commaToken)
        {
        }
    }
}
