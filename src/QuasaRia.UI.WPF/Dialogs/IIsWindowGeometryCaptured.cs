namespace QuasaRia.UI.WPF.Dialogs
{
    // Lets the caller check whether the geometry (size and screen location of the [Window]) was captured when the dialog closed.
    // This allows the caller to persist the Size and Location so that the [Dialog] can appear in the same position next time.
    public interface IIsWindowGeometryCaptured
    {
        /// <summary>
        /// Callers must check this before reading CaptureWindowGeometry, because the geometry is
        /// returned whether or not it was captured.
        /// </summary>
        bool IsWindowGeometryCaptured { get; }
    }
}
