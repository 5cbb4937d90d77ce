/*
 * Exposes a member's code value, unique name and display caption together.
 */
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Olap.Elements.Members
{
    public interface IHasCaption
    {
        Variant CodeValue { get; }
        string UniqueName { get; }
        string Caption { get; }
    }
}
