// Stand-in for the formatting objects of Microsoft.Office.Interop.Excel (Font, Interior, Border(s),
// FormatCondition(s), Outline): a range's keep their values in the range's cells, a conditional format's in itself.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The values of a formatting object: set on the cells of the range it belongs to (named with its prefix), so
    /// that any range over those cells reads them back, or, without a range, kept in the object itself.
    /// </summary>
    public abstract class FormatValues
    {
        private readonly RangeClass range;
        private readonly string prefix;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal FormatValues(RangeClass range, string prefix)
        {
            this.range = range;
            this.prefix = prefix;
        }

        protected object Get(object unset, [CallerMemberName] string name = null)
        {
            return this.range != null ? this.range.GetFormat(this.prefix + name, unset)
                : this.values.TryGetValue(name, out object value) ? value : unset;
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            if (this.range != null)
            {
                this.range.SetFormat(this.prefix + name, value);
            }
            else
            {
                this.values[name] = value;
            }
        }
    }

    /// <summary>
    /// The font of a range or conditional format.
    /// </summary>
    public class FontClass : FormatValues, Font
    {
        internal FontClass(RangeClass range = null) : base(range, "Font.")
        {
        }

        public object Bold { get => this.Get(false); set => this.Set(value); }

        public object Color { get => this.Get(0); set => this.Set(value); }

        public object Italic { get => this.Get(false); set => this.Set(value); }

        public object Name { get => this.Get("Calibri"); set => this.Set(value); }

        public object Size { get => this.Get(11d); set => this.Set(value); }

        public object Underline { get => this.Get(XlUnderlineStyle.xlUnderlineStyleNone); set => this.Set(value); }
    }

    /// <summary>
    /// The fill of a range or conditional format.
    /// </summary>
    public class InteriorClass : FormatValues, Interior
    {
        internal InteriorClass(RangeClass range = null) : base(range, "Interior.")
        {
        }

        public object Color { get => this.Get(16777215); set => this.Set(value); }
    }

    /// <summary>
    /// One edge of a range's or conditional format's borders.
    /// </summary>
    public class BorderClass : FormatValues, Border
    {
        internal BorderClass(RangeClass range, XlBordersIndex index) : base(range, "Borders." + index + ".")
        {
        }

        public object Color { get => this.Get(0); set => this.Set(value); }

        public object LineStyle { get => this.Get(XlLineStyle.xlLineStyleNone); set => this.Set(value); }

        public object Weight { get => this.Get(XlBorderWeight.xlThin); set => this.Set(value); }
    }

    /// <summary>
    /// The borders of a range or conditional format, one per edge; a range's outer edges are those of its outer cells.
    /// </summary>
    public class BordersClass : Borders
    {
        private readonly RangeClass range;
        private readonly Dictionary<XlBordersIndex, Border> borders = new Dictionary<XlBordersIndex, Border>();

        internal BordersClass(RangeClass range = null)
        {
            this.range = range;
        }

        public Border this[XlBordersIndex Index]
        {
            get
            {
                if (!this.borders.TryGetValue(Index, out Border border))
                {
                    this.borders[Index] = border = new BorderClass(this.range?.Edge(Index), Index);
                }
                return border;
            }
        }

        public IEnumerator GetEnumerator() => this.borders.Values.GetEnumerator();
    }

    /// <summary>
    /// A conditional format of a range.
    /// </summary>
    public class FormatConditionClass : FormatCondition
    {
        public Interior Interior { get; } = new InteriorClass();

        public Borders Borders { get; } = new BordersClass();

        public Font Font { get; } = new FontClass();

        public object NumberFormat { get; set; }

        public bool StopIfTrue { get; set; }
    }

    /// <summary>
    /// The conditional formats of a range, kept in its cells.
    /// </summary>
    public class FormatConditionsClass : FormatConditions
    {
        private const string Name = "FormatConditions";
        private readonly RangeClass range;

        internal FormatConditionsClass(RangeClass range)
        {
            this.range = range;
        }

        public object Add([In] XlFormatConditionType Type, [In, Optional] object Operator, [In, Optional] object Formula1, [In, Optional] object Formula2, [In, Optional] object String, [In, Optional] object TextOperator, [In, Optional] object DateOperator, [In, Optional] object ScopeType)
        {
            var condition = new FormatConditionClass();
            this.range.SetFormat(Name, condition);
            return condition;
        }

        public IEnumerator GetEnumerator() => this.range.FormatsSet(Name).GetEnumerator();
    }

    /// <summary>
    /// The outline of a worksheet.
    /// </summary>
    public class OutlineClass : Outline
    {
        public XlSummaryRow SummaryRow { get; set; } = XlSummaryRow.xlSummaryBelow;
    }
}
