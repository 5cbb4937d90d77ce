namespace QuasaRia.Core.Licencing
{
    /// <summary>
    /// Checks features against the licence.
    /// </summary>
    public interface ILicencedFeatureChecker
    {
        bool CheckLicencedFeatureAssigned(LicencedFeature feature, string userId);

        bool CheckLicencedFeatureExists(LicencedFeature feature);
    }
}
