/*
 * Holds the OLAP element to find and the element to replace it with.
 */
using QuasaRia.Core.Olap.Elements;

namespace QuasaRia.UI.WPF.Helpers.FindReplace
{
    public class FindAndReplaceSettings : IFindAndReplaceSettings
    {
        public OlapElement FindItem { get; set; }
        public OlapElement ReplaceItem { get; set; }
    }
}
