/*
 * A selection that keeps an explicit member list, with add, remove, clear and contains calls.
 */
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;

namespace QuasaRia.Core.Olap.Selections
{
    public interface ISelectionHasSelectedMembers : ISelection
    {
        IEnumerable<Member> SelectedMembers { get; }

        void ClearSelectedMembers();

        bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember);

        /// <summary>
        /// Unlike Contains, Add has no default for comparison, so every caller must pass one.
        /// </summary>
        void Add(Member member, RelatedMemberVariableComparison comparison);

        void AddRange(IEnumerable<Member> members);

        bool Remove(Member member);
    }
}
