/*
 * Plain data that pairs a table name with an endpoint and a cache behaviour.
 */
namespace QuasaRia.Core.Data.Entities
{
    public class TableEndpoint
    {
        public string TableName { get; set; }

        public string Endpoint { get; set; }

        public CacheBehaviourEnum Cache { get; set; }
    }
}
