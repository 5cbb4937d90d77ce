namespace QuasaRia.Core.CommonInterfaces.Schema
{
    /// <summary>
    /// Names a schema and its version.
    /// </summary>
    public interface ISchemaIdentifier
    {
        string Name { get; set; }

        double Version { get; set; }
    }
}
