// Stand-in for Microsoft.Office.Interop.Excel.Hyperlinks of an in-memory worksheet.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The hyperlinks of a worksheet: the address each anchor range links to.
    /// </summary>
    public class HyperlinksClass : Hyperlinks
    {
        private readonly List<KeyValuePair<object, string>> hyperlinks = new List<KeyValuePair<object, string>>();

        /// <summary>
        /// Links the anchor to the address; text to display is written into the anchor's cells.
        /// </summary>
        public object Add([In] object Anchor, [In] string Address, [In, Optional] object SubAddress, [In, Optional] object ScreenTip, [In, Optional] object TextToDisplay)
        {
            if (TextToDisplay is string text && Anchor is Range range)
            {
                range.Value = text;
            }
            var hyperlink = new KeyValuePair<object, string>(Anchor, Address);
            this.hyperlinks.Add(hyperlink);
            return hyperlink;
        }

        public IEnumerator GetEnumerator() => this.hyperlinks.GetEnumerator();
    }
}
