namespace QuasaRia.UI.WPF.Helpers
{

    /// <summary>
    /// Controls how a child is sized inside a StackPanel.
    /// </summary>
    public enum StackPanelFill
    {
        /// <summary>
        /// Size to 9 and constrain to 100.  Will go in middle if more room.  Used by -, +, t and p
        /// </summary>
        Auto,  

        /// <summary>
        /// Used by [TextBox]
        /// </summary>
        Fill,

        /// <summary>
        /// Used by [TextBox] to corrrect alignment to parent [StackPanel]
        /// </summary>
        Ignored
    }
}
