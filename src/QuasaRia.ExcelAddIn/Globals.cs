namespace QuasaRia.Excel.AddIn
{
    /// <summary>
    /// The add-in's global objects, as VSTO provides them to the add-in's classes.
    /// </summary>
    internal static class Globals
    {
        /// <summary>
        /// Gets the loaded add-in; set when the host creates it.
        /// </summary>
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
