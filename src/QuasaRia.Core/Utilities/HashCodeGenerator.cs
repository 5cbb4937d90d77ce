/*
 * Combines several objects' hash codes with multiply-and-add, skipping nulls. A zero result is
 * replaced by the base value.
 */
using System.Collections.Generic;

namespace QuasaRia.Core.Utilities
{
    public class HashCodeGenerator
    {
        public static int Generate(IEnumerable<object> objects, int baseHashCode = 1)
        {
            int hashCode = 1051 * baseHashCode;

            foreach (object obj in objects)
            {
                if (obj != null)
                    hashCode = (hashCode * 2179) + obj.GetHashCode();
            }
            // With no objects, or all of them null, and a base of 0, the result stays 0.
            return (hashCode != 0) ? hashCode : baseHashCode;
        }

        public static int Generate(params object[] objects)
        {
            return Generate(objects, 1);
        }
    }
}
