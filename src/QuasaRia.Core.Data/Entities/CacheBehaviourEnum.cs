namespace QuasaRia.Core.Data.Entities
{
    /// <summary>
    /// How the gateway caches an ERP table or endpoint: OnStart loads it into the working
    /// database when the schema is read, DontCache fetches it for each query.
    /// </summary>
    public enum CacheBehaviourEnum
    {
        Default,
        OnStart,
        DontCache
    }
}
