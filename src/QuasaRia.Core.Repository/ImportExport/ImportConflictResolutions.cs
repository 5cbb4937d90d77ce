/*
 * Lists three ways an import may resolve a conflicting item.
 */
namespace QuasaRia.Core.Repository.ImportExport
{
    public enum ImportConflictResolutions
    {
        Overwrite,
        AppendNumberSuffix,
        DoNotImport
    }
}
