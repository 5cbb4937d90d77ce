using System;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core;
using static QuasaRia.UI.WPF.ViewModels.QuasaRiaViewModel;

namespace QuasaRia.UI.WPF.Dialogs
{
    /// <summary>
    /// Disposable, so the owner of a dialog instance must dispose it after ShowDialog returns.
    /// </summary>
    public interface IModalDialog : IDisposable
    {
        event EventHandler<ButtonClickEventArgs> OkButtonClicked;
        event EventHandler<ButtonClickEventArgs> CancelButtonClicked;

        /// <summary>
        /// Initialize is expected before ShowDialog; windowGeometry may carry a prior position to
        /// restore.
        /// </summary>
        void Initialize(ContentControl view, string title, bool showCancelButton, ValidationSelectionDelegate validationSelectionDelegate, WindowGeometry windowGeometry);
        /// <summary>
        /// Blocks until the dialog closes; the return value reports how it was closed.
        /// </summary>
        bool ShowDialog();
        /// <summary>
        /// Entry point that routes a view's CloseRequested event into the dialog.
        /// </summary>
        void CloseRequested(RequestCloseDialogEventArgs eventArgs);

        /// <summary>
        /// The owner of the dialog. Any object may be assigned.
        /// </summary>
        object Owner { get; set; }
        int Width { get; set; }
        int Height { get; set; }

        /// <summary>
        /// Returns the <see cref="WindowGeometry"/> instance for the window in question.
        /// <para>
        /// The property <see cref="WindowGeometry"/> does not perform any mediation; rather, consumers of that property
        /// are expected to inquire <see cref="IIsWindowGeometryCaptured.IsWindowGeometryCaptured"/> before attempting to make use of the geometry information.
        /// </para>
        /// </summary>
        WindowGeometry CaptureWindowGeometry();

        /// <summary>
        /// Will set the location of the window. 
        /// </summary>
        WindowPosition DialogPosition { get; set; }
        /// <summary>
        /// Mirrors the showCancelButton argument given to Initialize and can change it afterwards.
        /// </summary>
        bool CancelButtonVisible { get; set; }

        /// <summary>
        /// Allows the re-opening of any modal dialog with an already instantiated [HostUserControl]
        /// </summary>
        bool CanReuseView { get; set; }
    }
}
