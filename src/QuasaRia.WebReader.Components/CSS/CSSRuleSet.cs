/*
 * Collects CSS property/value pairs and keeps them as one cached declaration string, which serves
 * as the set's text, equality key and hash. The string is sorted by property and rebuilt after
 * every successful AddRule. Two sets with the same rules therefore compare equal whatever order
 * the rules were added in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.Contracts;

namespace QuasaRia.WebReader.Components.CSS;

/// <summary>
///     This class allows representation of a set of CSS rules. They may be treated as a single entity and placed into a CSS
///     'style' attribute or treated as CSS rules
/// </summary>
public class CSSRuleSet
{
    private string rulesOrderedFormatted;
    /// <summary>
    /// Keyed by the lowercased property name; ordering comes from the sorted keys.
    /// </summary>
    private SortedList<string, string> rules = new SortedList<string, string>();

    public CSSRuleSet()
    {
        // Built at construction so an empty set formats as an empty string, not null, and
        // GetHashCode works before any rule is added.
        RebuildRulesOrderedFormatted();
    }

    public override string ToString() => rulesOrderedFormatted;

    public void AddRule(string property, string value)
    {
        Contract.RequiresNotNullOrEmpty(property, nameof(property));
        Contract.RequiresNotNullOrEmpty(value, nameof(value));

        if (rules.ContainsKey(property))
        {
            throw new InvalidOperationException("Conflict of rules. " + property + " already exists.");
        }

        // Property and value are both lowercased, so a value of "#FF00AA" is stored as "#ff00aa".
        rules.Add(property.ToLower(), value.ToLower());

        RebuildRulesOrderedFormatted();
    }

    public bool ContainsRule(string property) => rules.ContainsKey(property);

    private void RebuildRulesOrderedFormatted()
    {
        var sb = new StringBuilder();
        foreach (KeyValuePair<string, string> kvp in rules.OrderBy(x => x.Key))
        {
            // Produces text such as "border-left-color: #ff0000; border-left-style: solid; ", with
            // a trailing separator.
            sb.Append($"{kvp.Key}: {kvp.Value}; ");
        }

        rulesOrderedFormatted = sb.ToString();
    }

    public override bool Equals(object obj)
    {
        var ruleSet = obj as CSSRuleSet;

        // Compares the formatted strings ordinally, which matches comparing the sorted lowercased
        // rule pairs.
        var compareResult = ruleSet != null && string.Equals(rulesOrderedFormatted, ruleSet.rulesOrderedFormatted, StringComparison.Ordinal);

        return compareResult;
    }

    public override int GetHashCode() => rulesOrderedFormatted.GetHashCode();
}
