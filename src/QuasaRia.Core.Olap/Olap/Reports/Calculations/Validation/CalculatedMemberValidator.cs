/*
 * Checks calculated members against the report and the full set of calculations, and collects
 * problems as Error-level ValidationMessages instead of throwing them. Validate runs
 * ValidateExpression, then checks that the name is present and unique and the caption is present,
 * and can correct case when nothing failed. ValidateExpression sends each non-blank expression
 * through ValidateConditionalExpression and each overriding clause through
 * ValidateConditionalCondition, then checks that all expressions share one dimension.
 * ValidateConditionalExpression goes through parsing, range checks, compilation, a numeric result
 * type, term dimensions and a depth-first circular-dependency search, skipping later stages after
 * earlier failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Olap.Reports.Calculations.Validation
{
	/// <summary>
	/// This class takes calculated members that may not have been loaded directly from the database and runs verious validations on them.
	/// It doesn't directly implement <see cref="IValidator" /> because some of these validations require a list of all calculated members to be performed. 
	/// </summary>
	public class CalculatedMemberValidator
	{
		/// <summary>
		/// Every check that resolves terms or looks for duplicate names uses these fields. A null
		/// thisDimensionOnly means expressions may be in any dimension.
		/// </summary>
		private OlapReport report;
		private IEnumerable<CalculatedMember> allCalcs;
		private Dimension thisDimensionOnly;

		/// <summary>
		/// The report and allCalculations must be non-null. The sequence is stored as given and
		/// enumerated again by each check that uses it.
		/// </summary>
		public CalculatedMemberValidator(OlapReport report, IEnumerable<CalculatedMember> allCalculations, Dimension thisDimensionOnly = null)
		{
			Contract.RequiresNotNull(report, nameof(report));
			Contract.RequiresNotNull(allCalculations, nameof(allCalculations));
			this.report = report;
			this.allCalcs = allCalculations;
			this.thisDimensionOnly = thisDimensionOnly;

		}

		/// <summary>
		/// The default expression and each overriding expression are validated only when not blank,
		/// but each overriding clause's conditions are checked either way. Example: a blank default
		/// with one overriding clause whose expression is non-blank still counts as having an
		/// expression.
		/// </summary>
		public IEnumerable<ValidationMessage> ValidateExpression(CalculatedMember calculatedMember)
		{
			Contract.RequiresNotNull(calculatedMember, nameof(calculatedMember));

			var validationErrors = new List<ValidationMessage>();

			var hasAtLeastOneExpression = false;

			if (!string.IsNullOrWhiteSpace(calculatedMember.DefaultExpression.Expression))
			{
				hasAtLeastOneExpression = true;
				ValidateConditionalExpression(calculatedMember.DefaultExpression, validationErrors, calculatedMember);
			}

			foreach (var overridingExpression in calculatedMember.ConditionalCalculations)
			{
				if (!string.IsNullOrWhiteSpace(overridingExpression.Expression))
				{
					hasAtLeastOneExpression = true;
					ValidateConditionalExpression(overridingExpression, validationErrors, calculatedMember);
				}
				ValidateConditionalCondition(overridingExpression, validationErrors, calculatedMember);
			}

			if (!hasAtLeastOneExpression)
			{
				AddValidationError("A calculation must have at least one non-empty expression.", validationErrors, calculatedMember);
			}
			else if (ValidateAllExpressionsBelongToTheSameDimension(validationErrors, calculatedMember, out Dimension dimension))
			{
				// The dimension restriction applies only when every expression agreed on one
				// dimension and a dimension was found. A null dimension skips it.
				if (dimension != null
				    && thisDimensionOnly != null
				    && thisDimensionOnly != dimension)
				{
					AddValidationError($"The expression cannot be in the {dimension.Caption} dimension, it must be in the {thisDimensionOnly.Caption} dimension.{Environment.NewLine}" +
					                   $"Expression: {calculatedMember.DefaultExpression.Expression}", validationErrors, calculatedMember);
				}
			}

			return validationErrors;
		}

		public IEnumerable<ValidationMessage> Validate(CalculatedMember calculatedMember, bool correctCase = false)
		{
			Contract.RequiresNotNull(calculatedMember, nameof(calculatedMember));

			var validationErrors = new List<ValidationMessage>();
			validationErrors.AddRange(ValidateExpression(calculatedMember));
			// Uniqueness and caption are checked only when a name is present, so a blank name
			// yields the single "Name is required." error from this part.
			var name = calculatedMember.Name;
			if (string.IsNullOrWhiteSpace(name))
			{
				AddValidationError("Name is required.", validationErrors, calculatedMember);
			}
			else
			{
				ValidateNameUnique(validationErrors, calculatedMember);
				if (string.IsNullOrWhiteSpace(calculatedMember.Caption))
				{
					AddValidationError($"Caption is required for calculation: '{name}'.", validationErrors, calculatedMember);
				}
			}

			//Force the replacement of typed in tuples to response with correct case in member and dimension names.
			if (!validationErrors.Any() & correctCase)
			{
				// Runs only when there are no errors at all, including expression errors, so case
				// correction never sees a member that failed to parse.
				CalculationExtensions.CorrectCase(calculatedMember, allCalcs, report);
			}

			return validationErrors;
		}

		private void ValidateNameUnique(List<ValidationMessage> validationErrors, CalculatedMember calculatedMember)
		{
			// The match on UniqueName ignores case, so "[Calc].[Margin]" and "[calc].[margin]"
			// count as duplicates. An entry for which != is false against the member is not
			// counted, so the member's own entry in allCalcs is not a clash.
			if (allCalcs.Any(c => string.Equals(c.UniqueName, calculatedMember?.UniqueName, StringComparison.OrdinalIgnoreCase) && c != calculatedMember))
			{
				AddValidationError($"There are multiple calculations with the name '{calculatedMember.Name}'.", validationErrors, calculatedMember);
			}
		}

		/// <summary>
		/// The first expression that yields a dimension becomes the reference. Expressions with no
		/// dimension are skipped, and the loop stops at the first mismatch, so at most one error is
		/// added. dimension stays null if none was found.
		/// </summary>
		private bool ValidateAllExpressionsBelongToTheSameDimension(List<ValidationMessage> validationErrors, CalculatedMember calculatedMember, out Dimension dimension)
		{
			var success = true;
			dimension = null;

			// This filter uses IsNullOrEmpty, so whitespace-only expressions get through. Any
			// failure to resolve them is swallowed by FindDimensionOfExpression, leaving them
			// without a dimension.
			foreach (var nonEmptyExpression in calculatedMember.DefaultExpression.Yield()
			                                                   .Concat(calculatedMember.ConditionalCalculations)
			                                                   .Where(e => !string.IsNullOrEmpty(e.Expression)))
			{


				var expressionDimension = FindDimensionOfExpression(nonEmptyExpression);

				if (expressionDimension != null)
				{
					if (dimension == null)
					{
						dimension = expressionDimension;
					}
					else if (expressionDimension != dimension)
					{
						AddValidationError(
							nonEmptyExpression.Expression + Environment.NewLine + "All expressions in a calculated member must refer to the same dimension. " +
							"Calculation: " + calculatedMember.Name, validationErrors, calculatedMember);
						success = false;
						break;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Every exception becomes a null result, which the caller treats as "no dimension". Parse
		/// errors are reported separately by ValidateConditionalExpression.
		/// </summary>
		private Dimension FindDimensionOfExpression(Calculations.ConditionalExpression expression)
		{
			Dimension dimension = null;
			try
			{
				var terms = CalculationExtensions.ExpressionTupleList(expression, allCalcs, report, true);

				dimension = CalculationExtensions.FindDimensionOfExpression(expression, terms);
			}
			catch (Exception)
			{ /*ignore any errors here, to be caught later in process.*/ }

			return dimension;
		}

		private void ValidateConditionalCondition(Calculations.ConditionalExpression condition, List<ValidationMessage> validationErrors, CalculatedMember calculatedMember)
		{
			// A null Conditions skips every check. An empty list adds both the missing-condition
			// error and the match-all error, because All on an empty sequence is true.
			if (condition.Conditions != null)
			{
				if (!condition.Conditions.Any())
				{
					AddValidationError($@"An overriding expression must have a condition.
Calculation: {NameUtils.ToName(calculatedMember.UniqueName)}", validationErrors, calculatedMember);
				}

				if (condition.Conditions.All(c => c.IsEmpty))
				{
					AddValidationError("An overriding condition does not have any selected members which means it will match all values.", validationErrors, calculatedMember);
				}

				// Only the first selection that covers the member's own dimension is checked for
				// self-reference. The member is wrapped as a one-member tuple and matched exactly,
				// with other dimensions optional.
				var matchingSelection = condition.Conditions.FirstOrDefault(s => s.Dimensions.Contains(calculatedMember.Dimension));


				var tupleOfOverridenCalculation = new TypedOlapTuple<Member>(calculatedMember);
				if (matchingSelection  != null 
					&& !matchingSelection.IsEmpty
					 && matchingSelection.ContainsMembers(tupleOfOverridenCalculation, RelatedMemberVariableComparison.Exact, MissingDimensionHandling.Optional))
				{
					AddValidationError("A condition is using the calculation it belongs to as part of the selection criteria.  This will cause a circular dependency.", validationErrors, calculatedMember);
				}

			}
		}

		/// <summary>
		/// Validates that a given expression is valid in the current context.
		/// </summary>
		/// <param name="conditionalExpression">Expression to validate</param>
		/// <param name="validationErrors"></param>
		/// <param name="calculatedMember">The current calculated member.  This uniquely identifies the calculation within the currently loaded set.</param>
		public void ValidateConditionalExpression(ConditionalExpression conditionalExpression, List<ValidationMessage> validationErrors, CalculatedMember calculatedMember)
		{
			// Callers pass only non-blank expressions. A null one fails this contract before any
			// parsing.
			Contract.RequiresNotNull(conditionalExpression.Expression, "ValidateConditionalExpression should not be called with an empty expression");
			var expression = conditionalExpression.Expression;
			var success = true;
			try
			{
				var terms = CalculationExtensions.ExpressionTupleList(conditionalExpression, allCalcs, report, false);
				// If every member of every term is a ConstantVariableMember or a TupleValueMember,
				// or there are no terms, the expression has nothing to take a dimension from.
				// Example: an expression made only of constants gets the "doesn't refer to any
				// members" error.
				if (terms.Any(t => t.Any(m => !(m is ConstantVariableMember) && !(m is TupleValueMember))))
				{

					foreach (var tuple in terms)
					{
						//Rangemember doesn't know how to iterate over a range without the full dataset.
						foreach (var rangeMember in tuple.OfType<RangeMember>())
						{
							// Each message from a range member becomes an error and stops the
							// compile step. Only CalculationException is caught below, so other
							// exceptions from parsing reach the caller.
							foreach (var validationMessage in rangeMember.Validate())
							{
								success = false;
								AddValidationError(validationMessage.Message, validationErrors, calculatedMember);
							}
						}
					}
				}
				else
				{
					success = false;
					AddValidationError("The expression doesn't refer to any members, so the calculated member would not have a dimension.",validationErrors,calculatedMember);
				}
			}
			catch (CalculationException ex)
			{
				IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMemberValidator>($"Could not parse calculation expression: {expression}.", ex);
				AddValidationError(ex.Message, validationErrors, calculatedMember, ex);

				success = false;
			}

			if (success)
			{
				// Compiling happens only after the terms parsed cleanly. A compile failure of any
				// exception type becomes an error with the exception attached.
				var calculationEvaluator = new CalculationEvaluator(report, allCalcs);
				try
				{
					calculationEvaluator.Compile(expression);
				}
				catch (Exception ex)
				{
					//Needs to be an error sent back to client so someone can see what they did wrong.
					IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMemberValidator>($"Could not parse calculation expression: {expression}.", ex);
					AddValidationError(ex.Message, validationErrors, calculatedMember, ex);
					success = false;
				}

				if (success)
				{
					//Make sure the result type is what we're expecting 
					if (calculationEvaluator.ResultType != typeof(DslDecimal))
					{
						// A result type other than DslDecimal adds an error but leaves success
						// true, so the dimension and circular-dependency checks still run.
						IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMemberValidator>($"Calculated member expression is of type '{calculationEvaluator.ResultType.Name}' instead of decimal: {expression}", null);
						AddValidationError($"Calculated member expressions must return numbers, but this expression is of type '{calculationEvaluator.ResultType.DisplayName()}'.", validationErrors, calculatedMember);
					}
				}
			}

			if (success)
			{
				var terms = new List<TypedOlapTuple<Member>>();

				// The expression is parsed again with the final flag set to true. A failure there
				// adds an error and returns null, which sets success to false.
				var dim = FindDimensionAndBuildTermList(conditionalExpression, terms, validationErrors, calculatedMember);

				if (dim != null)
				{
					success = success && AllTermsBelongToTheSameDimension(dim, conditionalExpression, validationErrors, calculatedMember, terms);
				}
				else
				{
					success = false;
				}
				// User dependencies are added as one-member tuples only after the dimension check,
				// so the same-dimension rule does not apply to them, but the circular-dependency
				// search does.
				if (calculatedMember.UserDependencies != null)
				{
					foreach (var userDependency in calculatedMember.UserDependencies)
					{
						var tuple = new TypedOlapTuple<Member> { userDependency }; 
						terms.Add(tuple);
					}
				}

				//To prevent infinite recursion
				if (success)
				{
					// The search runs only when the dimension checks passed. Its bool result is
					// not used, because its errors are already in the list.
					CheckForCircularDependencies(terms, validationErrors, calculatedMember);
				}
			}
		}

		private Dimension FindDimensionAndBuildTermList(ConditionalExpression conditionalExpression, List<TypedOlapTuple<Member>> terms, List<ValidationMessage> validationErrors, CalculatedMember calculatedMember)
		{
			Dimension dimension = null;
			try
			{
				terms.AddRange(CalculationExtensions.ExpressionTupleList(conditionalExpression, allCalcs, report, true));

				dimension = CalculationExtensions.FindDimensionOfExpression(conditionalExpression, terms);
			}
			catch (CalculationException clex)
			{
				AddValidationError("Calculation: " + NameUtils.ToName(calculatedMember.UniqueName) + Environment.NewLine + clex.Message + Environment.NewLine + conditionalExpression.Expression, validationErrors, calculatedMember);
			}
			catch (Exception ex)
			{
				AddValidationError("Calculation: " + NameUtils.ToName(calculatedMember.UniqueName) + Environment.NewLine + "Unable to parse expression: " + conditionalExpression.Expression + Environment.NewLine + ex.Message, validationErrors, calculatedMember);
			}

			return dimension;
		}

		/// <summary>
		/// A depth-first search in which the stack holds the current path, starting with the member
		/// itself, so a term naming the member directly is a cycle. Members reached by separate
		/// branches are visited again, because only members on the current path count. Example: A
		/// depends on B and B on A. The stack is [A], B is pushed, B's DependentOn holds A, so it
		/// throws.
		/// </summary>
		private bool CheckForCircularDependencies(List<TypedOlapTuple<Member>> terms, List<ValidationMessage> validationErrors, CalculatedMember calculatedMember)
		{
			//Check for circular dependencies
			Stack<Member> currentPathMembers = new Stack<Member>();
			currentPathMembers.Push(calculatedMember);
			var success = true;
			try
			{
				foreach (var tuple in terms)
				{
					foreach (var member in tuple)
					{
						if (!currentPathMembers.Contains(member))
						{
							currentPathMembers.Push(member);
							RecursiveCheckForCircularDependencies(member, currentPathMembers);
							currentPathMembers.Pop();
						}
						else
						{
							throw new CalculationException("Circular dependency found: " + member.UniqueName);
						}
					}
				}
			}
			catch (CalculationException clex)
			{
				// The first cycle unwinds the whole search, so at most one circular-dependency
				// error is recorded. The partly filled stack is then discarded.
				AddValidationError(clex.Message, validationErrors, calculatedMember, clex);
				success = false;
			}

			return success;
		}

		private void RecursiveCheckForCircularDependencies(Member member, Stack<Member> stack)
		{
			// Only calculated members are followed further. Other members end a branch.
			if (member is CalculatedMember calcMember)
			{
				foreach (var tuple in calcMember.DependentOn)
				{
					foreach (var dependee in tuple)
					{
						if (!stack.Contains(dependee))
						{
							stack.Push(dependee);
							RecursiveCheckForCircularDependencies(dependee, stack);
							stack.Pop();
						}
						else
						{
							throw new CalculationException($"Circular dependency found in {member.UniqueName} via the {dependee} term");
						}
					}
				}

				// Members selected in overriding conditions count as dependencies too, so a
				// condition that selects a calculation which in turn depends on this one is also
				// found. Clauses with null Conditions are skipped.
				foreach (var overridingClause in calcMember.ConditionalCalculations)
				{
					if (overridingClause.Conditions == null)
					{
						continue;
					}
					foreach (SingleDimensionSelection singleDimensionSelection in overridingClause.Conditions)
					{
						foreach (var selectedMember in singleDimensionSelection.SelectedMembers)
						{
							if (!stack.Contains(selectedMember))
							{
								stack.Push(selectedMember);
								RecursiveCheckForCircularDependencies(selectedMember, stack);
								stack.Pop();
							}
							else
							{
								throw new CalculationException("Circular dependency found in " + member.UniqueName + " via the condition " + selectedMember.UniqueName);
							}
						}
					}
				}
			}
		}

		private bool AllTermsBelongToTheSameDimension(Dimension dim, Calculations.ConditionalExpression conditionalExpression,
			List<ValidationMessage> validationErrors
			, CalculatedMember calculatedMember
			, List<TypedOlapTuple<Member>> terms)
		{
			var success = true;
			var singleElementTuples = new List<TypedOlapTuple<Member>>();

			var badTypes = new[] { typeof(TupleValueMember), typeof(ConstantVariableMember) };

			//Partitioned memberOnlyTuples
			foreach (var tuple in terms.Where(t => t.Count == 1))
			{
				var isMemberOnlyTuple = true;
				for (var i = 0; isMemberOnlyTuple && i < tuple.Count; i++)
				{
					var member = tuple[i];
					isMemberOnlyTuple = !badTypes.Contains(member.GetType());
				}
				if (isMemberOnlyTuple)
				{
					singleElementTuples.Add(tuple);
				}
			}

			var crossDimensionalTuples = terms.Where(t => t.Count > 1);


			//All single dimension tuples must be for the specified dimension
			if (singleElementTuples.Count(t => t.First().Dimension == dim) != singleElementTuples.Count)
			{
				AddValidationError(conditionalExpression.Expression + Environment.NewLine +
					"All terms must refer to the same dimension. " + "Calculation: " + NameUtils.ToName(calculatedMember.UniqueName), validationErrors, calculatedMember);
				success = false;
			}

			if (success)
			{
				// Each multi-member tuple needs exactly one member in dim. ([Product].[A],
				// [Time].[Q1]) passes, while ([Time].[Q1], [Region].[North]) fails. Checking stops
				// at the first failure.
				foreach (var tuple in crossDimensionalTuples)
				{
					//if there are multiple terms, only one can be in the same dimension as the expression
					if (tuple.Count(e => e.Dimension == dim) != 1)
					{
						AddValidationError(conditionalExpression.Expression + Environment.NewLine +
							"All cross dimensional terms must refer to the same dimension as single member terms, once. " + "Calculation: " + NameUtils.ToName(calculatedMember.UniqueName)
							, validationErrors, calculatedMember);
						success = false;
						break;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Every message added here is Error level and is tied to the calculated member, with the
		/// exception attached if one was passed.
		/// </summary>
		private void AddValidationError(string message, List<ValidationMessage> validationErrors, CalculatedMember calculatedMember, Exception exception = null)
		{
			var vMessage = new ValidationMessage
			{
				Level = ValidationLevel.Error,
				Message = message,
				ValidatedObject = calculatedMember,
				Exception = exception
			};

			validationErrors.Add(vMessage);
		}

	}
}
