namespace QuasaRia.Core.Library
{
    /// <summary>
    /// The part of a report that provides or consumes a library object.
    /// </summary>
    public enum LibraryObjectProvider
    {
        Unknown = 0,
        None,
        LibraryDefault,
        Bucketing,
        OlapReport,
        Internal,
        Element_Captions,
        CalculatedMember,
        CalculatedDimension,
        Formatting,
        FormattingSubsystem,
        ClientReport,
        ClientModel,
        Subsystem,
        Shared,
        Custom,
        MyLibrary,
        Repository
    }
}
