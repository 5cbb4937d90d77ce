/*
 * Hosts one content control in a modal WPF window with OK, Cancel and Help buttons. Initialize
 * installs the content, sizes and places the window from saved geometry or from the content's
 * minimum sizes, and sets the title, icon and Cancel button. Closing is routed through
 * OnFormClosing, which raises OkButtonClicked or CancelButtonClicked according to okClicked. A
 * handler can veto the close and supply validation messages, which are shown in a separate modal
 * view while this window stays open. CaptureWindowGeometry records the monitor and bounds in the
 * same shape that Initialize reads back.
 */
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Controls.ListViews;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.Views.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using QuasaRia.UI.WPF.Helpers.Controls;

namespace QuasaRia.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for ModalDialog.xaml
    /// </summary>
    public sealed partial class ModalDialog : UnminimisableWindow, IModalDialog, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Changing this through the DialogPosition setter reapplies placement straight away;
        /// assigning the field directly does not.
        /// </summary>
        private WindowPosition dialogPosition;
        private ContentControl view;
        private QuasaRiaViewModel.ValidationSelectionDelegate validationSelectionDelegate;
        /// <summary>
        /// Set just before Close by btnOkClick or CloseRequested, so OnFormClosing knows which
        /// event to raise. Any other close, such as the title-bar button, leaves it false and
        /// counts as Cancel.
        /// </summary>
        private bool okClicked;
        private bool cancelButtonVisible = true;

        /// <summary>
        /// Gets or sets the dialog position.
        /// </summary>
        /// <value>The dialog position.</value>
        public WindowPosition DialogPosition
        {
            get
            {
                return dialogPosition;
            }
            set
            {
                if (dialogPosition != value)
                {
                    dialogPosition = value;
                    SetDialogPosition();
                }
            }
        }

        #region IModalDialog Members

        /// <summary>
        /// The setter casts to Window, so a non-null value of any other type throws
        /// InvalidCastException.
        /// </summary>
        object IModalDialog.Owner
        {
            get
            {
                return Owner;
            }
            set
            {
                Owner = (Window)value;
            }
        }

        int IModalDialog.Width
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest value with halves to even, so 300.5 reads
                // back as 300. A NaN width, which a Window has until a width is set, makes it
                // throw OverflowException.
                return Convert.ToInt32(Width);
            }
            set
            {
                Width = value;
            }
        }

        int IModalDialog.Height
        {
            get
            {
                return Convert.ToInt32(Height);
            }
            set
            {
                Height = value;
            }
        }

        public ContentControl ModalContent
        {
            get
            {
                return view;
            }
            // The value must not be null, because it is added to the grid and its Margin is set.
            // Window minimums are derived from its own: a view with MinHeight 200 and MinWidth 400
            // gives a window minimum of 290 by 430.
            set
            {
                if (view != value)
                {
                    // The old view is taken out first so that only one content element sits in row
                    // 0.
                    if (view != null)
                    {
                        mainGrid.Children.Remove(view);
                    }

                    view = value;
                    mainGrid.Children.Add(view);
                    view.Margin = new Thickness(5, 5, 5, 5);

                    Grid.SetRow(view, 0);

                    MinHeight = view.MinHeight + 80 + 10;
                    MinWidth = view.MinWidth + 30;
                }
            }
        }

        public bool CancelButtonVisible
        {
            get
            {
                return cancelButtonVisible;
            }

            set
            {
                if (cancelButtonVisible != value)
                {
                    cancelButtonVisible = value;
                    // Collapsed rather than Hidden, so the hidden button also gives up its layout
                    // space.
                    btnCancel.Visibility = cancelButtonVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Walks the visual tree on every read. It is only announced from Window_Loaded, because
        /// the tree is not built before then.
        /// </summary>
        public bool ContextHelpAvailable => !string.IsNullOrEmpty(GetHelpDocumentID());

        /// <summary>
        /// When true, a successful close detaches the view from the grid so it can be placed in
        /// another parent, since a WPF element can have only one.
        /// </summary>
        public bool CanReuseView { get; set; }

        public event EventHandler<ButtonClickEventArgs> OkButtonClicked;
        public event EventHandler<ButtonClickEventArgs> CancelButtonClicked;
        #endregion


        #region Constructors
        public ModalDialog()
        {
            InitializeComponent();

            // Bindings in the dialog then format numbers and dates with the current culture rather
            // than WPF's default en-US.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            // Attach event handlers.
            Closing += OnFormClosing;
        }
        #endregion

        #region Initialization
        /// <summary>
        /// ModalContent must be assigned first, because SetDialogSizeAndPosition reads the view's
        /// minimum sizes. An Owner set before this call is used for placement.
        /// </summary>
        public void Initialize(ContentControl view, string title, bool showCancelButton, QuasaRiaViewModel.ValidationSelectionDelegate validationSelectionDelegate, WindowGeometry windowGeometry)
        {
            ModalContent = view;
            SetDialogSizeAndPosition(windowGeometry);
            Title = title;
            Icon = (ImageSource)(new ImageSourceConverter()).ConvertFromInvariantString("pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/AppIcon.ico");
            CancelButtonVisible = showCancelButton;
            // With no Cancel button, Escape presses OK instead, so the dialog can still be
            // dismissed from the keyboard.
            btnOk.IsCancel = !showCancelButton;
            this.validationSelectionDelegate = validationSelectionDelegate;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged(nameof(ContextHelpAvailable));
        }

        bool IModalDialog.ShowDialog()
        {
            // A null DialogResult, meaning the window closed without one being set, is reported as
            // false.
            return ShowDialog().GetValueOrDefault();
        }
        #endregion

        /// <summary>
        /// Lets a view model close the dialog. CloseAsCancel false is treated as OK, so
        /// OkButtonClicked handlers can still veto; RequestCloseDialogEventArgs.Empty therefore
        /// closes as OK.
        /// </summary>
        public void CloseRequested(RequestCloseDialogEventArgs requestCloseDialogEventArgs)
        {
            okClicked = !requestCloseDialogEventArgs.CloseAsCancel;
            Close();
        }

        public WindowGeometry CaptureWindowGeometry()
        {
            // See in which monitor this window is
            var windowInteropHelper = new WindowInteropHelper(this);
            // Screen.FromHandle returns the monitor holding the largest part of the window, which
            // becomes the ScreenId.
            var screen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);

            // Size is stored as a Point, with X as the width and Y as the height.
            // SetDialogSizeAndPosition reads it back the same way.
            return new WindowGeometry
            {
                ScreenId = ScreenId(screen),
                Location = new Point(Left, Top),
                Size = new Point(Width, Height),
                Maximized = WindowState == WindowState.Maximized
            };
        }

        #region Event Handling
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void btnOkClick(object sender, RoutedEventArgs e)
        {
            okClicked = true;
            // Close does not set the result here. OnFormClosing raises OkButtonClicked and sets
            // DialogResult only if no handler vetoes.
            Close();
        }

        private void btnHelpClick(object sender, RoutedEventArgs e)
        {
            using (new QuasaRiaWaitCursor())
            {
                // Help is launched only when a document id was found, with a wait cursor shown
                // during the lookup and launch.
                string helpDoc = GetHelpDocumentID();
                if (helpDoc != null)
                {
                    ContextSensitiveHelp.LaunchHelp(helpDoc);
                }
            }
        }

        /// <summary>
        /// Returns the id attached to the control chosen by GetChildDocumentControl, or null when
        /// no control is found or it carries none.
        /// </summary>
        private string GetHelpDocumentID()
        {
            string helpDoc = null;

            DependencyObject childDocumentControl = GetChildDocumentControl(this);
            if (childDocumentControl != null)
            {
                helpDoc = ContextSensitiveHelp.GetDocumentID(childDocumentControl);
            }

            return helpDoc;
        }

        /// <summary>
        /// Lookup order: the selected tab's content when it is a UserControl, then the first
        /// visible Grid that has a document id, then the first UserControl anywhere. For example, a
        /// tab whose selected content is a plain Grid falls through to the grid search.
        /// </summary>
        private DependencyObject GetChildDocumentControl(DependencyObject depObj)
        {
            // if there is a tab control use it's selected tab for help doc id, othewise
            // check for a visible grid control that can provide one.
            DependencyObject tabControl = FindTabControl(this);
            if (tabControl != null)
            {
                tabControl = ((TabControl)tabControl).SelectedContent as UserControl;
            }

            if (tabControl == null)
            {
                tabControl = FindVisibleGridControlWithHelpDocument(this);
            }

            if (tabControl == null)
            {
                tabControl = GetUserControl(this);
            }

            return tabControl;
        }

        /// <summary>
        /// Depth-first, in child order, without checking visibility, so a collapsed UserControl can
        /// be the one returned.
        /// </summary>
        private DependencyObject GetUserControl(DependencyObject depObj)
        {
            if (depObj == null)
            {
                return null;
            }

            int numChildren = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < numChildren; ++i)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                DependencyObject result = (child as UserControl) ?? GetUserControl(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search that skips invisible UIElements together with their whole subtrees.
        /// It returns the first Grid that carries a help document id.
        /// </summary>
        private DependencyObject FindVisibleGridControlWithHelpDocument(DependencyObject depObj)
        {
            if (depObj == null)
            {
                return null;
            }

            int numChildren = VisualTreeHelper.GetChildrenCount(depObj);

            for (int i = 0; i < numChildren; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                UIElement uiElement = child as UIElement;
                // Children that are not UIElements have no visibility to test, so they are always
                // searched.
                if (uiElement == null || uiElement.IsVisible)
                {
                    Grid result = child as Grid;
                    if (result == null || ContextSensitiveHelp.GetDocumentID(result) == null)
                    {
                        // The result we found was a Grid but it doesn't have a help doc so we
                        // don't want it.
                        result = null;
                    }

                    DependencyObject found = result;
                    // A ListView's contents are never searched, so grids inside its rows cannot be
                    // picked.
                    if (found == null && !(child is ListView))
                    {
                        // Nah, not a grid. Look INSIDE this item and keep looking.
                        found = FindVisibleGridControlWithHelpDocument(child);
                    }

                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first TabControl met depth-first, visible or not. An outer tab control is
        /// found before any tab control nested inside it.
        /// </summary>
        private DependencyObject FindTabControl(DependencyObject depObj)
        {
            if (depObj == null)
            {
                return null;
            }

            int numChildren = VisualTreeHelper.GetChildrenCount(depObj);

            for (int i = 0; i < numChildren; ++i)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                DependencyObject result = (child as TabControl) ?? FindTabControl(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private void OnFormClosing(object sender, CancelEventArgs e)
        {
            // All handlers share this one instance, so a later handler sees, and can overwrite,
            // CanContinue as set by an earlier one.
            ButtonClickEventArgs buttonClickEventArgs = new ButtonClickEventArgs();
            if (okClicked)
            {
                OkButtonClicked?.Invoke(this, buttonClickEventArgs);
            }
            else
            {
                CancelButtonClicked?.Invoke(this, buttonClickEventArgs);
            }

            // Messages are shown only for a veto that has some. A veto without messages keeps the
            // dialog open silently.
            if (!buttonClickEventArgs.CanContinue && buttonClickEventArgs.HasMessage)
            {
                var validationMessagesView = new ValidationMessagesView(buttonClickEventArgs.ValidationMessages);
                // The validation view gets the delegate passed to Initialize, so selecting a
                // message can act on the dialog's content.
                validationMessagesView.ViewModel.ValidationSelection = validationSelectionDelegate;
                IocContainer.Instance.Get<UIFactory>().ShowModalView(validationMessagesView, "Validation Errors");
            }

            if (buttonClickEventArgs.CanContinue)
            {
                SetDialogResult(okClicked);
                if (CanReuseView)
                {
                    // Only on a successful close, so after a veto the view stays in place for the
                    // dialog that remains open.
                    mainGrid.Children.Remove(view);
                }
            }

            e.Cancel = !buttonClickEventArgs.CanContinue;
            // This also means a title-bar close after a vetoed OK counts as Cancel.
            okClicked = false; // Restore this back to false to allow reusing of the dialog.
        }

        /// <summary>
        /// WPF throws InvalidOperationException when DialogResult is set on a window not shown with
        /// ShowDialog. That case is swallowed, so the method also suits non-modal use.
        /// </summary>
        private void SetDialogResult(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Roots the owner.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns></returns>
        private static Window RootOwner(Window window)
        {
            // Follows the Owner chain to the topmost window. Given a window with no Owner, it
            // returns that window itself.
            if (window.Owner != null)
            {
                return RootOwner(window.Owner);
            }

            return window;
        }

        /// <summary>
        /// Causes the dialog to inherit the size and position of its owner.
        /// </summary>
        private void SetDialogSizeAndPosition(WindowGeometry windowGeometry)
        {
            // The virtual screen spans all monitors, so these limits cover the whole desktop
            // rather than one display.
            var systemLeft = SystemParameters.VirtualScreenLeft;
            var systemTop = SystemParameters.VirtualScreenTop;
            var systemWidth = SystemParameters.VirtualScreenWidth;
            var systemHeight = SystemParameters.VirtualScreenHeight;
            var rootOwner = RootOwner(this);
            // With no Owner, RootOwner returns this dialog, so these are the dialog's own bounds.
            var ownerLeft = rootOwner?.Left ?? systemLeft;
            var ownerTop = rootOwner?.Top ?? systemTop;
            var ownerWidth = rootOwner?.Width ?? systemWidth;
            var ownerHeight = rootOwner?.Height ?? systemHeight;
            // Size is kept between the view's minimum and the virtual screen, and position inside
            // the root owner. Example: saved 1000x700 at (1500,100), owner at (0,0) sized
            // 1280x1024: Left = max(min(1500, 280), 0) = 280, and Top stays 100.
            if (windowGeometry != null)
            {
                // The setter may place the dialog at an offset from its owner, but Left and Top
                // below overwrite that.
                DialogPosition = WindowPosition.TopLeft;
                Width = Math.Min(Math.Max(windowGeometry.Size.X, view.MinWidth), systemWidth);
                Height = Math.Min(Math.Max(windowGeometry.Size.Y, view.MinHeight), systemHeight);
                // When the dialog is wider than the owner, the inner Min goes below ownerLeft and
                // the outer Max pins the dialog to the owner's left edge. The same happens with
                // Top for height.
                Left = Math.Max(Math.Min(windowGeometry.Location.X, ownerLeft + ownerWidth - Width), ownerLeft);
                Top = Math.Max(Math.Min(windowGeometry.Location.Y, ownerTop + ownerHeight - Height), ownerTop);
                WindowState = windowGeometry.Maximized ? WindowState.Maximized : WindowState.Normal;
            }
            else if (view.MinHeight > 0 && view.MinWidth > 0)
            {
                // Use the min dims of the content as the size for the dialog, but check
                // whether those dims are bigger than the screen and adjust if so.

                if (double.IsNaN(Width))
                {
                    // NaN means no width was set yet, so the view's minimum is used. An explicit
                    // width is only reduced to the screen size, never enlarged.
                    Width = view.MinWidth;
                }
                else if (Width > systemWidth)
                {
                    Width = systemWidth;
                }

                if (double.IsNaN(Height))
                {
                    Height = view.MinHeight;
                }
                else if (Height > systemHeight)
                {
                    Height = systemHeight;
                }

                // Also, we need to make sure the view can't get bigger than the screen.
                if (view.MinWidth > systemWidth)
                {
                    view.MinWidth = systemWidth;
                }

                if (view.MinHeight > systemHeight)
                {
                    view.MinHeight = systemHeight;
                }
            }
            else
            {
                // When the content declares no usable minimum size, the window fits its content,
                // with a floor of 90 high and 300 wide.
                SizeToContent = SizeToContent.WidthAndHeight;
                MinHeight = 80 + 10;
                MinWidth = 300;
            }

            // Saved geometry has already placed the window, so only the other branches need
            // placement.
            if (windowGeometry == null)
            {
                SetDialogPosition();
            }
        }

        /// <summary>
        /// Get a screen identifier that is unique for this session
        /// </summary>
        /// <param name="screen"></param>
        /// <returns></returns>
        private static string ScreenId(System.Windows.Forms.Screen screen)
        {
            // Builds a session-local key by joining the device name, primary flag and working area
            // with '|'. A change of resolution or taskbar size changes the working area, so a
            // saved id then no longer matches.
            return string.Format("{0}|{1}|{2}", screen.DeviceName, screen.Primary, screen.WorkingArea);
        }

        /// <summary>
        /// Sets the dialog position.
        /// </summary>
        private void SetDialogPosition()
        {
            // CenterOwner relies on WPF's startup location, which takes effect only when the
            // window is first shown. Otherwise the dialog is placed 50 units right of and below
            // its Owner; with neither, the position is left alone.
            if (dialogPosition == WindowPosition.CenterOwner)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (Owner != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;

                Left = Owner.Left + 50;
                Top = Owner.Top + 50;
            }
        }
        #endregion

        /// <summary>
        /// Unhooks Closing and removes every subscriber from both events, so handlers no longer run
        /// and no longer keep their targets reachable through this dialog. GetInvocationList
        /// returns a snapshot, so removing handlers inside the loop is allowed.
        /// </summary>
        public void Dispose()
        {
            Closing -= OnFormClosing;
            foreach (EventHandler<ButtonClickEventArgs> eventHandler in OkButtonClicked?.GetInvocationList() ?? Array.Empty<EventHandler<ButtonClickEventArgs>>())
            {
                OkButtonClicked -= eventHandler;
            }
            foreach (EventHandler<ButtonClickEventArgs> eventHandler in CancelButtonClicked?.GetInvocationList() ?? Array.Empty<EventHandler<ButtonClickEventArgs>>())
            {
                CancelButtonClicked -= eventHandler;
            }
        }
    }
}
