/*
 * Exposes injected attribute members separately from all attributes, plus a method that takes
 * attribute members to set values.
 */
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Members
{
    public interface IHasInjectedAttributes
    {
        IEnumerable<AttributeMember> InjectedAttributes { get; }

        IEnumerable<AttributeMember> AllAttributes { get; }

        void SetAttributeValues(IEnumerable<AttributeMember> members);
    }
}
