using System;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists.EventArgs
{
    /// <summary>
    /// Dictates which report/benchmark should be opened as the main active view after the playlist has finished running.
    /// </summary>
    public class OpenReportsEventArgs : System.EventArgs
    {
        /// <summary>
        /// The playlist items whose report or benchmark should be opened as the main view.
        /// </summary>
        public IEnumerable<RegressionTestItemViewModel> PlaylistItems { get; set; }
    }
}
