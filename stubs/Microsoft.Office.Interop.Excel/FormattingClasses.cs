// Stand-in for the formatting objects of Microsoft.Office.Interop.Excel (Font, Interior, Border(s),
// FormatCondition(s), Outline): plain objects holding the values set on them.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The font of a range or conditional format.
    /// </summary>
    public class FontClass : Font
    {
        public object Bold { get; set; } = false;

        public object Color { get; set; } = 0;

        public object Italic { get; set; } = false;

        public object Name { get; set; } = "Calibri";

        public object Size { get; set; } = 11d;

        public object Underline { get; set; } = XlUnderlineStyle.xlUnderlineStyleNone;
    }

    /// <summary>
    /// The fill of a range or conditional format.
    /// </summary>
    public class InteriorClass : Interior
    {
        public object Color { get; set; } = 16777215;
    }

    /// <summary>
    /// One edge of a range's or conditional format's borders.
    /// </summary>
    public class BorderClass : Border
    {
        public object Color { get; set; } = 0;

        public object LineStyle { get; set; } = XlLineStyle.xlLineStyleNone;

        public object Weight { get; set; } = XlBorderWeight.xlThin;
    }

    /// <summary>
    /// The borders of a range or conditional format, one per edge.
    /// </summary>
    public class BordersClass : Borders
    {
        private readonly Dictionary<XlBordersIndex, Border> borders = new Dictionary<XlBordersIndex, Border>();

        public Border this[XlBordersIndex Index]
        {
            get
            {
                if (!this.borders.TryGetValue(Index, out Border border))
                {
                    this.borders[Index] = border = new BorderClass();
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
    /// The conditional formats of a range.
    /// </summary>
    public class FormatConditionsClass : FormatConditions
    {
        private readonly List<FormatCondition> conditions = new List<FormatCondition>();

        public object Add([In] XlFormatConditionType Type, [In, Optional] object Operator, [In, Optional] object Formula1, [In, Optional] object Formula2, [In, Optional] object String, [In, Optional] object TextOperator, [In, Optional] object DateOperator, [In, Optional] object ScopeType)
        {
            var condition = new FormatConditionClass();
            this.conditions.Add(condition);
            return condition;
        }

        public IEnumerator GetEnumerator() => this.conditions.GetEnumerator();
    }

    /// <summary>
    /// The outline of a worksheet.
    /// </summary>
    public class OutlineClass : Outline
    {
        public XlSummaryRow SummaryRow { get; set; } = XlSummaryRow.xlSummaryBelow;
    }
}
