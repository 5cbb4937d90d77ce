/*
 * Hosts any UserControl in a resizable window above a right-aligned row of OK and Cancel buttons.
 * A click on either button first runs the handlers queued in OkHandler or CancelHandler with a
 * CloseDialogEventArgs whose DialogResult is None. A handler keeps the dialog open by setting
 * Handled and leaving DialogResult at None. Otherwise the window's DialogResult becomes true for
 * OK or false for Cancel. The constructor creates both queues empty, so callers add handlers
 * afterwards.
 */
using QuasaRia.Core.Events;
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Helpers
{
    public class WPFUserControlDialog : Window
    {
        #region Constructors

        public WPFUserControlDialog(UserControl userControl, string title)
        {
            Title = title;
            ShowInTaskbar = true;
            SizeToContent = SizeToContent.Manual;

            // create grid
            var grid = new Grid();
            // The first row takes all leftover space, so the control grows with the window while
            // the button row keeps its natural height.
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(270, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(30, GridUnitType.Auto)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            // add user control
            userControl.Margin = new Thickness(10, 10, 10, 10);
            Grid.SetRow(userControl, 0);
            Grid.SetColumn(userControl, 0);
            grid.Children.Add(userControl);

            // add stack panel
            var stackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
            };

            // add ok button
            var okButton = new Button()
            {
                Content = "OK",
                IsDefault = true,
                Height = 25,
                Width = 75
            };
            okButton.Click += okButton_Click;
            stackPanel.Children.Add(okButton);

            // add cancel button
            var cancelButton = new Button()
            {
                Content = "Cancel",
                IsCancel = true,
                Height = 25,
                Width = 75,
                Margin = new Thickness(5, 0, 0, 0),
            };
            cancelButton.Click += cancelButton_Click;
            stackPanel.Children.Add(cancelButton);
            // Vetoes any close while keepOpenOnCancel is set, which happens only during a Cancel
            // click whose handlers asked to stay open.
            Closing += (sender, e) =>
            {
                if (keepOpenOnCancel)
                {
                    e.Cancel = true;
                }
            };

            stackPanel.Margin = new Thickness(10, 10, 10, 10);
            Grid.SetRow(stackPanel, 1);
            Grid.SetColumn(stackPanel, 0);
            grid.Children.Add(stackPanel);

            // The window starts at, and cannot shrink below, the control's minimum size plus 100
            // each way: MinHeight 300 and MinWidth 400 give a window 400 high and 500 wide.
            Height = userControl.MinHeight + 100;
            Width = userControl.MinWidth + 100;
            MinHeight = userControl.MinHeight + 100;
            MinWidth = userControl.MinWidth + 100;

            Content = grid;

            OkHandler = new PriorityEventHandlerQueue<CloseDialogEventArgs>();
            CancelHandler = new PriorityEventHandlerQueue<CloseDialogEventArgs>();
        }

        #endregion

        #region Properties

        public PriorityEventHandlerQueue<CloseDialogEventArgs> OkHandler { get; set; }

        public PriorityEventHandlerQueue<CloseDialogEventArgs> CancelHandler { get; set; }

        /// <summary>
        /// True only from a vetoed Cancel click until the dispatcher runs the queued reset.
        /// </summary>
        private bool keepOpenOnCancel;

        #endregion

        #region Methods

        private void okButton_Click(object sender, EventArgs e)
        {
            var continueToCloseDialog = true;

            var openArgs = new CloseDialogEventArgs 
            { 
                DialogResult = System.Windows.Forms.DialogResult.None
            };

            OkHandler.Invoke(sender, openArgs);

            // A handled result other than None, such as OK, still closes the dialog, and unhandled
            // args always close it.
            if (openArgs.Handled && openArgs.DialogResult == System.Windows.Forms.DialogResult.None)
            {
                continueToCloseDialog = false;
            }

            if (continueToCloseDialog)
            {
                // Setting DialogResult closes a window shown with ShowDialog.
                DialogResult = true;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            var continueToCloseDialog = true;

            var openArgs = new CloseDialogEventArgs
            { 
                DialogResult = System.Windows.Forms.DialogResult.None
            };

            CancelHandler.Invoke(sender, openArgs);

            if (openArgs.Handled && openArgs.DialogResult == System.Windows.Forms.DialogResult.None)
            {
                continueToCloseDialog = false;
                // The flag lets the Closing handler veto a close raised while this click is
                // processed. BeginInvoke clears it once the dispatcher reaches queued work, so a
                // later close from the title bar goes through.
                keepOpenOnCancel = true;
                Dispatcher.BeginInvoke(new Action(() => keepOpenOnCancel = false));
            }

            if (continueToCloseDialog)
            {
                DialogResult = false;
            }
        }

        #endregion
    }
}
