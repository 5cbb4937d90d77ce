namespace QuasaRia.Core.Catalog
{
    /// <summary>
    /// XML namespaces of the catalog documents.
    /// </summary>
    public static class XmlNamespace
    {
        public const string Catalog = "http://www.quasaria.uk/Catalog";
    }
}
