/*
 * Defines every token kind of the report calculation expression language, and uses attributes to
 * give each kind the metadata the DSL code reads. DslTokenMatch holds a regular expression plus an
 * integer for spotting the token in text. DslParserMapping names the parser type that handles the
 * token, DslTokenOperator marks the infix operators, and Display holds the name, call prompt,
 * description and group shown for it. Most parsers are the shared DSL parser types closed over
 * CalculationToken, so this enum selects which built-in functions the calculation language
 * exposes. Members without a DslTokenMatch, such as the dimension and member references and the
 * internal terminator and invalid kinds, have no pattern here at all.
 */
using System.ComponentModel.DataAnnotations;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.BuiltInFunctions.Conditional;
using QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime;
using QuasaRia.Core.DSLs.BuiltInFunctions.Logical;
using QuasaRia.Core.DSLs.BuiltInFunctions.Numeric;
using QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic;
using QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Comparisons;
using QuasaRia.Core.DSLs.BuiltInFunctions.Operators.String;
using QuasaRia.Core.DSLs.BuiltInFunctions.String;
using QuasaRia.Core.DSLs.BuiltInFunctions.Conversion;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Members;
using QuasaRia.Core.Olap.Reports.Parsers.Functions;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    /// <summary>
    /// Members after NotDefined take implicit consecutive values. Inserting or reordering a member
    /// therefore changes the numeric value of every later member, and any code that stores, sorts
    /// or compares these values as numbers would then see different tokens.
    /// </summary>
    public enum CalculationToken
    {
        /// <summary>
        /// Pinned to zero so that default(CalculationToken), and any unset field of this type,
        /// reads as NotDefined rather than as a real token. It has no pattern, prompt or parser.
        /// </summary>
        NotDefined = 0,

        //Values

        [DslTokenMatch(@"""((?:[^""]|"""")*)""", 0)]
        Text,

        /// <summary>
        /// This member and the next four carry no DslTokenMatch pattern, so no regular expression
        /// here recognises them. Only their Display names describe them.
        /// </summary>
        [Display(Name ="Dimension or Member Reference")]
        FieldOrItemIdentifier,

        [Display(Name = "Numeric Value of Member")]
        DimensionValue,

        [Display(Name = "Selections in Dimension")]
        DimensionSelections,

        [Display(Name = "Range of Members")]
        MemberRange,

        /// <summary>
        /// Every other DslParserMapping in this enum names a parser generic over CalculationToken;
        /// this one names a non-generic parser type. Like the references above, the member has no
        /// pattern of its own.
        /// </summary>
        [Display(Name = "Cross-Dimension Reference")]
        [DslParserMapping(typeof(CrossDimensionalTokenParser))]
        CrossDimensional,

        //Conditional

        [Display(Name ="Coalesce", Prompt = "Coalesce(item1, item2, ...)", Description = "Returns the first non-null item in the list of items.", GroupName = "Conditional")]
        [DslTokenMatch(@"\bCoalesce\b", 3)]
        [DslParserMapping(typeof(CoalesceTokenParser<CalculationToken>))]
        Coalesce,

        [Display(Name ="Lookup", Prompt = "Lookup(lookup, match1, result1, match2, result2, ..., default)", Description = "Returns the result corresponding to the first match of the lookup value, or the default if no match is found.", GroupName = "Conditional")]
        [DslTokenMatch(@"\bLookup\b", 3)]
        [DslParserMapping(typeof(LookupTokenParser<CalculationToken>))]
        Lookup,

        /// <summary>
        /// The description makes the index one-based, so Choose(2, a, b, c) selects b.
        /// </summary>
        [Display(Name ="Choose", Prompt = "Choose(index, result1, result2, ...)", Description = "Returns a value from a list based on a one-based index.", GroupName = "Conditional")]
        [DslTokenMatch(@"\bChoose\b", 3)]
        [DslParserMapping(typeof(ChooseTokenParser<CalculationToken>))]
        Choose,

        /// <summary>
        /// \bIf\b needs a word boundary after the f. In IfError the next character is E, a word
        /// character, so this pattern does not match there and IfError is left to its own pattern.
        /// </summary>
        [Display(Name ="If", Prompt = "If(condition, ifTrue, ifFalse)", Description = "Returns the ifTrue parameter if the condition parameter is true, the ifFalse parameter if it is false.", GroupName = "Conditional")]
        [DslTokenMatch(@"\bIf\b", 3)]
        [DslParserMapping(typeof(IfTokenParser<CalculationToken>))]
        If,

        [Display(Name ="IfError", Prompt = "IfError(expression, ifError)", Description = "Returns the expression parameter, unless it evaluates to an error value, in which case returns the ifError parameter.", GroupName = "Conditional")]
        [DslTokenMatch(@"\bIfError\b", 3)]
        [DslParserMapping(typeof(IfErrorTokenParser<CalculationToken>))]
        IfError,

        //Logical

        [Display(Name ="And", Prompt = "And(expression1, expression2, ...)", Description = "Returns true if all the expressions are true, otherwise false.", GroupName = "Logical")]
        [DslTokenMatch(@"\bAnd\b", 3)]
        [DslParserMapping(typeof(LogicalAndTokenParser<CalculationToken>))]
        LogicalAnd,

        /// <summary>
        /// The logical members carry a Logical prefix in their names, but the patterns match the
        /// bare keywords And, Or, Xor and Not. Display Name follows the keyword, not the member
        /// name.
        /// </summary>
        [Display(Name ="Or", Prompt = "Or(expression1, expression2, ...)", Description = "Returns true if any of the expressions are true, otherwise false.", GroupName = "Logical")]
        [DslTokenMatch(@"\bOr\b", 3)]
        [DslParserMapping(typeof(LogicalOrTokenParser<CalculationToken>))]
        LogicalOr,

        [Display(Name ="Xor", Prompt = "Xor(expression1, expression2, ...)", Description = "Returns true if an odd number of the expressions are true, otherwise false.", GroupName = "Logical")]
        [DslTokenMatch(@"\bXor\b", 3)]
        [DslParserMapping(typeof(LogicalXorTokenParser<CalculationToken>))]
        LogicalXor,

        [Display(Name ="Not", Prompt = "Not(expression)", Description = "Returns true if the expression is false, otherwise true.", GroupName = "Logical")]
        [DslTokenMatch(@"\bNot\b", 3)]
        [DslParserMapping(typeof(LogicalNotTokenParser<CalculationToken>))]
        LogicalNot,

        [Display(Name ="IsNull", Prompt = "IsNull(expression)", Description = "Returns true if the expression is null, otherwise false.", GroupName = "Logical")]
        [DslTokenMatch(@"\bIsNull\b", 3)]
        [DslParserMapping(typeof(IsNullTokenParser<CalculationToken>))]
        IsNull,

        [Display(Name ="IsError", Prompt = "IsError(expression)", Description = "Returns true if the expression is an error value, otherwise false.", GroupName = "Logical")]
        [DslTokenMatch(@"\bIsError\b", 3)]
        [DslParserMapping(typeof(IsErrorTokenParser<CalculationToken>))]
        IsError,

        [Display(Name ="IsBlank", Prompt = "IsBlank(expression)", Description = "Returns true if the expression is null, a zero-length text string, or a text string containing only whitespace characters, otherwise false.", GroupName = "Logical")]
        [DslTokenMatch(@"\bIsBlank\b", 3)]
        [DslParserMapping(typeof(IsBlankTokenParser<CalculationToken>))]
        IsBlank,

        //Text

        [Display(Name ="Concatenate", ShortName = "Concat", Prompt = "Concat(text1, text2, ...)", Description = "Concatenates a list of text strings.", GroupName = "Text")]
        [DslTokenMatch(@"\bConcat\b", 3)]
        [DslParserMapping(typeof(ConcatenateTokenParser<CalculationToken>))]
        Concatenate,

        /// <summary>
        /// \bText\b cannot match the start of TextJoin, because the J after Text is a word
        /// character and gives no boundary. Each keyword therefore reaches only its own member.
        /// </summary>
        [Display(Name ="TextJoin", Prompt = "TextJoin(delimiter, skipEmpty, text1, text2, ...)", Description = "Combines multiple text items, with a specified delimiter between each one.", GroupName = "Text")]
        [DslTokenMatch(@"\bTextJoin\b", 3)]
        [DslParserMapping(typeof(TextJoinTokenParser<CalculationToken>))]
        TextJoin,

        /// <summary>
        /// Substring and Mid take the same arguments. By their descriptions they differ only in
        /// where startIndex counts from, so Substring("abc", 1) starts at b while Mid("abc", 1)
        /// starts at a.
        /// </summary>
        [Display(Name ="Substring", Prompt = "Substring(text, startIndex, [length])", Description = "Returns a subset of the characters in the text string. startIndex is zero-based, length is optional.", GroupName = "Text")]
        [DslTokenMatch(@"\bSubstring\b", 3)]
        [DslParserMapping(typeof(SubstringTokenParser<CalculationToken>))]
        Substring,

        [Display(Name ="Mid", Prompt = "Mid(text, startIndex, [length])", Description = "Returns a subset of the characters in the text string. startIndex is one-based, length is optional.", GroupName = "Text")]
        [DslTokenMatch(@"\bMid\b", 3)]
        [DslParserMapping(typeof(MidTokenParser<CalculationToken>))]
        Mid,

        [Display(Name ="Left", Prompt = "Left(text, length)", Description = "Returns the first 'length' characters of the text string.", GroupName = "Text")]
        [DslTokenMatch(@"\bLeft\b", 3)]
        [DslParserMapping(typeof(LeftTokenParser<CalculationToken>))]
        Left,

        [Display(Name ="Right", Prompt = "Right(text, length)", Description = "Returns the last 'length' characters of the text string.", GroupName = "Text")]
        [DslTokenMatch(@"\bRight\b", 3)]
        [DslParserMapping(typeof(RightTokenParser<CalculationToken>))]
        Right,

        /// <summary>
        /// The pattern matches the ShortName Len, not the Display Name Length, and \bLen\b does not
        /// match the start of Length because the g after Len is a word character. Concatenate works
        /// the same way through its ShortName Concat.
        /// </summary>
        [Display(Name ="Length", ShortName = "Len", Prompt = "Len(text)", Description = "Returns the number of characters in the text string.", GroupName = "Text")]
        [DslTokenMatch(@"\bLen\b", 3)]
        [DslParserMapping(typeof(LengthTokenParser<CalculationToken>))]
        Len,

        [Display(Name ="Find", Prompt = "Find(findText, withinText, [startIndex])", Description = "Returns the starting position of one text string within another text string, case sensitive.", GroupName = "Text")]
        [DslTokenMatch(@"\bFind\b", 3)]
        [DslParserMapping(typeof(FindTokenParser<CalculationToken>))]
        Find,

        /// <summary>
        /// Find and Search share a prompt shape and differ only in case sensitivity, as their
        /// descriptions state. They remain separate token kinds with separate parsers.
        /// </summary>
        [Display(Name ="Search", Prompt = "Search(findText, withinText, [startIndex])", Description = "Returns the starting position of one text string within another text string, case insensitive.", GroupName = "Text")]
        [DslTokenMatch(@"\bSearch\b", 3)]
        [DslParserMapping(typeof(SearchTokenParser<CalculationToken>))]
        Search,

        [Display(Name ="Replace", Prompt = "Replace(oldText, startIndex, length, newText)", Description = "Replace part of a text string with a different text string, specifying the index and length.", GroupName = "Text")]
        [DslTokenMatch(@"\bReplace\b", 3)]
        [DslParserMapping(typeof(ReplaceTokenParser<CalculationToken>))]
        Replace,

        [Display(Name ="Substitute", Prompt = "Substitute(text, oldText, newText, [instance])", Description = "Substitutes newText for oldText within a text string.", GroupName = "Text")]
        [DslTokenMatch(@"\bSubstitute\b", 3)]
        [DslParserMapping(typeof(SubstituteTokenParser<CalculationToken>))]
        Substitute,

        [Display(Name ="Repeat", Prompt = "Repeat(text, repetitions)", Description = "Returns a text string composed of the given text string repeated the specified number of times.", GroupName = "Text")]
        [DslTokenMatch(@"\bRepeat\b", 3)]
        [DslParserMapping(typeof(RepeatTokenParser<CalculationToken>))]
        Repeat,

        [Display(Name ="Trim", Prompt = "Trim(text)", Description = "Removes all spaces from the text string except for single spaces between words.", GroupName = "Text")]
        [DslTokenMatch(@"\bTrim\b", 3)]
        [DslParserMapping(typeof(TrimTokenParser<CalculationToken>))]
        Trim,

        [Display(Name ="Clean", Prompt = "Clean(text)", Description = "Removes all non-printable characters from the text string.", GroupName = "Text")]
        [DslTokenMatch(@"\bClean\b", 3)]
        [DslParserMapping(typeof(CleanTokenParser<CalculationToken>))]
        Clean,

        [Display(Name ="Upper", Prompt = "Upper(text)", Description = "Returns the text string with all characters converted to uppercase.", GroupName = "Text")]
        [DslTokenMatch(@"\bUpper\b", 3)]
        [DslParserMapping(typeof(UpperTokenParser<CalculationToken>))]
        Upper,

        [Display(Name ="Lower", Prompt = "Lower(text)", Description = "Returns the text string with all characters converted to lowercase.", GroupName = "Text")]
        [DslTokenMatch(@"\bLower\b", 3)]
        [DslParserMapping(typeof(LowerTokenParser<CalculationToken>))]
        Lower,

        /// <summary>
        /// UniChar and Unicode convert in opposite directions: UniChar turns a code point into a
        /// character, and Unicode turns the first character of a text into its code point. By their
        /// descriptions, UniChar(Unicode("A")) gives back "A".
        /// </summary>
        [Display(Name ="UniChar", Prompt = "UniChar(codePoint)", Description = "Returns the Unicode character corresponding to the given code point number.", GroupName = "Text")]
        [DslTokenMatch(@"\bUniChar\b", 3)]
        [DslParserMapping(typeof(UniCharTokenParser<CalculationToken>))]
        UniChar,

        [Display(Name ="Unicode", Prompt = "Unicode(text)", Description = "Returns the Unicode code point number of the first character in the text.", GroupName = "Text")]
        [DslTokenMatch(@"\bUnicode\b", 3)]
        [DslParserMapping(typeof(UnicodeTokenParser<CalculationToken>))]
        Unicode,

        //Conversion

        [Display(Name ="Value", Prompt = "Value(text)", Description = "Converts a text string which represents a number, to a number.", GroupName = "Conversion")]
        [DslTokenMatch(@"\bValue\b", 3)]
        [DslParserMapping(typeof(TextToNumberTokenParser<CalculationToken>))]
        TextToNumber,

        /// <summary>
        /// The keywords are swapped relative to the member names: Value maps to TextToNumber, and
        /// Text maps to ValueToText. \bText\b also matches the word Text inside a quoted literal
        /// such as "Text", because the quote is a non-word character. That whole literal is matched
        /// by the Text member's pattern as well, which carries 0 rather than 3. The Text pattern
        /// reads a string in which each embedded quote is doubled: for "say ""hi""" it captures say
        /// ""hi"" as group 1, with the quotes still doubled.
        /// </summary>
        [Display(Name ="Text", Prompt = "Text(value, format)", Description = "Converts a value into text, using the specified format.", GroupName = "Conversion")]
        [DslTokenMatch(@"\bText\b", 3)]
        [DslParserMapping(typeof(ValueToTextTokenParser<CalculationToken>))]
        ValueToText,

        //Date and Time

        [Display(Name ="Days", Prompt = "Days(firstDate, secondDate)", Description = "Returns the number of days between the first date and the second date (second minus first).", GroupName = "Date")]
        [DslTokenMatch(@"\bDays\b", 3)]
        [DslParserMapping(typeof(DaysTokenParser<CalculationToken>))]
        Days,

        /// <summary>
        /// \bDate\b does not match inside AsOfDate, BucketingDate or NullDate, because the
        /// character before D is a word character in each. Those three keep their own token kinds.
        /// </summary>
        [Display(Name ="Date", Prompt = "Date(year, month, day)", Description = "Returns a date with the given year, month number (1 - 12) and day number (1 - 31).", GroupName = "Date")]
        [DslTokenMatch(@"\bDate\b", 3)]
        [DslParserMapping(typeof(DateTokenParser<CalculationToken>))]
        Date,

        /// <summary>
        /// The prompt shows empty parentheses, but the pattern covers only the word Today. The
        /// parentheses that follow are separate OpenParenthesis and CloseParenthesis tokens.
        /// </summary>
        [Display(Name ="Today", Prompt = "Today()", Description = "Returns the current date.", GroupName = "Date")]
        [DslTokenMatch(@"\bToday\b", 3)]
        [DslParserMapping(typeof(TodayTokenParser<CalculationToken>))]
        Today,

        /// <summary>
        /// \bDay\b stops short of Days, where the s is a word character. It also cannot match
        /// inside Weekday, where the k before D is a word character.
        /// </summary>
        [Display(Name ="Day", Prompt = "Day(date)", Description = "Returns the day of the month of a date as an integer between 1 and 31.", GroupName = "Date")]
        [DslTokenMatch(@"\bDay\b", 3)]
        [DslParserMapping(typeof(DayTokenParser<CalculationToken>))]
        Day,

        /// <summary>
        /// These functions use GroupName "Date", not the "Date and Time" of the section comment.
        /// The numeric functions below use "Number", so the group labels differ from the section
        /// headings.
        /// </summary>
        [Display(Name ="Month", Prompt = "Month(date)", Description = "Returns the month number of a date as an integer between 1 and 12.", GroupName = "Date")]
        [DslTokenMatch(@"\bMonth\b", 3)]
        [DslParserMapping(typeof(MonthTokenParser<CalculationToken>))]
        Month,

        [Display(Name ="Year", Prompt = "Year(date)", Description = "Returns the year of a date as an integer between 1 and 9999.", GroupName = "Date")]
        [DslTokenMatch(@"\bYear\b", 3)]
        [DslParserMapping(typeof(YearTokenParser<CalculationToken>))]
        Year,

        [Display(Name ="Weekday", Prompt = "Weekday(date, [mode])", Description = "Returns the day of the week of a date as an integer whose range depends on the mode.", GroupName = "Date")]
        [DslTokenMatch(@"\bWeekday\b", 3)]
        [DslParserMapping(typeof(WeekdayTokenParser<CalculationToken>))]
        Weekday,

        [Display(Name ="EoMonth", Prompt = "EoMonth(date, [addMonths])", Description = "Returns the date of the last day of the month which is the specified number of months before or after the given date.", GroupName = "Date")]
        [DslTokenMatch(@"\bEoMonth\b", 3)]
        [DslParserMapping(typeof(EoMonthTokenParser<CalculationToken>))]
        EoMonth,

        [Display(Name ="EDate", Prompt = "EDate(date, addMonths)", Description = "Returns the date which is the specified number of months before or after the given date.", GroupName = "Date")]
        [DslTokenMatch(@"\bEDate\b", 3)]
        [DslParserMapping(typeof(EDateTokenParser<CalculationToken>))]
        EDate,

        [Display(Name ="AddDays", Prompt = "AddDays(date, days)", Description = "Returns the date which is the specified number of days before or after the given date.", GroupName = "Date")]
        [DslTokenMatch(@"\bAddDays\b", 3)]
        [DslParserMapping(typeof(AddDaysTokenParser<CalculationToken>))]
        AddDays,

        //Numeric

        [Display(Name ="Max", Prompt = "Max(number1,...)", Description = "Returns the largest of a set of numbers.", GroupName = "Number")]
        [DslTokenMatch(@"\bMax\b", 3)]
        [DslParserMapping(typeof(MaxTokenParser<CalculationToken>))]
        Max,

        [Display(Name ="Min", Prompt = "Min(number1, ...)", Description = "Returns the smallest of a set of numbers.", GroupName = "Number")]
        [DslTokenMatch(@"\bMin\b", 3)]
        [DslParserMapping(typeof(MinTokenParser<CalculationToken>))]
        Min,

        [Display(Name ="Average", Prompt = "Average(number1, ...)", Description = "Returns the average of a set of numbers, ignoring non-numbers.", GroupName = "Number")]
        [DslTokenMatch(@"\bAverage\b", 3)]
        [DslParserMapping(typeof(AverageTokenParser<CalculationToken>))]
        Average,

        /// <summary>
        /// \bAverage\b cannot match the first seven letters of AverageA, because the trailing A is
        /// a word character and gives no boundary. Average and AverageA therefore stay distinct
        /// even though one name is a prefix of the other.
        /// </summary>
        [Display(Name ="AverageA", Prompt = "AverageA(number1, ...)", Description = "Returns the average of a set of numbers, counting non-numbers as zero.", GroupName = "Number")]
        [DslTokenMatch(@"\bAverageA\b", 3)]
        [DslParserMapping(typeof(AverageATokenParser<CalculationToken>))]
        AverageA,

        [Display(Name ="Abs", Prompt = "Abs(number)", Description = "Returns the number as a positive number.", GroupName = "Number")]
        [DslTokenMatch(@"\bAbs\b", 3)]
        [DslParserMapping(typeof(AbsTokenParser<CalculationToken>))]
        Abs,

        [Display(Name ="Floor", Prompt = "Floor(number, significance)", Description = "Rounds a positive number down, toward zero, to the nearest multiple of significance.", GroupName = "Number")]
        [DslTokenMatch(@"\bFloor\b", 3)]
        [DslParserMapping(typeof(FloorTokenParser<CalculationToken>))]
        Floor,

        [Display(Name ="Ceiling", Prompt = "Ceiling(number, significance)", Description = "Rounds a positive number up, away from zero, to the nearest multiple of significance.", GroupName = "Number")]
        [DslTokenMatch(@"\bCeiling\b", 3)]
        [DslParserMapping(typeof(CeilingTokenParser<CalculationToken>))]
        Ceiling,

        [Display(Name ="Round", Prompt = "Round(number, digits)", Description = "Rounds a number to a specified number of digits.", GroupName = "Number")]
        [DslTokenMatch(@"\bRound\b", 3)]
        [DslParserMapping(typeof(RoundTokenParser<CalculationToken>))]
        Round,

        [Display(Name ="Power", Prompt = "Power(number, exponent)", Description = "Returns a number raised to a specified power.", GroupName = "Number")]
        [DslTokenMatch(@"\bPower\b", 3)]
        [DslParserMapping(typeof(PowerTokenParser<CalculationToken>))]
        Power,

        //Variables

        [Display(Name ="AsOfDate", Prompt = "AsOfDate()", Description = "Returns the current date of the As of Date variable, if any.", GroupName = "Variables")]
        [DslTokenMatch(@"\bAsOfDate\b", 3)]
        AsOfDate,

        /// <summary>
        /// AsOfDate and BucketingDate have patterns, but unlike every function member above they
        /// have no DslParserMapping.
        /// </summary>
        [Display(Name ="BucketingDate", Prompt = "BucketingDate(bucketingDimension)", Description = "Returns the current date of the given Bucketing dimension.", GroupName = "Variables")]
        [DslTokenMatch(@"\bBucketingDate\b", 3)]
        BucketingDate,

        //Special Characters

        [Display(Name ="Comma")]
        [DslTokenMatch(@",", 4)]
        Comma,

        /// <summary>
        /// The comma, parentheses and square brackets carry neither DslParserMapping nor
        /// DslTokenOperator. Their patterns share the 4 used by the single-character arithmetic
        /// operators.
        /// </summary>
        [Display(Name ="Open Parenthesis")]
        [DslTokenMatch(@"\(", 4)]
        OpenParenthesis,

        [Display(Name ="Close Parenthesis")]
        [DslTokenMatch(@"\)", 4)]
        CloseParenthesis,

        [Display(Name ="Open Square Bracket")]
        [DslTokenMatch(@"\[", 4)]
        OpenSquareBracket,

        [Display(Name ="Close Square Bracket")]
        [DslTokenMatch(@"\]", 4)]
        CloseSquareBracket,

        //Operators

        [Display(Name ="Addition")]
        [DslTokenOperator]
        [DslTokenMatch(@"\+", 4)]
        [DslParserMapping(typeof(AdditionTokenParser<CalculationToken>))]
        Addition,
        
        /// <summary>
        /// The pattern holds no sign, only a single hyphen; the escape is harmless in .NET regex.
        /// Decimal's pattern also has no sign, so the text -5 is split into Subtraction followed by
        /// Decimal 5.
        /// </summary>
        [Display(Name = "Subtraction")]
        [DslTokenOperator]
        [DslTokenMatch(@"\-", 4)]
        [DslParserMapping(typeof(SubtractionTokenParser<CalculationToken>))]
        Subtraction,
        
        [Display(Name = "Multiplication")]
        [DslTokenOperator]
        [DslTokenMatch(@"\*", 4)]
        [DslParserMapping(typeof(MultiplicationTokenParser<CalculationToken>))]
        Multiplication,
        
        [Display(Name = "Division")]
        [DslTokenOperator]
        [DslTokenMatch(@"\/", 4)]
        [DslParserMapping(typeof(DivisionTokenParser<CalculationToken>))]
        Division,

        [Display(Name = "Remainder")]
        [DslTokenOperator]
        [DslTokenMatch(@"\%", 4)]
        [DslParserMapping(typeof(RemainderTokenParser<CalculationToken>))]
        Remainder,
        
        /// <summary>
        /// The two-character comparisons use 5, while the one-character Equals, GreaterThan and
        /// LessThan use 6. These patterns overlap: the input &lt;= matches both \&lt;\= and the
        /// shorter \&lt;, and &lt;&gt; matches \&lt; as well, so the two groups carry different
        /// numbers.
        /// </summary>
        [Display(Name = "Not Equals Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\<\>", 5)]
        [DslParserMapping(typeof(NotEqualsTokenParser<CalculationToken>))]
        NotEquals,
        
        [Display(Name = "Greater Than or Equals Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\>\=", 5)]
        [DslParserMapping(typeof(GreaterThanOrEqualToTokenParser<CalculationToken>))]
        GreaterThanOrEqualTo,
        
        [Display(Name = "Less Than or Equals Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\<\=", 5)]
        [DslParserMapping(typeof(LessThanOrEqualToTokenParser<CalculationToken>))]
        LessThanOrEqualTo,
        
        /// <summary>
        /// This is the only pattern for = in the enum, so an equals sign is always read as a
        /// comparison.
        /// </summary>
        [Display(Name = "Equals Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\=", 6)]
        [DslParserMapping(typeof(EqualsTokenParser<CalculationToken>))]
        Equals,
        
        [Display(Name = "Greater Than Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\>", 6)]
        [DslParserMapping(typeof(GreaterThanTokenParser<CalculationToken>))]
        GreaterThan,
        
        [Display(Name = "Less Than Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\<", 6)]
        [DslParserMapping(typeof(LessThanTokenParser<CalculationToken>))]
        LessThan,
        
        /// <summary>
        /// The &amp; operator and the Concat function are separate tokens with separate parsers:
        /// ConcatenationOperatorTokenParser handles this one, and ConcatenateTokenParser handles
        /// the function.
        /// </summary>
        [Display(Name = "Text Concatenation")]
        [DslTokenOperator]
        [DslTokenMatch(@"\&", 6)]
        [DslParserMapping(typeof(ConcatenationOperatorTokenParser<CalculationToken>))]
        Concatenation,

        //Literals
        
        [Display(Name = "True Literal Value")]
        [DslTokenMatch(@"true", 7)]
        True,

        [Display(Name = "False Literal Value")]
        [DslTokenMatch(@"false", 7)]
        False,

        /// <summary>
        /// There is one null literal per value type: string, decimal, date and boolean. Each is a
        /// distinct token kind, so the literal names the type of the null it supplies.
        /// </summary>
        [Display(Name = "Null String")]
        [DslTokenMatch(@"NullString", 7)]
        NullString,

        [Display(Name = "Null Decimal")]
        [DslTokenMatch(@"NullDecimal", 7)]
        NullDecimal,

        [Display(Name = "Null Date")]
        [DslTokenMatch(@"NullDate", 7)]
        NullDate,

        [Display(Name = "Null Boolean")]
        [DslTokenMatch(@"NullBoolean", 7)]
        NullBoolean,

        /// <summary>
        /// The alternatives are tried in order. For 3.14 and .5 the first alternative matches,
        /// since it allows zero leading digits. For 5. the first fails for lack of a digit after
        /// the dot, and the second matches. For 42 only the third, plain digits, matches. No sign
        /// or exponent is accepted.
        /// </summary>
        [Display(Name = "Number")]
        [DslTokenMatch("(\\d*\\.\\d+)|(\\d+\\.)|\\d+", 8)]
        Decimal,

        /// <summary>
        /// \s+ takes a whole run of spaces, tabs or line breaks as a single token. It carries 9,
        /// the largest second argument in the enum.
        /// </summary>
        [Display(Name = "Whitespace")]
        [DslTokenMatch(@"\s+", 9)]
        Whitespace,

        //Internal
        [Display(Name = "End of Expression")]
        SequenceTerminator,

        /// <summary>
        /// SequenceTerminator and InvalidToken have no patterns. Because InvalidToken is declared
        /// last, it holds the highest numeric value in the enum, and adding a member after it would
        /// change that.
        /// </summary>
        [Display(Name = "Unrecognised Term")]
        InvalidToken
    }
}
