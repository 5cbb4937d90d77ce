// Stand-in for ActiproSoftware.Products.ActiproLicenseManager (ActiproSoftware WPF packages, not served here).

namespace ActiproSoftware.Products
{
    /// <summary>
    /// Holds the licence the application registers at start-up.
    /// </summary>
    public static class ActiproLicenseManager
    {
        private static string licensee;
        private static string licenseKey;

        /// <summary>
        /// Registers the licensee and licence key; the last registration wins.
        /// </summary>
        /// <param name="licensee">The licensee.</param>
        /// <param name="licenseKey">The licence key.</param>
        public static void RegisterLicense(string licensee, string licenseKey)
        {
            ActiproLicenseManager.licensee = licensee;
            ActiproLicenseManager.licenseKey = licenseKey;
        }
    }
}
