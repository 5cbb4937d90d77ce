namespace QuasaRia.Core.Olap.Reports.Formatting.Borders
{
    /// <summary>
    /// Inherit is first, so it is the default value and takes the outer style.
    /// </summary>
    public enum BorderLineStyle
    {
        Inherit,
        Continuous,
        Double,
        /// <summary>
        /// No line is drawn.
        /// </summary>
        None
    }
}
