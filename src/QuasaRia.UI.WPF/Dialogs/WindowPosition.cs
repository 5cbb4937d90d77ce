namespace QuasaRia.UI.WPF.Dialogs
{
    /// <summary>
    /// Controls window position at load time.
    /// </summary>
    public enum WindowPosition
    {
        /// <summary>
        /// Default - The [FrameworkElement] will appear in the centre of the [Owner].
        /// If a view is reused the position will persist and not be recalculated. 
        /// </summary>
        CenterOwner,

        /// <summary>
        /// Places the control in the top left of the current QuasaRiaWindow Lastly Saved Location and size - not the top left of the screen..
        /// </summary>
        TopLeft
    }
}
