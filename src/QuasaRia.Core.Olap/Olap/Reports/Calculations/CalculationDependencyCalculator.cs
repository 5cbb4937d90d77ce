using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;

using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
	/// <summary>
	/// Works out which calculated members a selection needs. RequiredCalculations holds calcs
	/// reached through expressions; CalculationDependencies maps each calc to every calc it depends
	/// on, including conditional and indirect links.
	/// </summary>
	public class CalculationDependencyCalculator
	{
		public MultiValueDictionary<CalculatedMember, CalculatedMember> CalculationDependencies { get; } = new MultiValueDictionary<CalculatedMember, CalculatedMember>();
		public UniqueList<CalculatedMember> RequiredCalculations { get; } = new UniqueList<CalculatedMember>();
		private Dictionary<CalculatedMember, UniqueList<CalculatedMember>> expandedDependencyLookup = new Dictionary<CalculatedMember, UniqueList<CalculatedMember>>();
		private readonly UniqueList<CalculatedMember> expandedSelectedCalcsAndDependents = new UniqueList<CalculatedMember>();

		private CalculationDependencyCalculator() { }
		/// <summary>
		/// Only way to build an instance, so every instance has already run the full discovery.
		/// Both sequences are enumerated several times, so they should be stable, repeatable
		/// collections.
		/// </summary>
		public static CalculationDependencyCalculator Calculate(IEnumerable<CalculatedMember> selectedCalcs, IEnumerable<CalculatedMember> allCalcs)
		{
			CalculationDependencyCalculator dependencyCalculator = new CalculationDependencyCalculator();
			dependencyCalculator.CalculateDependencies(selectedCalcs, allCalcs);
			return dependencyCalculator;
		}

		private void CalculateDependencies(IEnumerable<CalculatedMember> selectedCalcs, IEnumerable<CalculatedMember> allCalcs)
		{
			// Add selected and expanded (to include dependents expanded members)
			ExpandDependencyList(selectedCalcs);
			
			// Flatten out expandedDependencyLookup's UniqueList dependency values and add distinct
			expandedDependencyLookup.SelectMany(c => c.Value).ForEach(d => expandedSelectedCalcsAndDependents.Add(d));

			// Reset expandedDependencyLookup to cache member dependent ExpandDependencyList calls
			expandedDependencyLookup = new Dictionary<CalculatedMember, UniqueList<CalculatedMember>>();

			// Iterate selected calcs to create required calc and calc dependency info
			foreach (CalculatedMember selectedCalc in selectedCalcs)
				DiscoverDependenciesRecursive(selectedCalc, allCalcs, true, 1);

			// Iterate expanded calcs to create indirect dependencies
			foreach (CalculatedMember requiredCalc in RequiredCalculations)
				DiscoverIndirectDependencies(requiredCalc, allCalcs);
		}

		/// <summary>
		/// A calc is added to RequiredCalculations only while includedByExpression holds down the
		/// chain; calcs reached through conditions or filter-only user dependencies are recorded as
		/// dependencies but not required. Depth is passed along but not read here.
		/// </summary>
		private void DiscoverDependenciesRecursive(CalculatedMember calc, IEnumerable<CalculatedMember> allCalcs, bool includedByExpression, int depth)
		{
			// Add to requiredCalcs expression
			if (includedByExpression)
				RequiredCalculations.Add(calc);

			// Get member dependencies
			IEnumerable<Member> calculatedDependsOn = calc.DependentOn.SelectMany(d => d);
			IEnumerable<ScopedMember> scopedMembers = calculatedDependsOn.OfType<ScopedMember>(); ;

			// Add scoped members
			IEnumerable<Member> scopedMemberCalcDependencies = Enumerable.Empty<Member>();
			foreach (ScopedMember scopedMem in scopedMembers)
			{
				// A scoped member stands for every calc of the same dimension whose effective
				// member it contains, so those calcs count as dependencies too.
				var calcsInScopedMember = allCalcs.Where(c => scopedMem.Dimension == c.Dimension && scopedMem.Contains(c, RelatedMemberVariableComparison.EffectiveMember));
				scopedMemberCalcDependencies = scopedMemberCalcDependencies.Union(calcsInScopedMember);
			}
			calculatedDependsOn = calculatedDependsOn.Union(scopedMemberCalcDependencies);

			foreach (Member dependent in calculatedDependsOn)
			{
				// Skip non-calc members
				if (!(dependent is CalculatedMember dependentCalc))
					continue;

				// A user dependency that is absent from the expression terms is only a filter
				// dependency, so it and everything below it stop being required.
				bool depIncludedByExpression = includedByExpression;
				if (depIncludedByExpression)
				{
					// Check if 'includedByExpression' dependent is listed as a user dependency within its calc
					if (calc.UserDependencies?.Contains(dependentCalc) == true)
						// Determine whether dependent is term dependency or filter selection dependency
						depIncludedByExpression = calc.ExpressionsDependentOn.SelectMany(m => m).Contains(dependent);
				}

				// Determine if dependency discovery can be skipped
				// First condition prevents infinite recursion
				// Second condition prevents redundancy
				bool ignoreDependency = RequiredCalculations.Contains(dependentCalc) || depIncludedByExpression == false && this.CalculationDependencies.ContainsKey(dependentCalc);

				// Add dependency to lookup
				CalculationDependencies.Add(calc, dependentCalc);

				// Determine if calc dependency search can be skipped
				if (!ignoreDependency)
					DiscoverDependenciesRecursive(dependentCalc, allCalcs, depIncludedByExpression, depth + 1);
			}

			// Examine conditional calcs
			foreach (ConditionalExpression conditionalExpr in calc.ConditionalCalculations)
			{
				foreach (SingleDimensionSelection selection in conditionalExpr.Conditions.OfType<SingleDimensionSelection>())
				{
					// Skip empty selections
					if (selection.IsEmpty)
						continue;

					// Excluding calc itself keeps a condition that selects its own member from
					// adding a self-dependency.
					IEnumerable<CalculatedMember> otherCalcs = allCalcs.Except(new[] { calc });
					
					// See if selection contains the other calcs
					foreach (CalculatedMember otherCalc in otherCalcs)
					{
						if (selection.Contains(otherCalc, RelatedMemberVariableComparison.EffectiveMember))
						{
							// Add dependency to lookup
							CalculationDependencies.Add(calc, otherCalc);

							// Search for more dependencies via recursion, if needed
							if (!CalculationDependencies.ContainsKey(otherCalc))
								DiscoverDependenciesRecursive(otherCalc, allCalcs, false, depth + 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs once per required calc after direct discovery, so it can extend
		/// CalculationDependencies while IsDependent reads it. An indirect link is added when a
		/// conditional selection of another calc overlaps a member this calc depends on.
		/// </summary>
		private void DiscoverIndirectDependencies(CalculatedMember calc, IEnumerable<CalculatedMember> allCalcs)
		{
			// Loop through all selected calcs and examine dependent calcs
			foreach (CalculatedMember selCalc in expandedSelectedCalcsAndDependents.Except(new[] { calc }))
			{
				// Determine whether circular dependency exists
				bool circularDependency = IsDependent(selCalc, calc, new List<CalculatedMember>());
				// If selCalc already depends on calc, adding calc -> selCalc would close a cycle.
				if (circularDependency == true) continue;   // Circular dependency w/possible endless loop means dependency cannot exist - skip and move on!

				// Expand the selected calc to include its calc and term dependencies (i.e. kind of 'knit' the dependencies)
				var isWholeSelectedCalcIncluded = this.ExpandDependencyList(new[] { selCalc });

				// Determine whether an expanded selected calc is participating in the current (dependent) calc - usually expressions
				// isWholeSelectedCalcIncluded.Contains is more efficient b.c. no expressions undergo compilation
				if (isWholeSelectedCalcIncluded.Contains(calc))
					continue;

				// Get dependents to dependent calc (i.e. get dependencies second level down)
				IEnumerable<Member> calculatedDependentsDependsOn = calc.DependentOn.SelectMany(d => d);
				// For each direct dependency, the members picked in selCalc's conditions on that
				// dependency's dimension are checked for overlap.
				foreach (Member dependency in calculatedDependentsDependsOn)
				{
					// Check to see if indirect dependencies exist within conditional calcs
					IEnumerable<Member> dependencyMembers = 
						selCalc.ConditionalCalculations.SelectMany(ce => ce.Conditions)
							.Where(s => s.ContainsDimension(dependency.Dimension))
							.OfType<SingleDimensionSelection>()
							.SelectMany(s => s.SelectedMembers);
					
					// Do another dependency compare here after adding conditional dependency selections 
					if (ExpandDependencyList(BuildDependencyList(dependencyMembers, allCalcs)).Contains(calc) == false)
					{
						// Determine whether an indirect calc dependency exists
						bool depenFound = dependencyMembers.Any(m => dependency.IntersectsWith(m));	
						// The ContainsKey check means a calc that already has dependency entries
						// is not walked again, which also stops recursion on cycles.
						if (depenFound)
						{
							// Add dependency to lookup
							CalculationDependencies.Add(calc, selCalc);

							// Examine indirect dependEncies by going down another level
							if (!CalculationDependencies.ContainsKey(selCalc))
								DiscoverDependenciesRecursive(selCalc, allCalcs, false, 1);
						}
					}					
				}
			}
		}

		/// <summary>
		/// Returns each calc plus all its direct and indirect calc dependencies, without
		/// duplicates. Results are cached per calc in expandedDependencyLookup; the cache is
		/// replaced after the first expansion, so later lookups use a fresh cache.
		/// </summary>
		private UniqueList<CalculatedMember> ExpandDependencyList(IEnumerable<CalculatedMember> calcList)
		{
			UniqueList<CalculatedMember> expandedList = new UniqueList<CalculatedMember>();
			foreach (CalculatedMember calc in calcList)
			{
				// Get all calc-based dependencies
				if (!expandedDependencyLookup.TryGetValue(calc, out UniqueList<CalculatedMember> allDependencies))
				{
					// Get all dependencies both calc-based and expression-based
					allDependencies = calc.DirectAndIndirectCalculationDependencies();

					// Add calc to list
					allDependencies.Add(calc);

					// Cache to avoid duplicate calc determinations
					expandedDependencyLookup[calc] = allDependencies;
				}
				
				// Add dependencies
				expandedList.AddRange(allDependencies);
			}

			return expandedList;
		}

		/// <summary>
		/// Turns selected members into calcs: a calc is taken as is, a scoped member becomes every
		/// calc it contains by either comparison, and plain members add nothing. Unlike discovery,
		/// no dimension match is required here.
		/// </summary>
		private UniqueList<CalculatedMember> BuildDependencyList(IEnumerable<Member> memList, IEnumerable<CalculatedMember> allCalcs)
		{
			UniqueList<CalculatedMember> dependList = new UniqueList<CalculatedMember>();
			foreach (Member mem in memList)
			{
				// If member is calc - add it to return list
				if (mem is CalculatedMember memList1Calc)
				{
					dependList.Add(memList1Calc);
					continue;   // Done with calc member, get next member
				}

				// If member is scoped 'type' member - add all contending calcs to return list
				if (mem is ScopedMember memList1ScopedMember)
				{
					foreach (CalculatedMember curCalc in allCalcs)
					{
						if (memList1ScopedMember.Contains(curCalc, RelatedMemberVariableComparison.Both))
							dependList.Add(curCalc);
					}
				}
			}
			return dependList;
		}

		/// <summary>
		/// Depth-first search along CalculationDependencies for a path from thisCalc to otherCalc.
		/// stackTrack holds calcs on the current path so a cycle returns false instead of looping.
		/// A calc is never dependent on itself.
		/// </summary>
		private bool IsDependent(CalculatedMember thisCalc, CalculatedMember otherCalc, IEnumerable<CalculatedMember> stackTrack)
		{
			bool isDependent = false;

			// Avoid self-dependency
			if (thisCalc != otherCalc)
			{
				// Watch for infinite loop or repeating sequence
				if (!stackTrack.Contains(thisCalc))
				{
					// Union builds a new sequence, so sibling branches do not see each other's
					// path.
					stackTrack = stackTrack.Union(new[] { thisCalc });

					// Check if this calc is dependent on other calc
					bool isCalcDependent = CalculationDependencies[thisCalc].Contains(otherCalc);
					if (!(isDependent = isCalcDependent))
					{
						// Examine child dependents (i.e. go another level down)
						foreach (CalculatedMember checkThisCalc in CalculationDependencies[thisCalc])
						{
							if (isDependent = IsDependent(checkThisCalc, otherCalc, stackTrack))
								break;
						}
					}
				}
			}
			return isDependent;
		}
	}
}
