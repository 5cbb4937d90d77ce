/*
 * Checks a parent-child hierarchy and collects errors as ValidationMessage objects. Validate first
 * checks the hierarchy name. It then walks every node depth-first through RecursiveValidate and
 * Visit, which gather each node's own messages and sort members into lists and counters held in
 * fields. The later checks for duplicate nodes, foreign dimensions and overlapping wildcard or
 * range nodes read only those fields, so they must run after the walk. No list is ever cleared, so
 * a second Validate call on the same instance adds to the first call's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
	public class ParentChildHierarchyValidator {
		List<ValidationMessage> validationMessages = new List<ValidationMessage>();
        public IEnumerable<ValidationMessage> ValidationMessages { get { return validationMessages; } }
        /// <summary>
        /// Holds only the messages returned by each node's own Validate. Errors raised by this
        /// class itself appear only in ValidationMessages.
        /// </summary>
        public MultiValueDictionary<ParentChildNode, ValidationMessage> ValidationMessagesByNode { get; } = new MultiValueDictionary<ParentChildNode, ValidationMessage>();

        public bool HasValidationMessages { get { return validationMessages.Any(); } }


		List<Member> allMembers = new List<Member>();
        /// <summary>
        /// Filled by Visit in depth-first order. leafMembers receives only leaf nodes that are not
        /// calculated, range or wildcard members.
        /// </summary>
        List<Member> leafMembers = new List<Member>();
		List<CalculatedMember> calculatedMembers = new List<CalculatedMember>();
		List<RangeMember> rangeMembers = new List<RangeMember>();
		List<WildCardMember> wildCardMembers = new List<WildCardMember>();
		List<ParentChildNode> allNodes = new List<ParentChildNode>();

		/// <summary>
		/// Counts nodes per Member, keyed by the Member object itself, so what counts as a
		/// duplicate follows Member's equality. Only members with a non-blank unique name are
		/// counted.
		/// </summary>
		Dictionary<Member, int> uniqueNameCount = new Dictionary<Member, int>();

		/// <summary>
		/// When several nodes share a unique name, the last one visited wins, and errors are
		/// attached to that node.
		/// </summary>
		Dictionary<string,ParentChildNode> uniqueNameToNode = new Dictionary<string, ParentChildNode>();

		public void Validate(ParentChildHierarchy hierarchy, IEnumerable<Hierarchy> allHierarchies, IEnumerable<Member> nonHierarchyMembersInDimension) {
			// Case-insensitive, so names differing only in case collide. When two outside members
			// reduce to the same name, the later one is kept.
			Dictionary<string, Member> membersByName = new Dictionary<string, Member>(StringComparer.InvariantCultureIgnoreCase);

			// Create a dictionary to be used for performant searching
			nonHierarchyMembersInDimension.ForEach(m => membersByName[NameUtils.ToName(m.UniqueName)] = m);

			if (String.IsNullOrWhiteSpace(hierarchy.Name)) {
				AddValidationError("Name cannot be empty.", null);
			}

			// Other hierarchies are compared by exact, case-sensitive name. Except removes this
			// hierarchy from the comparison.
			if (allHierarchies.Except(new[] { hierarchy }).Any(h => h.Name == hierarchy.Name)) {
				AddValidationError($"There are multiple hierarchies with the name '{hierarchy.Name}'", null);
			}

			// Validate and collect info about members
			foreach (var rootNode in hierarchy.RootNodes) {
				RecursiveValidate(rootNode, membersByName);
			}

			// Check for duplicate names
			ValidateAllNamesUnique( hierarchy);

			// Runs after the walk because it reads allMembers. The overlap check that follows
			// likewise needs the wildcard and range lists.
			ValidateAllMembersInSameDimension( hierarchy);

			ValidateOverlappingScopedMembers();
		}


		/// <summary>
		/// Visits each node before its children, so members are recorded in tree order.
		/// </summary>
		void RecursiveValidate(ParentChildNode node, Dictionary<string,Member> membersByName) {
			Visit(node, membersByName);
			foreach (var childNode in node.Children) {
				RecursiveValidate(childNode, membersByName);
			}
		}

		void Visit(ParentChildNode node, Dictionary<string, Member> membersByName) {
			Contract.RequiresNotNull(node, nameof(node));

			var member = node.Member;
			Contract.RequiresNotNull(member, "member");

			// Messages from the node itself go both into the flat list and under the node in
			// ValidationMessagesByNode.
			var nodeValidationMessages = node.Validate();

			// collect validation error messages
			if (nodeValidationMessages.Any()) {
				validationMessages.AddRange(nodeValidationMessages);
                ValidationMessagesByNode[node] = nodeValidationMessages;
            }

            // Only nodes that can be renamed are checked against members outside the hierarchy. A
            // clash adds an error to the flat list only.
            if (node.CanRename) {
                var name = NameUtils.ToName(node.Member.UniqueName);

                if (membersByName.ContainsKey(name)) {
                    validationMessages.Add(new ValidationMessage() {
                        Level = ValidationLevel.Error,
                        Message = $"Another member named '{name}' exists outside the hierarchy, please choose a different name.",
                        ValidatedObject = node
                    });
                }

            }

			allNodes.Add(node);

			allMembers.Add(member);

			// A null name skips the lookup map, and a blank name also skips the duplicate count.
			if (member.UniqueName != null) {
				uniqueNameToNode[member.UniqueName] = node;
			}
			// collect any unique names
			if (!String.IsNullOrWhiteSpace(member.UniqueName)) {
				AddUniqueName(member);
			}

			// categorize any members
			if (member is CalculatedMember) {
				calculatedMembers.Add((CalculatedMember)member);
			} else if (member is RangeMember) {
				rangeMembers.Add((RangeMember)member);
			} else if (member is WildCardMember) {
				wildCardMembers.Add((WildCardMember)member);
			} else if (node.NodeType == HierarchyNodeType.Leaf) {
                leafMembers.Add(member);
            }
		}

		/// <summary>
		/// A missing key leaves count at 0, so the first call stores 1 and the second stores 2.
		/// </summary>
		void AddUniqueName(Member member) {
			int count;
			uniqueNameCount.TryGetValue(member, out count);
			uniqueNameCount[member] = count + 1;
		}

		/// <summary>
		/// The node is looked up by unique name. It stays null when member is null, has no unique
		/// name, or was not seen during the walk, and such errors carry no validated object.
		/// </summary>
		void AddValidationError(string message, Member member) {
			ParentChildNode node = null;
			if (member != null && member.UniqueName != null) {
				uniqueNameToNode.TryGetValue(member.UniqueName, out node);
			}
			var error = new ValidationMessage() {
				Level = ValidationLevel.Error,
				Message = message,
				ValidatedObject = node
			};
			validationMessages.Add(error);
		}

		void ValidateAllMembersInSameDimension(ParentChildHierarchy hierarchy) {

			// Dimensions are compared with !=, and each member outside the hierarchy's dimension
			// gets its own error.
			foreach (var member in this.allMembers.Where(m=>m.Dimension != hierarchy.Dimension)) {
				string memberName = (member.UniqueName == null ? null : NameUtils.ToName(member.UniqueName)) ?? "A member without a name";

				AddValidationError($"{memberName} is not in the hierarchy's dimension '{hierarchy.Dimension.Name}'. Member's dimension: '{member.Dimension?.Name}'", member);
			}
		}

		void ValidateAllNamesUnique(ParentChildHierarchy hierarchy) {

            // For a BillOfMaterialsHierarchy, the same member may sit on several nodes without an
            // error.
            var skipUniqueValidation = hierarchy is QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials.BillOfMaterialsHierarchy;

			if (!skipUniqueValidation) {
                var caption = MemberCaption.CodeAndCaption;
                // Example: a member counted 3 times gives "There are 3 nodes for '...'" with its
                // code and caption, linked to the last node visited with that name.
                foreach (var kvp in uniqueNameCount.Where(kvp => kvp.Value > 1)) {
                    var display = kvp.Key.EvaluateMemberCaption(caption);
                    AddValidationError($"There are {kvp.Value} nodes for '{display}'.", kvp.Key);
                }
            }
		}

		/// <summary>
		/// Compares every member with every wildcard node and every range node. For a range, only
		/// its start and end members are tested against the wildcard or range node. The same pair
		/// can be reported twice: ranges 100:199 and 150:250 give one error for the first range,
		/// which contains 150, and one for the second, which contains 199.
		/// </summary>
		void ValidateOverlappingScopedMembers() {
			// look for overlapping wild cards, ranges, and wildcards and ranges
			foreach (Member member in allMembers) {
				foreach (WildCardMember wcMember in wildCardMembers) {
					if (member is RangeMember) {
						RangeMember rangeMember = (RangeMember)member;
						// Skips comparing a member with itself.
						if (wcMember == rangeMember)
							continue;
						if (wcMember.Contains(rangeMember.StartMember, RelatedMemberVariableComparison.EffectiveMember) || wcMember.Contains(rangeMember.EndMember, RelatedMemberVariableComparison.EffectiveMember)) {
							AddValidationError($"Wild card node '{wcMember.CodeValue}' overlaps with range node '{rangeMember.StartMember.CodeValue}:{rangeMember.EndMember.CodeValue}'.", wcMember);
						}
					} else {
                        if (wcMember == member)
                            continue;
                        if (wcMember.Contains(member, RelatedMemberVariableComparison.EffectiveMember)) {
							AddValidationError($"Wild card node '{wcMember.CodeValue}' overlaps with node '{member.CodeValue}'.", wcMember);
						}
					}
				}

				// Repeats the wildcard pass for range nodes, with the same start-and-end test when
				// the other member is also a range.
				foreach (RangeMember thisMember in rangeMembers) {
					if (member is RangeMember) {
						RangeMember rangeMember = (RangeMember)member;
						if (thisMember == rangeMember)
							continue;
						if (thisMember.Contains(rangeMember.StartMember, RelatedMemberVariableComparison.EffectiveMember) || thisMember.Contains(rangeMember.EndMember, RelatedMemberVariableComparison.EffectiveMember)) {
							AddValidationError($"Range node '{thisMember.StartMember.CodeValue}:{thisMember.EndMember.CodeValue}' overlaps with node '{rangeMember.StartMember.CodeValue}:{rangeMember.EndMember.CodeValue}'.", thisMember);
						}
					} else {
                        if (thisMember == member)
                            continue;
                        if (thisMember.Contains(member, RelatedMemberVariableComparison.EffectiveMember)) {
							AddValidationError($"Range node '{thisMember.StartMember.CodeValue}:{thisMember.EndMember.CodeValue}' overlaps with node '{member.CodeValue}'.", thisMember);
						}
					}
				}

			}
		}

	}

}
