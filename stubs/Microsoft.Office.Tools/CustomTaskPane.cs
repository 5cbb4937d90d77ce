// Stand-in for Microsoft.Office.Tools.CustomTaskPane and CustomTaskPaneCollection (VSTO runtime, not served here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// A task pane docked beside the host's window, showing a Windows Forms user control.
    /// </summary>
    public interface CustomTaskPane
    {
        /// <summary>
        /// Gets the user control shown in the pane.
        /// </summary>
        UserControl Control { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the pane is shown.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the width of the pane.
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the pane.
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Gets or sets where the pane is docked: a value of Office's MsoCTPDockPosition, whose type
        /// the add-in declares itself (Microsoft/Office/Core).
        /// </summary>
        Enum DockPosition { get; set; }

        /// <summary>
        /// Occurs when <see cref="Visible"/> changes.
        /// </summary>
        event EventHandler VisibleChanged;
    }

    /// <summary>
    /// The task panes of an add-in.
    /// </summary>
    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        /// <summary>
        /// Creates a pane showing the control and adds it.
        /// </summary>
        /// <param name="control">The control to show.</param>
        /// <param name="title">The pane's title.</param>
        /// <returns>The new pane (hidden until shown).</returns>
        CustomTaskPane Add(UserControl control, string title);

        /// <summary>
        /// Removes the pane.
        /// </summary>
        /// <param name="customTaskPane">The pane.</param>
        /// <returns>True when the pane was held.</returns>
        bool Remove(CustomTaskPane customTaskPane);
    }

    /// <summary>
    /// The panes held by an <see cref="AddInBase"/>.
    /// </summary>
    internal sealed class TaskPaneCollection : CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new TaskPane(control, title);
            this.panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            bool removed = this.panes.Remove(customTaskPane);
            if (removed)
            {
                customTaskPane.Visible = false;
            }
            return removed;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => this.panes.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// A pane of a <see cref="TaskPaneCollection"/>.
    /// </summary>
    internal sealed class TaskPane : CustomTaskPane
    {
        private bool visible;

        public TaskPane(UserControl control, string title)
        {
            this.Control = control;
            this.Title = title;
            this.Width = control.Width;
            this.Height = control.Height;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; }

        public string Title { get; }

        public int Width { get; set; }

        public int Height { get; set; }

        public Enum DockPosition { get; set; }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
