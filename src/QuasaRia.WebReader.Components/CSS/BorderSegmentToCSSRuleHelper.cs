/*
 * Turns a report cell's border formatting into CSS longhand rules for each side. The Border
 * overload hands its four segments, one per side, to the segment overload. The segment overload
 * maps the segment's colour, line style and line weight to CSS values. It writes `{side}-style`,
 * `{side}-width` and `{side}-color` into the given CSSRuleSet. Because CSSRuleSet rejects
 * duplicate properties, a rule set can receive each side's rules only once.
 */
using System;
using QuasaRia.Web.Core.Helpers;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;

namespace QuasaRia.WebReader.Components.CSS;

public static class BorderSegmentToCSSRuleHelper
{
    /// <summary>
    ///     Applies the border formatting from the <paramref name="border" /> parameter to the <paramref name="ruleSet" /> by
    ///     adding the appropriate entries into it
    /// </summary>
    public static void ApplyBorderStyles(CSSRuleSet ruleSet, Border border)
    {
        // Sides are written in the order left, top, right, bottom; a null or inherited side is
        // skipped without affecting the others.
        ApplyBorderStyles(ruleSet, border.LeftBorder, BorderPosition.Left);
        ApplyBorderStyles(ruleSet, border.TopBorder, BorderPosition.Top);
        ApplyBorderStyles(ruleSet, border.RightBorder, BorderPosition.Right);
        ApplyBorderStyles(ruleSet, border.BottomBorder, BorderPosition.Bottom);
    }

    /// <summary>
    ///     Applies the border formatting from the <paramref name="borderSegment" /> parameter to the <paramref name="ruleSet" /> by
    ///     adding the appropriate entries into it
    /// </summary>
    public static void ApplyBorderStyles(CSSRuleSet ruleSet, BorderSegment borderSegment, BorderPosition borderPosition)
    {
        // A missing or inherited segment contributes no rules, so the rule set carries nothing for
        // that side.
        if (borderSegment == null || borderSegment.IsInherited)
        {
            return;
        }

        string lineColor = ColorHelper.ConvertFromHexToHtml(borderSegment.BorderColorArgb);
        var lineStyle = CalculateBorderStyle(borderSegment.LineStyle);
        // The style is passed in as well because a double line is drawn three times wider than its
        // nominal weight.
        int lineWeight = CalculateBorderWidth(borderSegment.LineWeight, borderSegment.LineStyle);

        string prefix = CalculateBorderPrefix(borderPosition);

        // Each of these three calls throws if the same side was already applied to this rule set,
        // because AddRule refuses an existing property.
        ruleSet.AddRule($"{prefix}-style", lineStyle); // border-left-style
        ruleSet.AddRule($"{prefix}-width", $"{lineWeight}px"); // border-left-width
        ruleSet.AddRule($"{prefix}-color", lineColor); // border-left-color
    }

    private static string CalculateBorderPrefix(BorderPosition borderPosition)
    {
        switch (borderPosition)
        {
            case BorderPosition.Left:
                return "border-left";
            case BorderPosition.Top:
                return "border-top";
            case BorderPosition.Right:
                return "border-right";
            case BorderPosition.Bottom:
                return "border-bottom";
            case BorderPosition.InsideVertical:
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps the nominal weight to pixels, from None as 0 up to Thick as 3; Inherit is rejected with
    /// InvalidOperationException.
    /// </summary>
    private static int CalculateBorderWidth(BorderLineWeight lineWeight, BorderLineStyle lineStyle)
    {
        int border;
        switch (lineWeight)
        {
            case BorderLineWeight.Inherit:
                throw new InvalidOperationException();
            case BorderLineWeight.None:
                border = 0;
                break;
            case BorderLineWeight.Thin: // ie. 1 px
                border = 1;
                break;
            case BorderLineWeight.Medium: // ie. 2 px
                border = 2;
                break;
            case BorderLineWeight.Thick: // ie. 3 px
                border = 3;
                break;
            default:
                throw new NotImplementedException();
        }

        // The width is tripled for a double line, so Thin becomes 3px and Medium becomes 6px.
        if (lineStyle == BorderLineStyle.Double)
        {
            border *= 3;
        }

        return border;
    }

    /// <summary>
    /// Only Continuous and Double have CSS equivalents here; Inherit raises
    /// InvalidOperationException.
    /// </summary>
    private static string CalculateBorderStyle(BorderLineStyle lineStyle)
    {
        switch (lineStyle)
        {
            case BorderLineStyle.Inherit:
                throw new InvalidOperationException();
            case BorderLineStyle.Continuous:
                return "solid";
            case BorderLineStyle.Double:
                return "double";
            default:
                throw new NotImplementedException();
        }
    }
}
