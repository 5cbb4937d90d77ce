/*
 * Compares the members of a dimension, fetched under the report's selections, with the nodes of a
 * parent-child hierarchy, and renders the result as an HTML page. The constructor runs
 * CheckHierarchyAgainstDimension at once, and that method fills matchedMap, notMatched and
 * multipleMatches. ToHtml only reads those maps, so it can be called any number of times after
 * construction. A source member counts as matched when a node has its code value or a scoped node
 * contains it. It counts as multiply matched when more than one such node exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using System.Text;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
	public class ParentChildHierarchyElementReport {
		OlapReport report;
		ParentChildHierarchy hierarchy;


        /// <summary>
        /// Holds the code values of source members matched by more than one node, each mapped to
        /// the source members that carry that code.
        /// </summary>
        MultiValueDictionary<Variant, Members.Member> multipleMatches { get; } = new MultiValueDictionary<Variant, Members.Member>();
        /// <summary>
        /// Keyed by code value. Holds every hierarchy node under its own code, plus every scoped
        /// node that contains a source member with that code. Keys may come from nodes that no
        /// source member shares.
        /// </summary>
        MultiValueDictionary<Variant, Members.Member> matchedMap = new MultiValueDictionary<Variant, Members.Member>();
        /// <summary>
        /// Holds the code values of source members that have no entry in matchedMap.
        /// </summary>
        MultiValueDictionary<Variant, Members.Member> notMatched = new MultiValueDictionary<Variant, Members.Member>();
        IEnumerable<ISelection> selections;
        MultiValueDictionary<Variant, Members.Member> membersByCodeValue;

        public ParentChildHierarchyElementReport(OlapReport report, ParentChildHierarchy hierarchy) {
			Contract.RequiresNotNull(report, nameof(report));
			Contract.RequiresNotNull(hierarchy, nameof(hierarchy));

			this.report = report;
			this.hierarchy = hierarchy;


            // The analysis runs only here, so ToHtml shows the selections and hierarchy as they
            // were when this object was built.
            CheckHierarchyAgainstDimension();
		}

		public string ToHtml(string logoPath) {
			StringBuilder buf = new StringBuilder();

            buf.AppendLine("<html><body>");
            buf.AppendLine($"<img src=\"{logoPath}\" height=\"5%\" />");

            var dim = this.hierarchy.GetDimension();

			buf.AppendLine($"<p>{System.DateTime.Now.ToShortDateAndTimeString()} - Analysis of the Hierarchy: <b>{hierarchy.Caption}</b> based on the Dimension: <b>{dim.Name}</b></p>");

			// Single-dimension selections on dimensions with these captions are not listed on the
			// page.
			var dontMentionDimNames = new string[] { "Measures", "Fiscal Year", "Fiscal Period" };

			// Lists only non-empty single-dimension selections, in the order SelectionsInOrder
			// returns them.
			var selectionsUsed = report.Selections.SelectionsInOrder().Where(s => !s.IsEmpty).OfType<SingleDimensionSelection>()
				.Where(s => !dontMentionDimNames.Contains(s.Dimension.Caption)).ToArray();

			if (selectionsUsed.Any()) {
				buf.AppendLine($"<p>Analysis restricted by filters set in the report: <ul>");

				foreach (var dimSel in selectionsUsed) {
					buf.Append($"<li><b>{dimSel.Dimension.Caption}</b>:");

					buf.AppendLine(String.Join(", ", dimSel.SelectedMembers.Select(m => m.CodeValue)) + "</li>");
				}

				buf.AppendLine("</ul></p>");
			}

			if (notMatched.Keys.Any() || multipleMatches.Keys.Any()) {
				if (notMatched.Keys.Any()) {
                    buf.AppendLine("The following items in the source are not included in the hierarchy:");
                    buf.AppendLine("<ul>");
                    // Codes are sorted so the page lists them in a fixed order. One code can give
                    // several lines when several source members share it.
                    foreach (var key in notMatched.Keys.OrderBy(k => k)) {
                        var members = notMatched[key];
                        foreach (var caption in this.UniqueCaptions(members)) {
                            buf.AppendLine($"<li>{caption}</li>");
                        }
                    }
                    buf.AppendLine("</ul>");
                    buf.AppendLine("<p>And as a comma separated list:</p>");
                    // Repeats the same sorted codes joined with commas, so they can be copied as
                    // one line.
                    buf.AppendLine(String.Join(", ", notMatched.Keys.OrderBy(k => k).Select(k => k.ToString())));
                    buf.AppendLine("<p/>");
                }

                if (multipleMatches.Keys.Any()) {
                    buf.AppendLine("The following items in the source are included by more than one item in the hierarchy:");
                    buf.AppendLine("<ul>");
                    foreach (var key in multipleMatches.Keys.OrderBy(k => k)) {
                        var members = multipleMatches[key];
                        // matchedMap[key] holds the nodes that matched this code, and their code
                        // values are listed after each caption.
                        var theMatches = matchedMap[key];
                        foreach (var caption in this.UniqueCaptions(members)) {
                            buf.AppendLine($"<li>{caption} by nodes: " + String.Join(", ", theMatches.Select(m => m.CodeValue.ToString())) + "</li>");
                        }
                    }
                    buf.AppendLine("</ul>");
                }
            } else {
				// Reached when every source code has exactly one entry in matchedMap.
				buf.AppendLine("<b>Nothing to do. Every item in the source is included once in the hierarchy.</b>");
			}
			buf.AppendLine("</p>");
            buf.AppendLine("</body></html>");

            return buf.ToString();
		}

        /// <summary>
        /// Renders each member as code and caption, and collects the strings into a UniqueList.
        /// </summary>
        IEnumerable<string> UniqueCaptions(IEnumerable<QuasaRia.Core.Olap.Elements.Members.Member> members) {
            var caption = MemberCaption.CodeAndCaption;

            var captions = members.Select(m => m.EvaluateMemberCaption(caption).ToString());

            return new UniqueList<string>(captions);
        }


        void CheckHierarchyAgainstDimension() {
            membersByCodeValue = new MultiValueDictionary<Variant, Members.Member>();

            // All selections in order are kept and passed with the dimension into GetMembersArgs,
            // so the source members are fetched under the report's filters.
            selections = this.report.Selections.SelectionsInOrder();

            var dimension = this.hierarchy.GetDimension();

            GetMembersArgs args = new GetMembersArgs(report.CubeUniqueName, dimension, selections);

            var mbr_enum = this.report.Schema.GetMembers(args);

			// Several source members may share a code value, so one key can hold more than one
			// member.
			mbr_enum.ForEach(m => membersByCodeValue.Add(m.CodeValue, m));

			// Each node is first registered under its own code, so a source member whose code
			// equals a node's code counts as matched.
			foreach (var node in this.hierarchy.AllMembers.OfType<Members.Member>()) {
				matchedMap.Add(node.CodeValue, node);
			}

			var matchingMembers = this.hierarchy.AllMembers.OfType<Members.Scoped.ScopedMember>();

			// Every source member is tested against every scoped node. Example: a member with code
			// 100, where a node 100 also exists and a wildcard node contains the member, ends up
			// with two entries under 100.
			foreach (Members.Member m in mbr_enum) {
				foreach (Members.Scoped.ScopedMember scopedMember in matchingMembers) {
					if (scopedMember.Contains(m, RelatedMemberVariableComparison.EffectiveMember)) {
						matchedMap.Add(m.CodeValue, scopedMember);
					}
				}
			}

            // Only source codes are classified, so hierarchy codes with no source member appear in
            // neither list. Example: matchedMap[100] holding two nodes puts 100 in
            // multipleMatches, a code absent from matchedMap goes to notMatched, and a code with
            // exactly one entry goes to neither.
            foreach (var code in this.membersByCodeValue.Keys) {
                var theseMembers = this.membersByCodeValue[code];
                if (this.matchedMap.ContainsKey(code)) {
					if(matchedMap[code].Count() > 1) {
						multipleMatches[code] = theseMembers;
					}
                } else {
                    notMatched[code] = theseMembers;
                }
            }
        }

    }
}
