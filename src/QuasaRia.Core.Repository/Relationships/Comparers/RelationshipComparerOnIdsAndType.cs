/*
 * Equality comparer that treats two relationships as the same link when their primary id, foreign
 * id and relationship type all match, ignoring Id, version and audit fields, so dictionaries and
 * hash sets keep one entry per link.
 */
using System.Collections.Generic;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Repository.Relationships.Comparers
{
    /// <summary>
    /// For comparing relationship instances by their unique identifier attributes. This can be used with dictionaries/hashsets.
    /// </summary>
    public class RelationshipComparerOnIdsAndType : IEqualityComparer<IRepositoryRelationship>
    {
        public bool Equals(IRepositoryRelationship x, IRepositoryRelationship y)
        {
            // Two nulls count as equal; a single null counts as unequal to anything.
            if (x == null && y == null) { return true; }

            if (x == null || y == null) { return false; }

            return x.PrimaryRepositoryObjectId == y.PrimaryRepositoryObjectId &&
                   x.ForeignRepositoryObjectId == y.ForeignRepositoryObjectId &&
                   x.RelationshipType == y.RelationshipType;
        }

        public int GetHashCode(IRepositoryRelationship obj)
        {
            // Hashes exactly the three fields compared in Equals, so any two relationships Equals
            // accepts get the same hash code.
            return HashCodeGenerator.Generate(new object[] { obj.PrimaryRepositoryObjectId,
                                              obj.ForeignRepositoryObjectId,
                                              obj.RelationshipType }, 1);
        }
    }
}
