/*
 * Holds the names of application setting keys, each constant equal to its own identifier. Code can
 * pass these members to IAppSettings instead of raw strings.
 */
namespace QuasaRia.Core.Settings;

public static class SettingsKeys
{
    /// <summary>
    /// These are const, so their values are copied into referencing assemblies at compile time.
    /// Changing a value means rebuilding those callers as well.
    /// </summary>
    public const string UseSchemaMetaDataCacheOnServer = "UseSchemaMetaDataCacheOnServer";
    public const string DumpTupleCacheToDisk = "DumpTupleCacheToDisk";
    public const string MaxQueryResultsPerPage = "MaxQueryResultsPerPage";
    public const string ForcePritenexEnvironment = "ForcePritenexEnvironment";
    public const string ForcePritenexLifecycle = "ForcePritenexLifecycle";
    public const string SaveObjectCompressionMinimumSize = "SaveObjectCompressionMinimumSize";
    public const string UseHardwareAcceleration = "UseHardwareAcceleration";
    public const string ShowAdvancedPritenexDatasourceProperties = "ShowAdvancedPritenexDatasourceProperties";
    public const string SimplifiedSubtotalLabels = "SimplifiedSubtotalLabels";
    public const string SkipSecondPassCalculationsInFirstPass = "SkipSecondPassCalculationsInFirstPass";
    public const string DebugEpicorApiQueries = "DebugEpicorApiQueries";
    public const string DisableMetricsCollection = "DisableMetricsCollection";
}
