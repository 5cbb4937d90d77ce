namespace QuasaRia.Core.Repository.Relationships
{
    /// <summary>
    /// Marks a repository object whose relationships are rebuilt from its relationship attributes when it is saved.
    /// </summary>
    public interface ICanHaveRepositoryRelationships
    {
    }
}
