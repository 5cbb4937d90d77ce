/*
 * Ordered list of header name/value pairs that serializes through its private list and enumerates
 * in insertion order; duplicate names are allowed.
 */
using QuasaRia.Core.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QuasaRia.Core.Scheduler.Tasks.Api
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HeaderCollection : IEnumerable<KeyValuePair<string, string>>
    {
        public IEnumerable<KeyValuePair<string, string>> Items => items;

        [JsonProperty]
        private List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public HeaderCollection() : base() { }

        public HeaderCollection(IEnumerable<KeyValuePair<string, string>> items) : base()
        {
            Contract.RequiresNotNull(items, nameof(items));
            // Copies the given pairs, so later changes to the source sequence do not affect this
            // collection.
            this.items = new List<KeyValuePair<string, string>>(items);
        }

        public void AddHeader(string name, string value)
        {
            // The name must be non-empty; the value is not checked, so null or empty values are
            // stored as given.
            Contract.RequiresNotNullOrEmpty(name, nameof(name));
            items.Add(new KeyValuePair<string, string>(name, value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
