namespace QuasaRia.Core.CommonInterfaces.Security
{
    /// <summary>
    /// A dimension security rule as the repository providers hand it out.
    /// </summary>
    public interface IDimensionSecurityItem
    {
    }
}
