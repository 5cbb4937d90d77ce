/*
 * Kinds of link between repository objects. The explicit values, spaced by 100, stay fixed even if
 * the members are reordered.
 */
namespace QuasaRia.Core.Repository.Relationships
{
    public enum RelationshipType
    {
        Member = 100,
        PlaylistItem = 200,
        PlaylistItemBenchmark = 300,
        Favorite = 400,
        DrillThrough = 500,
        SubscribedLibraryItem = 600
    }
}
