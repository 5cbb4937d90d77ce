/*
 * Event data for status changes, carrying a playlist Guid and a PlaylistItemResult as settable
 * properties that the code creating the event fills in.
 */
using QuasaRia.Core.Playlists.Results;
using System;

namespace QuasaRia.Core.Playlists.Status
{
    public class StatusChangedEventArgs : EventArgs
    {
        public Guid PlaylistId { get; set; }

        public PlaylistItemResult Result { get; set; }
    }
}
