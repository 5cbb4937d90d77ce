namespace QuasaRia.Core.Data
{
    /// <summary>
    /// These are for populating available column types in the UI in the query editor.
    /// </summary>
    public enum DataSourceFunctions
    {
        Trim = 0,
        Length = 1,
        IsNull = 2,
        IsNotNull = 3,
        Like = 4,
        Between = 5,
        StripTime = 6
    }
}
