/*
 * Event data carrying the Excel Range of a selection change; only the constructor sets Target.
 */
using Microsoft.Office.Interop.Excel;

namespace QuasaRia.Excel.AddIn
{
    public class SelectedCellChangedEventArgs : System.EventArgs
    {
        public Range Target { get; private set; }
        public SelectedCellChangedEventArgs(Range target)
            : base()
        {
            Target = target;
        }
    }

}
