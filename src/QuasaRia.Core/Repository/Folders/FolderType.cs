namespace QuasaRia.Core.Repository.Folders
{
    /// <summary>
    /// The kind of a repository folder: a normal folder, or one of the special folders the
    /// repository creates once and finds by type. Member names are sent to the server.
    /// </summary>
    public enum FolderType
    {
        Root = 0,
        NormalFolder,
        Users,
        UserFolder,
        UserArchive,
        UserReports,
        UserData,
        Archive,
        Group,
        SecurityUsers,
        SecurityGroups,
        SystemSettings,
        ConfigurationRoot,
        DataSourceSchemaCache,
        CommonLibraries,
        Playlists,
        PlaylistBenchmark,
        RegressionTests,
        Emails,
        Themes,
        ReportTemplatesGroup,
        ReportTemplates,
        Solutions,
        QueriesContentFolder,
        Reports,
        ReportSchedule,
        DataSources,
        Connections,
        Services,
        GatewaysFolder,
        ManageColumnsAndJoins,
        PostParsingActions
    }
}
