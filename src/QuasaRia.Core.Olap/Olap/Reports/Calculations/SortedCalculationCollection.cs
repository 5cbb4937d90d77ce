/*
 * Produces the order in which a report's calculated members are evaluated. The static factory
 * builds an instance and fills its list once, and enumeration replays that list. Required
 * calculations from CalculationDependencyCalculator are grouped by priority, highest first, then
 * into two axis buckets. Each bucket is appended so every calculation follows the required
 * calculations it depends on. A circular-dependency exception is thrown when no such order exists.
 */
namespace QuasaRia.Core.Olap.Reports.Calculations
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Elements.Dimensions;
    using Elements.Members.Calculations;
    using QuasaRia.Core.Collections;
    using QuasaRia.Core.Collections.Dictionaries;

    public class SortedCalculationCollection : IEnumerable<CalculatedMember>
    {
        /// <summary>
        /// Final order, filled only by OrderAxisGroup; it is null until OrderCalculations runs.
        /// </summary>
        private UniqueList<CalculatedMember> calcsInOrder;

        private SortedCalculationCollection() {}

        public static SortedCalculationCollection CalculationsInOrder(
            IEnumerable<CalculatedMember> activeCalculations,
            IEnumerable<CalculatedMember> allCalculatedMembers,
            bool isFirstPass,
            IEnumerable<Dimension> acrossAxisDimensions)
        {
            var collection = new SortedCalculationCollection();
            collection.OrderCalculations(activeCalculations, allCalculatedMembers, isFirstPass, acrossAxisDimensions);
            return collection;
        }

        public IEnumerator<CalculatedMember> GetEnumerator()
        {
            return this.calcsInOrder.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.calcsInOrder.GetEnumerator();
        }

        private void OrderCalculations(
            IEnumerable<CalculatedMember> activeCalculations,
            IEnumerable<CalculatedMember> allCalculatedMembers,
            bool isFirstPass,
            IEnumerable<Dimension> acrossAxisDimensions)
        {
            calcsInOrder = new UniqueList<CalculatedMember>();
            var acrossAxisDimensionsList = acrossAxisDimensions.ToList();

            var calculationDependencies = CalculationDependencyCalculator.Calculate(activeCalculations, allCalculatedMembers);


            // Priority groups run highest value first, and inside each, bucket 0 precedes bucket
            // 1. Which calculations land in bucket 0 depends on isFirstPass (see Axis).
            foreach (var priorityOrder in (calculationDependencies.RequiredCalculations.GroupBy(c=>c.CalculationPriority)).OrderByDescending(c=>c.Key))
            {
                foreach (var axisOrder in (priorityOrder.GroupBy(c => Axis(c, isFirstPass, acrossAxisDimensionsList))).OrderBy(g=>g.Key))
                {
                    OrderAxisGroup(acrossAxisDimensionsList, calculationDependencies, axisOrder);
                }
            }
        }

        /// <summary>
        /// Calculations with required dependencies join the bucket's candidates, including ones
        /// reached transitively from outside the bucket. Candidates are pre-sorted, then scanned
        /// repeatedly from the front for one that no longer waits on another candidate.
        /// </summary>
        private void OrderAxisGroup(List<Dimension> acrossAxisDimensionsList, CalculationDependencyCalculator dependencyCalculator, IGrouping<int, CalculatedMember> axisGroup)
        {
            var remainingDependenciesInGroup = new MultiValueDictionary<CalculatedMember, CalculatedMember>();
            foreach (var calc in axisGroup)
            {
                AddDependenciesRecursive(dependencyCalculator, remainingDependenciesInGroup, calc);
            }

            var calcsInGroup = new UniqueList<CalculatedMember>(axisGroup);
            calcsInGroup.AddRange(remainingDependenciesInGroup.Keys);

            // OrderBy is stable, so ties keep bucket order. Example: with across dimensions [Time,
            // Product], a Time calc gets 0, a Product calc 1, a calc on another dimension 2, and a
            // range calc 0.
            var calcsInAxisOrder = calcsInGroup.OrderBy(c => OrderAcrossDimCalcs(c, acrossAxisDimensionsList)).ToList();

            while (calcsInAxisOrder.Any())
            {
                bool calcAdded = false;
                for(int i = 0; i < calcsInAxisOrder.Count(); i ++)
                {
                    var currentCalc = calcsInAxisOrder.ElementAt(i);

                    // True here means the calculation can be emitted now: it has no recorded
                    // required dependencies, or none of them is still among the candidates.
                    bool isDependent = true;
                    IEnumerable<CalculatedMember> allDependenciesOfCurrentCalc;
                    if (remainingDependenciesInGroup.TryGetValue(currentCalc, out allDependenciesOfCurrentCalc))
                    {                        
                        for (int j = 0; isDependent && j < calcsInAxisOrder.Count(); j++)
                        {                            
                            if (i != j)
                            {
                                var calcToCheckForDependency = calcsInAxisOrder.ElementAt(j);
                                if (allDependenciesOfCurrentCalc.Contains(calcToCheckForDependency))
                                {
                                    isDependent = false;
                                }
                            }
                        }
                    }

                    if(isDependent)
                    {
                        calcAdded = true;
                        // Direct required dependencies are emitted just before the calculation,
                        // even if they belong to another bucket.
                        var requiredDependencies = dependencyCalculator.CalculationDependencies[currentCalc].Intersect(dependencyCalculator.RequiredCalculations);

                        calcsInOrder.AddRange(requiredDependencies);
                        calcsInOrder.Add(currentCalc);

                        calcsInAxisOrder.Remove(currentCalc);
                        // Restarting from the front means the earliest-sorted ready calculation is
                        // always taken next. Example: with [A, B] and A depending on B, A is
                        // skipped and B is added; the scan restarts, and A is added, giving B, A.
                        i = -1;
                    }
                }

                // A full pass with nothing added means every remaining candidate waits on another
                // remaining one, so they are reported together as a cycle.
                if (!calcAdded)
                {                    
                    throw new Exceptions.CalculationCircularDependencyDetectedException(calcsInAxisOrder);
                }
            }
        }

        /// <summary>
        /// A calculation already present as a key is not revisited, which ends the recursion on
        /// cycles. Calculations with no required dependency never become keys.
        /// </summary>
        private static void AddDependenciesRecursive(CalculationDependencyCalculator dependencyCalculator, MultiValueDictionary<CalculatedMember, CalculatedMember> remainingDependenciesInGroup, CalculatedMember calc)
        {
            IEnumerable<CalculatedMember> dependencies;
            if (!remainingDependenciesInGroup.ContainsKey(calc) && dependencyCalculator.CalculationDependencies.TryGetValue(calc, out dependencies))
            {
                foreach (var dependency in dependencies)
                {
                    if (dependencyCalculator.RequiredCalculations.Contains(dependency))
                    {
                        remainingDependenciesInGroup.Add(calc, dependency);
                        AddDependenciesRecursive(dependencyCalculator, remainingDependenciesInGroup, dependency);
                    }
                }
            }
        }

        /// <summary>
        /// Sort key 0 or 1: on the first pass, calculations on an across-axis dimension get 0 and
        /// the rest get 1; on later passes this is reversed.
        /// </summary>
        private int Axis(CalculatedMember calculatedMember, bool isFirstPass, List<Dimension> acrossAxisDimensions)
        {
            var isOnAcrossAxis = acrossAxisDimensions.Contains(calculatedMember.Dimension);
            int axis = isOnAcrossAxis ? 1 : 0;
            if (isFirstPass)
            {
                axis = isOnAcrossAxis ? 0 : 1;
            }

            return axis;
        }

        /// <summary>
        /// Range calculations get 0. Others get their dimension's position in the across list, or
        /// the list length when the dimension is not on that axis, which places them last.
        /// </summary>
        private int OrderAcrossDimCalcs(CalculatedMember calculatedMember, List<Dimension> acrossAxisDimensions)
        {
            var i = 0;
            if (!calculatedMember.IsRangeCalc())
            {
                i = acrossAxisDimensions.IndexOf(calculatedMember.Dimension);
                if (i < 0)
                {
                    i = acrossAxisDimensions.Count;
                }
            }
            return i;
        }
    }
}
