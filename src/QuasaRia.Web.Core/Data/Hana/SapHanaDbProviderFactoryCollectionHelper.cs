/*
 * Registers the SAP HANA ADO.NET factory instance with the shared DbProviderFactoryCollection
 * through one static call.
 */
using QuasaRia.Core.Data;
using Sap.Data.Hana;

namespace QuasaRia.Web.Core.Data.Hana
{
    public static class SapHanaDbProviderFactoryCollectionHelper
    {
        public static void UseSapHanaNetCore()
        {
            DbProviderFactoryCollection.UseSapHana(HanaFactory.Instance);
        }
    }
}
