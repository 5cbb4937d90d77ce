/*
 * Shows modal dialogs, error dialogs and message boxes, and keeps each one owned by the window
 * beneath it. A stack tracks the open windows: PushMainWindow resets it to the main window, and
 * each dialog is pushed while shown and popped in a finally block. The top entry becomes the owner
 * of the next dialog or message box. Dialogs are resolved from the service provider as
 * IModalDialog and set up in CreateModalDialog, which also passes in geometry captured from an
 * earlier showing of the same view type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Messages;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.UI.WPF.Helpers;
using sforms = System.Windows.Forms;

namespace QuasaRia.UI.WPF
{
    public class UIFactory
    {
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Holds WPF windows, Windows Forms forms or IModalDialog instances, hence the object type;
        /// the top entry is the current owner.
        /// </summary>
        private readonly Stack<object> windows = new Stack<object>();
        /// <summary>
        /// Keyed by the view's full type name, so all instances of one view class share a single
        /// remembered geometry, overwritten on each capture.
        /// </summary>
        private readonly Dictionary<string, WindowGeometry> windowGeometries = new Dictionary<string, WindowGeometry>();

        public UIFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Clearing first drops any leftover entries, so the main window becomes the only entry.
        /// Public ShowWindow relies on this, because peeking an empty stack throws.
        /// </summary>
        public void PushMainWindow(object mainWindow)
        {
            Contract.RequiresNotNull(mainWindow, nameof(mainWindow));

            windows.Clear();
            windows.Push(mainWindow);
        }

        /// <summary>
        /// Fixed-size variant with no validation or button handlers; it never records geometry.
        /// Width and height are applied after CreateModalDialog has initialised the dialog, so they
        /// are the last sizes written. For example, width 800 with height -1 sets only the width.
        /// </summary>
        public bool ShowModalView(UserControl view, string title, int width, int height, bool canReuseView = false)
        {
            bool result;

            IModalDialog modalDialog = null;
            try
            {
                using (new QuasaRiaWaitCursor())
                {
                    modalDialog = CreateModalDialog(view, title, null, -1, -1, true);
                    modalDialog.CanReuseView = canReuseView;
                    SetWidthAndHeight(width, height, modalDialog);
                }

                result = ShowWindow(modalDialog);
            }
            finally
            {
                // Null-conditional because CreateModalDialog may throw before the variable is
                // assigned.
                modalDialog?.Dispose();
            }

            return result;
        }

        public bool ShowModalView(UserControl view,
                                  string title,
                                  EventHandler<ButtonClickEventArgs> okButtonClicked = null,
                                  EventHandler<ButtonClickEventArgs> cancelButtonClicked = null,
                                  QuasaRiaViewModel.ValidationSelectionDelegate validationSelectionHandler = null,
                                  bool showCancelButton = true,
                                  ResizeMode resizeMode = ResizeMode.CanResize,
                                  bool canReuseView = false)
        {
            // The wait cursor covers only creation and setup. It is disposed explicitly below,
            // before the modal loop starts, rather than at the end of the using block.
            using (var waitCursor = new QuasaRiaWaitCursor())
            using (var modalDialog = CreateModalDialog(view, title, validationSelectionHandler, -1, -1, showCancelButton))
            {
                modalDialog.CanReuseView = canReuseView;

                if (okButtonClicked != null)
                {
                    modalDialog.OkButtonClicked += okButtonClicked;
                }
                
                if (cancelButtonClicked != null)
                {
                    modalDialog.CancelButtonClicked += cancelButtonClicked;
                }

                // A WPF dialog takes the ResizeMode directly. A Windows Forms dialog changes only
                // for CanMinimize and NoResize: it gets a fixed border, and the minimize box is
                // kept only for CanMinimize. CanResize and CanResizeWithGrip leave the form as it
                // is.
                if (modalDialog is Window window)
                {
                    window.ResizeMode = resizeMode;
                }
                else if (modalDialog is sforms.Form form)
                {
                    if (resizeMode is ResizeMode.CanMinimize or ResizeMode.NoResize)
                    {
                        form.FormBorderStyle = sforms.FormBorderStyle.FixedDialog;
                        form.MinimizeBox = resizeMode == ResizeMode.CanMinimize;
                    }
                }

                waitCursor.Dispose();

                var result = this.ShowWindow(modalDialog);

                // Geometry is recorded only for resizable dialogs, after the dialog closes,
                // whatever its result. A view without IIsWindowGeometryCaptured is always
                // recorded; one with it is recorded only while it reports true.
                if (resizeMode == ResizeMode.CanResize)
                {
                    if (view is not IIsWindowGeometryCaptured icrv || icrv.IsWindowGeometryCaptured)
                    {
                        var geometry = modalDialog.CaptureWindowGeometry();
                        this.windowGeometries[view.GetType().FullName] = geometry;
                    }
                }

                return result;
            }
        }

        public bool ShowModalView(UserControl view, 
                string title, 
                QuasaRiaViewModel.ValidateDelegate validationHandler,
                QuasaRiaViewModel.ValidationSelectionDelegate validationSelectionHandler = null,
                ResizeMode resizeMode = ResizeMode.CanResize,
                bool canReuseView = false)
        {
            IModalDialog modalDialog = null;
            try
            {
                using (new QuasaRiaWaitCursor())
                {
                    modalDialog = this.CreateModalDialog(view, title, validationSelectionHandler);
                    modalDialog.CanReuseView = canReuseView;

                    // Runs on each OK click. A handler returning two messages sets CanContinue to
                    // false and passes both messages on, while an empty result lets the dialog
                    // continue. With no handler, the arguments are left untouched. If the handler
                    // throws, an error dialog opens, owned by this dialog because it is then on
                    // top of the stack, and OK is blocked.
                    modalDialog.OkButtonClicked += (s, args) =>
                    {
                        if (validationHandler != null)
                        {
                            try
                            {
                                var validationMessage = validationHandler();
                                args.CanContinue = !validationMessage.Any();
                                args.ValidationMessages = validationMessage;
                            }
                            catch (Exception e)
                            {
                                this.ShowErrorDialog(e);
                                args.CanContinue = false;
                            }
                        }
                    };

                    if (modalDialog is Window window)
                    {
                        window.ResizeMode = resizeMode;
                    }
                    else if (modalDialog is sforms.Form form)
                    {
                        if (resizeMode is ResizeMode.CanMinimize or ResizeMode.NoResize)
                        {
                            form.FormBorderStyle = sforms.FormBorderStyle.FixedDialog;
                            form.MinimizeBox = resizeMode == ResizeMode.CanMinimize;
                        }
                    }
                }

                var result = this.ShowWindow(modalDialog);

                if (resizeMode == ResizeMode.CanResize)
                {
                    if (view is not IIsWindowGeometryCaptured icrv || icrv.IsWindowGeometryCaptured)
                    {
                        var geometry = modalDialog.CaptureWindowGeometry();
                        this.windowGeometries[view.GetType().FullName] = geometry;
                    }
                }

                return result;
            }
            finally
            {
                modalDialog?.Dispose();
            }
        }

        /// <summary>
        /// The top of the stack picks both the owner and the API. A WPF window gets an owned WPF
        /// box, and a form gets a Windows Forms box, with the enums converted there and back. An
        /// empty stack, or any other owner type, falls through to an unowned WPF box.
        /// </summary>
        public MessageBoxResult ShowMessageBox(string message, string title = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
        {
            if (this.windows.Any())
            {
                var owner = this.windows.Peek();

                if (owner is Window w)
                {
                    return MessageBox.Show(w, message, title, button, image);
                }
                else if (owner is sforms.Form form)
                {
                    var winFormsButton = this.ToWindowsFormsButton(button);
                    var winFormsBoxIcon = this.ToWindowsIcon(image);

                    var winFormsResult = sforms.MessageBox.Show(form, message, title, winFormsButton, winFormsBoxIcon);

                    return this.FromWindowsFormsDialogResult(winFormsResult);
                }
            }

            return MessageBox.Show(message, title, button, image);
        }

        public void ShowErrorDialog(Exception exception, string message = null)
        {
            // At least one of the two must be set; a null exception with a message gives an empty
            // exception list.
            Contract.Requires<ArgumentException>(exception != null || !string.IsNullOrWhiteSpace(message), "Either the exception or the message needs to be set, they can't both be empty.");

            var exceptions = new List<Exception>();
            if (exception != null)
            {
                exceptions.Add(exception);
            }

            this.ShowErrorDialog(exceptions, message);
        }

        public void ShowErrorDialog(IEnumerable<Exception> exceptions, string message = null)
        {
            Contract.RequiresNotNull(exceptions, nameof(exceptions));

            var messagePanelView = new MessagePanelView();
            var messagePanelViewModel = new MessagePanelViewModel
            {
                CanClose = false
            };

            messagePanelViewModel.SetError(exceptions, message);

            messagePanelView.DataContext = messagePanelViewModel;
            messagePanelView.MinHeight = 50;
            messagePanelView.MinWidth = 600;

            using (var modalDialog = CreateModalDialog(messagePanelView, "Error", null, -1, -1, false))
            {
                modalDialog.DialogPosition = WindowPosition.TopLeft;
                // Shown directly rather than through ShowWindow, so the error dialog is never
                // pushed. A message box raised while it is open is owned by the previous top
                // entry.
                modalDialog.ShowDialog();
            }
        }

        public bool ShowWindow(Window window)
        {
            try
            {
                // Precondition: the stack must not be empty and its top must be a WPF Window, or
                // the peek or the cast throws. A null dialog result counts as false.
                window.Owner = (Window)windows.Peek();
                windows.Push(window);
                return window.ShowDialog()
                             .GetValueOrDefault();
            }
            finally
            {
                windows.Pop();
            }
        }

        private bool ShowWindow(IModalDialog window)
        {
            // The owner was already set in CreateModalDialog. Pushing makes this dialog the owner
            // of anything it opens, and the pop in finally keeps the stack balanced even if
            // ShowDialog throws.
            try
            {
                windows.Push(window);
                return window.ShowDialog();
            }
            finally
            {
                windows.Pop();
            }
        }

        /// <remarks>
        /// All windows should have an owner for predictable behaviour.
        /// Having an owner ensures that any modal dialog windows (IModalDialog) are kept on top of the owner.
        /// </remarks>
        private void SetOwner(IModalDialog window)
        {
            // With an empty stack, as before PushMainWindow, the owner is left unset.
            if (windows.Any())
            {
                window.Owner = windows.Peek();
            }
        }

        /// <summary>
        /// A negative value leaves that dimension alone, and zero counts as a real size; for
        /// example, (-1, 400) sets only Height to 400.
        /// </summary>
        private void SetWidthAndHeight(int width, int height, IModalDialog window)
        {
            if (width >= 0)
            {
                window.Width = width;
            }

            if (height >= 0)
            {
                window.Height = height;
            }
        }

        /// <summary>
        /// Size and owner are set before the close wiring and Initialize. The view's remembered
        /// geometry is looked up by full type name and passed in, or the type's default when none
        /// was captured.
        /// </summary>
        private IModalDialog CreateModalDialog(ContentControl view,
                                               string title,
                                               QuasaRiaViewModel.ValidationSelectionDelegate validationSelectionDelegate = null,
                                               int width = -1,
                                               int height = -1,
                                               bool showCancelButton = true)
        {
            IModalDialog dlg = serviceProvider.GetRequiredService<IModalDialog>();
            SetWidthAndHeight(width, height, dlg);
            SetOwner(dlg);

            // process close logic from CloseManager
            if (view is ICanRequestClose closeManager)
            {
                // A view that implements ICanRequestClose can close its dialog; each request's
                // arguments are forwarded to the dialog.
                closeManager.CloseRequested += (sender, requestCloseEventArgs) => dlg.CloseRequested(requestCloseEventArgs);
            }

            this.windowGeometries.TryGetValue(view.GetType().FullName, out var geometry);
            dlg.Initialize(view, title, showCancelButton, validationSelectionDelegate, geometry);
            return dlg;
        }

        /// <summary>
        /// Maps the four WPF button sets one to one; any other value throws
        /// NotImplementedException.
        /// </summary>
        private sforms.MessageBoxButtons ToWindowsFormsButton(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    return sforms.MessageBoxButtons.OK;
                case MessageBoxButton.OKCancel:
                    return sforms.MessageBoxButtons.OKCancel;
                case MessageBoxButton.YesNo:
                    return sforms.MessageBoxButtons.YesNo;
                case MessageBoxButton.YesNoCancel:
                    return sforms.MessageBoxButtons.YesNoCancel;
            }

            throw new NotImplementedException($"Unknown button type: {button}.");
        }

        /// <summary>
        /// Only OK, Cancel, Yes and No are mapped back; other results, such as Abort or None, throw
        /// NotImplementedException.
        /// </summary>
        private MessageBoxResult FromWindowsFormsDialogResult(sforms.DialogResult result)
        {
            switch (result)
            {
                case sforms.DialogResult.OK:
                    return MessageBoxResult.OK;
                case sforms.DialogResult.Cancel:
                    return MessageBoxResult.Cancel;
                case sforms.DialogResult.Yes:
                    return MessageBoxResult.Yes;
                case sforms.DialogResult.No:
                    return MessageBoxResult.No;
            }

            throw new NotImplementedException($"Unknown result type: {result}.");
        }

        /// <summary>
        /// Covers every distinct WPF icon value. Error, Warning and Information share values with
        /// Hand, Exclamation and Asterisk, so they match these cases.
        /// </summary>
        private sforms.MessageBoxIcon ToWindowsIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Hand:
                    return sforms.MessageBoxIcon.Hand;
                case MessageBoxImage.Asterisk:
                    return sforms.MessageBoxIcon.Asterisk;
                case MessageBoxImage.None:
                    return sforms.MessageBoxIcon.None;
                case MessageBoxImage.Question:
                    return sforms.MessageBoxIcon.Question;
                case MessageBoxImage.Exclamation:
                    return sforms.MessageBoxIcon.Exclamation;
            }

            throw new NotImplementedException($"Unknown image type: {image}.");
        }
    }
}
