// Stand-in for Blazored.Modal's ModalParameters.
using System.Collections.Generic;

namespace Blazored.Modal
{
    /// <summary>
    /// Parameters set on the modal's content component, by property name.
    /// </summary>
    public class ModalParameters
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Add(string parameterName, object value)
        {
            this.Values[parameterName] = value;
        }
    }
}
