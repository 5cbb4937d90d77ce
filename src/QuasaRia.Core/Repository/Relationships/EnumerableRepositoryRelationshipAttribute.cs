namespace QuasaRia.Core.Repository.Relationships
{
    /// <summary>
    /// An attribute that indicates a QuasaRia repository object property is an enumerable one-to-many or many-to-many relationship.
    /// </summary>
    public class EnumerableRepositoryRelationshipAttribute : RepositoryRelationshipAttribute
    {
        /// <summary>
        /// Create a new repository relationship attribute.
        /// </summary>
        /// <param name="relationshipType">Type of the relationship</param>
        public EnumerableRepositoryRelationshipAttribute(RelationshipType relationshipType) : base(relationshipType) { }
    }
}
