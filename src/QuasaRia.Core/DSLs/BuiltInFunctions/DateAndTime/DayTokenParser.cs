/*
 * Makes the single-argument day function: the base parser reads one date argument, and this class
 * supplies the DayOfMonth property, so the result is that property read from the parsed date.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class DayTokenParser<T> : DslDateTimePropertyTokenParser<T> where T : Enum
    {
        private static readonly PropertyInfo dslDateTimeDayOfMonthProperty =
            typeof(DslDateTime).GetProperty(nameof(DslDateTime.DayOfMonth));

        protected override PropertyInfo DslDateProperty => dslDateTimeDayOfMonthProperty;

        public DayTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(openParenthesisToken,
            closeParenthesisToken, commaToken)
        {
        }
    }
}
