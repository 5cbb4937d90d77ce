/*
 * Bundles what a member selection needs: report, dimension, already selected members and selection
 * mode, fixed at construction, plus settable extras.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Collections.Generic;

namespace QuasaRia.SharedClientServices.MemberSelection
{
    public class SelectMembersSettings
    {
        #region Constructor

        public SelectMembersSettings(OlapReport report, Dimension dimension,
            IEnumerable<Member> currentSelectedMembers, SelectionMode selectionMode)
        {
            Report = report;
            Dimension = dimension;
            CurrentSelectedMembers = currentSelectedMembers;
            SelectionMode = selectionMode;
        }

        #endregion

        #region Public Properties

        public OlapReport Report { get; }
        public Dimension Dimension { get; }
        /// <summary>
        /// Unlike the other constructor values, the current selection can be replaced after
        /// construction.
        /// </summary>
        public IEnumerable<Member> CurrentSelectedMembers { get; set; }
        public SelectionMode SelectionMode { get; }
        public bool Required { get; }
        /// <summary>
        /// Has the same Func&lt;Member, bool&gt; shape as the optional filter of
        /// MemberHelper.GetMembersFromDimensionForReport, where null means no filtering.
        /// </summary>
        public Func<Member, bool> MemberFilter { get; set; }

        /// <summary>
        /// Starts as an empty list of string pairs, and the setter allows replacing it, including
        /// with null.
        /// </summary>
        public List<Tuple<string, string>> AdvisoryMessages { get; set; } = new List<Tuple<string, string>>();

        public Action<RefreshMembersEventArgs> RefreshMembersOverrideAction { get; set; }


        #endregion
    }
}
