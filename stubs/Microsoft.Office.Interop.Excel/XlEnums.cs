// Stand-in for the Excel enumerations of Microsoft.Office.Interop.Excel (values as Excel defines them).
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An edge of a range's borders.
    /// </summary>
    public enum XlBordersIndex
    {
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10,
        xlInsideVertical = 11,
        xlInsideHorizontal = 12
    }

    /// <summary>
    /// The line style of a border.
    /// </summary>
    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlDouble = -4119,
        xlLineStyleNone = -4142
    }

    /// <summary>
    /// The weight of a border.
    /// </summary>
    public enum XlBorderWeight
    {
        xlHairline = 1,
        xlThin = 2,
        xlMedium = -4138,
        xlThick = 4
    }

    /// <summary>
    /// What a conditional format tests: the cell value.
    /// </summary>
    public enum XlFormatConditionType
    {
        xlCellValue = 1
    }

    /// <summary>
    /// The comparison of a cell-value conditional format.
    /// </summary>
    public enum XlFormatConditionOperator
    {
        xlBetween = 1,
        xlNotBetween = 2,
        xlEqual = 3,
        xlNotEqual = 4,
        xlGreater = 5,
        xlLess = 6,
        xlGreaterEqual = 7,
        xlLessEqual = 8
    }

    /// <summary>
    /// Where an outline's summary rows sit relative to their detail rows.
    /// </summary>
    public enum XlSummaryRow
    {
        xlSummaryAbove = 0,
        xlSummaryBelow = 1
    }

    /// <summary>
    /// The underline of a font.
    /// </summary>
    public enum XlUnderlineStyle
    {
        xlUnderlineStyleNone = -4142,
        xlUnderlineStyleSingle = 2,
        xlUnderlineStyleDouble = -4119,
        xlUnderlineStyleSingleAccounting = 4,
        xlUnderlineStyleDoubleAccounting = 5
    }

    /// <summary>
    /// Horizontal alignment of a range.
    /// </summary>
    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }

    /// <summary>
    /// Vertical alignment of a range.
    /// </summary>
    public enum XlVAlign
    {
        xlVAlignBottom = -4107,
        xlVAlignCenter = -4108,
        xlVAlignTop = -4160
    }

    /// <summary>
    /// Whether a sheet is shown, hidden, or hidden so that only code can show it again.
    /// </summary>
    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }

    /// <summary>
    /// The calculation mode of the application.
    /// </summary>
    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135
    }

    /// <summary>
    /// The mouse pointer the application shows.
    /// </summary>
    public enum XlMousePointer
    {
        xlDefault = -4143,
        xlWait = 2
    }

    /// <summary>
    /// The state of the application's window.
    /// </summary>
    public enum XlWindowState
    {
        xlMaximized = -4137
    }
}
