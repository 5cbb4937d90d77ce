using QuasaRia.SharedClientServices.ReportSelector;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels
{
    /// <summary>
    ///     Models the state for the folder browser side panel.
    /// </summary>
    public class FolderSidePanelViewModel
    {
        /// <summary>
        ///     For indenting the child folders
        /// </summary>
        private const int FolderDepthWidthPx = 18;

        /// <summary>
        ///     The folder items.
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> Items { get; set; }

        /// <summary>
        ///     The folder that is currently selected.
        /// </summary>
        public Guid CurrentSelectedFolder { get; set; }

        /// <summary>
        ///     CTOR
        /// </summary>
        /// <param name="allFolders">All folders (root and children down to any depth). The
        /// folders do not have to be in any order.</param>
        public FolderSidePanelViewModel(IEnumerable<ReportSelectorItemViewModel> allFolders, Guid currentSelectedFolder)
        {
            // Report items are dropped during ordering, so Items holds folders only; any exception
            // yields an empty list rather than failing construction.
            this.Items = OrderFoldersParentChild(allFolders);

            this.CurrentSelectedFolder = currentSelectedFolder;
        }

        /// <summary>
        ///     Calculates the CSS class to show for the p element of the given folder.
        /// </summary>
        public string CalcCSSClassForPElement(ReportSelectorItemViewModel folderItem)
        {
            if (!IsItemCurrentFolderOrOnPathOfCurrentFolder(folderItem)) return string.Empty;

            return "folder-emphasis";
        }

        /// <summary>
        /// Should the folder item be shown?
        /// 
        /// Folders are shown if their parent is also expanded.
        /// 
        /// If we are expanding the tree firstly from the root
        /// (an invariant), then we just need to check that the parent
        /// folders are in the expanded state and if so then this item can be shown.
        /// </summary>
        /// <param name="folderItem"></param>
        /// <returns></returns>
        public bool ShowFolder(ReportSelectorItemViewModel folderItem)
        {
            // A root folder is always shown; any other folder is shown only when its parent is the
            // current folder or an ancestor of it, so only the open path and its direct children
            // are visible.
            return folderItem.Parent == null || IsItemCurrentFolderOrOnPathOfCurrentFolder(folderItem.Parent);
        }

        /// <summary>
        ///     Calculates the CSS margin html markup to use for indentation when showing the given folder.
        /// </summary>
        public string CalcMarginHtmlForFolder(ReportSelectorItemViewModel folderItem)
        {
            var depth = CountDepth(folderItem);
            // Each ancestor adds 18px, e.g. a folder two levels below a root gets "36px".
            return $"{depth * FolderDepthWidthPx}px";
        }

        /// <summary>
        /// Is the given item the current folder or is on the path of breadcrumbs that leads to the current folder?
        /// 
        /// We need to be able to highlight a folder breadcrumb back to this item when only that breadcrumb folder
        /// is visible (i.e pre-expansion).
        /// </summary>
        /// <returns></returns>
        public bool IsItemCurrentFolderOrOnPathOfCurrentFolder(ReportSelectorItemViewModel folderItem)
        {
            // Searches downward through Children rather than up through Parent, so an item counts
            // if the current folder lies anywhere in its subtree; cost grows with subtree size and
            // runs per rendered folder.
            if (folderItem.Id == this.CurrentSelectedFolder) return true;

            if (folderItem.Children is not null && folderItem.Children.Any())
                foreach (var childItemToCheck in folderItem.Children)
                    if (IsItemCurrentFolderOrOnPathOfCurrentFolder(childItemToCheck))
                        return true;

            return false;
        }

        /// <summary>
        ///     Counts the depth of the folder item.
        /// </summary>
        private int CountDepth(ReportSelectorItemViewModel folderItem)
        {
            var count = 0;
            var currentParent = folderItem.Parent;

            while (currentParent != null)
            {
                // One step per ancestor; a root folder has depth 0.
                count++;
                currentParent = currentParent.Parent;
            }

            return count;
        }

        /// <summary>
        ///     Orders the folder items so that root items appear firstly
        /// and then children in alphabetical order, and those children also
        /// sorted in that same logic throughout the entire folder structure.
        /// </summary>
        private static IEnumerable<ReportSelectorItemViewModel> OrderFoldersParentChild(
            IEnumerable<ReportSelectorItemViewModel> allFolders)
        {
            try
            {
                var result = new List<ReportSelectorItemViewModel>();
                // Roots are sorted by name, but children keep the order of their Children
                // collection, so the ordering is only alphabetical at the root level.
                var rootFolders = allFolders.Where(x => x.Parent == null).OrderBy(x => x.Name).ToList();

                foreach (var item in rootFolders) BuildListInDepthFirstOrder(ref result, item);

                return result;
            }
            catch (Exception)
            {
                // Any failure, including a null collection or broken tree, gives an empty side
                // panel instead of an exception.
                return new List<ReportSelectorItemViewModel>();
            }
        }

        private static void
            BuildListInDepthFirstOrder(ref List<ReportSelectorItemViewModel> result,
                ReportSelectorItemViewModel current)
        {
            // Reports end the descent, so folders nested under a report are never listed.
            if (current.ItemType == ReportSelectorItemType.Report) return;

            result.Add(current);
            if (current.Children?.Count > 0)
                foreach (var child in current.Children)
                    BuildListInDepthFirstOrder(ref result, child);
        }
    }
}
