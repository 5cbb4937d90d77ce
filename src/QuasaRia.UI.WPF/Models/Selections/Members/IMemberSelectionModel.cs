/*
 * Wraps a read-only Member with a settable IsSelected flag.
 */
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.UI.WPF.Models.Selections.Members
{
    public interface IMemberSelectionModel
    {
        Member Member { get; }
        bool IsSelected { get; set; }
    }
}
