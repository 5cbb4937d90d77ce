/*
 * Defines a drill through that navigates to a URL built from an expression. Validation adds to the
 * base caption check a test that the expression compiles against the report. The compiled result
 * is not kept; compiling is only used to detect errors.
 */
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    /// <summary>
    /// Represents a drill through criteria to an external url.
    /// </summary>
    public class DrillThroughToUrl : DrillThroughBase
    {
        [JsonProperty]
        private string expression;

        public string Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        /// <inheritdoc />
        public override IEnumerable<ValidationMessage> Validate(OlapReport report)
        {
            // The URL checks run only when the base reports nothing, so an empty caption hides any
            // URL problem.
            List<ValidationMessage> messages = base.Validate(report).ToList();

            if (!messages.Any())
            {
                if (string.IsNullOrWhiteSpace(this.Expression))
                {
                    // An empty expression is only a warning, so the drill through can still be
                    // saved without a target URL.
                    ValidationMessage messasge = new ValidationMessage()
                                                 {
                                                     Level = ValidationLevel.Warning,
                                                     Message = "Target URL is empty",
                                                     ValidatedObject = this
                                                 };
                    messages.Add(messasge);
                }
                else
                {
                    try
                    {
                        // A new evaluator is built for the given report on each validation call,
                        // and Compile is run only to see whether it throws.
                        DrillThroughToUrlEvaluator compiler = new DrillThroughToUrlEvaluator(report);
                        compiler.Compile(this.Expression);
                    }
                    catch (Exception ex)
                    {
                        // The message of any exception thrown while building the evaluator or
                        // compiling becomes an Error tied to this drill through.
                        ValidationMessage messasge = new ValidationMessage()
                                                     {
                                                         Level = ValidationLevel.Error,
                                                         Message = ex.Message,
                                                         ValidatedObject = this
                                                     };
                        messages.Add(messasge);
                    }
                }
            }
            return messages;
        }
    }
}
