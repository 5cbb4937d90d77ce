// Stand-in for Xceed.Wpf.Toolkit.Wizard and WizardPage (Extended.Wpf.Toolkit, not served here).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A control that leads the user through its <see cref="WizardPage"/> items one at a time, with Back, Next,
    /// Finish and Cancel buttons below the page shown.
    /// </summary>
    public class Wizard : ItemsControl
    {
        /// <summary>Identifies <see cref="CurrentPage"/>.</summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            nameof(CurrentPage), typeof(WizardPage), typeof(Wizard));

        private static readonly RoutedUICommand BackCommand = new RoutedUICommand("< Back", "Back", typeof(Wizard));
        private static readonly RoutedUICommand NextCommand = new RoutedUICommand("Next >", "Next", typeof(Wizard));
        private static readonly RoutedUICommand FinishCommand = new RoutedUICommand("Finish", "Finish", typeof(Wizard));
        private static readonly RoutedUICommand CancelCommand = new RoutedUICommand("Cancel", "Cancel", typeof(Wizard));

        /// <summary>
        /// Initializes a new instance of the <see cref="Wizard"/> class.
        /// </summary>
        public Wizard()
        {
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            foreach (RoutedUICommand command in new[] { BackCommand, NextCommand, FinishCommand, CancelCommand })
            {
                FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
                button.SetValue(ButtonBase.CommandProperty, command);
                button.SetValue(ContentControl.ContentProperty, command.Text);
                button.SetValue(MarginProperty, new Thickness(4));
                buttons.AppendChild(button);
            }
            FrameworkElementFactory page = new FrameworkElementFactory(typeof(ContentPresenter));
            page.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(this.CurrentPage)) { RelativeSource = RelativeSource.TemplatedParent });
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(buttons);
            root.AppendChild(page);
            this.Template = new ControlTemplate(typeof(Wizard)) { VisualTree = root };

            this.CommandBindings.Add(new CommandBinding(BackCommand, (s, e) => this.CurrentPage = (WizardPage)this.Items[this.PageIndex - 1], (s, e) => e.CanExecute = this.PageIndex > 0));
            this.CommandBindings.Add(new CommandBinding(NextCommand, (s, e) => this.OnNext(), (s, e) => e.CanExecute = this.PageIndex >= 0 && this.PageIndex < this.Items.Count - 1));
            this.CommandBindings.Add(new CommandBinding(FinishCommand, (s, e) => this.Close(this.Finish, true), (s, e) => e.CanExecute = this.CurrentPage?.CanFinish == true));
            this.CommandBindings.Add(new CommandBinding(CancelCommand, (s, e) => this.Close(this.Cancel, false)));
        }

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

        /// <summary>
        /// Gets or sets the page being shown.
        /// </summary>
        public WizardPage CurrentPage
        {
            get => (WizardPage)this.GetValue(CurrentPageProperty);
            set => this.SetValue(CurrentPageProperty, value);
        }

        private int PageIndex => this.Items.IndexOf(this.CurrentPage);

        /// <summary>
        /// Shows the first page once there is one.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (this.CurrentPage == null && this.Items.Count > 0)
            {
                this.CurrentPage = (WizardPage)this.Items[0];
            }
        }

        /// <summary>
        /// Raises <see cref="Next"/> and moves to the next page unless a handler cancelled.
        /// </summary>
        private void OnNext()
        {
            CancelRoutedEventArgs args = new CancelRoutedEventArgs();
            this.Next?.Invoke(this, args);
            if (!args.Cancel)
            {
                this.CurrentPage = (WizardPage)this.Items[this.PageIndex + 1];
            }
        }

        /// <summary>
        /// Raises the event, then closes the window holding the wizard with the dialog result.
        /// </summary>
        private void Close(RoutedEventHandler handler, bool result)
        {
            handler?.Invoke(this, new RoutedEventArgs());
            Window window = Window.GetWindow(this);
            if (window != null && ComponentDispatcher.IsThreadModal)
            {
                window.DialogResult = result;
            }
            else
            {
                window?.Close();
            }
        }
    }

    /// <summary>
    /// One page of a <see cref="Wizard"/>.
    /// </summary>
    public class WizardPage : ContentControl
    {
        /// <summary>Identifies <see cref="CanFinish"/>.</summary>
        public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register(
            nameof(CanFinish), typeof(bool), typeof(WizardPage));

        /// <summary>
        /// Gets or sets a value indicating whether the wizard can be finished on this page.
        /// </summary>
        public bool CanFinish
        {
            get => (bool)this.GetValue(CanFinishProperty);
            set => this.SetValue(CanFinishProperty, value);
        }
    }
}
