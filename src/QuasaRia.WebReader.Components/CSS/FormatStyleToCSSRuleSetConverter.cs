using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Web.Core.Helpers;

namespace QuasaRia.WebReader.Components.CSS
{
    /// <summary>
    /// Static and stateless apart from the shared default font, so it can be called from any
    /// component. Each TryAdd step only adds rules when the style differs from the browser default,
    /// which keeps generated rule sets small.
    /// </summary>
    public static class FormatStyleToCSSRuleSetConverter
    {
        /// <summary>
        /// A default background color Specifically shouldn't have a CSS rule added for it 
        /// for speed optimization so that Blazor doesn't try to update the style when it's already in the default hue
        /// </summary>
        const string DefaultBackgroundColor = "#ffffff";

        static Font DefaultFontStyle = new Font();

        /// <summary>
        /// Converts an <see cref="EffectiveFormatStyle"/> into its <see cref="CSSRuleSet"/>
        /// This includes applying the column width (if there is one)
        /// 
        /// It's the responsibility of the caller to construct a unique CSS Selector (aka class name) for this rule set
        /// and apply it to the element in the markup by using the CSSRuleSet.ToString();
        /// </summary>
        public static CSSRuleSet Convert(EffectiveFormatStyle effectiveFormatStyle)
        {
            ArgumentNullException.ThrowIfNull(effectiveFormatStyle);

            // The combined style is converted first and the column width rules are appended after,
            // so width is the only part that depends on the effective style.
            var converted = Convert(effectiveFormatStyle.CombinedFormatStyle);

            // Column width is added here and not in the FormatStyle overload, because only the
            // effective style carries a width.
            TryAddColumnWidth(effectiveFormatStyle, converted);

            return converted;
        }

        /// <summary>
        /// Converts a <see cref="FormatStyle"/> into its <see cref="CSSRuleSet"/>
        /// 
        /// NOTE: ignores [width] attributes, these aren't relevant since they only really control ClosedXML styles
        /// the width of the columns in the Excel spreadsheet. Use
        /// <see cref="Convert(EffectiveFormatStyle)"/> 
        /// 
        /// 
        /// It's the responsibility of the caller to construct a unique CSS Selector (aka class name) for this rule set
        /// and apply it to the element in the markup by using the CSSRuleSet.ToString();
        /// </summary>
        public static CSSRuleSet Convert(FormatStyle formatStyle)
        {
            ArgumentNullException.ThrowIfNull(formatStyle);

            var converted = new CSSRuleSet();

            // Order only affects the order of declarations in the output text; no step reads rules
            // added by another.
            TryAddBackgroundColor(formatStyle, converted);
            TryAddHorizontalAlignment(formatStyle, converted);
            TryAddVerticalAlignment(formatStyle, converted);
            TryAddFontStyling(formatStyle, converted);
            TryAddBorderStyling(formatStyle, converted);

            return converted;
        }

        static void TryAddColumnWidth(EffectiveFormatStyle effectiveFormatStyle, CSSRuleSet ruleSet)
        {
            // Zero or negative widths add nothing, so the column sizes to its content. A width of
            // 120 gives width, max-width and min-width of "120px".
            if (effectiveFormatStyle.ColumnWidth > 0)
            {
                string px = $"{effectiveFormatStyle.ColumnWidth}px";
                Add(ruleSet, "width", px);
                Add(ruleSet, "max-width", px);
                Add(ruleSet, "min-width", px);
                // Fixing all three widths stops the cell growing with its text; nowrap, hidden
                // overflow and ellipsis cut long values to one line ending in "...".
                Add(ruleSet, "white-space", "nowrap");
                Add(ruleSet, "overflow", "hidden");
                Add(ruleSet, "text-overflow", "ellipsis");
            }
        }

        static void TryAddBackgroundColor(FormatStyle formatStyle, CSSRuleSet ruleSet)
        {
            // Null or empty fill adds no rule, so the cell keeps the inherited background.
            if (!string.IsNullOrEmpty(formatStyle.FillColorArgb))
            {
                string css = ColorHelper.ConvertFromHexToHtml(formatStyle.FillColorArgb);
                // The comparison is ordinal and case-sensitive, so it only skips white when the
                // helper returns exactly lower-case "#ffffff".
                if (!string.Equals(css, DefaultBackgroundColor))
                {
                    Add(ruleSet, "background-color", css);
                }
            }
        }

        static void TryAddVerticalAlignment(FormatStyle formatStyle, CSSRuleSet ruleSet)
        {
            string? vertical = ConvertToCSS(formatStyle.VerticalAlignment);
            if (vertical != null)
            {
                Add(ruleSet, "vertical-align", vertical);
            }
        }

        static void TryAddHorizontalAlignment(FormatStyle formatStyle, CSSRuleSet ruleSet)
        {
            string? horizontal = ConvertToCSS(formatStyle.HorizontalAlignment);
            if (horizontal != null)
            {
                Add(ruleSet, "text-align", horizontal);
            }
        }

        static void TryAddBorderStyling(FormatStyle formatStyle, CSSRuleSet ruleSet)
        {
            // A border with no segments adds nothing, so borderless cells get no border
            // declarations.
            if (!formatStyle.Border.HasBorder)
            {
                return;
            }

            BorderSegmentToCSSRuleHelper.ApplyBorderStyles(ruleSet, formatStyle.Border);
        }

        static void TryAddFontStyling(FormatStyle formatStyle, CSSRuleSet ruleSet)
        {
            // A null font or one equal to a default-constructed Font adds no font rules at all,
            // including no underline rule.
            if (formatStyle.Font == null || formatStyle.Font.Equals(DefaultFontStyle))
            {
                //there's nothing to apply since it's the same as default
                return;
            }

            TryAddFontStyle(formatStyle.Font!.FontStyle, ruleSet);

            if (formatStyle.Font.FontSize.HasValue)
            {
                // The size is written straight as pixels, so a size of 11 becomes "11px" with no
                // point-to-pixel conversion.
                string size = $"{formatStyle.Font.FontSize}px";
                Add(ruleSet, "font-size", size);
            }

            if (formatStyle.Font.FontColorArgb != null)
            {
                string htmlColor = ColorHelper.ConvertFromHexToHtml(formatStyle.Font.FontColorArgb);
                Add(ruleSet, "color", htmlColor);
            }

            // The page's body font is appended as a fallback so a face missing on the client still
            // renders in the site font.
            if (!string.IsNullOrEmpty(formatStyle.Font.FontFace))
            {
                //do not surround with ''
                string fontFace = formatStyle.Font.FontFace + ", var(--bs-body-font-family)";
                Add(ruleSet, "font-family", fontFace);
            }

            //note: alignment is configured outside of font styling

            TryAddUnderline(formatStyle.Font.UnderlineType, ruleSet);
        }

        static void TryAddUnderline(UnderlineType underlineType, CSSRuleSet ruleSet)
        {
            // Closed XLS has more underline styles than CSS to it's about as close as we can get:
            // Single = solid
            // Double = double
            // SingleAccountant = solid
            // None = none

            switch (underlineType)
            {
                // Default adds no rule so any inherited decoration stays; None explicitly removes
                // inherited underlines.
                case UnderlineType.Inherit:
                    break;

                case UnderlineType.None:
                    Add(ruleSet, "text-decoration-line", "none");
                    break;

                case UnderlineType.Single:
                case UnderlineType.SingleAccounting:
                    Add(ruleSet, "text-decoration-style", "solid");
                    Add(ruleSet, "text-decoration-line", "underline");
                    break;

                case UnderlineType.DoubleAccounting:
                    Add(ruleSet, "text-decoration-style", "double");
                    Add(ruleSet, "text-decoration-line", "underline");
                    break;

                // An underline type with no case here throws, so new enum members must be mapped
                // before reports use them.
                default:
                    throw new NotImplementedException();
            }
        }

        static void TryAddFontStyle(FontStyle fontStyle, CSSRuleSet ruleSet)
        {
            switch (fontStyle)
            {
                // Default and Normal add nothing and rely on inherited weight and style.
                case Core.Olap.Reports.Formatting.Fonts.FontStyle.Inherit:
                case Core.Olap.Reports.Formatting.Fonts.FontStyle.Regular:
                    break;

                case Core.Olap.Reports.Formatting.Fonts.FontStyle.Italic:
                    Add(ruleSet, "font-style", "italic");
                    break;

                case Core.Olap.Reports.Formatting.Fonts.FontStyle.Bold:
                    Add(ruleSet, "font-weight", "bold");
                    break;

                case Core.Olap.Reports.Formatting.Fonts.FontStyle.BoldItalic:
                    Add(ruleSet, "font-weight", "bold");
                    Add(ruleSet, "font-style", "italic");
                    break;

                // A font style with no case here throws when converting, so new enum members need
                // a mapping.
                default:
                    throw new NotImplementedException();
            }
        }

        static string? ConvertToCSS(HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                // General adds no text-align rule so the browser's own alignment applies.
                case HorizontalAlignment.Inherit:
                    return null;

                case HorizontalAlignment.Left:
                    return "left";

                case HorizontalAlignment.Center:
                    return "center";

                case HorizontalAlignment.Right:
                    return "right";

                // Unmapped alignment values throw rather than being silently ignored.
                default:
                    throw new NotImplementedException();
            }
        }

        static string? ConvertToCSS(VerticalAlignment verticalAlignment)
        {
            switch (verticalAlignment)
            {
                // General adds no vertical-align rule; other unmapped values throw.
                case VerticalAlignment.Inherit: return null;
                case VerticalAlignment.Top: return "top";
                case VerticalAlignment.Center: return "middle";
                case VerticalAlignment.Bottom: return "bottom";
                default:
                    throw new NotImplementedException();
            }
        }

        static void Add(CSSRuleSet ruleSet, string property, string value)
        {
            ruleSet.AddRule(property, value);
        }
    }
}
