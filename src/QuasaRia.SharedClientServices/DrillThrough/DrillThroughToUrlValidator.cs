/*
 * Turns a URL drill through's expression into a concrete address for a selected tuple, and reports
 * why it cannot when that fails. The evaluator compiles the expression and then evaluates it
 * against the tuple. The outcome is either a result carrying the URL or one carrying warning
 * messages, never both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Validation;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;

namespace QuasaRia.SharedClientServices.DrillThrough
{
    public class DrillThroughToUrlValidationResult
    {
        /// <summary>
        /// Any message, even a warning, makes the result invalid, so callers should read Url only
        /// when this is true.
        /// </summary>
        public bool IsValid => !ValidationMessages.Any();

        public string Url { get; set; }

        public ICollection<ValidationMessage> ValidationMessages { get; } = new List<ValidationMessage>();
    }

    public class DrillThroughToUrlValidator
    {
        public static DrillThroughToUrlValidationResult ValidateDrillThrough(
            DrillThroughToUrlEvaluator evaluator,
            DrillThroughToUrl drillThrough,
            OlapTuple selectedTuple)
        {
            var result = new DrillThroughToUrlValidationResult();

            try
            {
                // Compile must run before Evaluate, since Evaluate takes only the tuple and relies
                // on what was compiled here. Only parser exceptions are caught below; others reach
                // the caller.
                evaluator.Compile(drillThrough.Expression);
                var url = evaluator.Evaluate(selectedTuple);

                if (!String.IsNullOrWhiteSpace(url))
                {
                    if (Uri.TryCreate(url, UriKind.Absolute, out _))
                    {
                        result.Url = url;
                    }
                    else
                    {
                        string message = $"The URL to drill through to ({url}), when generated from its expression, was not properly formed.";
                        result.ValidationMessages.Add(ValidationMessage.Warning(message));
                    }
                }
                else
                {
                    string message = $"The URL to drill through to, when generated from its expression, was blank.";
                    result.ValidationMessages.Add(ValidationMessage.Warning(message));
                }
            }
            catch (DslParserException ex)
            {
                // The logger is resolved from the container only on this failure path.
                var logger = IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILogger<DrillThroughToUrlValidator>>();
                logger.LogWarning(ex, $"Drill through '{drillThrough.Name}' exceptioned on parsing of expression '{drillThrough.Expression}' with tuple '{selectedTuple}'.");
                string output = "There was a problem processing the drill through to URL expression: '" + drillThrough.Expression + "'." + Environment.NewLine + ex.Message;
                result.ValidationMessages.Add(ValidationMessage.Warning(output));
            }

            return result;
        }
    }
}
