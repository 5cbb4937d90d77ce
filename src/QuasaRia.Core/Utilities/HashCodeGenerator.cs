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
            int newHashCode = hashCode;
            return (newHashCode != 0) ? newHashCode : baseHashCode;
        }

        public static int Generate(params object[] objects)
        {
            return Generate((IEnumerable<object>)objects, 1);
        }
    }
}
