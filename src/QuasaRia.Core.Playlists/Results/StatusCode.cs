/*
 * Lists the states a playlist item result can report, from not run through errors and differences.
 */
namespace QuasaRia.Core.Playlists.Results
{
    public enum StatusCode
    {
        NotRun,
        Running,
        RunOK,
        ValidationMessagesChanged,
        RunWithErrors,
        ColumnsDifferent,
        DataDifferent,
        HierarchyDifferent,
        PlaylistItemDeleted,
        FormattingDifferent,
        PlaylistItemPermissionDenied
    }
}
