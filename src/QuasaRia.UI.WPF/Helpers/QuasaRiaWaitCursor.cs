using System;
using System.Windows.Forms;

namespace QuasaRia.UI.WPF.Helpers
{
    /// <summary>
    /// Manages a wait cursor, which is necessary to use a using statement with a wait cursor.
    /// </summary>
    public class QuasaRiaWaitCursor : IDisposable
    {
        private Cursor currentCursor;
        private bool currentUseWaitCursor;

        /// <summary>
        /// Starts a wait cursor (won't actually show until UseWaitCursor is set to true).
        /// </summary>
        public QuasaRiaWaitCursor()
        {
            // The previous cursor and UseWaitCursor are saved first so Dispose restores them,
            // keeping an outer wait cursor active when these are nested.
            currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            currentUseWaitCursor = System.Windows.Forms.Application.UseWaitCursor;
            System.Windows.Forms.Application.UseWaitCursor = true;

        }

        /// <summary>
        /// Resets the wait cursor
        /// </summary>
        public void Dispose()
        {
            // Restores in reverse order of setup.
            System.Windows.Forms.Application.UseWaitCursor = currentUseWaitCursor;
            Cursor.Current = currentCursor;
        }
    }
}
