namespace QuasaRia.Core.Licencing
{
    /// <summary>
    /// The kind of client a tracked device runs.
    /// </summary>
    public enum DeviceTrackingAppType
    {
        WindowsApp,
        WebClient,
        QuasaRiaClassic,
        QuasaRiaOnline
    }
}
