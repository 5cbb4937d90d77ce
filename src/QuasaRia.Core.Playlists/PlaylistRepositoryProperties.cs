/*
 * Defines three string constants whose values match their names, so callers share these keys
 * instead of retyping the literals.
 */
namespace QuasaRia.Core.Playlists
{
    public class PlaylistRepositoryProperties
    {
        public const string ExecutionResult = "ExecutionResult";
        public const string PlaylistId = "PlaylistId";
        public const string PlaylistItemId = "PlaylistItemId";
    }
}
