namespace QuasaRia.Core.Licencing
{
    /// <summary>
    /// How a licenced feature is counted: per application, or per user seat.
    /// </summary>
    public enum LicencingModel
    {
        PerApplication,
        PerSeat,
        SeatsFixedOnAssign
    }
}
