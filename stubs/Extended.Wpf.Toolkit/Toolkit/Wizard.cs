// Stand-in for Xceed.Wpf.Toolkit.Wizard and WizardPage (Extended.Wpf.Toolkit, not served here).
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A control that leads the user through its <see cref="WizardPage"/> items one at a time.
    /// </summary>
    public class Wizard : ItemsControl
    {
        /// <summary>
        /// Gets or sets the page being shown.
        /// </summary>
        public WizardPage CurrentPage { get; set; }

        /// <summary>
        /// Occurs before the wizard moves on from the current page; a handler can cancel the move.
        /// </summary>
        public event CancelRoutedEventHandler Next;

        /// <summary>
        /// Occurs when the user finishes the wizard.
        /// </summary>
        public event RoutedEventHandler Finish;

        /// <summary>
        /// Occurs when the user cancels the wizard.
        /// </summary>
        public event RoutedEventHandler Cancel;
    }

    /// <summary>
    /// One page of a <see cref="Wizard"/>.
    /// </summary>
    public class WizardPage : ContentControl
    {
    }
}
