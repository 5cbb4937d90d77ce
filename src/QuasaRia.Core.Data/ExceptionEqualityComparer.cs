/*
 * Treats two exceptions as equal when their Message and StackTrace strings match, so separate
 * instances of the same failure collapse into one in hash-based sets.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Data
{
    public class ExceptionEqualityComparer : IEqualityComparer<Exception>
    {
        public bool Equals(Exception x, Exception y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == y)
            {
                return true;
            }
            if (x == null && y != null)
            {
                return false;
            }
            if (x != null && y == null)
            {
                return false;
            }
            // Both are non-null here; never-thrown exceptions have a null StackTrace, so two with
            // the same message count as equal.
            return x.Message == y.Message && x.StackTrace == y.StackTrace;
        }

        public int GetHashCode(Exception obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return HashCodeGenerator.Generate(new[] { obj.Message, obj.StackTrace });
        }
    }


}
