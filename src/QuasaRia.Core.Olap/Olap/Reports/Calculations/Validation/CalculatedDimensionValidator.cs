/*
 * Checks a calculated dimension before it is used in an OLAP report. The name must be present and
 * unique among calculated and ordinary dimensions, the caption present, and the expression present
 * and compilable. There must also be no circular chain of calculated-dimension references. Each
 * check returns error-level ValidationMessage lists instead of throwing, and Validate combines
 * them and can then correct the dimension's casing. Validating changes the dimension: compiling
 * sets its VariantType, and the cycle check refreshes its dependency lists.
 */
namespace QuasaRia.Core.Olap.Reports.Calculations.Validation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.CommonInterfaces;
    using Core.Contracts;
    using Core.DSLs.DataTypes;
    using Core.IoC;
    using Core.Logging;
    using Core.Olap.Elements;
    using Core.Olap.Elements.Dimensions;
    using Core.Olap.Elements.Members.Calculations;
    using Core.Olap.Reports.Calculations.Exceptions;
    using Core.Reports.Olap;
    using Core.Validation;

    public class CalculatedDimensionValidator
    {
        private readonly OlapReport report;
        /// <summary>
        /// All calculated dimensions of the report, used for uniqueness, compilation and dependency
        /// resolution.
        /// </summary>
        private readonly IEnumerable<CalculatedDimension> allCalculatedDimensions;
        
        public CalculatedDimensionValidator(OlapReport report, IEnumerable<CalculatedDimension> allCalculatedDimensions)
        {
            Contract.RequiresNotNull(report, "report");
            Contract.RequiresNotNull(allCalculatedDimensions, "allCalculatedDimensions");

            this.report = report;
            this.allCalculatedDimensions = allCalculatedDimensions;
        }

        /// <summary>
        /// Name, caption and expression errors are all collected. The cycle check and the optional
        /// case correction run only when that list is empty, so with correctCase set a dimension is
        /// changed only when it passes every check.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate(CalculatedDimension calculatedDimension, bool correctCase = false)
        {
            Contract.RequiresNotNull(calculatedDimension, "calculatedDimension");
            var validationErrors = new List<ValidationMessage>();
            validationErrors.AddRange(this.ValidateName(calculatedDimension));
            validationErrors.AddRange(this.ValidateCaption(calculatedDimension));
            validationErrors.AddRange(this.ValidateExpression(calculatedDimension));

            if (!validationErrors.Any())
            {
                validationErrors.AddRange(this.CheckForCircularDependencies(calculatedDimension));
            }

            if(!validationErrors.Any() & correctCase)
            {
                calculatedDimension.CorrectCase(allCalculatedDimensions, report);
            }
            return validationErrors;
        }

        /// <summary>
        /// Uniqueness is checked only for a non-blank name, so a blank name yields exactly one
        /// error.
        /// </summary>
        public IEnumerable<ValidationMessage> ValidateName(CalculatedDimension calculatedDimension)
        {
            Contract.RequiresNotNull(calculatedDimension, "calculatedDimension");
            var validationErrors = new List<ValidationMessage>();
            if (string.IsNullOrWhiteSpace(calculatedDimension.Name))
            {
                this.AddValidationError("Name is required.", validationErrors, calculatedDimension);
            }
            else
            {
                validationErrors.AddRange(this.ValidateNameUnique(calculatedDimension));
            }
            return validationErrors;
        }

        public IEnumerable<ValidationMessage> ValidateCaption(CalculatedDimension calculatedDimension)
        {
            Contract.RequiresNotNull(calculatedDimension, "calculatedDimension");
            var validationErrors = new List<ValidationMessage>();
            if (string.IsNullOrWhiteSpace(calculatedDimension.Caption))
            {
                this.AddValidationError(string.Format("Caption is required for calculation: '{0}'.", calculatedDimension.Name), validationErrors, calculatedDimension);
            }
            return validationErrors;
        }

        /// <summary>
        /// A null DefaultExpression and a blank expression both give the blank-expression error.
        /// The cycle check also runs here once compilation succeeds, so Validate may run it twice
        /// for the same dimension.
        /// </summary>
        public IEnumerable<ValidationMessage> ValidateExpression(CalculatedDimension calculatedDimension)
        {
            Contract.RequiresNotNull(calculatedDimension, "calculatedDimension");
            var validationErrors = new List<ValidationMessage>();
            if (!string.IsNullOrWhiteSpace(calculatedDimension.DefaultExpression?.Expression))
            {
                validationErrors.AddRange(this.ValidateExpression(calculatedDimension, calculatedDimension.DefaultExpression));

                if (!validationErrors.Any())
                {
                    validationErrors.AddRange(this.CheckForCircularDependencies(calculatedDimension));
                }
            }
            else
            {
                this.AddValidationError(string.Format("The expression for calculation '{0}' is blank.", calculatedDimension.Name), validationErrors, calculatedDimension);
            }
            return validationErrors;
        }

        /// <summary>
        /// Matching is on UniqueName ignoring case, while messages show Name. ReferenceEquals
        /// excludes the dimension itself, so it may already be in the collection. A clash among
        /// calculated dimensions returns at once, so at most one message results.
        /// </summary>
        private List<ValidationMessage> ValidateNameUnique(CalculatedDimension calculatedDimension)
        {
            var validationErrors = new List<ValidationMessage>();
            if (this.allCalculatedDimensions.Any(c => string.Equals(c.UniqueName, calculatedDimension.UniqueName, StringComparison.OrdinalIgnoreCase) && !ReferenceEquals(c, calculatedDimension)))
            {
                this.AddValidationError(string.Format("There are multiple calculated dimensions with the name '{0}'.", calculatedDimension.Name), validationErrors, calculatedDimension);
                return validationErrors;
            }

            // Calculated dimensions are filtered out here because they were checked above.
            var allUserDefinedDimensions = this.report.AvailableDimensions().Where(d=>!(d is CalculatedDimension));
            if (allUserDefinedDimensions.Any(c => string.Equals(c.UniqueName, calculatedDimension.UniqueName, StringComparison.OrdinalIgnoreCase) && !ReferenceEquals(c, calculatedDimension)))
            {
                this.AddValidationError(string.Format("There is an existing dimension with the name '{0}'.", calculatedDimension.Name), validationErrors, calculatedDimension);
            }
            return validationErrors;
        }

        /// <summary>
        /// Compiles against the report and all calculated dimensions, and on success stores the
        /// result type as the dimension's VariantType. Any exception is logged at debug level and
        /// becomes an error carrying its message and the exception.
        /// </summary>
        private List<ValidationMessage> ValidateExpression(CalculatedDimension calculatedDimension, ConditionalExpression expression)
        {
            var validationErrors = new List<ValidationMessage>();

            try
            {
                var evaluator = new CalculationEvaluator(this.report, allCalculatedDimensions);
                evaluator.Compile(expression.Expression);
                calculatedDimension.VariantType = DslDataTypeHelper.DslDataTypeToVariantType(evaluator.ResultType);
            }
            catch(Exception e)
            {
                IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMemberValidator>(string.Format("Could not parse calculation expression: {0}.", expression), e);
                this.AddValidationError(e.Message, validationErrors, calculatedDimension, e);
            }
            
            return validationErrors;
        }

        /// <summary>
        /// Depth-first search with a stack holding the current path. Example: if X depends on Y and
        /// Y on X, X is on the stack while Y is visited, so Y is returned and the "referred to by
        /// Y" message is used. If X names itself, X is returned and the self-reference message is
        /// used.
        /// </summary>
        private List<ValidationMessage> CheckForCircularDependencies(CalculatedDimension calculatedDimension)
        {
            var validationErrors = new List<ValidationMessage>();
            var stack = new Stack<CalculatedDimension>();
            stack.Push(calculatedDimension);
            CalculatedDimension referenceToSelfDetected;
            if (this.RecursiveCheckForCircularDependencies(calculatedDimension, stack, out referenceToSelfDetected))
            {
                if (referenceToSelfDetected == calculatedDimension)
                {
                    this.AddValidationError(string.Format("Circular definition detected: calculated dimension '{0}' refers to itself.", calculatedDimension.Name), validationErrors, calculatedDimension);
                }
                else
                {
                    this.AddValidationError(string.Format("Circular definition detected: calculated dimension '{0}' is directly or indirectly dependent on but also referred to by '{1}'", calculatedDimension.Name, referenceToSelfDetected.Name), validationErrors, calculatedDimension);    
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// Dependencies of each visited dimension are refreshed before being read, and only
        /// calculated-dimension dependencies are walked. A dependency already on the path ends the
        /// search and reports the dimension whose reference closed the loop. Otherwise it is
        /// pushed, searched and popped, so the stack matches the current path and a dimension
        /// reached by two separate paths is not a cycle. The loop stops as soon as a deeper call
        /// reports a cycle.
        /// </summary>
        private bool RecursiveCheckForCircularDependencies(CalculatedDimension calculatedDimension, Stack<CalculatedDimension> stack, out CalculatedDimension reference)
        {
            var circularDefinitionDetected = false;
            reference = null;
            calculatedDimension.UpdateDependentDimensions(this.report.Schema, this.report.CubeUniqueName, this.allCalculatedDimensions, true);

            var dependencyEnumerator = calculatedDimension.DimensionDependencies.OfType<CalculatedDimension>().GetEnumerator();
            while (dependencyEnumerator.MoveNext() && !circularDefinitionDetected)
            {
                var currentDependency = dependencyEnumerator.Current;
                if(stack.Contains(currentDependency))
                {
                    reference = calculatedDimension;
                    return true;
                }

                stack.Push(currentDependency);
                circularDefinitionDetected = this.RecursiveCheckForCircularDependencies(currentDependency, stack, out reference);
                stack.Pop();

            }

            return circularDefinitionDetected;
        }

        /// <summary>
        /// Wraps a message as an error-level ValidationMessage tied to the dimension, with the
        /// optional exception attached.
        /// </summary>
        private void AddValidationError(
            string message,
            List<ValidationMessage> validationErrors,
            CalculatedDimension calculatedDimension,
            Exception exception = null)
        {
            var validationMessage = new ValidationMessage
            {
                Level = ValidationLevel.Error,
                Message = message,
                ValidatedObject = calculatedDimension,
                Exception = exception
            };
            validationErrors.Add(validationMessage);
        }
    }
}
