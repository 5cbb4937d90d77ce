/*
 * Creates a fixed Reader ApplicationInfo for tests, with no splash image or claims.
 */
namespace QuasaRia.Core.CommonInterfaces.Application
{
	using QuasaRia.Core.Applications;

	public static class ApplicationInfoStubFactory
	{
		public static ApplicationInfo Create()
		{
			return new ApplicationInfo(QuasaRiaApplication.Reader, "QuasaRia Test", "QuasaRia Test", true, string.Empty, null);
		}
	}
}
