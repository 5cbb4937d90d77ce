// Stand-in for Microsoft.Office.Interop.Excel.Names and Name of an in-memory workbook.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The defined names of a <see cref="WorkbookClass"/>.
    /// </summary>
    public class NamesClass : Names
    {
        private readonly WorkbookClass workbook;
        private readonly List<NameClass> names = new List<NameClass>();

        internal NamesClass(WorkbookClass workbook)
        {
            this.workbook = workbook;
        }

        public int Count => this.names.Count;

        public Name Item(object Index)
        {
            NameClass name = Index is string text
                ? this.names.FirstOrDefault(n => string.Equals(n.Text, text, System.StringComparison.OrdinalIgnoreCase))
                : this.names.ElementAtOrDefault(System.Convert.ToInt32(Index) - 1);
            return name ?? throw new COMException("Invalid index.");
        }

        /// <summary>
        /// Defines the name, replacing a name with the same text.
        /// </summary>
        public Name Add(object Name, object RefersTo)
        {
            this.names.RemoveAll(n => string.Equals(n.Text, (string)Name, System.StringComparison.OrdinalIgnoreCase));
            var name = new NameClass(this, (string)Name) { RefersTo = RefersTo };
            this.names.Add(name);
            return name;
        }

        public IEnumerator GetEnumerator() => this.names.ToArray().GetEnumerator();

        internal void Remove(NameClass name)
        {
            this.names.Remove(name);
        }

        internal WorksheetClass Sheet(string name) => this.workbook.Sheet(name);
    }

    /// <summary>
    /// A defined name: a range, or a formula such as <c>=Sheet1!$A$1:$B$2</c>.
    /// </summary>
    public class NameClass : Name
    {
        private readonly NamesClass names;
        private object refersTo;

        internal NameClass(NamesClass names, string text)
        {
            this.names = names;
            this.Text = text;
        }

        /// <summary>
        /// Gets the name's text.
        /// </summary>
        public string Text { get; }

        public object RefersTo
        {
            get => this.refersTo is Range range ? "=" + range.Worksheet.Name + "!" + range.Address : this.refersTo;
            set => this.refersTo = value;
        }

        /// <summary>
        /// Gets the range the name refers to; a formula that is no sheet reference gives a COMException.
        /// </summary>
        public Range RefersToRange
        {
            get
            {
                if (this.refersTo is Range range)
                {
                    return range;
                }
                string formula = ((this.refersTo as string) ?? string.Empty).TrimStart('=');
                int separator = formula.LastIndexOf('!');
                if (separator < 0)
                {
                    throw new COMException("The name does not refer to a range.");
                }
                var sheet = this.names.Sheet(formula.Substring(0, separator).Trim('\''));
                return sheet.get_Range(formula.Substring(separator + 1));
            }
        }

        public void Delete()
        {
            this.names.Remove(this);
        }
    }
}
