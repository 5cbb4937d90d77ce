using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Helpers
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Deselects every generated item of the tree, at any depth.
        /// </summary>
        public static void ClearSelectedItems(this TreeView treeView)
        {
            ClearSelection(treeView);
        }

        private static void ClearSelection(ItemsControl parent)
        {
            foreach (var item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
                {
                    treeViewItem.IsSelected = false;
                    ClearSelection(treeViewItem);
                }
            }
        }
    }
}
