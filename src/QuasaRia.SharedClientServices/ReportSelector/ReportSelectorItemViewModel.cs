/*
 * Represents one folder or report node in the selector tree. It holds its source repository item,
 * its search strings and links to its parent and children, and can list its chain of ancestors
 * from the top down.
 */
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using System;
using System.Collections.Generic;

namespace QuasaRia.SharedClientServices.ReportSelector
{
    public class ReportSelectorItemViewModel
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public ReportSelectorItemViewModel Parent { get; set; }
        public ICollection<ReportSelectorItemViewModel> Children { get; set; }
        public string Name { get; set; }
        public ReportSelectorItemType ItemType { get; set; }
        public DateTime DateLastAccessed { get; set; }
        public DateTime DateModified { get; set; }
        public string SummaryText { get; set; }
        public string SearchText { get; set; }
        public string SearchTextWithId { get; set; }
        public bool IsUserFavouriteReport { get; set; }
        public RepositoryObjectDescriptor RepositoryObjectDescriptor { get; set; }
        public RepositoryFolder RepositoryFolder { get; set; }

        /// <summary>
        /// A Stack enumerates last-in first-out, so the top-level folder comes first and this item
        /// last. For example, Reports, Sales, Q1 is returned in that order for the Q1 report.
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> GetFileAndFolderPath()
        {
            var nodes = new Stack<ReportSelectorItemViewModel>();

            var currentItem = this;

            while (currentItem != null)
            {
                nodes.Push(currentItem);
                currentItem = currentItem.Parent;
            }

            return nodes;
        }

        /// <summary>
        /// Uses the same walk but starts at Parent, so this item is left out; a top-level item
        /// yields an empty sequence.
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> GetFolderPath()
        {
            var nodes = new Stack<ReportSelectorItemViewModel>();

            var currentItem = this.Parent;

            while (currentItem != null)
            {
                nodes.Push(currentItem);
                currentItem = currentItem.Parent;
            }

            return nodes;
        }
    }
}
