/*
 * Offers string joining: each public Join overload takes a separator and two to ten values, packs
 * them in call order into an object array, and hands that array to one private Join. The private
 * Join wraps the array in a list and delegates to the JoinNonNullOrWhitespace extension.
 */
using QuasaRia.Core.Extensions;
using System.Collections.Generic;

namespace QuasaRia.Core.Reports.Olap.Captions.Expressions
{
    public class StringFunctions      
    {
        /// <summary>
        /// Shared worker behind every public overload. It wraps the values in a List&lt;object&gt;
        /// and returns whatever JoinNonNullOrWhitespace yields for the separator, so any handling
        /// of null or blank values happens in that extension, not here.
        /// </summary>
        private string Join(string separator, object[] strings)
        {
            return new List<object>(strings).JoinNonNullOrWhitespace(separator);
        }

        /// <summary>
        /// Smallest arity: no overload accepts zero values, one value or more than ten, so a caller
        /// with another count finds no matching method. Each overload keeps argument order; for
        /// example Join(", ", a, b) passes [a, b] to the worker.
        /// </summary>
        public string Join(string separator,
            object param1,
            object param2)
        {
            return Join(separator, new[] { param1, param2 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3)
        {
            return Join(separator, new[] { param1, param2, param3 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4)
        {
            return Join(separator, new[] { param1, param2, param3, param4 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4,
            object param5)
        {
            return Join(separator, new[] { param1, param2, param3, param4, param5 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4,
            object param5,
            object param6)
        {
            return Join(separator, new[] { param1, param2, param3, param4, param5, param6 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4,
            object param5,
            object param6,
            object param7)
        {
            return Join(separator, new[] { param1, param2, param3, param4, param5, param6, param7 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4,
            object param5,
            object param6,
            object param7,
            object param8)
        {
            return Join(separator, new[] { param1, param2, param3, param4, param5, param6, param7, param8 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4,
            object param5,
            object param6,
            object param7,
            object param8,
            object param9)
        {
            return Join(separator, new[] { param1, param2, param3, param4, param5, param6, param7, param8, param9 });
        }

        public string Join(string separator,
            object param1,
            object param2,
            object param3,
            object param4,
            object param5,
            object param6,
            object param7,
            object param8,
            object param9,
            object param10)
        {
            // Largest arity: the ten values land in array positions 0 through 9, in the same order
            // as param1 to param10.
            return Join(separator, new[] { param1, param2, param3, param4, param5, param6, param7, param8, param9, param10 });
        }
    }
}
