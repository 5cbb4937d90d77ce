/*
 * Makes the single-date year function: the inherited parser reads one date argument between
 * parentheses, and this class names the Year property to read from it.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime
{
    public class YearTokenParser<T> : DslDateTimePropertyTokenParser<T> where T : Enum
    {
        private static readonly PropertyInfo dslDateTimeYearProperty =
            typeof(DslDateTime).GetProperty(nameof(DslDateTime.Year));

        protected override PropertyInfo DslDateProperty => dslDateTimeYearProperty;

        public YearTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(openParenthesisToken,
            closeParenthesisToken, commaToken)
        {
        }
    }
}
