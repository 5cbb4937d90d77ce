/*
 * Passes the licensee name and key held in private static fields to
 * ActiproLicenseManager.RegisterLicense.
 */
using ActiproProducts = ActiproSoftware.Products;

namespace QuasaRia.UI.WPF.Resources.Keys
{
	public static class Actipro
	{
		public static void RegisterLicense()
		{
			ActiproProducts.ActiproLicenseManager.RegisterLicense(Licensee, LicenseKey);
		}

		private static string Licensee = "QuasaRia";
		private static string LicenseKey = "YOUR-ACTIPRO-LICENSE-KEY";
	}
}
