/*
 * Applies the border part of a FormatStyle to an Excel Borders collection, one edge or inside line
 * at a time. Each non-inherited segment gets its line style, then its weight when the line is
 * continuous, then its color. Each of these is set through the retrying TryExcelOperation. Two
 * switches translate the model's enums to Excel's and throw on values they do not recognise.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using Drawing = System.Drawing;
using VSTOContrib.Core.Extensions;
using System;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class VstoBordersWrapper : VstoComObjectWrapper, IExcelBorders
    {
        private bool disposed = false;
        private ComObjectWrapper<Excel.Borders> borders;

        public VstoBordersWrapper(ComObjectWrapper<Excel.Borders> borders)
        {
            Contract.RequiresNotNull(borders, "borders");

            this.borders = borders;
        }

        public void ApplyFormat(FormatStyle formatStyle)
        {
            Border border = formatStyle.Border;

            // Without HasBorder, none of the six segments is touched and the range keeps its
            // existing Excel borders.
            if (border.HasBorder)
            {
                ApplyBorder(border.TopBorder, Excel.XlBordersIndex.xlEdgeTop);
                ApplyBorder(border.BottomBorder, Excel.XlBordersIndex.xlEdgeBottom);
                ApplyBorder(border.LeftBorder, Excel.XlBordersIndex.xlEdgeLeft);
                ApplyBorder(border.RightBorder, Excel.XlBordersIndex.xlEdgeRight);
                ApplyBorder(border.InsideHorizontalBorder, Excel.XlBordersIndex.xlInsideHorizontal);
                ApplyBorder(border.InsideVerticalBorder, Excel.XlBordersIndex.xlInsideVertical);
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        private void ApplyBorder(BorderSegment borderSegment, Excel.XlBordersIndex bordersIndex)
        {
            // An inherited segment is skipped, so that edge keeps whatever border Excel already
            // shows there.
            if (!borderSegment.IsInherited)
            {
                // The Border for this index is wrapped so its COM reference is released when the
                // block ends, including after a failed retry.
                using (var excelBorderObject = borders.Resource[bordersIndex].WithComCleanup<Excel.Border>())
                {
                    Excel.Border excelBorderSegment = excelBorderObject.Resource;
                    TryExcelOperation<VstoBordersWrapper>(() =>
                    {
                        excelBorderSegment.LineStyle = LineStyle(borderSegment);
                    }, "An unexpected error occurred while setting the border's line style.");
                    // Weight is set only for continuous lines; double and none styles keep the
                    // weight Excel assigns them.
                    if (borderSegment.LineStyle == BorderLineStyle.Continuous)
                    {
                        TryExcelOperation<VstoBordersWrapper>(() =>
                        {
                            excelBorderSegment.Weight = ExcelLineWeight(borderSegment.LineWeight);
                        }, "An unexpected error occurred while setting the border's line weight.");
                    }
                    // Color is written for every non-inherited segment, converting the model's
                    // ARGB value to Excel's OLE color form.
                    TryExcelOperation<VstoBordersWrapper>(() =>
                    {
                        excelBorderSegment.Color = ColorCodes.ToOleColor(borderSegment.BorderColorArgb);
                    }, "An unexpected error occurred while setting the border's line color.");
                }
            }
        }

        /// <summary>
        /// None maps to xlHairline; unknown enum values throw instead of silently
        /// defaulting.
        /// </summary>
        private static Excel.XlBorderWeight ExcelLineWeight(BorderLineWeight lineWeight)
        {
            Excel.XlBorderWeight excelWeight = Excel.XlBorderWeight.xlHairline;

            switch (lineWeight)
            {
                case BorderLineWeight.Thin:
                    excelWeight = Excel.XlBorderWeight.xlThin;
                    break;
                case BorderLineWeight.Medium:
                    excelWeight = Excel.XlBorderWeight.xlMedium;
                    break;
                case BorderLineWeight.Thick:
                    excelWeight = Excel.XlBorderWeight.xlThick;
                    break;
                case BorderLineWeight.None:
                    break;
                default:
                    throw new NotImplementedException("Unknown border line weight: '" + lineWeight.ToString() + "'.");
            }
            return excelWeight;
        }
        private static Excel.XlLineStyle LineStyle(BorderSegment borderSegment)
        {
            // The initial value already covers None. Any value outside the three cases throws
            // NotImplementedException, which is not a COMException, so TryExcelOperation lets it
            // through at once instead of retrying.
            Excel.XlLineStyle lineStyle = Excel.XlLineStyle.xlLineStyleNone;
            switch (borderSegment.LineStyle)
            {
                case BorderLineStyle.Double:
                    lineStyle = Excel.XlLineStyle.xlDouble;
                    break;
                case BorderLineStyle.Continuous:
                    lineStyle = Excel.XlLineStyle.xlContinuous;
                    break;
                case BorderLineStyle.None:
                    lineStyle = Excel.XlLineStyle.xlLineStyleNone;
                    break;
                default:
                    throw new NotImplementedException("Unknown border line style: '" + borderSegment.LineStyle.ToString() + "'.");
            }
            return lineStyle;
        }
    }
}
