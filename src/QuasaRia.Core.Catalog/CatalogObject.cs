namespace QuasaRia.Core.Catalog
{
  using System.Xml.Serialization;

  /// <summary>
  /// Object that will be serialized and saved within a catalog definition
  /// XML.
  /// </summary>
  [XmlTypeAttribute(Namespace = "http://www.quasaria.uk/Catalog")]
  public abstract class CatalogObject
  {
    /// <summary>
    /// Resets any non-persistable properties with the passed in
    /// CatalogProvider.
    /// </summary>
    /// <param name="catalogProvider"></param>
    /// <param name="state"></param>
    public abstract void ResetNonPersistables(ICatalogProvider catalogProvider, object state);
  }
}
