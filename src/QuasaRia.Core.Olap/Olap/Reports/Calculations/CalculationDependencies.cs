/*
 * Collects, for a report on one cube, the dimensions and concrete members that calculated members
 * and calculated dimensions depend on. DetermineDependencies walks each calculated member's
 * dependency tuples depth first and then expands calculated dimensions. It fills
 * requiredDimensions and dependentMembersByDimension, so RequiredDimensions and DependentMembers
 * only have content after it has run. A separate static helper orders calculated dimensions so
 * that each one follows the calculated dimensions it depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Olap.Reports.Calculations {
	public class CalculationDependencies {
		public IEnumerable<Dimension> RequiredDimensions {
			get {
				return requiredDimensions;
			}
		}

		private string cubeName;

		/// <summary>
		/// Members that the dependencies resolve to, grouped by dimension. Scoped members appear
		/// either as themselves or as the schema members inside their scope.
		/// </summary>
		private MultiValueDictionary<Dimension, Member> dependentMembersByDimension = new MultiValueDictionary<Dimension, Member>();

		private ISchemaProvider schema;

		private bool expandScopedMembers;

		/// <summary>
		/// Cache of schema member lists per scoped dimension, so GetMembers runs at most once per
		/// dimension for this instance.
		/// </summary>
		private MultiValueDictionary<Dimension, Member> membersByDimension = new MultiValueDictionary<Dimension, Member>();

		private IEnumerable<ISelection> selectionsInReport;

		/// <summary>
		/// Visited set for calculated members. Each entry is written before recursing into that
		/// member, so a member reached again through a cycle or a shared dependency is not walked
		/// twice.
		/// </summary>
		private Dictionary<CalculatedMember, bool> finishedCalcs = new Dictionary<CalculatedMember, bool>();

		private UniqueList<Dimension> requiredDimensions = new UniqueList<Dimension>();

		public CalculationDependencies(ISchemaProvider schema, IEnumerable<ISelection> selectionsInReport, string cubeName, bool expandScopedMembers = true) {
			Contract.RequiresNotNull(schema, "schema");
			Contract.RequiresNotNull(selectionsInReport, "selectionsInReport");
			Contract.RequiresNotNullOrEmpty(cubeName, "cubeName");
			this.schema = schema;
			this.selectionsInReport = selectionsInReport;
			this.cubeName = cubeName;
			this.expandScopedMembers = expandScopedMembers;
		}

		public static IEnumerable<CalculatedDimension> CalculatedDimensionsInOrder(IEnumerable<CalculatedDimension> calcDimsOnGrid) {
			List<CalculatedDimension> independents = new List<CalculatedDimension>();
			MultiValueDictionary<CalculatedDimension, CalculatedDimension> calcDimDependencyTree = new MultiValueDictionary<CalculatedDimension, CalculatedDimension>();
			foreach (CalculatedDimension calcDim in calcDimsOnGrid) {
				BuildCalcDimDependencyTreeRecursive(calcDim, calcDimDependencyTree, independents);
			}

			// The independents list doubles as the result. Dependencies are appended depth first
			// before the dimension that needs them, and duplicates are skipped. For example, if A
			// depends on B and B depends on no calculated dimension, independents starts as [B],
			// and walking A then gives [B, A].
			foreach (CalculatedDimension calcDim in calcDimsOnGrid) {
				FlattenTreeBottomUpRecursive(calcDim, calcDimDependencyTree, independents);
			}

			return independents;
		}

		public IEnumerable<Member> DependentMembers(Dimension dimension) {
			Contract.RequiresNotNull(dimension, "dimension");
			return dependentMembersByDimension[dimension];
		}

		public void DetermineDependencies(IEnumerable<CalculatedMember> calculatedMembers, IEnumerable<CalculatedDimension> calculatedDimensions) {
			foreach (CalculatedMember member in calculatedMembers) {
				if (!finishedCalcs.ContainsKey(member)) {
					finishedCalcs[member] = true;
					GetRecursiveDependencies(member);
				}
			}
			// ToList snapshots the union because GetRecursiveDependencies adds to
			// requiredDimensions while this loop runs. Calculated dimensions reached only through
			// members are included this way.
			foreach (CalculatedDimension dim in requiredDimensions.OfType<CalculatedDimension>().Union(calculatedDimensions).ToList()) {
				GetRecursiveDependencies(dim);
			}
		}

		private static void BuildCalcDimDependencyTreeRecursive(CalculatedDimension calcDim, MultiValueDictionary<CalculatedDimension, CalculatedDimension> dependsTree, List<CalculatedDimension> independents) {
			// A dimension with a dependency list but no calculated dimensions in it goes into
			// independents. A dimension with a null list goes into neither collection and is only
			// placed later by the flatten pass.
			if (calcDim.DimensionDependencies != null) {
				IEnumerable<CalculatedDimension> dependents = calcDim.DimensionDependencies.OfType<CalculatedDimension>();
				if (dependents.Any()) {
					dependsTree.Add(calcDim, dependents);
					foreach (CalculatedDimension dependent in dependents) {
						BuildCalcDimDependencyTreeRecursive(dependent, dependsTree, independents);
					}
				}
				else if (!independents.Contains(calcDim)) {
					independents.Add(calcDim);
				}
			}
		}

		private static void FlattenTreeBottomUpRecursive(CalculatedDimension calcDim, MultiValueDictionary<CalculatedDimension, CalculatedDimension> dependsTree, List<CalculatedDimension> result) {
			if (dependsTree.TryGetValue(calcDim, out IEnumerable<CalculatedDimension> depOnCalcDims)) {
				foreach (CalculatedDimension dependent in depOnCalcDims) {
					FlattenTreeBottomUpRecursive(dependent, dependsTree, result);
					if (!result.Contains(dependent)) {
						result.Add(dependent);
					}
				}
			}

			if (!result.Contains(calcDim)) {
				result.Add(calcDim);
			}
		}

		private void GetRecursiveDependencies(CalculatedDimension calcDim) {
			if (calcDim.DimensionDependencies != null) {
				// Calculated dimensions already required are filtered out before AddRange, which
				// makes them count as visited. ToList evaluates the filter before AddRange, so
				// nested dimensions listed in this same dependency list are expanded from
				// here.
				IEnumerable<CalculatedDimension> calcDimsReferenced = calcDim.DimensionDependencies.OfType<CalculatedDimension>().Where(dim => !requiredDimensions.Contains(dim)).ToList();
				requiredDimensions.AddRange(calcDim.DimensionDependencies);
				foreach (CalculatedDimension dim in calcDimsReferenced) {
					GetRecursiveDependencies(dim);
				}
			}
		}

		private void GetRecursiveDependencies(CalculatedMember member) {
			Contract.RequiresNotNull(member, "member");
			foreach (TypedOlapTuple<Member> dependency in member.DependentOn) {
				foreach (Member m in dependency.OfType<Member>()) {
					// Calculated members are followed recursively instead of being recorded, so
					// only their own dependencies reach the results.
					CalculatedMember calc = m as CalculatedMember;
					if (calc != null) {
						if (!finishedCalcs.ContainsKey(calc)) {
							finishedCalcs[calc] = true;
							GetRecursiveDependencies(calc);
						}
					}
					else if (m is ScopedMember) {
						if (expandScopedMembers) {
							ScopedMember scopedMember = (ScopedMember) m;
							IEnumerable<Member> members;
							// Reuse the list fetched for an earlier scoped member of the same
							// dimension; that first fetch already marked the dimension as
							// required.
							if (membersByDimension.ContainsKey(scopedMember.Dimension)) {
								members = membersByDimension[scopedMember.Dimension];
							}
							else {
								// Selections on the scoped dimension itself are left out, so the
								// fetched members are constrained only by the report's other
								// dimensions.
								IEnumerable<ISelection> referencesToOtherDimensions = selectionsInReport.Where(s => !s.ContainsDimension(scopedMember.Dimension));
								GetMembersArgs args = new GetMembersArgs(cubeName, scopedMember.Dimension, referencesToOtherDimensions);
								members = schema.GetMembers(args);
								membersByDimension[scopedMember.Dimension] = members;
								requiredDimensions.Add(scopedMember.Dimension);
							}

							// Only members the scope contains, compared by effective member, are
							// recorded.
							members.Where(m2 => scopedMember.Contains(m2, Olap.Elements.Members.Variables.RelatedMemberVariableComparison.EffectiveMember)).ForEach(m3 => dependentMembersByDimension.Add(m3.Dimension, m3));
						}
						else {
							dependentMembersByDimension.Add(m.Dimension, m);
							requiredDimensions.Add(m.Dimension);
						}
					}
					else if (m is CalculationSyntaxMember) {
						requiredDimensions.Add(m.Dimension);
					}
					else {
						dependentMembersByDimension.Add(m.Dimension, m);
						requiredDimensions.Add(m.Dimension);
					}
				}

				// Non-empty conditions make every dimension they mention required.
				foreach (ConditionalExpression conditionalExpression in member.ConditionalCalculations) {
					foreach (ISelection selection in conditionalExpression.Conditions) {
						if (!selection.IsEmpty) {
							requiredDimensions.AddRange(selection.Dimensions);
						}
					}
				}
			}
		}
	}
}
