/*
 * Hosts a WPF view inside a modal WinForms form. The form is sized to the view's measured pixel
 * size and placed either from saved geometry or from a position mode. Callers construct the form,
 * call Initialize with the view, then show it through IModalDialog.ShowDialog, which makes Excel's
 * main window its owner. OK, Cancel and CloseRequested each raise OkButtonClicked or
 * CancelButtonClicked first, and a handler that clears CanContinue keeps the form open.
 * CaptureWindowGeometry records the form's bounds in the shape Initialize accepts for restoring
 * them later.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Views.Validation;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows;
using QuasaRia.Excel.AddIn.Helpers;
using QuasaRia.UI.WPF.ViewModels;
using VSTOContrib.Core.Extensions;
using static QuasaRia.UI.WPF.ViewModels.QuasaRiaViewModel;

namespace QuasaRia.Excel.AddIn.Dialogs.Reports
{
    public partial class WPFHostDialog : Form, IModalDialog
    {
        /// <summary>
        /// Win32 lookup of a top-level window by class name and caption; it returns IntPtr.Zero
        /// when nothing matches.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        public bool CanReuseView { get; set; }

        object IModalDialog.Owner
        {
            get { return Owner; }
            // The setter casts to Form, so a non-null owner of any other type throws
            // InvalidCastException.
            set { Owner = (Form)value;}
        }

        int IModalDialog.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        int IModalDialog.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        private WindowPosition dialogPosition;
        /// <summary>
        /// Reapplies placement only when the value changes. CenterOwner centres the form on its
        /// parent; any other value puts it 100 pixels in from the screen's top-left corner.
        /// </summary>
        public WindowPosition DialogPosition
        {
            get { return dialogPosition; }
            set
            {
                if (dialogPosition != value)
                {
                    dialogPosition = value;
                    SetDialogPosition();
                }
            }
        }


        public event EventHandler<ButtonClickEventArgs> OkButtonClicked;
        public event EventHandler<ButtonClickEventArgs> CancelButtonClicked;

        private ValidationSelectionDelegate validationSelectionDelegate;
        /// <summary>
        /// Initialize keeps this in step with btnCancel.Visible; setting the property directly does
        /// not show or hide the button.
        /// </summary>
        public bool CancelButtonVisible { get; set; } = true;
        public WPFHostDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Installs the view, then sizes and places the form, then sets the caption and buttons.
        /// The child must be set first because SetDialogSizeAndPosition measures
        /// elementHost1.Child.
        /// </summary>
        public void Initialize(ContentControl view, string title, bool showCancelButton, ValidationSelectionDelegate validationSelectionDelegate, WindowGeometry windowGeometry)
        {
            elementHost1.Child = view;
            // Once the host window exists, names the WPF root visual "elementHost" for UI
            // Automation so automation tools can locate the hosted content.
            elementHost1.HandleCreated += (sender, e) =>
            {
                HwndSource source = (HwndSource)PresentationSource.FromVisual(elementHost1.Child);
                System.Windows.Automation.AutomationProperties.SetName(source.RootVisual, "elementHost");
            };
            this.validationSelectionDelegate = validationSelectionDelegate;
            // Applies the current culture's language tag so WPF bindings format dates and numbers
            // by the user's culture instead of WPF's default en-US.
            view.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            SetDialogSizeAndPosition(windowGeometry);
            this.Text = title;
            this.CancelButtonVisible = showCancelButton;
            btnCancel.Visible = showCancelButton;
            if (!showCancelButton)
            {
                // With Cancel hidden, OK moves into Cancel's slot so the remaining button stays at
                // the right edge.
                btnOk.Left = btnCancel.Left;
            }
            if (view is INotifyViewSizeUpdated notifyViewSizeUpdated)
            {
                // Lets the view ask for a resize later; each request reruns UpdateViewSize, which
                // recomputes the size and resets the minimum size from a new measurement.
                notifyViewSizeUpdated.NotifyViewSizeUpdated = UpdateViewSize;
            }
        }

        bool IModalDialog.ShowDialog()
        {
            // Uses Excel's main window, found by class "XLMAIN" and the application caption, as
            // the owner. Returns true only for DialogResult.OK.
            var excelApp = Globals.ThisAddIn.Application.WithComCleanup();
            ExcelWindowWrapper hWnd = new ExcelWindowWrapper(FindWindow("XLMAIN", excelApp.Resource.Caption));
            return (ShowDialog(hWnd) == DialogResult.OK);
        }

        /// <summary>
        /// Closes on the view's request through the same veto path as the buttons. The matching
        /// event runs with fresh args, and the form closes with OK or Cancel only if CanContinue is
        /// set; otherwise DialogResult goes back to None and the form stays open. No validation
        /// messages are shown on this path.
        /// </summary>
        public void CloseRequested(RequestCloseDialogEventArgs closeDialogEventArgs)
        {
            var args = new ButtonClickEventArgs();
            if (closeDialogEventArgs.CloseAsCancel)
            {
                CancelButtonClicked?.Invoke(this, args);
            }
            else
            {
                OkButtonClicked?.Invoke(this, args);
            }
            if (args.CanContinue)
            {
                DialogResult = closeDialogEventArgs.CloseAsCancel ? DialogResult.Cancel : DialogResult.OK;
                this.Close();
            }
            else
            {
                DialogResult = DialogResult.None;
            }
        }

        public WindowGeometry CaptureWindowGeometry()
        {
            // Snapshots the screen key, outer top-left, outer size and maximized flag. Size is
            // stored in a Point, with X as width and Y as height.
            Screen currentScreen = Screen.FromControl(this);
            WindowGeometry geometry = new WindowGeometry();
            {
                geometry.ScreenId = ScreenId(currentScreen);
                geometry.Location = new System.Windows.Point(Left, Top);
                geometry.Size = new System.Windows.Point(Width, Height);
                geometry.Maximized = WindowState == FormWindowState.Maximized;
            }
            return geometry;
        }

        private static string ScreenId(Screen screen)
        {
            // Builds a key from device name, primary flag and working area, for example
            // "DISPLAY1|True|{X=0,Y=0,Width=1920,Height=1040}".
            return string.Format("{0}|{1}|{2}", screen.DeviceName, screen.Primary, screen.WorkingArea);
        }

        private void SetDialogSizeAndPosition(WindowGeometry windowGeometry)
        {
            Screen currentScreen = Screen.FromControl(this);
            System.Drawing.Rectangle desktopBounds = currentScreen.WorkingArea;
            // Caps the form at 95% of the working area; for example, 1920 by 1040 gives a 1824 by
            // 988 maximum. This must come before UpdateViewSize and the saved-size clamp, which
            // both limit against it.
            MaximumSize = new System.Drawing.Size(Convert.ToInt32(desktopBounds.Width * .95), Convert.ToInt32(desktopBounds.Height * .95));

            UpdateViewSize();

            if (windowGeometry != null)
            {
                this.StartPosition = FormStartPosition.Manual;
                // A saved size is clamped to MaximumSize. UpdateViewSize has already set
                // MinimumSize to the content size, so WinForms also keeps the saved size from
                // going below that.
                Width = Math.Min((int)windowGeometry.Size.X, MaximumSize.Width);
                Height = Math.Min((int)windowGeometry.Size.Y, MaximumSize.Height);
                // Keeps the whole form on the working area. For example, saved X 2500 and Width
                // 800 on an area from 0 to 1920 give min(2500, 1120) = 1120, and max with 0 leaves
                // 1120.
                Left = (int)Math.Max(Math.Min(windowGeometry.Location.X, currentScreen.WorkingArea.Right - Width), desktopBounds.Left); 
                Top = (int)Math.Max(Math.Min(windowGeometry.Location.Y, currentScreen.WorkingArea.Bottom - Height), desktopBounds.Top);
            }
            else
            {
                SetDialogPosition();
            }
        }

        private void UpdateViewSize()
        {
            var uiSize = GetElementPixelSize(elementHost1.Child);
            // Adds fixed room around the content for the frame and button row: a 600 by 300 pixel
            // view gives a 700 by 470 form before the maximum-size cap.
            int contentHeight = Convert.ToInt32(uiSize.Height) + 170;
            int contentWidth = Convert.ToInt32(uiSize.Width) + 100;
            
            Width = Math.Min(contentWidth, MaximumSize.Width);
            Height = Math.Min(contentHeight, MaximumSize.Height);
            // Sets the minimum to the computed size, so the user can enlarge the form but not
            // shrink it below the content.
            MinimumSize = new System.Drawing.Size(Width, Height);
        }

        /// <summary>
        /// Returns the element's desired size converted from WPF device-independent units to screen
        /// pixels.
        /// </summary>
        private Size GetElementPixelSize(UIElement element)
        {
            System.Windows.Media.Matrix transformToDevice;
            var source = PresentationSource.FromVisual(element);
            if (source != null)
            {
                transformToDevice = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                // When the element is not yet attached to a window, a temporary HwndSource
                // supplies the current device transform and is disposed right away.
                using (var presentationSource = new HwndSource(new HwndSourceParameters()))
                {
                    transformToDevice = presentationSource.CompositionTarget.TransformToDevice;
                }
            }

            // An element that has not been measured reports an empty desired size, so it is
            // measured with unlimited space to get its natural size.
            if (element.DesiredSize == new Size())
            {
                element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            // Scales by the DPI transform: at 144 DPI the factor is 1.5, so 400 by 200 units
            // become 600 by 300 pixels.
            return (Size)transformToDevice.Transform((Vector)element.DesiredSize);
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            bool continueClosing = true;
            // With no subscribers, the click simply closes the form with OK.
            if (OkButtonClicked != null)
            {   
                var args = new ButtonClickEventArgs();
                OkButtonClicked(this, args);
                continueClosing = args.CanContinue;
                if (!continueClosing)
                {
                    // The designer gives btnOk DialogResult.OK, which WinForms assigns to the form
                    // before this handler runs. Resetting it to None stops the modal form from
                    // closing after a veto.
                    this.DialogResult = DialogResult.None;
                    if (args.HasMessage)
                    {
                        var validationMessagesView = new ValidationMessagesView(args.ValidationMessages);
                        // The validation view gets the delegate passed to Initialize, so selecting
                        // a message is routed to the caller's handler.
                        validationMessagesView.ViewModel.ValidationSelection = validationSelectionDelegate;
                        IocContainer.Instance.Get<UIFactory>().ShowModalView(validationMessagesView, "Validation Errors", null, null, null, false, ResizeMode.CanResize, false);
                    }
                }
            }
            if (continueClosing)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Follows the OK handler's flow, except that the validation view opens without the
            // selection delegate.
            bool continueClosing = true;
            if (CancelButtonClicked != null)
            {
                var args = new ButtonClickEventArgs();
                CancelButtonClicked(this, args);
                continueClosing = args.CanContinue;
                if (!continueClosing && args.HasMessage)
                {
                        var validationMessagesView = new ValidationMessagesView(args.ValidationMessages);
                        IocContainer.Instance.Get<UIFactory>().ShowModalView(validationMessagesView, "Validation Errors", null, null, null, false, ResizeMode.CanResize, false);
                }
            }
            if (continueClosing)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        private void SetDialogPosition()
        {
            if (dialogPosition == WindowPosition.CenterOwner)
            {
                this.StartPosition = FormStartPosition.CenterParent;
            }
            else
            {
                this.StartPosition = FormStartPosition.Manual;
                // Uses the screen's full bounds, not its working area, as the origin for the
                // 100-pixel offset.
                System.Drawing.Rectangle workingArea = Screen.FromControl(this).Bounds;
                Top = workingArea.Top + 100;
                Left = workingArea.Left + 100;
            }
        }

        private void WPFHostDialog_Load(object sender, System.EventArgs e)
        {
            if (this.StartPosition == FormStartPosition.CenterParent)
            {
                // Need to workaround for the moment hover disappear with StartPosition = FormStartPosition.CenterParent in Excel AddIn
                this.StartPosition = FormStartPosition.Manual;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();

                // Unsubscribe to event 
                var events = OkButtonClicked?.GetInvocationList();
                // Removes every handler from both events so the disposed form no longer holds
                // references to its subscribers. The empty array covers events with no handlers.
                foreach (var e in events ?? Array.Empty<Delegate>())
                {
                    OkButtonClicked -= (EventHandler<ButtonClickEventArgs>)e;
                }
                events = CancelButtonClicked?.GetInvocationList();
                foreach (var e in events ?? Array.Empty<Delegate>())
                {
                    CancelButtonClicked -= (EventHandler<ButtonClickEventArgs>)e;
                }
            }
            base.Dispose(disposing);
        }
    }
}
