// Stand-in for the add-in base class of the VSTO runtime (Microsoft.Office.Tools.AddInBase; not served here).
using System;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Base of an Office add-in (the class ThisAddIn derives from): holds its task panes and raises
    /// <see cref="Startup"/> and <see cref="Shutdown"/> when the host loads and unloads it.
    /// </summary>
    public class AddInBase
    {
        private readonly CustomTaskPaneCollection customTaskPanes = new TaskPaneCollection();

        /// <summary>
        /// Occurs when the host has loaded the add-in.
        /// </summary>
        public event EventHandler Startup;

        /// <summary>
        /// Occurs when the host unloads the add-in.
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// Gets the add-in's task panes.
        /// </summary>
        public CustomTaskPaneCollection CustomTaskPanes => this.customTaskPanes;

        /// <summary>
        /// Called by the host once it has loaded the add-in.
        /// </summary>
        public void OnStartup()
        {
            this.Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called by the host before it unloads the add-in.
        /// </summary>
        public void OnShutdown()
        {
            this.Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}
