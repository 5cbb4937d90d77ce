/*
 * Carries a catalog's id and name, and both the file paths and the XML text of the catalog and its
 * customer overrides.
 */
using System;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections
{
    public class CatalogModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CatalogFilePath { get; set; }
        public string CustomerOverridesFilePath { get; set; }
        public string CatalogXml { get; set; }
        public string CustomerOverridesXml { get; set; }
    }
}
