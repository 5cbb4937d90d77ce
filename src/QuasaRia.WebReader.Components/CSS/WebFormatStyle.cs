using QuasaRia.Core.Helpers;
using System.Text;

namespace QuasaRia.WebReader.Components.CSS;

/// <summary>
/// A web format style consists of a CSSRuleSet and the ClassSelector for the rule set
/// which is randomly assigned.
/// 
/// Use ToString() on that class to get the CSS definition and load it in the buffer so 
/// it can be applied
/// 
/// See <see cref="ClassSelector"/> for the format for the CSS Selector.
/// 
/// If you wish to create a custom CSS class for a custom background color, you could 
/// include it in Switch
/// if(!webFormatStyle.ContainsKey(key))
/// {
///     //not found, create it.
///     css = new WebFormatStyle(...with your custom ruleset...);  
///     webFormatStyle[key] = css;
///     string cssText = css.ToString();
///     //send "cssText" to the CSS buffer.
/// }
/// </summary>
public class WebFormatStyle
{
    /// <summary>
    /// if you need a class selector with the dot in it, prepend it before using ToString()
    /// </summary>
    public string ClassSelector { get; } = StringHelpers.RandomStringNoNumbers(7);

    /// <summary>
    /// The rule set is held by reference, so rules added to it later change what ToString emits.
    /// </summary>
    public CSSRuleSet RuleSet { get; }

    public WebFormatStyle(CSSRuleSet ruleSet)
    {
        RuleSet = ruleSet;
    }

    public WebFormatStyle()
        : this(new CSSRuleSet())
    {
    }

    /// <summary>
    /// Get the full CSS definition that can be put in the markup
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new();
        // The doubled braces escape the format string, giving for example ".abcdefg { " followed
        // by the rules and a closing brace.
        sb.Append(string.Format(".{0} {{ ", ClassSelector));
        sb.Append(RuleSet.ToString());
        sb.Append('}');
        return sb.ToString();
    }
}
