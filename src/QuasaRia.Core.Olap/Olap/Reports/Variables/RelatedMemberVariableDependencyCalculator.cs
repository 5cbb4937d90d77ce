/*
 * For each variable member whose related member is also a variable member, builds the chain of
 * those members, with the farthest one first. It also keeps the reverse map from each member in a
 * chain to the members that depend on it. Both maps are filled once in the constructor, and later
 * lookups only read them.
 */
using QuasaRia.Core.Collections.Dictionaries;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members.Variables;

namespace QuasaRia.Core.Olap.Reports.Variables
{
    public class RelatedMemberVariableDependencyCalculator
    {
        private readonly MultiValueDictionary<RelatedMemberVariableMember, RelatedMemberVariableMember> dependencies
            = new MultiValueDictionary<RelatedMemberVariableMember, RelatedMemberVariableMember>();
        private readonly MultiValueDictionary<RelatedMemberVariableMember, RelatedMemberVariableMember> dependents
            = new MultiValueDictionary<RelatedMemberVariableMember, RelatedMemberVariableMember>();

        public RelatedMemberVariableDependencyCalculator(IEnumerable<RelatedMemberVariableMember> variableMembers)
        {
            foreach (var variableMember in variableMembers)
            {
                // Example: C relates to B, B relates to A, and A relates to no variable member. C
                // then gets [A, B] and B gets [A], so A is calculated first, then B, then C.
                var dependentCollection = CalculateDependenciesRecursive(variableMember);

                // The indexer replaces any earlier entry, so if a member appears twice, the last
                // list computed for it is kept.
                dependencies[variableMember] = dependentCollection;

                foreach (var dependent in dependentCollection)
                {
                   // Reverse map: in the example, A gets dependents B and C, and B gets dependent
                   // C.
                   dependents.Add(dependent, variableMember); 
                }
                
            }
        }

        public IEnumerable<RelatedMemberVariableMember> Dependencies(RelatedMemberVariableMember member)
        {
            Contract.RequiresNotNull(member, "member");

            return dependencies[member];
        }

        public IEnumerable<RelatedMemberVariableMember> Dependents(RelatedMemberVariableMember member)
        {
            Contract.RequiresNotNull(member, "member");

            return dependents[member];
        }

        private IEnumerable<RelatedMemberVariableMember> CalculateDependenciesRecursive(
            RelatedMemberVariableMember variableMember)
        {
            var members = new List<RelatedMemberVariableMember>();

            // What: Recursively look up the hierarchy of dependent members
            // Why: Calculating the values for a variable member dependent on another variable member that is also a dependent requires that we iterate in a specific order.
            var dependent = variableMember.RelatedMember as RelatedMemberVariableMember;
            if (dependent != null)
            {
                // This only helps when the parent came earlier in the input; otherwise the chain
                // is computed again, which gives the same list.
                if (dependencies.ContainsKey(dependent))
                {
                    // Reuse dependencies if parent has already been processed
                    members.AddRange(dependencies[dependent]);
                }
                else
                {
                    // Compute dependencies for variable level if parent not already processed
                    members.AddRange(this.CalculateDependenciesRecursive(dependent));
                }

                // The direct parent is added after its own ancestors, which keeps the
                // farthest-first order.
                members.Add(dependent);
            }

            return members;
        }
    }
}
