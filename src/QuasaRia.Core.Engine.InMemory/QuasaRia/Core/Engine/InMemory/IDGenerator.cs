/*
 * Hands out IDs for each dimension unique name, counting up from 1 separately per dimension. Every
 * call advances the count, even for the same member. Clone copies the counters, so the clone and
 * the original count on independently.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.InMemory
{
    public class IDGenerator : ICloneable
    {
        private Dictionary<string, int> dimToMaxID = new Dictionary<string, int>();

        public int IDFor(Member member)
        {
            var key = member.Dimension.UniqueName;
            int retVal;
            if (dimToMaxID.TryGetValue(key, out retVal))
            {
                retVal++;
            }
            else
            {
                retVal = 1;
            }

            dimToMaxID[key] = retVal;
            return retVal;
        }

        public object Clone()
        {
            var retVal = (IDGenerator) MemberwiseClone();
            retVal.dimToMaxID = new Dictionary<string, int>(dimToMaxID);
            return retVal;
        }
    }
}
