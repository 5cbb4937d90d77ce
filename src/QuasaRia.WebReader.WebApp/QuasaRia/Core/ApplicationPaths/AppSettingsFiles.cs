namespace QuasaRia.Core.ApplicationPaths;

/// <summary>
/// Settings files a customer keeps outside the program folder, so they survive an update.
/// </summary>
public static class AppSettingsFiles
{
    public static FileInfo ReaderWebAppServerCustomerSettingsFile()
    {
        return new FileInfo(Path.Combine(Paths.CommonApplicationDataFolder, "ReaderWebApp", "appsettings.customer.json"));
    }
}
